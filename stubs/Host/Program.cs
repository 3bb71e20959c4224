// Stand-in for the phone: `dotnet run --project stubs/Host [-- --answer TEXT ... --quiet SECONDS]` starts the app
// as Android would, prints each page, dialog, toast and popup it shows, and exits once the app has shown nothing
// new for a moment (default 3 s), even while an animation turns. Each --answer answers the next dialog (button text
// or prompt text).
using ObsaLia.Host;

var answers = new List<string>();
var quiet = 3.0;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--answer") answers.Add(args[i + 1]);
    else if (args[i] == "--quiet") quiet = double.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
}

using var host = await PhoneHost.StartAsync(h => answers.ForEach(a => h.AlertAnswers.Enqueue(a)));
await host.Idle(TimeSpan.FromSeconds(quiet), TimeSpan.FromSeconds(120), shownOnly: true);
Console.WriteLine($"IDLE {host.CurrentPage?.GetType().FullName} ({host.Pages.Count} pages, {host.Alerts.Count} dialogs, {host.Errors.Count} errors)");
return host.Errors.Count == 0 ? 0 : 1;
