using ObsaLia;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views.Component;

public partial class TextareaField : ContentView
{
    [AutoBindable]
    public string _title;

    [AutoBindable]
    public string _text;

    /// <summary>
    /// DefaultValue is pasted into generated C# source, so the quotes make it a string literal.
    /// </summary>
    [AutoBindable(DefaultValue = "\"\uf036\"")]
    public string _iconGlyph;

    public TextareaField()
	{
		InitializeComponent();
    }
}
