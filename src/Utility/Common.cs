using CommunityToolkit.Maui.Views;

namespace ObsaLia.Utility;

public static class Common
{
    /// <summary>
    /// Milliseconds to wait after closing a popup before showing an alert.
    /// </summary>
    public const int PopupCloseDelay = 250;

    public static readonly IList<string> StateAbbreviations = new List<string>
    {
        "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "DC", "FL", "GA", "HI", "ID", "IL", "IN", "IA", "KS",
        "KY", "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC",
        "ND", "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA", "WV", "WI", "WY",
    };

    private const string DefaultRoute = "//HomeGroup";
    public const string LoginRoute = "LoginPage";
    private static (string uri, IDictionary<string, object> parameters)? nextRoute;

    public static Popup GetLoadingPopup(string text = "Loading...", bool dismissable = false) => new()
    {
        CanBeDismissedByTappingOutsideOfPopup = dismissable,
        Content = new VerticalStackLayout
        {
            Padding = 5,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                new ActivityIndicator() { IsRunning = true, HorizontalOptions = LayoutOptions.Center },
                new Label() { Text = text, HorizontalOptions = LayoutOptions.Center },
            }
        }
    };

    /// <summary>
    /// Midnight of the latest <paramref name="startOfWeek"/> on or before <paramref name="date"/>.
    /// </summary>
    public static DateTime GetStartOfWeek(DateTime date, DayOfWeek startOfWeek)
    {
        int diff = (7 + (date.DayOfWeek - startOfWeek)) % 7;
        return date.Date.AddDays(-diff);
    }

    /// <summary>
    /// Splits "a#b&amp;c#d" into records by <paramref name="recordSeparator"/> and fields by
    /// <paramref name="fieldSeparator"/>; a null or empty string gives no records.
    /// </summary>
    public static IEnumerable<List<string>> GetPartsListsFromChoicesString(string? choices, char recordSeparator, char fieldSeparator)
    {
        if (string.IsNullOrEmpty(choices))
        {
            return Enumerable.Empty<List<string>>();
        }
        return choices.Split(recordSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Select(record => record.Split(fieldSeparator).ToList());
    }

    public static (ImageSource light, ImageSource dark) GetFontImageSources(string glyph, ResourceDictionary resources)
    {
        ImageSource Make(Color color) => new FontImageSource { Glyph = glyph, FontFamily = "FontAwesomeSolid", Color = color };
        Color Find(string key, Color fallback) => resources.TryGetValue(key, out var value) && value is Color color ? color : fallback;
        return (Make(Find("Black", Colors.Black)), Make(Find("White", Colors.White)));
    }

    /// <summary>
    /// A notification's data names the page in "route"; its other entries are the page's parameters.
    /// A page name (no leading "//") opens above Home.
    /// </summary>
    public static (string uri, IDictionary<string, object> parameters) GetRouteFromNotificationData(Dictionary<string, string> data)
    {
        var parameters = data.Where(kv => kv.Key != "route").ToDictionary(kv => kv.Key, kv => (object)kv.Value);
        var route = data.TryGetValue("route", out var value) && !string.IsNullOrEmpty(value) ? value : DefaultRoute;
        return (route.StartsWith("//") ? route : $"{DefaultRoute}/HomePage/{route}", parameters);
    }

    public static void SetNextRoute((string uri, IDictionary<string, object> parameters) route) => nextRoute = route;

    /// <summary>
    /// The route to open after sign-in, Home when none was set; <paramref name="consume"/> clears it.
    /// </summary>
    public static (string uri, IDictionary<string, object> parameters) GetNextRoute(bool consume)
    {
        var route = nextRoute ?? (DefaultRoute, new Dictionary<string, object>());
        if (consume)
        {
            nextRoute = null;
        }
        return route;
    }

    /// <summary>
    /// Signed in (the shell is past its sign-in item), the page opens at once; otherwise sign-in opens it.
    /// </summary>
    public static async Task HandleNotificationNavigation(Dictionary<string, string> data)
    {
        var route = GetRouteFromNotificationData(data);
        var location = Shell.Current?.CurrentState?.Location?.OriginalString;
        if (Shell.Current is not null && !string.IsNullOrEmpty(location) && !location.Contains(LoginRoute))
        {
            await Shell.Current.GoToAsync(route.uri, route.parameters);
        }
        else
        {
            SetNextRoute(route);
        }
    }
}
