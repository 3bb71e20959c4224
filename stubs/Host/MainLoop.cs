// Stand-in for the phone: its UI thread (one thread running queued work, the dispatcher, dispatcher timers and the
// synchronization context that brings `await` continuations back to it), the platform's named font sizes, and the
// application and window handlers whose MauiContext holds the app's services (as MauiApplication and the activity
// give them on Android). Nothing is drawn: the handlers' platform views are plain objects.
using System.Collections.Concurrent;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace ObsaLia.Host;

/// <summary>The phone's UI thread: work posted to it runs one item at a time, in order, on one thread.</summary>
public sealed class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider, IDisposable
{
    readonly BlockingCollection<(SendOrPostCallback Work, object? State)> queue = new();
    readonly Thread thread;
    readonly Action<Exception> onError;
    int busy;

    public MainLoop(Action<Exception> onError)
    {
        this.onError = onError;
        thread = new Thread(Run) { IsBackground = true, Name = "phone UI thread" };
        thread.Start();
    }

    /// <summary>Time of the last work item run (for "idle" checks).</summary>
    public DateTime LastActivity { get; private set; } = DateTime.UtcNow;
    public bool IsIdle => queue.Count == 0 && busy == 0;
    public bool IsMainThread => Thread.CurrentThread == thread;

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var (work, state) in queue.GetConsumingEnumerable())
        {
            busy = 1;
            try { work(state); }
            catch (Exception e) { onError(e); }
            finally { busy = 0; LastActivity = DateTime.UtcNow; }
        }
    }

    public override void Post(SendOrPostCallback d, object? state)
    {
        try { queue.Add((d, state)); }
        catch (InvalidOperationException) { } // the host was disposed: the phone is off
    }

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsMainThread) d(state);
        else InvokeAsync(() => d(state)).GetAwaiter().GetResult();
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs <paramref name="f"/> on the UI thread and completes with its result.</summary>
    public Task<T> InvokeAsync<T>(Func<T> f)
    {
        if (IsMainThread)
            return Task.FromResult(f());
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ =>
        {
            try { done.SetResult(f()); }
            catch (Exception e) { done.SetException(e); }
        }, null);
        return done.Task;
    }

    public Task InvokeAsync(Action a) => InvokeAsync(() => { a(); return true; });

    /// <summary>Runs an async <paramref name="f"/> on the UI thread (its continuations come back there too).</summary>
    public Task<T> InvokeAsync<T>(Func<Task<T>> f) => InvokeAsync<Task<T>>(f).Unwrap();

    public Task InvokeAsync(Func<Task> f) => InvokeAsync<Task>(f).Unwrap();

    // IDispatcher / IDispatcherProvider
    public bool IsDispatchRequired => !IsMainThread;
    public bool Dispatch(Action action) { Post(_ => action(), null); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }
    public IDispatcherTimer CreateTimer() => new LoopTimer(this);
    public IDispatcher? GetForCurrentThread() => this;

    public void Dispose() => queue.CompleteAdding();

    sealed class LoopTimer(MainLoop loop) : IDispatcherTimer
    {
        Timer? timer;
        public TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(100);
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer is not null;
        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            timer = new Timer(_ => loop.Dispatch(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, period);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

/// <summary>Android's named font sizes (sp), for FontSize="Medium" and Device.GetNamedSize.</summary>
sealed class PhoneFontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Body => 16,
        NamedSize.Caption => 12,
        NamedSize.Header => 96,
        NamedSize.Subtitle => 16,
        NamedSize.Title => 24,
        _ => 14,
    };
}

/// <summary>The application's handler (MauiApplication's part): carries the MauiContext with the app's services.</summary>
sealed class PhoneApplicationHandler() : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, PhoneApplicationHandler>())
{
    protected override object CreatePlatformElement() => new();
}

/// <summary>The window's handler (the activity's part): lets Shell find the MauiContext and create pages through DI.</summary>
sealed class PhoneWindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, PhoneWindowHandler>())
{
    protected override object CreatePlatformElement() => new();
}
