// Stand-in for CommunityToolkit.Maui (not served here): CommunityToolkit.Maui.Alerts.Toast. There is no screen:
// Show only raises the static Toast.Shown event, which the host hooks to print the message.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

public class Toast
{
    /// <summary>Raised by every Show with the toast's text; the stand-in's whole "screen".</summary>
    public static event Action<string>? Shown;

    Toast(string text) => Text = text;

    public string Text { get; }

    /// <summary>duration and textSize are accepted for call compatibility; there is no screen to time or size.</summary>
    public static Toast Make(string text, ToastDuration duration = ToastDuration.Short, double textSize = 14) =>
        new(text);

    public Task Show(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        Shown?.Invoke(Text);
        return Task.CompletedTask;
    }
}
