using System.Collections;
using CommunityToolkit.Maui.Markup;
using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views.Component;

public partial class PickerField : ContentView
{
    [AutoBindable]
    public string _title;

    /// <summary>
    /// The default is source text, so the inner quotes make it a string literal.
    /// </summary>
    [AutoBindable(DefaultValue = "\"\uf0ca\"")]
    public string _iconGlyph;

    [AutoBindable]
    public IList _itemsSource;

    [AutoBindable(DefaultBindingMode = nameof(BindingMode.TwoWay))]
    public object _selectedItem;

    public PickerField()
    {
        InitializeComponent();
        // The items are records of different types (AllocationTypeOption, CertificationType,
        // RelationshipType), so each is shown by whichever of Name or Description it has.
        ItemPicker.ItemDisplayBinding = new Binding(".", converter: new FuncConverter<object, string>(GetItemDisplayText));
    }

    private static string GetItemDisplayText(object? item)
    {
        if (item == null)
            return "";
        var type = item.GetType();
        var property = type.GetProperty("Name") ?? type.GetProperty("Description");
        return property?.GetValue(item)?.ToString() ?? item.ToString() ?? "";
    }
}
