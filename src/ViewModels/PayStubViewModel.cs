/*
 * Exposes a loading flag that starts true, plus a bindable collection of pay stubs.
 */
using System.ComponentModel;
using ObsaLia.Models;
using ObsaLia.Services;
using ObsaLia.Utility;

namespace ObsaLia.ViewModels;

public partial class PayStubViewModel : BindableObject
{
    [AutoBindable(DefaultValue = "true")] private readonly bool _isLoading;
    public ObservableRangeCollection<PayStub> PayStubs { get; } = new();
}
