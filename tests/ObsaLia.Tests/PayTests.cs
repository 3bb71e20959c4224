/*
 * Exercises pay stubs, W2 forms and the PDF viewer by signing in a simulated phone host, going to
 * shell routes and reading what the pages render. Loaded waits for the RefreshView to become
 * visible before a list is read; Cards rebuilds each card from the list's item template and keeps
 * only labels whose whole ancestor chain is visible. Document pulls the byte array the viewer page
 * passed to its BlazorWebView root component, so assertions can search the PDF text. The last test
 * renders the Razor viewer by itself with bUnit, without any host.
 */
using System.Text;
using Bunit;
using Microsoft.AspNetCore.Components.WebView.Maui;
using ObsaLia.Host;
using ObsaLia.Models;
using ObsaLia.Views;

namespace ObsaLia.Tests;

// Pay stubs, W2s and the PDF viewer, from the start against the server stand-in.
public class PayTests
{
    /// <summary>Goes to a list page of the shell and waits until its list has loaded (the loading view gives way to the list).</summary>
    static async Task<CollectionView> Loaded<TPage>(PhoneHost host, string route) where TPage : Page
    {
        await host.GoTo(route);
        await host.WaitForPage<TPage>();
        // The RefreshView stays hidden while loading, so its becoming visible marks the end of the
        // first load.
        await host.WaitFor(() => host.Find<RefreshView>(r => r.IsVisible), what: "the list loaded");
        return host.Find<CollectionView>()!;
    }

    /// <summary>
    /// An element counts as shown only if it and every VisualElement ancestor are visible; the
    /// recursion ends at the first parent that is null or not a VisualElement. A visible label
    /// inside a hidden layout gives false.
    /// </summary>
    static bool Shown(VisualElement e) => e.IsVisible && (e.Parent is not VisualElement parent || Shown(parent));

    /// <summary>What each card of the list shows: its template bound to the item, the visible labels' text.</summary>
    static Task<List<string>> Cards(PhoneHost host, CollectionView list) => host.Run(() =>
        ((System.Collections.IEnumerable)list.ItemsSource).Cast<object>().Select(item =>
        {
            var card = (View)list.ItemTemplate.CreateContent();
            card.BindingContext = item;
            // Labels with FormattedText are read through it; otherwise their plain Text is used.
            return string.Join(" | ", PhoneHost.Descendants(card).OfType<Label>().Where(Shown).Select(l => l.FormattedText?.ToString() ?? l.Text));
        }).ToList());

    /// <summary>The document the viewer page handed to its Razor component, as PDF text.</summary>
    static (byte[] bytes, string text) Document(PhoneHost host)
    {
        // Single throws unless exactly one root component is registered; the parameter must be
        // present and hold a byte array.
        var bytes = (byte[])host.Find<BlazorWebView>()!.RootComponents.Single().Parameters!["DocumentContent"]!;
        // ASCII decoding keeps PDF operators such as "(…) Tj" searchable; any byte above 127
        // becomes '?'.
        return (bytes, Encoding.ASCII.GetString(bytes));
    }

    [Fact]
    public async Task PayStubsShowACardPerStubAndNoneForAnEmployeeWithout()
    {
        _ = TestApp.Server;
        // Two hosts run one after the other, each disposed at the end of its block: first the
        // default employee, then the second account.
        using (var host = await TestApp.StartSignedIn())
        {
            var list = await Loaded<PayStubPage>(host, "//PayStubPage");
            Assert.Equal(new[]
            {
                "11/23/2026 -> 12/06/2026 | Gross: $2150.00 | Net: $1557.15 | Deductions: $180.25 | Taxes: $412.60 | Direct Deposit #DD-10452 | Amount: $1000.00 | Check #4417 | Amount: $557.15",
                "11/09/2026 -> 11/22/2026 | Gross: $2080.00 | Net: $1501.65 | Deductions: $180.25 | Taxes: $398.10 | Direct Deposit #DD-10388 | Amount: $1501.65",
            }, await Cards(host, list));
        }
        // The second account has no pay stubs at all.
        using (var host = await TestApp.StartSignedIn(username: "msmith", pin: "4321"))
        {
            var list = await Loaded<PayStubPage>(host, "//PayStubPage");
            Assert.Empty(await Cards(host, list));
            // An empty result must show the EmptyView's single label and raise no "Pay Stub Load
            // Error" alert.
            Assert.Equal("No pay stubs found", ((Layout)list.EmptyView).Children.OfType<Label>().Single().Text);
            Assert.DoesNotContain(host.Alerts, a => a.Title == "Pay Stub Load Error");
        }
    }

