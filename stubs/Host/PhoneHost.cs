// Stand-in for the phone: what Android's MauiApplication and activity do to start the app (device services,
// UI thread, handlers, MauiProgram.CreateMauiApp, the App, its window and shell), plus its screen and a finger:
// each page shown, alert, toast and popup is printed and recorded, dialogs are answered, and a test can tap,
// type, select and wait. Essentials' defaults are process-wide, so one host runs at a time (the last started).
using System.Collections.Concurrent;
using System.Reflection;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace ObsaLia.Host;

public sealed class PhoneHost : IDisposable
{
    /// <summary>The running host (the one the dialogs, permissions, toasts and popups go to).</summary>
    public static PhoneHost? Current { get; private set; }

    readonly Action<string> print;
    readonly object gate = new();
    Shell? hookedShell;
    Page? lastShown;

    PhoneHost(Action<string>? print)
    {
        this.print = print ?? Console.WriteLine;
        Main = new MainLoop(e => Error(e));
        Device = new PhoneDevice(Print);
    }

    public MainLoop Main { get; }
    public PhoneDevice Device { get; }
    public MauiApp MauiApp { get; private set; } = null!;
    public IServiceProvider Services => MauiApp.Services;
    public Application App { get; private set; } = null!;
    public Window Window { get; private set; } = null!;
    public Shell? Shell => Window?.Page as Shell;
    /// <summary>The page on the screen: the top modal page, else the shell's (or navigation page's) current page.</summary>
    public Page? CurrentPage => Window is null ? null : Shown(Window.Page?.Navigation.ModalStack.LastOrDefault() ?? Window.Page);

    /// <summary>Every line printed, in order.</summary>
    public List<string> Output { get; } = new();
    /// <summary>Pages in the order they were shown.</summary>
    public List<Page> Pages { get; } = new();
    public List<Alert> Alerts { get; } = new();
    /// <summary>Answers for the next dialogs, in order: the button text (alert/action sheet) or the text typed (prompt); null = cancel.</summary>
    public ConcurrentQueue<string?> AlertAnswers { get; } = new();
    public List<string> Toasts { get; } = new();
    public List<Popup> Popups { get; } = new();
    /// <summary>Requests that leave the app (e-mail, SMS, dialer, browser, map, share, settings, permission prompts).</summary>
    public List<DeviceRequest> Requests => Device.Requests;
    /// <summary>Permission statuses by permission type (e.g. typeof(Permissions.Camera), typeof(ObsaLia.Permissions.NotificationPermission)); absent = Granted.</summary>
    public ConcurrentDictionary<Type, PermissionStatus> Permissions { get; } = new();
    /// <summary>Exceptions that escaped to the UI thread (on a phone, a crash).</summary>
    public List<Exception> Errors { get; } = new();
    public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(20);
    DateTime lastPrint = DateTime.UtcNow;

    /// <summary>Starts the app as the phone does. <paramref name="before"/> runs first (seed storage, set permissions, queue answers).</summary>
    public static async Task<PhoneHost> StartAsync(Action<PhoneHost>? before = null, Action<string>? print = null)
    {
        var host = new PhoneHost(print);
        before?.Invoke(host);
        await host.Main.InvokeAsync(host.Boot);
        return host;
    }

    public static PhoneHost Start(Action<PhoneHost>? before = null, Action<string>? print = null) =>
        StartAsync(before, print).GetAwaiter().GetResult();

