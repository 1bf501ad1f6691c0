// Stand-in for the Windows platform that MAUI runs DraveTra on. There is no platform (and no
// handlers) on plain net10.0, so this host starts the app's MauiProgram and App headlessly, runs a
// UI queue, opens the windows, delivers DisplayAlert & co. and keeps track of focus.
// What MAUI 10 needs headless is written up in shared/survey/mauihost.md.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace MauiHost;

// The UI thread: a queue that Pump() runs on the thread that drives the host.
public sealed class UiDispatcher : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly List<DateTime> running = new();      // start times of async void handlers still running
    public Thread Thread = Thread.CurrentThread;
    public bool IsDispatchRequired => Thread.CurrentThread != Thread;
    public bool Dispatch(Action a) { queue.Add(a); return true; }
    public bool DispatchDelayed(TimeSpan d, Action a) { Task.Delay(d).ContinueWith(_ => queue.Add(a)); return true; }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);
    public IDispatcher GetForCurrentThread() => this;
    public override void Post(SendOrPostCallback d, object s) => queue.Add(() => d(s));
    public override SynchronizationContext CreateCopy() => this;
    public override void OperationStarted() { lock (running) running.Add(DateTime.UtcNow); }
    public override void OperationCompleted() { lock (running) if (running.Count > 0) running.RemoveAt(running.Count - 1); queue.Add(() => { }); }

    // Runs queued work until `until`; stops earlier (unless `fixedTime`) once the queue is quiet and no
    // async void handler younger than `patience` is running, or `blocked()` (a dialog waits for input).
    public void Pump(DateTime until, bool fixedTime, TimeSpan patience, Func<bool> blocked, Action<Action> run)
    {
        var quiet = DateTime.UtcNow.AddMilliseconds(100);
        while (true)
        {
            var now = DateTime.UtcNow;
            bool busy;
            lock (running) busy = running.Any(t => now - t < patience) && !blocked();
            if (now >= until || !fixedTime && !busy && now >= quiet) return;
            var wait = (fixedTime || busy ? until : quiet) - now;
            if (queue.TryTake(out var a, wait > TimeSpan.FromMilliseconds(500) ? TimeSpan.FromMilliseconds(500) : wait))
            {
                run(a);
                quiet = DateTime.UtcNow.AddMilliseconds(100);
            }
        }
    }
}

sealed class UiTimer(UiDispatcher d) : IDispatcherTimer
{
    Timer timer;
    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => timer != null;
    public event EventHandler Tick;
    public void Start()
    {
        Stop();
        var i = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
        Timer t = null;
        t = timer = new Timer(_ => d.Dispatch(() => { if (timer != t) return; if (!IsRepeating) Stop(); Tick?.Invoke(this, EventArgs.Empty); }),
            null, i, IsRepeating ? i : Timeout.InfiniteTimeSpan);
    }
    public void Stop() { timer?.Dispose(); timer = null; }
}

// The app's services, plus the host's Essentials where the app registers none.
sealed class HostServices(IServiceProvider inner, Dictionary<Type, object> extra) : IServiceProvider, IKeyedServiceProvider
{
    public object GetService(Type t) => inner.GetService(t) ?? extra.GetValueOrDefault(t);
    public object GetKeyedService(Type t, object key) => ((IKeyedServiceProvider)inner).GetKeyedService(t, key);
    public object GetRequiredKeyedService(Type t, object key) => ((IKeyedServiceProvider)inner).GetRequiredKeyedService(t, key);
}

// The Application's handler: only its commands (new windows, closing, quitting) are platform work.
sealed class AppHandler(Host host) : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, AppHandler>(),
    new CommandMapper<IApplication, AppHandler>
    {
        ["OpenWindow"] = (h, app, arg) => h.host.OpenWindow(((OpenWindowRequest)arg).State),
        ["CloseWindow"] = (h, app, arg) => h.host.CloseWindow((Window)arg),
        ["Terminate"] = (h, app, arg) => h.host.Quit(),
    })
{
    readonly Host host = host;
    protected override object CreatePlatformElement() => new();
}

