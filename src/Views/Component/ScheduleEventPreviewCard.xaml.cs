/*
 * A tappable card that, when it holds an actual preview event, opens the schedule page for that
 * event's date.
 */
using ObsaLia.Models;

namespace ObsaLia.Views.Component;

public partial class ScheduleEventPreviewCard : ContentView
{
    /// <summary>
    /// The generator attribute exposes this field as the bindable PreviewEvent property that the
    /// tap handler reads.
    /// </summary>
    [Maui.BindableProperty.Generator.Core.AutoBindable]
    private readonly SchedulePreviewEvent _previewEvent;
    public ScheduleEventPreviewCard()
	{
		InitializeComponent();
	}

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Taps are ignored while no event is bound or the bound event is flagged IsNone.
        if (PreviewEvent is null || PreviewEvent.IsNone)
        {
            return;
        }

        // Navigate to the Schedule
        var navigationParams = new Dictionary<string, object> { { "SelectedDate", PreviewEvent.Date } };

        await Shell.Current.GoToAsync(nameof(SchedulePage), navigationParams);
    }
}
