/*
 * Shows the user's stored photo in an image picker and replaces it when a new one is chosen. On
 * each navigation to the page, the service writes the image to a file (argument false) and the
 * picker displays that path. A selection is read fully into memory and passed to the service's
 * Save. The image is then reloaded with argument true so the picker shows the new file, followed
 * by a toast. A failure in saving or reloading shows an alert with the exception message instead.
 */
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;
using ObsaLia.ViewModels;
using ObsaLia.Views.Component;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using CommunityToolkit.Maui.Extensions;

namespace ObsaLia.Views;

public partial class ProfileDetailsPhotoPage : ContentPage
{
    private readonly EmployeeImageService employeeImageService;


    public ProfileDetailsPhotoPage(EmployeeImageService employeeImageService)
	{
        this.employeeImageService = employeeImageService;

        InitializeComponent();
        
        NavigatedTo += ProfileDetailsPhotoPage_NavigatedTo;
        UserImagePicker.ImageSelected += UserImagePicker_ImageSelected;

    }

    private async void ProfileDetailsPhotoPage_NavigatedTo(object sender, NavigatedToEventArgs e)
    {
        UserImagePicker.ImagePath = await employeeImageService.LoadImageToFile(false);
    }


    private async void UserImagePicker_ImageSelected(object sender, ImagePicker.ImageSelectedEvent e)
    {
        using Stream stream = await e.fileResult.OpenReadAsync();
        using MemoryStream memoryStream = new MemoryStream();

        // The whole selected file is buffered so Save receives a single byte array.
        await stream.CopyToAsync(memoryStream);
        await SaveUserImage(memoryStream.ToArray());
    }

    private async Task SaveUserImage(byte[] bytes)
    {
        try
        {
            await employeeImageService.Save(bytes);

            UserImagePicker.ImagePath = await employeeImageService.LoadImageToFile(true);

            await Toast.Make("Image Updated Successfully").Show();
        }
        catch (Exception ex) 
        {
            await DisplayAlert("Failed to Upload Image", "The image failed to upload: " + ex.Message, "OK");
        }

        
    }
}
