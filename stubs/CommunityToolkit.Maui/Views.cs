// Stand-in for CommunityToolkit.Maui (not served here): CommunityToolkit.Maui.Views.Popup and the ShowPopup
// extension. Nothing is drawn: the popup is attached to the page as a logical child while open (so it and its
// Content inherit the page's BindingContext) and the static Showing/Closed events let the host see it.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Views;

public class Popup : Element
{
    public static readonly BindableProperty ContentProperty =
        BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup), propertyChanged: OnContentChanged);

    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
        BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    /// <summary>Raised for every popup shown with ShowPopup, after it is attached to the page and before Opened.</summary>
    public static event Action<Popup>? Showing;

    /// <summary>Raised once per shown popup when it is closed, with the result passed to Close.</summary>
    public static event Action<Popup, object?>? Closed;

    Page? page;

    public View? Content
    {
        get => (View?)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    public event EventHandler<PopupOpenedEventArgs>? Opened;

    /// <summary>Closes the popup and detaches it from its page; does nothing if it is not open.</summary>
    public void Close(object? result = null)
    {
        if (page is null)
            return;
        var owner = page;
        page = null;
        owner.RemoveLogicalChild(this);
        Closed?.Invoke(this, result);
    }

    internal void Open(Page owner)
    {
        if (page is not null)
            throw new InvalidOperationException("The popup is already open.");
        page = owner;
        owner.AddLogicalChild(this);
        Showing?.Invoke(this);
        Opened?.Invoke(this, new PopupOpenedEventArgs());
    }

    static void OnContentChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        var popup = (Popup)bindable;
        if (oldValue is View oldView)
            popup.RemoveLogicalChild(oldView);
        if (newValue is View newView)
            popup.AddLogicalChild(newView);
    }
}

public static class PopupExtensions
{
    public static void ShowPopup(this Page page, Popup popup) => popup.Open(page);
}
