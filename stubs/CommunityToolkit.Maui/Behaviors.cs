// Stand-in for CommunityToolkit.Maui (not served here): CommunityToolkit.Maui.Behaviors validation behaviors.
// Attached to an InputView (Entry, Editor) they validate its Text, set IsValid and switch the view's Style to
// ValidStyle/InvalidStyle.
using System.Globalization;
using System.Text.RegularExpressions;

namespace CommunityToolkit.Maui.Behaviors;

/// <summary>
/// Only attaching and text changes can trigger validation here; the toolkit also has focus and
/// unfocus flags, which this stub lacks.
/// </summary>
[Flags]
public enum ValidationFlags
{
    None = 0,
    ValidateOnAttaching = 1,
    ValidateOnValueChanged = 2,
}

public abstract class ValidationBehavior<T> : Behavior<VisualElement>
{
    public static readonly BindableProperty IsValidProperty =
        BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ValidationBehavior<T>), false);

    public static readonly BindableProperty ValidStyleProperty =
        BindableProperty.Create(nameof(ValidStyle), typeof(Style), typeof(ValidationBehavior<T>));

    public static readonly BindableProperty InvalidStyleProperty =
        BindableProperty.Create(nameof(InvalidStyle), typeof(Style), typeof(ValidationBehavior<T>));

    /// <summary>
    /// The stub's default is ValidateOnValueChanged, so text is checked on every edit; the
    /// toolkit's default instead validates when focus leaves the view and forces the valid state
    /// while it is focused.
    /// </summary>
    public static readonly BindableProperty FlagsProperty =
        BindableProperty.Create(nameof(Flags), typeof(ValidationFlags), typeof(ValidationBehavior<T>),
            ValidationFlags.ValidateOnValueChanged);

    VisualElement? view;
    Style? originalStyle;
    CancellationTokenSource? pending;
    bool validated;

    public bool IsValid
    {
        get => (bool)GetValue(IsValidProperty);
        set => SetValue(IsValidProperty, value);
    }

    public Style? ValidStyle
    {
        get => (Style?)GetValue(ValidStyleProperty);
        set => SetValue(ValidStyleProperty, value);
    }

    public Style? InvalidStyle
    {
        get => (Style?)GetValue(InvalidStyleProperty);
        set => SetValue(InvalidStyleProperty, value);
    }

    public ValidationFlags Flags
    {
        get => (ValidationFlags)GetValue(FlagsProperty);
        set => SetValue(FlagsProperty, value);
    }

    /// <summary>The check itself; the base accepts everything.</summary>
    protected virtual ValueTask<bool> ValidateAsync(T? value, CancellationToken token) => ValueTask.FromResult(true);

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        view = bindable;
        originalStyle = bindable.Style;
        bindable.PropertyChanged += OnViewPropertyChanged;
        if (Flags.HasFlag(ValidationFlags.ValidateOnAttaching))
            Revalidate();
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        bindable.PropertyChanged -= OnViewPropertyChanged;
        pending?.Cancel();
        pending = null;
        view = null;
        validated = false;
        base.OnDetachingFrom(bindable);
    }

    /// <summary>Once a verdict is shown, re-runs validation when a setting (e.g. a length or value limit) changes.</summary>
    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (validated && view is not null && propertyName is not (nameof(IsValid) or nameof(BindingContext)))
            Revalidate();
    }

    void OnViewPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == InputView.TextProperty.PropertyName && Flags.HasFlag(ValidationFlags.ValidateOnValueChanged))
            Revalidate();
    }

    async void Revalidate()
    {
        if (view is null)
            return;
        pending?.Cancel();
        var cts = pending = new CancellationTokenSource();
        // Only an InputView's Text is read, unlike the toolkit, which reads whichever property
        // ValuePropertyName names; any other view validates the default value, which is null for
        // string.
        object? raw = view is InputView input ? input.Text : null;
        if (raw is null && typeof(T) == typeof(string))
            raw = string.Empty;
        var value = raw is T typed ? typed : default;
        bool valid;
        try
        {
            valid = await ValidateAsync(value, cts.Token);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        if (cts.IsCancellationRequested || view is null)
            return;
        validated = true;
        IsValid = valid;
        view.Style = (valid ? ValidStyle : InvalidStyle) ?? originalStyle;
    }
}

