/*
 * Loads open shifts through OpenShiftsService into the OpenShiftViewModel used as BindingContext,
 * on navigation, pull-to-refresh or the refresh toolbar item. A user acts on a shift by selecting
 * it or pressing its row button: schedulers are sent to a details page, while others confirm a bid
 * or bid cancellation that is posted with HttpClient, and a successful reply reloads the list. A
 * filter popup built in code binds its pickers two-way to the view model's filter properties, and
 * its Filter and Reset buttons apply or clear the filter and then close the popup held in
 * filterPopup. Every handler casts BindingContext directly, so it must already be an
 * OpenShiftViewModel before any of them runs.
 */
using System.Threading.Tasks;
using ObsaLia.Models;
using System.Text.Json;
using static ObsaLia.Api;
using System.Net.Http.Json;
using ObsaLia.Services;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Core;
using System.Collections.Generic;
using ObsaLia.Utility;
using ObsaLia.ViewModels;
using ObsaLia.Views.Component;

namespace ObsaLia.Views;

public partial class OpenShiftPage : ContentPage
{
    /// <summary>
    /// Used only by BidForShift and CancelBidForShift to post requests.
    /// </summary>
    private readonly HttpClient httpClient;
    /// <summary>
    /// Session data is read from here on each load and request, not cached by the page.
    /// </summary>
    private readonly AuthenticationService authenticationService;
    private readonly OpenShiftsService openShiftsService;
    /// <summary>
    /// Set by Popup_Opened when the filter popup appears and cleared after Filter or Reset closes
    /// it, so it is null whenever no popup has been captured.
    /// </summary>
    private Popup? filterPopup;

    public OpenShiftPage(HttpClient httpClient, AuthenticationService authenticationService, OpenShiftsService openShiftsService)
    {
        this.httpClient = httpClient;
        this.authenticationService = authenticationService;
        this.openShiftsService = openShiftsService;

        InitializeComponent();

        // IsRefreshing is reset only after the load has been awaited, so the pull-to-refresh
        // spinner stays up for the whole request.
        this.OpenShiftRefreshView.Command = new Command(async () =>
        {
            await this.LoadOpenShifts();

            this.OpenShiftRefreshView.IsRefreshing = false;
        });

        // Runs on every arrival at the page, including a return from OpenShiftDetailsPage, so the
        // list is reloaded each time.
        this.NavigatedTo += this.OpenShiftPage_NavigatedTo;
    }

    /// <summary>
    /// Disables the refresh toolbar item while loading so a second toolbar load cannot start, and
    /// re-enables it at the end of both the session and no-session branches.
    /// </summary>
    private async Task LoadOpenShifts()
    {
        this.RefreshToolbarItem.IsEnabled = false;

        OpenShiftViewModel viewModel = (OpenShiftViewModel)this.BindingContext;
        viewModel.IsLoading = true;

        var authenticationData = this.authenticationService.sessionResponse;
        if (authenticationData != null)
        {
            // A user counts as a scheduler if any one of the three flags is set; the result
            // chooses what the service fetches and how a selected shift is handled later.
            bool isScheduler = authenticationData.isSCHEDULER ||
                authenticationData.isSUPERUSER ||
                authenticationData.isOPERATION_SUPERUSER;
            viewModel.IsScheduler = isScheduler;

            try
            {
                var openShifts = await this.openShiftsService.GetOpenShifts(isScheduler);
                // AllShifts is replaced only on success; if the service throws, the previous list
                // is kept.
                viewModel.AllShifts = openShifts;

                viewModel.IsLoading = false;
            }
            catch (Exception ex)
            {
                viewModel.IsLoading = false;
                await this.DisplayAlert("Load Error", $"Error occurred while loading open shifts: {ex.Message}", "OK");
            }

            // Runs after both success and failure, so the visible list is rebuilt from whatever
            // AllShifts now holds using the current filter values.
            viewModel.ApplyFilter();
        }
        else
        {
            // Without a session nothing is fetched and the filter is not reapplied.
            viewModel.IsLoading = false;
            await this.DisplayAlert("Missing Session", $"Could not find a valid session", "OK");
        }

        this.RefreshToolbarItem.IsEnabled = true;
    }

