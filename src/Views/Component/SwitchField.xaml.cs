using Maui.BindableProperty.Generator.Core;

namespace ObsaLia.Views.Component;

public partial class SwitchField : ContentView
{
    [AutoBindable]
    public string _title;

    /// <summary>
    /// Nullable to match the models' unset choice; the switch shows null as off.
    /// </summary>
    [AutoBindable(DefaultBindingMode = nameof(BindingMode.TwoWay))]
    public bool? _isToggled;

    public SwitchField()
    {
        InitializeComponent();
    }
}
