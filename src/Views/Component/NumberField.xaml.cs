/*
 * A numeric input view with bindable title, value, icon, range, decimal limit and note, whose
 * entry text turns red or green as numeric validation runs on each change, with the surrounding
 * border stroke following that text color.
 */
using CommunityToolkit.Maui.Markup;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views.Component;

public partial class NumberField : ContentView
{
    [AutoBindable] public string _title;
    [AutoBindable] public double? _value;
    /// <summary>
    /// The escaped quotes make the generated default the string "1" rather than a bare number.
    /// </summary>
    [AutoBindable(DefaultValue = "\"1\"")] public string _iconGlyph;
    [AutoBindable] public double? _minimumValue;
    [AutoBindable] public double? _maximumValue;
    [AutoBindable] public int? _maximumDecimalPlaces;
    [AutoBindable] public string _note;

    public NumberField()
    {
        InitializeComponent();

        var numericValidationBehavior = new CommunityToolkit.Maui.Behaviors.NumericValidationBehavior
        {
            InvalidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Red),
            ValidStyle = new CommunityToolkit.Maui.Markup.Style<Entry>(Entry.TextColorProperty, Colors.Green),
            Flags = CommunityToolkit.Maui.Behaviors.ValidationFlags.ValidateOnValueChanged,
        };
        // These bindings are sourced from this view, so later changes to the limits reach the
        // validator.
        numericValidationBehavior.SetBinding(CommunityToolkit.Maui.Behaviors.NumericValidationBehavior.MinimumValueProperty, new Binding(nameof(MinimumValue), source: this));
        numericValidationBehavior.SetBinding(CommunityToolkit.Maui.Behaviors.NumericValidationBehavior.MaximumValueProperty, new Binding(nameof(MaximumValue), source: this));
        numericValidationBehavior.SetBinding(CommunityToolkit.Maui.Behaviors.NumericValidationBehavior.MaximumDecimalPlacesProperty, new Binding(nameof(MaximumDecimalPlaces), source: this));

        // The converter turns the entry's validation-driven text color into a brush, so the border
        // recolors along with the text.
        EntryBorder.SetBinding(Border.StrokeProperty, new Binding(nameof(TextEntry.TextColor), BindingMode.Default, new ValueConverters.ColorToSolidColorBrushConverter(), source: TextEntry));
        TextEntry.Behaviors.Add(numericValidationBehavior);
    }
}