// XAML FontSize="Micro|Small|Medium|Large|..." asks the platform for sizes (WinUI's values).
#pragma warning disable CS0612, CS0618
sealed class NamedSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 15.667, NamedSize.Small or NamedSize.Caption => 12, NamedSize.Medium => 22.667,
        NamedSize.Large => 32, NamedSize.Header => 46, NamedSize.Title => 24, NamedSize.Subtitle => 20, _ => 14,
    };
}

// Takes the place of the window's (internal) alert manager: every DisplayAlert/ActionSheet/Prompt comes here.
public class AlertProxy : DispatchProxy
{
    protected override object Invoke(MethodInfo m, object[] a)
    {
        if (a?.Length == 2 && a[0] is Page p && a[1] is not bool) Host.Current.OnDialog(p, a[1]);
        return null;
    }
}

public partial class Host
{
    public static Host Current;
    static readonly UiDispatcher ui = new();
    static readonly Type alertManagerType = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManager");
    static readonly PropertyInfo alertManager = typeof(Window).GetProperty("AlertManager", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo pendingActions = typeof(Page).GetField("_pendingActions", BindingFlags.NonPublic | BindingFlags.Instance);

    public string DataDir = Environment.GetEnvironmentVariable("MAUIHOST_DATA") ?? Path.GetFullPath(".mauihost");
    public TimeSpan Patience = TimeSpan.FromSeconds(double.Parse(Environment.GetEnvironmentVariable("MAUIHOST_PATIENCE") ?? "10", CultureInfo.InvariantCulture));
    public Application App;
    public IMauiContext Context;
    public bool Quitting;
    public readonly List<object> Dialogs = new();                 // open Alert/ActionSheet/PromptArguments
    public readonly Queue<string> Answers = new(), Files = new(), Scripts = new();
    readonly System.Text.StringBuilder output = new();
    VisualElement focused;

    public void Start() => Start(DraveTra.MauiProgram.CreateMauiApp);

    public void Start(Func<MauiApp> createMauiApp)
    {
        Current = this;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture =
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("es-MX");
        ui.Thread = Thread.CurrentThread;
        DispatcherProvider.SetCurrent(ui);
        SynchronizationContext.SetSynchronizationContext(ui);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedSizes());
        var mauiApp = createMauiApp();
        var services = new HostServices(mauiApp.Services, Essentials.Create(this));
        foreach (var s in mauiApp.Services.GetServices<IMauiInitializeService>()) s.Initialize(services);
        Context = new MauiContext(services);
        App = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        var handler = new AppHandler(this);
        handler.SetMauiContext(Context);
        App.Handler = handler;
        OpenWindow(null);
        Pump(false, Patience);
    }