    /// <summary>
    /// Checks for a session and a shift id, asks the user to confirm, posts the bid, and reloads
    /// the list when the server reports success.
    /// </summary>
    private async Task BidForShift(OpenShift openShift)
    {
        var authenticationData = this.authenticationService.sessionResponse;
        if (authenticationData == null)
        {
            await this.DisplayAlert("Missing Session", $"Could not find session", "OK");
            return;
        }
        if (openShift == null || !openShift.Id.HasValue)
        {
            await this.DisplayAlert("Shift Missing", $"Could not find open shift", "OK");
            return;
        }

        // alert: confirm bid (request shift) with accept/decline choice
        bool isAccepted = await this.DisplayAlert("Confirm", $"Are you sure you want to request this shift at {openShift.Facility} for {openShift.Shift}?", "YES", "NO");
        if (!isAccepted)
        {
            return;
        }

        // The request carries the company, session token and employee from the session plus the
        // shift id; the last argument is passed as null.
        var bidForShiftRequest = new BidForShiftRequest(authenticationData.companyId, authenticationData.sessionToken, authenticationData.employeeOid, openShift.Id.Value, null);
        try
        {
            var response = await this.httpClient.PostAsJsonAsync(Endpoint.bidForShift, bidForShiftRequest);
            // The body is read whatever the HTTP status, and the outcome is judged only from the
            // deserialized meta.
            string json = await response.Content.ReadAsStringAsync();
            var bidForShiftResponse = JsonSerializer.Deserialize<BidForShiftResponse>(json);

            // If the body deserializes to null or has no meta, the method ends without showing any
            // message.
            if (bidForShiftResponse != null && bidForShiftResponse.meta != null)
            {
                // Success needs both success set and hasException clear; any other combination
                // shows the server's message.
                if (bidForShiftResponse.meta.success && !bidForShiftResponse.meta.hasException)
                {
                    // The list is reloaded before the alert is shown, so it reflects the server's
                    // new state by the time the user dismisses it.
                    await this.LoadOpenShifts();

                    await this.DisplayAlert("Shift Requested", $"An administrator will review your request", "OK");
                    return;
                }

                // error response
                await this.DisplayAlert("Shift Request Failed", $"An error occurred: {bidForShiftResponse.meta.message}", "OK");
            }
        }
        catch (Exception ex)
        {
            // Catches failures from the post, from reading the body and from JSON parsing.
            await this.DisplayAlert("Request Failed", $"An error occurred: {ex.Message}", "OK");
            return;
        }
    }

    /// <summary>
    /// Follows the same steps as BidForShift but builds a cancel request and posts it to the cancel
    /// endpoint.
    /// </summary>
    private async Task CancelBidForShift(OpenShift openShift)
    {
        var authenticationData = this.authenticationService.sessionResponse;
        if (authenticationData == null)
        {
            await this.DisplayAlert("Missing Session", $"Could not find session", "OK");
            return;
        }
        if (openShift == null || !openShift.Id.HasValue)
        {
            await this.DisplayAlert("Shift Missing", $"Could not find open shift", "OK");
            return;
        }

        // alert: confirm cancel bid (request shift)
        bool isAccepted = await this.DisplayAlert("Confirm", $"Are you sure you want to cancel your request for the shift at {openShift.Facility} for {openShift.Shift}?", "YES", "NO");
        if (!isAccepted)
        {
            return;
        }

        var cancelBidForShiftRequest = new CancelBidForShiftRequest(authenticationData.companyId, authenticationData.sessionToken, authenticationData.employeeOid, openShift.Id.Value, null);
        try
        {
            var response = await this.httpClient.PostAsJsonAsync(Endpoint.cancelBidForShift, cancelBidForShiftRequest);
            string json = await response.Content.ReadAsStringAsync();
            var cancelBidForShiftResponse = JsonSerializer.Deserialize<CancelBidForShiftResponse>(json);

            if (cancelBidForShiftResponse != null && cancelBidForShiftResponse.meta != null)
            {
                if (cancelBidForShiftResponse.meta.success && !cancelBidForShiftResponse.meta.hasException)
                {
                    await this.LoadOpenShifts();

                    await this.DisplayAlert("Request Cancelled", $"Your request has been cancelled", "OK");
                    return;
                }

                // error response
                await this.DisplayAlert("Shift Cancel Request Failed", $"An error occurred: {cancelBidForShiftResponse.meta.message}", "OK");
            }
        }
        catch (Exception ex)
        {
            await this.DisplayAlert("Request Cancellation Failed", $"An error occurred: {ex.Message}", "OK");
            return;
        }
    }