    [Fact]
    public async Task OpeningAPayStubShowsItsDocumentAndSharesIt()
    {
        _ = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        var list = await Loaded<PayStubPage>(host, "//PayStubPage");
        await host.Select(list, ((IEnumerable<PayStub>)list.ItemsSource).First());

        var viewer = await host.WaitForPage<PdfViewerPage>();
        // The file name is built from the stub's period start and end in yyyy-MM-dd form.
        Assert.Equal("PayStub_2026-11-23_2026-12-06.pdf", viewer.DocumentTitle);
        var (bytes, text) = Document(host);
        Assert.StartsWith("%PDF-1.4", text);
        Assert.Contains("(Period: 11/23/2026 - 12/06/2026) Tj", text);
        Assert.Contains("(Net pay: $1,557.15) Tj", text);

        // Sharing writes the document to the device cache directory under its title; the file must
        // hold exactly the bytes the viewer showed.
        await host.Tap(host.Find<ToolbarItem>(t => t.Text == "Share")!);
        var share = await host.WaitFor(() => host.Requests.FirstOrDefault(r => r.Kind == "Share"), what: "share");
        var file = ((ShareFileRequest)share.Data!).File!.FullPath;
        Assert.Equal(Path.Combine(host.Device.CacheDirectory, "PayStub_2026-11-23_2026-12-06.pdf"), file);
        Assert.Equal(bytes, File.ReadAllBytes(file));
    }

    [Fact]
    public async Task W2sListAndOpenACorrection()
    {
        _ = TestApp.Server;
        using var host = await TestApp.StartSignedIn();
        var list = await Loaded<W2Page>(host, "//W2Page");
        // W2 cards show only the period, newest year first.
        Assert.Equal(new[] { "01/01/2025 - 12/31/2025", "01/01/2024 - 12/31/2024" }, await Cards(host, list));

        // Last() picks the 2024 form, which is expected to render as a corrected W-2c.
        await host.Select(list, ((IEnumerable<W2>)list.ItemsSource).Last());
        var viewer = await host.WaitForPage<PdfViewerPage>();
        Assert.Equal("W2_2024-01-01_2024-12-31.pdf", viewer.DocumentTitle);
        var (_, text) = Document(host);
        Assert.Contains("(Form W-2c Corrected Wage and Tax Statement 2024) Tj", text);
        Assert.Contains("(Wages, tips, other compensation: $51,800.00) Tj", text);
    }

    [Fact]
    public void PdfViewerComponentEmbedsTheDocumentItIsGiven()
    {
        using var context = new BunitContext();
        var viewer = context.Render<Pages.PdfViewer>();
        // With no DocumentContent set, the component shows its loading paragraph.
        Assert.Equal("Loading...", viewer.Find("p").TextContent);

        var document = "%PDF-1.4\n%%EOF\n"u8.ToArray();
        // Rendering again with the parameter set replaces the loading text with an embed whose src
        // is a base64 PDF data URI of the same bytes.
        viewer.Render(p => p.Add(c => c.DocumentContent, document));
        Assert.Equal("data:application/pdf;base64," + Convert.ToBase64String(document), viewer.Find("embed").GetAttribute("src"));
    }
}
