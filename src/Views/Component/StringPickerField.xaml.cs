/*
 * A picker control for plain strings, with a title and an icon glyph, whose selected item binds
 * two-way so a page's choice flows back.
 */
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views.Component;

public partial class StringPickerField : ContentView
{
    [AutoBindable]
    public string _title;

    [AutoBindable(DefaultValue = "\"\uf0ca\"")]
    public string _iconGlyph;

    [AutoBindable]
    public IList<string> _itemsSource;

    [AutoBindable(DefaultBindingMode = nameof(BindingMode.TwoWay))]
    public string _selectedItem;

    public StringPickerField()
    {
        InitializeComponent();
    }
}