    /// <summary>
    /// The async void handler lets the event await the load; LoadOpenShifts handles service errors
    /// itself.
    /// </summary>
    private async void OpenShiftPage_NavigatedTo(object? sender, NavigatedToEventArgs e)
    {
        await this.LoadOpenShifts();
    }

    /// <summary>
    /// Schedulers are sent to the details page; other users get an action sheet whose choices
    /// depend on the shift state. In every case the selection is cleared at the end.
    /// </summary>
    private async void CollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Setting SelectedItem to null at the end raises this event again with an empty selection,
        // and this guard ignores that second call.
        if (!e.CurrentSelection.Any())
        {
            return;
        }

        var openShiftViewModel = (OpenShiftViewModel)this.BindingContext;

        // Single expects exactly one selected item, which matches single selection.
        var openShift = (OpenShift?)e.CurrentSelection.Single();
        if (openShift == null)
        {
            return;
        }

        if (openShiftViewModel.IsScheduler)
        {
            // The details page gets the shift id under the key ShiftSwapId, and a shift with no id
            // is sent as 0.
            var parameters = new Dictionary<string, object>()
            {
                { "ShiftSwapId", openShift.Id ?? 0 },
            };
            await Shell.Current.GoToAsync(nameof(OpenShiftDetailsPage), parameters);
        }
        else
        {
            // A non-actionable shift gets no action sheet, but its selection is still cleared
            // below.
            if (!openShift.IsActionable)
            {
                return;
            }

            // These labels are compared with the text returned by the action sheet to decide what
            // to do.
            string ActionRequestShift = "Request Shift";
            string ActionCancelRequestShift = "Cancel Shift Request";
            string CancelActionDescription = "CANCEL";
            string ViewBiddersAction = "View Bidders";

            // An open shift offers Request Shift and a pending one offers Cancel Shift Request;
            // any other state leaves only the CANCEL button.
            List<string> actionButtons = new();
            if (openShift.IsOpen)
            {
                actionButtons.Add(ActionRequestShift);
            }
            else if (openShift.IsPending)
            {
                actionButtons.Add(ActionCancelRequestShift);
            }

            // The returned text picks the action. The cancel label, View Bidders and a blank or
            // null result do nothing, and any other text gets an unsupported-action alert.
            string action = await this.DisplayActionSheet("Select Action for Open Shift", CancelActionDescription, null, actionButtons.ToArray());
            if (action == ActionRequestShift)
            {
                await this.BidForShift(openShift);
            }
            else if (action == ActionCancelRequestShift)
            {
                await this.CancelBidForShift(openShift);
            }
            else if (action != ViewBiddersAction && !string.IsNullOrWhiteSpace(action) && action != CancelActionDescription)
            {
                await this.DisplayAlert("Unsupported Action", $"Action \"{action}\" is not supported", "OK");
            }
        }