    void Boot()
    {
        Current = this;
        Device.Install();
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, new object[] { (Func<bool>)(() => Main.IsMainThread), (Action<Action>)(a => Main.Dispatch(a)) });
        DispatcherProvider.SetCurrent(Main);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new PhoneFontSizes());
        Patches.Apply();
        HookToolkit();

        MauiApp = ObsaLia.MauiProgram.CreateMauiApp();
        var context = new MauiContext(MauiApp.Services);
        App = (Application)MauiApp.Services.GetRequiredService<IApplication>();
        IPlatformApplication.Current = new PhoneApplication(MauiApp.Services, App);
        var appHandler = new PhoneApplicationHandler();
        appHandler.SetMauiContext(context);
        appHandler.SetVirtualView(App);

        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(context));
        var windowHandler = new PhoneWindowHandler();
        windowHandler.SetMauiContext(context);
        windowHandler.SetVirtualView(Window);
        Window.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Window.Page)) ShowCurrent(); };
        App.ModalPushed += (_, _) => ShowCurrent();
        App.ModalPopped += (_, _) => ShowCurrent();
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
        ((IWindow)Window).Resumed();
        ShowCurrent();
    }

    /// <summary>Hooks the shell the window shows, makes the current shell item's root page as the phone's shell renderer does, and prints the page now shown.</summary>
    void ShowCurrent()
    {
        if (Shell is { } shell && shell != hookedShell)
        {
            hookedShell = shell;
            shell.Navigated += (s, _) => { if (s == hookedShell) ShowCurrent(); };
            shell.PropertyChanged += (s, e) => { if (s == hookedShell && e.PropertyName == nameof(Shell.CurrentItem)) ShowCurrent(); };
        }
        if (Shell?.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            content.GetOrCreateContent();
        var page = CurrentPage;
        if (page is null || page == lastShown) return;
        lastShown = page;
        lock (gate) Pages.Add(page);
        Print($"PAGE {page.GetType().FullName} \"{page.Title}\"");
    }

    static Page? Shown(Page? page) => page switch
    {
        Shell shell => shell.CurrentPage,
        NavigationPage nav => Shown(nav.CurrentPage),
        FlyoutPage flyout => Shown(flyout.Detail),
        TabbedPage tabs => Shown(tabs.CurrentPage),
        _ => page,
    };

    /// <summary>Shows a dialog: prints it, answers it (queue, then the default button) and records it.</summary>
    internal string? ShowDialog(Page page, Alert alert)
    {
        var fallback = alert.Kind == "PROMPT" ? alert.Answer : alert.Buttons.FirstOrDefault() ?? alert.Cancel;
        var answer = AlertAnswers.TryDequeue(out var queued) ? queued : fallback;
        alert = alert with { Answer = answer };
        lock (gate) Alerts.Add(alert);
        var buttons = string.Join("/", alert.Buttons.Append(alert.Cancel).Where(b => b is not null));
        Print(alert.Kind == "ACTIONSHEET"
            ? $"ACTIONSHEET {alert.Title} [{buttons}] -> {answer ?? "(cancel)"}"
            : $"{alert.Kind} {alert.Title}: {alert.Message} [{buttons}] -> {answer ?? "(cancel)"}");
        return answer;
    }

    internal PermissionStatus PermissionStatus(Type permission, bool request)
    {
        var status = Permissions.TryGetValue(permission, out var s) ? s : Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
        if (request)
            lock (Device.Requests) Device.Requests.Add(new DeviceRequest("Permission", $"{permission.Name} -> {status}", permission));
        if (request) Print($"PERMISSION {permission.Name} requested -> {status}");
        return status;
    }

    static bool toolkitHooked;

    /// <summary>The toolkit stand-in's static events: Toast.Shown, Popup.Showing and Popup.Closed.</summary>
    static void HookToolkit()
    {
        if (toolkitHooked) return;
        toolkitHooked = true;
        Toast.Shown += text =>
        {
            if (Current is not { } host) return;
            lock (host.gate) host.Toasts.Add(text);
            host.Print($"TOAST {text}");
        };
        Popup.Showing += popup =>
        {
            if (Current is not { } host) return;
            lock (host.gate) host.Popups.Add(popup);
            var texts = Descendants(popup).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t));
            host.Print($"POPUP {popup.GetType().Name} {string.Join(" | ", texts)}".TrimEnd());
        };
        Popup.Closed += (popup, result) => Current?.Print($"POPUP closed {popup.GetType().Name}{(result is null ? "" : $" -> {result}")}");
    }

    public void Print(string line)
    {
        lock (gate)
        {
            Output.Add(line);
            lastPrint = DateTime.UtcNow;
        }
        print(line);
    }

    void Error(Exception e)
    {
        lock (gate) Errors.Add(e);
        Print($"ERROR {e.GetType().Name}: {e.Message}");
    }

    // ---- a finger and eyes for tests ----

    /// <summary>Runs code on the phone's UI thread.</summary>
    public Task<T> Run<T>(Func<T> f) => Main.InvokeAsync(f);
    public Task Run(Action a) => Main.InvokeAsync(a);
    public Task Run(Func<Task> f) => Main.InvokeAsync(f);
    public Task<T> Run<T>(Func<Task<T>> f) => Main.InvokeAsync(f);

    /// <summary>Polls <paramref name="condition"/> on the UI thread until it gives a non-null, non-false value.</summary>
    public async Task<T> WaitFor<T>(Func<T?> condition, TimeSpan? timeout = null, string? what = null)
    {
        var end = DateTime.UtcNow + (timeout ?? DefaultTimeout);
        Exception? last = null;
        while (true)
        {
            try
            {
                var value = await Main.InvokeAsync(condition);
                if (value is not null && value is not false) return value;
            }
            catch (Exception e) { last = e; }
            if (DateTime.UtcNow > end)
                throw new TimeoutException($"Timed out waiting for {what ?? "the condition"}; page: {CurrentPage?.GetType().Name}; last output: {string.Join(" || ", Output.TakeLast(5))}", last);
            await Task.Delay(50);
        }
    }

    /// <summary>Waits until a page of type <typeparamref name="TPage"/> is on the screen.</summary>
    public Task<TPage> WaitForPage<TPage>(TimeSpan? timeout = null) where TPage : Page =>
        WaitFor(() => CurrentPage as TPage, timeout, typeof(TPage).Name);

    /// <summary>Waits until the UI thread has had nothing to do and nothing was printed for <paramref name="quiet"/>;
    /// with <paramref name="shownOnly"/>, until only nothing was printed (an animation may keep the UI thread busy).</summary>
    public async Task Idle(TimeSpan quiet, TimeSpan? timeout = null, bool shownOnly = false)
    {
        var end = DateTime.UtcNow + (timeout ?? DefaultTimeout);
        while (DateTime.UtcNow < end)
        {
            var since = DateTime.UtcNow - (!shownOnly && Main.LastActivity > lastPrint ? Main.LastActivity : lastPrint);
            if ((shownOnly || Main.IsIdle) && since >= quiet) return;
            await Task.Delay(50);
        }
    }

    /// <summary>The first element of type T under <paramref name="root"/> (default: the current page, its toolbar items and open popups).</summary>
    public T? Find<T>(Func<T, bool>? where = null, Element? root = null) where T : class =>
        Main.InvokeAsync(() => Descendants(root ?? CurrentPage).OfType<T>().FirstOrDefault(e => where?.Invoke(e) ?? true)).GetAwaiter().GetResult();

    /// <summary>An element and everything inside it (visual and logical children, a page's toolbar items).</summary>
    public static IEnumerable<Element> Descendants(Element? root)
    {
        if (root is null) yield break;
        var seen = new HashSet<Element>();
        var stack = new Stack<Element>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var e = stack.Pop();
            if (!seen.Add(e)) continue;
            yield return e;
            var children = ((IElementController)e).LogicalChildren.AsEnumerable()
                .Concat(((IVisualTreeElement)e).GetVisualChildren().OfType<Element>());
            if (e is Page page) children = children.Concat(page.ToolbarItems);
            foreach (var child in children.Reverse())
                stack.Push(child);
        }
    }

    /// <summary>Taps an element as a finger would: a button or image button, a toolbar/menu/swipe item, a check box, switch or radio button, or a view with a TapGestureRecognizer.</summary>
    public Task Tap(Element element) => Run(() =>
    {
        if (element is VisualElement { IsEnabled: false } or MenuItem { IsEnabled: false })
            throw new InvalidOperationException($"{element.GetType().Name} is disabled.");
        switch (element)
        {
            case Button b: b.SendClicked(); break;
            case ImageButton ib: ((IButtonController)ib).SendClicked(); break;
            case MenuItem item: ((IMenuItemController)item).Activate(); break;
            case CheckBox c: c.IsChecked = !c.IsChecked; break;
            case Switch s: s.IsToggled = !s.IsToggled; break;
            case RadioButton r: r.IsChecked = true; break;
            case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps:
                foreach (var tap in taps)
                {
                    var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
                    send.Invoke(tap, send.GetParameters().Length == 1 ? new object?[] { v } : new object?[] { v, null });
                }
                break;
            default: throw new ArgumentException($"Nothing to tap on {element.GetType().Name}.");
        }
    });

    /// <summary>Types text into an Entry, Editor or SearchBar (sets Text, as the keyboard does).</summary>
    public Task Enter(InputView input, string text) => Run(() => { input.Text = text; });

    /// <summary>Selects an item in a CollectionView, ListView or Picker.</summary>
    public Task Select(Element list, object? item) => Run(() =>
    {
        switch (list)
        {
            case SelectableItemsView cv: cv.SelectedItem = item; break;
            case ListView lv: lv.SelectedItem = item; break;
            case Picker p: p.SelectedItem = item; break;
            default: throw new ArgumentException($"Nothing to select in {list.GetType().Name}.");
        }
    });

    /// <summary>Navigates the shell as a link or notification would.</summary>
    public Task GoTo(string route, IDictionary<string, object>? parameters = null) =>
        Run(() => parameters is null ? Shell!.GoToAsync(route) : Shell!.GoToAsync(route, parameters));

    public void Dispose()
    {
        if (Current == this) Current = null;
        Main.Dispose();
        try { Directory.Delete(Device.Folder, true); } catch (IOException) { }
    }
}

/// <summary>What Android's MauiApplication is to the app: its services and its application.</summary>
sealed record PhoneApplication(IServiceProvider Services, IApplication Application) : IPlatformApplication;
