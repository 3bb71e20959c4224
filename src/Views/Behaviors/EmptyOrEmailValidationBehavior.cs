/*
 * Treats blank or whitespace-only input as valid when AllowEmpty is true; any other input, or a
 * null or false flag, goes through the inherited email validation.
 */
using CommunityToolkit.Maui.Behaviors;
using Maui.BindableProperty.Generator.Core;
using System.Threading;
using System.Threading.Tasks;

namespace ObsaLia.Views.Behaviors;

public partial class EmptyOrEmailValidationBehavior : EmailValidationBehavior
{
    /// <summary>
    /// Backs the generated AllowEmpty bindable property used below.
    /// </summary>
    [AutoBindable]
    private readonly bool? _allowEmpty;

    protected override ValueTask<bool> ValidateAsync(string value, CancellationToken token)
    {
        if (AllowEmpty != null)
            if ((bool)AllowEmpty && string.IsNullOrWhiteSpace(value))
                return ValueTask.FromResult(true);
        return base.ValidateAsync(value, token);
    }
}