        // Clearing the selection lets the same shift be tapped again, because reselecting an
        // already selected item raises no change.
        if (sender != null)
        {
            var collectionView = (CollectionView)sender;
            collectionView.SelectedItem = null;
        }
    }

    /// <summary>
    /// Handles a row button whose CommandParameter holds the shift id as a long; it skips the
    /// action sheet and goes straight to bid or cancel, which still ask for confirmation.
    /// </summary>
    private async void Button_Clicked(object sender, EventArgs e)
    {
        if (sender == null)
        {
            return;
        }

        var openShiftViewModel = (OpenShiftViewModel)this.BindingContext;
        var button = (Button)sender;
        long? openShiftId = (long?)button.CommandParameter;
        if (openShiftId.HasValue)
        {
            // The lookup uses the filtered OpenShifts list, so an id missing from it does nothing.
            OpenShift? openShift = openShiftViewModel.OpenShifts.Where(os => os.Id == openShiftId.Value).FirstOrDefault();
            if (openShift != null)
            {
                // safeguard: ensure shift is actionable
                if (!openShift.IsActionable)
                {
                    return;
                }

                // The state decides the action: open means bid and pending means cancel, and any
                // other actionable state does nothing.
                if (openShift.IsOpen)
                {
                    await this.BidForShift(openShift);
                }
                else if (openShift.IsPending)
                {
                    await this.CancelBidForShift(openShift);
                }
            }
        }
    }

    /// <summary>
    /// When other pages remain in the stack, returning false keeps the default back navigation.
    /// Otherwise the page goes to the HomeGroup route and returns true to consume the press.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // check whether any other page remains in page stack
        if (this.Navigation.NavigationStack.Count > 1)
        {
            return false;
        }

        // forward to main page
        Dispatcher.Dispatch(async () =>
        {
            // Navigation is asynchronous but this override must return at once, so the route
            // change is queued on the dispatcher.
            await Shell.Current.GoToAsync("//HomeGroup");
        });

        return true;
    }

    private async void RefreshToolbarItem_Clicked(object sender, EventArgs e)
    {
        await this.LoadOpenShifts();
    }

    /// <summary>
    /// Builds a new popup on each click. Every picker writes its selection straight into the view
    /// model through a two-way binding, and nothing is filtered until the Filter button is pressed.
    /// </summary>
    private void FilterToolbarItem_Clicked(object sender, EventArgs e)
    {
        var openShiftViewModel = (OpenShiftViewModel)this.BindingContext;

        // Options come from AllShifts rather than the filtered list, with duplicates removed; a
        // null facility appears as Unknown.
        var facilityPicker = new StringPickerField()
        {
            Title = "Facility",
            IconGlyph = FontAwesomeSolid.building,
            ItemsSource = openShiftViewModel.AllShifts.Select(s => s.Facility ?? "Unknown").Distinct().ToList()
        };
        facilityPicker.SetBinding(StringPickerField.SelectedItemProperty, new Binding("Facility", BindingMode.TwoWay, source: openShiftViewModel));

        // Department has an empty option list, so it can only show the value already bound.
        var departmentPicker = new StringPickerField()
        {
            Title = "Department",
            IconGlyph = FontAwesomeSolid.building,
            ItemsSource = new List<string>(),
        };
        departmentPicker.SetBinding(StringPickerField.SelectedItemProperty, new Binding("Department", BindingMode.TwoWay, source: openShiftViewModel));

        // Empty units are removed before Select, so the Unknown fallback is never reached here;
        // the same holds for position, shift and status.
        var unitPicker = new StringPickerField()
        {
            Title = "Unit",
            IconGlyph = FontAwesomeSolid.building,
            ItemsSource = openShiftViewModel.AllShifts.Where(s => !string.IsNullOrEmpty(s.Unit)).Select(s => s.Unit ?? "Unknown").Distinct().ToList()
        };
        unitPicker.SetBinding(StringPickerField.SelectedItemProperty, new Binding("Unit", BindingMode.TwoWay, source: openShiftViewModel));

        var positionPicker = new StringPickerField()
        {
            Title = "Position",
            IconGlyph = FontAwesomeSolid.building,
            ItemsSource = openShiftViewModel.AllShifts.Where(s => !string.IsNullOrEmpty(s.Position)).Select(s => s.Position ?? "Unknown").Distinct().ToList()
        };
        positionPicker.SetBinding(StringPickerField.SelectedItemProperty, new Binding("Position", BindingMode.TwoWay, source: openShiftViewModel));

        // Dates are formatted with the current culture's short date pattern "d", and that string
        // is what the binding writes into the view model's Date.
        var datePicker = new StringPickerField()
        {
            Title = "Date",
            IconGlyph = "\uF133",
            ItemsSource = openShiftViewModel.AllShifts.Where(s => s.Date != null).Select(s => s.Date!.Value.ToString("d")).Distinct().ToList()
        };
        datePicker.SetBinding(StringPickerField.SelectedItemProperty, new Binding("Date", BindingMode.TwoWay, source: openShiftViewModel));

        var shiftPicker = new StringPickerField()
        {
            Title = "Shift",
            IconGlyph = "\uF133",
            ItemsSource = openShiftViewModel.AllShifts.Where(s => !string.IsNullOrEmpty(s.Shift)).Select(s => s.Shift ?? "Unknown").Distinct().ToList()
        };
        shiftPicker.SetBinding(StringPickerField.SelectedItemProperty, new Binding("Shift", BindingMode.TwoWay, source: openShiftViewModel));

        var statusPicker = new StringPickerField()
        {
            Title = "Status",
            IconGlyph = FontAwesomeSolid.circleInfo,
            ItemsSource = openShiftViewModel.AllShifts.Where(s => !string.IsNullOrEmpty(s.BidStatusStr)).Select(s => s.BidStatusStr ?? "Unknown").Distinct().ToList()
        };
        statusPicker.SetBinding(StringPickerField.SelectedItemProperty, new Binding("Status", BindingMode.TwoWay, source: openShiftViewModel));

        // Two equal columns hold Reset on the left and Filter on the right.
        Grid buttons = new Grid()
        {
            ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition(),
                new ColumnDefinition(),
            },
            ColumnSpacing = 5,
        };

        var resetButton = new Button()
        {
            Text = "Reset",
            BackgroundColor = Colors.Red,
            ImageSource = new FontImageSource() { Glyph = "\uF0E2", FontFamily = "FontAwesomeSolid", Color = Colors.White },
        };
        resetButton.Clicked += ResetButton_Clicked;
        buttons.Add(resetButton, 0, 0);

        var filterButton = new Button() { Text = "Filter", ImageSource = new FontImageSource() { Glyph = "\uF002", FontFamily = "FontAwesomeSolid", Color = Colors.White } };
        filterButton.Clicked += FilterButton_Clicked;
        buttons.Add(filterButton, 1, 0);

        // show popup
        Popup popup = new()
        {
            Content = new VerticalStackLayout()
            {
                Padding = 5,
                WidthRequest = 250,
                Children = {
                    facilityPicker,
                    departmentPicker,
                    unitPicker,
                    positionPicker,
                    datePicker,
                    shiftPicker,
                    statusPicker,
                    buttons
                }
            }
        };
        // The Opened handler stores the popup instance so the button handlers can close it later.
        popup.Opened += Popup_Opened;
        this.ShowPopup(popup);
    }

    private void Popup_Opened(object? sender, PopupOpenedEventArgs e)
    {
        if (sender != null)
        {
            // Only a non-null sender is stored, so filterPopup stays as it was if the event
            // arrives without one.
            this.filterPopup = (Popup)sender;
        }
    }

    /// <summary>
    /// ApplyFilter uses the values the pickers have already written through their bindings.
    /// </summary>
    private void FilterButton_Clicked(object? sender, EventArgs e)
    {
        var openShiftViewModel = (OpenShiftViewModel)this.BindingContext;

        openShiftViewModel.ApplyFilter();

        // close popup
        this.filterPopup?.Close();
        // Cleared so that a later click cannot close a popup that is already gone.
        this.filterPopup = null;
    }

    /// <summary>
    /// Clears the view model's filter and closes the popup the same way FilterButton_Clicked does.
    /// </summary>
    private void ResetButton_Clicked(object? sender, EventArgs e)
    {
        var openShiftViewModel = (OpenShiftViewModel)this.BindingContext;

        openShiftViewModel.ClearFilter();

        // close popup
        this.filterPopup?.Close();
        this.filterPopup = null;
    }
}
