using CommunityToolkit.Maui.Behaviors;
using System.Threading;
using System.Threading.Tasks;
using Validation = ObsaLia.Utility.Validation;

namespace ObsaLia.Views.Behaviors;

public class RoutingNumberValidationBehavior : TextValidationBehavior
{
    /// <summary>
    /// Valid for a nine-digit routing number whose checksum passes.
    /// </summary>
    protected override ValueTask<bool> ValidateAsync(string value, CancellationToken token)
    {
        return ValueTask.FromResult(Validation.ValidateRoutingNumber(value));
    }
}
