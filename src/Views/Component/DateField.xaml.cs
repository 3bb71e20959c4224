/*
 * A reusable view exposing a title, nullable date, icon glyph and note as bindable properties
 * generated from the attributed fields.
 */
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views.Component;

public partial class DateField : ContentView
{
    [AutoBindable]
    public string _title;

    [AutoBindable]
    public DateTime? _date;

    /// <summary>
    /// The default is written as quoted source text, so the generated property receives it as a
    /// string literal.
    /// </summary>
    [AutoBindable(DefaultValue = "\"\uF073\"")]
    public string _iconGlyph;

    [AutoBindable]
    public string _note;

    public DateField()
    {
        InitializeComponent();
    }
}