    internal Window OpenWindow(IPersistedState state)
    {
        var w = (Window)((IApplication)App).CreateWindow(new ActivationState(Context, state ?? new PersistedState()));
        alertManager.SetValue(w, DispatchProxy.Create(alertManagerType, typeof(AlertProxy)));
        w.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Window.Page)) Hook(w.Page); };
        w.ModalPushing += (s, e) => Hook(e.Modal);
        w.DescendantAdded += (s, e) => Hook(e.Element);
        Hook(w.Page);
        ((IWindow)w).FrameChanged(new Rect(0, 0, 1280, 800));
        ((IWindow)w).Created();
        ((IWindow)w).Activated();
        return w;
    }

    internal void CloseWindow(Window w)
    {
        if (!App.Windows.Contains(w)) return;
        Print($"CLOSE window \"{w.Title}\"");
        ((IWindow)w).Destroying();
        if (App.Windows.Count == 0) Quit();
    }

    internal void Quit() { if (!Quitting) Print("QUIT"); Quitting = true; }

    // Focus and WebView need a listener on each element (Focus() does nothing otherwise).
    void Hook(Element root)
    {
        if (root == null) return;
        foreach (var e in ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<Element>())
        {
            if (e is VisualElement ve) { ve.FocusChangeRequested -= OnFocusRequest; ve.FocusChangeRequested += OnFocusRequest; }
            if (e is WebView wv)
            {
                var c = (IWebViewController)wv;
                c.EvaluateJavaScriptRequested -= OnScript; c.EvaluateJavaScriptRequested += OnScript;
                wv.PropertyChanged -= OnWebSource; wv.PropertyChanged += OnWebSource;
            }
        }
    }

    void OnFocusRequest(object s, VisualElement.FocusRequestArgs a)
    {
        if (a.Focus) SetFocus((VisualElement)s); else if (s == focused) SetFocus(null);
        a.Result = true;
    }

    public void SetFocus(VisualElement v)
    {
        if (v == focused) return;
        var old = focused;
        focused = v;
        if (old != null) ((IView)old).IsFocused = false;
        if (v != null) ((IView)v).IsFocused = true;
    }

    Task<string> OnScript(string script)
    {
        var r = Scripts.Count > 0 ? Scripts.Dequeue() : null;
        Print($"JS {script} => {r ?? "null"}");
        return Task.FromResult(r);
    }

    void OnWebSource(object s, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(WebView.Source)) return;
        var wv = (WebView)s;
        var url = (wv.Source as UrlWebViewSource)?.Url ?? "about:html";
        Print($"WEBVIEW loads {url}");
        ((IWebViewController)wv).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, wv.Source, url, WebNavigationResult.Success));
    }

    internal void OnDialog(Page p, object args)
    {
        switch (args)
        {
            case AlertArguments a: Print($"ALERT {a.Title}: {a.Message} [{(a.Accept == null ? "" : a.Accept + "/")}{a.Cancel}]"); break;
            case ActionSheetArguments a: Print($"ACTIONS {a.Title}: [{string.Join("|", a.Buttons ?? [])}] {a.Destruction}/{a.Cancel}"); break;
            case PromptArguments a: Print($"PROMPT {a.Title}: {a.Message} ({a.InitialValue})"); break;
        }
        if (args is AlertArguments { Accept: null } plain) { ui.Dispatch(() => plain.SetResult(false)); return; }   // acknowledged
        Dialogs.Add(args);
        if (Answers.Count > 0) Answer(Answers.Dequeue());
    }

    // answer TEXT / cancel (text null): yes = the Accept label, "ok" or "yes"; a button's label; a prompt's text.
    public void Answer(string text)
    {
        if (Dialogs.Count == 0) { Answers.Enqueue(text); return; }
        var d = Dialogs[0];
        Dialogs.RemoveAt(0);
        ui.Dispatch(() =>
        {
            if (d is AlertArguments a) a.SetResult(text != null && (text.Equals(a.Accept, StringComparison.OrdinalIgnoreCase) || text is "ok" or "yes"));
            if (d is ActionSheetArguments s) s.SetResult(text ?? s.Cancel);
            if (d is PromptArguments p) p.SetResult(text);
        });
    }

    // Runs the UI queue (see UiDispatcher.Pump); before and after each item, delivers alerts waiting on pages.
    public void Pump(bool fixedTime, TimeSpan time)
    {
        ui.Thread = Thread.CurrentThread;
        Flush();
        ui.Pump(DateTime.UtcNow + (fixedTime ? time : TimeSpan.FromTicks(time.Ticks * 3)), fixedTime, time, () => Dialogs.Count > 0 || Quitting, a =>
        {
            try { a(); }
            catch (Exception ex) { Error("UNHANDLED", ex); }
            Flush();
        });
    }

    void Flush()
    {
        foreach (var p in App.Windows.SelectMany(w => Pages(w.Page).Concat(w.Navigation.ModalStack.SelectMany(Pages))).ToList())
        {
            var pending = (List<Action>)pendingActions.GetValue(p);
            if (pending?.Count > 0) { var run = pending.ToList(); pending.Clear(); run.ForEach(r => r()); }
        }
    }

    static IEnumerable<Page> Pages(Page p) => p == null ? [] :
        [p, .. ((IElementController)p).LogicalChildren.OfType<Page>().SelectMany(Pages)];

    void Error(string what, Exception ex)
    {
        while (ex is TargetInvocationException or AggregateException && ex.InnerException != null) ex = ex.InnerException;
        Print($"{what} {ex.GetType().Name}: {ex.Message}");
        Console.Error.WriteLine(ex);
    }

    public void Print(string line) => output.AppendLine(line);
}
