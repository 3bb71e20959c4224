using CommunityToolkit.Maui.Behaviors;
using Maui.BindableProperty.Generator.Core;
using System.Threading;
using System.Threading.Tasks;
using Validation = ObsaLia.Utility.Validation;

namespace ObsaLia.Views.Behaviors;

public partial class PhoneValidationBehavior : TextValidationBehavior
{
    /// <summary>
    /// The generator turns this into the bindable AllowEmpty property.
    /// </summary>
    [AutoBindable]
    private readonly bool? _allowEmpty;

    /// <summary>
    /// Valid for exactly ten digits; blank input passes only when AllowEmpty is true (null behaves
    /// like false).
    /// </summary>
    protected override ValueTask<bool> ValidateAsync(string value, CancellationToken token)
    {
        return ValueTask.FromResult(Validation.ValidatePhoneNumber(value, AllowEmpty == true));
    }
}