/// <summary>Valid when the text length is within MinimumLength..MaximumLength (null text counts as empty).</summary>
public class TextValidationBehavior : ValidationBehavior<string>
{
    public static readonly BindableProperty MinimumLengthProperty =
        BindableProperty.Create(nameof(MinimumLength), typeof(int), typeof(TextValidationBehavior), 0);

    public static readonly BindableProperty MaximumLengthProperty =
        BindableProperty.Create(nameof(MaximumLength), typeof(int), typeof(TextValidationBehavior), int.MaxValue);

    public int MinimumLength
    {
        get => (int)GetValue(MinimumLengthProperty);
        set => SetValue(MinimumLengthProperty, value);
    }

    public int MaximumLength
    {
        get => (int)GetValue(MaximumLengthProperty);
        set => SetValue(MaximumLengthProperty, value);
    }

    // The app overrides this with a non-nullable string parameter; null text arrives as "".
#pragma warning disable CS8765
    protected override ValueTask<bool> ValidateAsync(string value, CancellationToken token)
#pragma warning restore CS8765
    {
        var length = value?.Length ?? 0;
        return ValueTask.FromResult(length >= MinimumLength && length <= MaximumLength);
    }
}

/// <summary>A length check plus a plain name@domain.tld e-mail shape check.</summary>
public class EmailValidationBehavior : TextValidationBehavior
{
    static readonly Regex EmailShape = new(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.CultureInvariant);

    protected override async ValueTask<bool> ValidateAsync(string value, CancellationToken token) =>
        await base.ValidateAsync(value, token) && value is not null && EmailShape.IsMatch(value);
}

/// <summary>Valid when the text parses as a number within MinimumValue..MaximumValue with at most MaximumDecimalPlaces decimals.</summary>
public class NumericValidationBehavior : ValidationBehavior<string>
{
    public static readonly BindableProperty MinimumValueProperty =
        BindableProperty.Create(nameof(MinimumValue), typeof(double), typeof(NumericValidationBehavior), double.NegativeInfinity);

    public static readonly BindableProperty MaximumValueProperty =
        BindableProperty.Create(nameof(MaximumValue), typeof(double), typeof(NumericValidationBehavior), double.PositiveInfinity);

    public static readonly BindableProperty MaximumDecimalPlacesProperty =
        BindableProperty.Create(nameof(MaximumDecimalPlaces), typeof(int), typeof(NumericValidationBehavior), int.MaxValue);

    public double MinimumValue
    {
        get => (double)GetValue(MinimumValueProperty);
        set => SetValue(MinimumValueProperty, value);
    }

    public double MaximumValue
    {
        get => (double)GetValue(MaximumValueProperty);
        set => SetValue(MaximumValueProperty, value);
    }

    public int MaximumDecimalPlaces
    {
        get => (int)GetValue(MaximumDecimalPlacesProperty);
        set => SetValue(MaximumDecimalPlacesProperty, value);
    }

    protected override ValueTask<bool> ValidateAsync(string? value, CancellationToken token)
    {
        var culture = CultureInfo.CurrentCulture;
        if (string.IsNullOrWhiteSpace(value)
            || !double.TryParse(value, NumberStyles.Number, culture, out var number)
            || number < MinimumValue || number > MaximumValue)
            return ValueTask.FromResult(false);
        var text = value.Trim();
        var decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
        var separator = text.IndexOf(decimalSeparator, StringComparison.Ordinal);
        var decimals = separator < 0 ? 0 : text.Length - separator - decimalSeparator.Length;
        return ValueTask.FromResult(decimals <= MaximumDecimalPlaces);
    }
}
