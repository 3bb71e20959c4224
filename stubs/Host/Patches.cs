// Stand-in for the phone: its dialogs, its permission prompts and the files it hands the app. MAUI sends alerts, action sheets and prompts to an
// internal alert manager that only a platform answers, and Essentials' Permissions has no seam on plain net10.0;
// Lib.Harmony prefixes on Page.Display* and Permissions.BasePlatformPermission hand both to the running PhoneHost,
// which prints, records and answers them. A file the phone handed (a picked photo) opens from its path.
using System.Reflection;
using HarmonyLib;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace ObsaLia.Host;

/// <summary>A dialog the app showed: Kind is ALERT, ACTIONSHEET or PROMPT; Answer is the button pressed (for a prompt, the text entered; null = cancel).</summary>
public record Alert(string Kind, string? Title, string? Message, IReadOnlyList<string> Buttons, string? Cancel, string? Answer);

static class Patches
{
    static bool applied;

    public static void Apply()
    {
        if (applied) return;
        applied = true;
        var harmony = new Harmony("ObsaLia.Host");
        foreach (var m in typeof(Page).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                     .Where(m => m.Name is "DisplayAlert" or "DisplayAlertAsync" or "DisplayActionSheet" or "DisplayActionSheetAsync" or "DisplayPromptAsync"))
        {
            var prefix = m.ReturnType == typeof(Task<bool>) ? nameof(AlertBool)
                : m.ReturnType == typeof(Task<string>) ? nameof(AlertString)
                : nameof(AlertTask);
            harmony.Patch(m, prefix: new HarmonyMethod(typeof(Patches), prefix));
        }
        var permission = typeof(BasePlatformPermission);
        harmony.Patch(permission.GetMethod(nameof(BasePlatformPermission.CheckStatusAsync)), prefix: new HarmonyMethod(typeof(Patches), nameof(CheckStatus)));
        harmony.Patch(permission.GetMethod(nameof(BasePlatformPermission.RequestAsync)), prefix: new HarmonyMethod(typeof(Patches), nameof(RequestStatus)));
        harmony.Patch(permission.GetMethod(nameof(BasePlatformPermission.ShouldShowRationale)), prefix: new HarmonyMethod(typeof(Patches), nameof(NoRationale)));
        harmony.Patch(permission.GetMethod(nameof(BasePlatformPermission.EnsureDeclared)), prefix: new HarmonyMethod(typeof(Patches), nameof(Declared)));
        harmony.Patch(typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.Instance | BindingFlags.NonPublic), prefix: new HarmonyMethod(typeof(Patches), nameof(OpenRead)));
    }

    static PhoneHost Host => PhoneHost.Current ?? throw new InvalidOperationException("No PhoneHost is running.");

    static string? Answer(Page page, MethodBase method, object?[] args)
    {
        var named = method.GetParameters().Select((p, i) => (p.Name!, args[i])).ToDictionary(x => x.Item1, x => x.Item2);
        string? Arg(string name) => named.TryGetValue(name, out var v) ? v as string : null;
        var alert = method.Name.StartsWith("DisplayActionSheet")
            ? new Alert("ACTIONSHEET", Arg("title"), null, (string[]?)named["buttons"] ?? [], Arg("cancel"), null)
            : method.Name.StartsWith("DisplayPrompt")
                ? new Alert("PROMPT", Arg("title"), Arg("message"), new[] { Arg("accept") ?? "OK" }, Arg("cancel"), Arg("initialValue"))
                : new Alert("ALERT", Arg("title"), Arg("message"), Arg("accept") is { } accept ? new[] { accept } : [], Arg("cancel"), null);
        return Host.ShowDialog(page, alert);
    }

    static bool AlertTask(Page __instance, MethodBase __originalMethod, object?[] __args, ref Task __result)
    {
        Answer(__instance, __originalMethod, __args);
        __result = Task.CompletedTask;
        return false;
    }

    static bool AlertBool(Page __instance, MethodBase __originalMethod, object?[] __args, ref Task<bool> __result)
    {
        var accept = __originalMethod.GetParameters().Select(p => p.Name).ToList().IndexOf("accept");
        var answer = Answer(__instance, __originalMethod, __args);
        __result = Task.FromResult(accept >= 0 && answer is not null && answer == (string?)__args[accept]);
        return false;
    }

    static bool AlertString(Page __instance, MethodBase __originalMethod, object?[] __args, ref Task<string?> __result)
    {
        __result = Task.FromResult(Answer(__instance, __originalMethod, __args));
        return false;
    }

    static bool CheckStatus(BasePlatformPermission __instance, ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(Host.PermissionStatus(__instance.GetType(), false));
        return false;
    }

    static bool RequestStatus(BasePlatformPermission __instance, ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(Host.PermissionStatus(__instance.GetType(), true));
        return false;
    }

    static bool NoRationale(ref bool __result)
    {
        __result = false;
        return false;
    }

    static bool Declared() => false;

    static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
    {
        __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
        return false;
    }
}
