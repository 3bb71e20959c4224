/*
 * Lets the user capture a new photo or pick an existing one, and reports the chosen file through
 * the ImageSelected event. Each button handler awaits a static helper that first checks that
 * MediaPicker is available. The capture helper also checks camera permission, then media
 * permission, and requests each one that is not granted before it calls the platform picker. A
 * null result raises no event. Any exception is shown as an alert when a main page exists, so
 * failures do not leave the async void handlers.
 */
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views.Component;

public partial class ImagePicker
{
    [AutoBindable]
    private readonly string _imagePath;

    public ImagePicker()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Event payload holding the FileResult returned by the picker, set once through the
    /// constructor.
    /// </summary>
    public class ImageSelectedEvent
    {
        public readonly FileResult fileResult;
        public ImageSelectedEvent(FileResult fileResult)
        {
            this.fileResult = fileResult;
        }
    }
    public delegate void ImageSelectedEventHandler(object sender, ImageSelectedEvent e);

    public event ImageSelectedEventHandler ImageSelected;

    private static async Task<FileResult> TakePhoto()
    {
        if (MediaPicker.Default == null)
        {
            throw new Exception("Media picker not available");
        }

        // Checking capture support before any permission means a device without a camera fails
        // without showing a permission prompt.
        if (!MediaPicker.Default.IsCaptureSupported)
        {
            throw new Exception("Media capture is not supported");
        }

        var status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.Camera>();
        // The camera permission is requested only when the check does not already report Granted.
        // A denial after the request becomes an exception whose message the click handler shows.
        if (status != PermissionStatus.Granted)  // Can we take a photo?
        {
            try
            {
                status = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.Camera>();  // No, request
                if (status != PermissionStatus.Granted)  // Still have no permission
                {
                    throw new Exception("Failed to request Camera permission. Please enable this permission manually in system settings.");
                }
            }
            catch
            {
                throw;
            }
        }

        // See if we've permission to pick current image
        status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.Media>();
        // Capture also needs media permission, checked and requested in the same way as the camera
        // permission.
        if (status != PermissionStatus.Granted)  // No pick permission
        {
            try
            {
                status = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.Media>();  // Ask for one
                if (status != PermissionStatus.Granted)  // Nope
                {
                    throw new Exception("Failed to request Media permission. Please enable this permission manually in system settings.");
                }
            }
            catch
            {
                throw;
            }
        }

        try
        {
            // Platform exceptions from capture propagate unchanged to the click handler.
            return await MediaPicker.Default.CapturePhotoAsync();
        }
        catch
        {
            throw;
        }
    }

    private static async Task<FileResult> PickPhoto()
    {
        if (MediaPicker.Default == null)
        {
            throw new Exception("Media picker not available");
        }

        try
        {
            // Picking an existing photo runs none of the permission checks that capture performs.
            return await MediaPicker.Default.PickPhotoAsync();
        }
        catch
        {
            throw;
        }
    }

    private async void TakePhotoButton_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            var fileResult = await TakePhoto();
            // A null result means there is no file to report, so subscribers are not notified.
            if (fileResult == null) return;

            ImageSelected?.Invoke(this, new ImageSelectedEvent(fileResult));
        }
        catch (Exception ex)
        {
            // Without a main page, the error is dropped and no alert is shown.
            if (Application.Current?.MainPage != null)
            {
                await Application.Current.MainPage.DisplayAlert("Photo Error", ex.Message, "OK");
            }
        }
    }

    private async void PickPhotoButton_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            var fileResult = await PickPhoto();
            // A null result here returns early in the same way as the capture path.
            if (fileResult == null) return;

            ImageSelected?.Invoke(this, new ImageSelectedEvent(fileResult));
        }
        catch (Exception ex)
        {
            if (Application.Current?.MainPage != null)
            {
                await Application.Current.MainPage.DisplayAlert("Photo Error", ex.Message, "OK");
            }
        }
    }
}
