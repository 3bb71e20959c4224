/*
 * Displays PDF bytes received as navigation query parameters in a Blazor component and shares them
 * as a file. Setting the data triggers the change handler, which passes the bytes to the component
 * and enables sharing.
 */
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views;

[QueryProperty(nameof(DocumentTitle), nameof(DocumentTitle))]
[QueryProperty(nameof(DocumentData), nameof(DocumentData))]
public partial class PdfViewerPage : ContentPage
{
    [AutoBindable]
    private readonly string _documentTitle;

    [AutoBindable(OnChanged = nameof(OnDocumentDataChanged))]
    private readonly byte[] _documentData;

    public PdfViewerPage()
    {
        InitializeComponent();
    }

    private void OnDocumentDataChanged(byte[] newValue)
    {
        if (newValue is not null)
        {
            RootBlazorComponent.Parameters = new Dictionary<string, object?>
                {
                    { "DocumentContent", newValue }
                };
        }

        // A null value disables sharing, matching the early return in the click handler.
        ShareToolbarItem.IsEnabled = newValue is not null;
    }

    private async void ShareToolbarItem_Clicked(object sender, EventArgs e)
    {
        if (DocumentData is null)
        {
            return;
        }

        // The title becomes the cache file name, or "document.pdf" when no title was set.
        var filePath = Path.Combine(FileSystem.CacheDirectory, DocumentTitle ?? "document.pdf");
        File.WriteAllBytes(filePath, DocumentData);

        await Share.Default.RequestAsync(new ShareFileRequest
        {
            Title = "Share PDF",
            File = new ShareFile(filePath)
        });
    }
}
