// Stand-in for CommunityToolkit.Maui (not served here): CommunityToolkit.Maui.Alerts.Toast. There is no screen:
// Show only raises the static Toast.Shown event, which the host hooks to print the message.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

public class Toast
{
    /// <summary>Raised by every Show with the toast's text; the stand-in's whole "screen".</summary>
    public static event Action<string>? Shown;

    Toast(string text, ToastDuration duration)
    {
        Text = text;
        Duration = duration;
    }

    public string Text { get; }

    public ToastDuration Duration { get; }

    /// <summary>textSize is accepted for call compatibility and ignored.</summary>
    public static Toast Make(string text, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
        new(text, duration);

    public Task Show(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        Shown?.Invoke(Text);
        return Task.CompletedTask;
    }
}
