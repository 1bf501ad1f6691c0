// Stand-in for the Windows platform that MAUI runs DraveTra on. Plain net10.0 has no platform and no
// handlers, so this host starts the app's MauiProgram and App headlessly, runs the UI queue, opens the
// windows, delivers DisplayAlert & co. and keeps track of focus. Findings: shared/survey/mauihost.md.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace MauiHost;

// The UI thread: a queue run by Host.Pump on the thread that drives the host. Async void handlers
// report here when they start and end, so a command waits for them.
public sealed class UiDispatcher : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    internal readonly BlockingCollection<Action> Queue = new();
    internal readonly List<DateTime> Running = new();
    public Thread Thread = Thread.CurrentThread;
    public bool IsDispatchRequired => Thread.CurrentThread != Thread;
    public bool Dispatch(Action a) { Queue.Add(a); return true; }
    public bool DispatchDelayed(TimeSpan d, Action a) { Task.Delay(d).ContinueWith(_ => Queue.Add(a)); return true; }
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("no dispatcher timers here");
    public IDispatcher GetForCurrentThread() => this;
    public override void Post(SendOrPostCallback d, object s) => Queue.Add(() => d(s));
    public override SynchronizationContext CreateCopy() => this;
    public override void OperationStarted() { lock (Running) Running.Add(DateTime.UtcNow); }
    public override void OperationCompleted() { lock (Running) if (Running.Count > 0) Running.RemoveAt(Running.Count - 1); Queue.Add(() => { }); }
}

// The app's services, plus the host's Essentials where the app registers none.
sealed class HostServices(IServiceProvider inner, Dictionary<Type, object> extra) : IServiceProvider, IKeyedServiceProvider
{
    public object GetService(Type t) => inner.GetService(t) ?? extra.GetValueOrDefault(t);
    public object GetKeyedService(Type t, object key) => ((IKeyedServiceProvider)inner).GetKeyedService(t, key);
    public object GetRequiredKeyedService(Type t, object key) => ((IKeyedServiceProvider)inner).GetRequiredKeyedService(t, key);
}

// The Application's handler: its commands (open or close a window, quit) are the platform's work.
sealed class AppHandler() : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, AppHandler>(), new CommandMapper<IApplication, AppHandler>
{
    ["OpenWindow"] = (h, app, arg) => Host.Current.OpenWindow(((OpenWindowRequest)arg).State),
    ["CloseWindow"] = (h, app, arg) => Host.Current.CloseWindow((Window)arg),
    ["Terminate"] = (h, app, arg) => Host.Current.Quit(),
})
{
    protected override object CreatePlatformElement() => new();
}

// XAML FontSize="Micro|Small|Medium|Large|..." asks the platform for sizes (WinUI's).
sealed class NamedSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch { NamedSize.Micro => 15.667,
        NamedSize.Small or NamedSize.Caption => 12, NamedSize.Medium => 22.667, NamedSize.Large => 32, NamedSize.Header => 46, NamedSize.Title => 24, NamedSize.Subtitle => 20, _ => 14 };
}

// Put in place of each window's (internal) alert manager: DisplayAlert/ActionSheet/PromptAsync end here.
public class AlertProxy : DispatchProxy
{
    protected override object Invoke(MethodInfo m, object[] a) { if (a?.Length == 2 && a[0] is Page && a[1] is not bool) Host.Current.OnDialog(a[1]); return null; }
}

public partial class Host
{
    public static Host Current;
    readonly UiDispatcher ui = new();      // one UI queue per host: loops of an earlier host stay with it
    static readonly Type alertManagerType = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManager");
    static readonly PropertyInfo alertManager = typeof(Window).GetProperty("AlertManager", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly FieldInfo pendingActions = typeof(Page).GetField("_pendingActions", BindingFlags.NonPublic | BindingFlags.Instance);

    public string DataDir = Environment.GetEnvironmentVariable("MAUIHOST_DATA") ?? Path.GetFullPath(".mauihost");
    // How long a command waits for the async handlers it started (DB calls, delays); older ones run on.
    public TimeSpan Patience = TimeSpan.FromSeconds(double.Parse(Environment.GetEnvironmentVariable("MAUIHOST_PATIENCE") ?? "10", CultureInfo.InvariantCulture));
    public Application App;
    public IMauiContext Context;
    public bool Quitting;
    public readonly List<object> Dialogs = new();                 // open Alert/ActionSheet/PromptArguments
    public readonly Queue<string> Files = new(), Scripts = new();
    readonly System.Text.StringBuilder output = new();
    VisualElement focused;

    public void Start() => Start(DraveTra.MauiProgram.CreateMauiApp);

    public void Start(Func<MauiApp> createMauiApp)
    {
        Current = this;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture =
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("es-MX");
        DispatcherProvider.SetCurrent(ui);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new NamedSizes());
        OnUi(() =>
        {
            var mauiApp = createMauiApp();
            var services = new HostServices(mauiApp.Services, Essentials.Create(this));
            typeof(MainThread).GetMethod("ClearCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            foreach (var s in mauiApp.Services.GetServices<IMauiInitializeService>()) s.Initialize(services);
            Context = new MauiContext(services);
            App = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            var handler = new AppHandler();
            handler.SetMauiContext(Context);
            App.Handler = handler;
            Hook(App.MainPage);
            OpenWindow(null);
        });
        Follow();
    }

    // Runs `action` as UI work on this thread, then the queue it left (see Pump).
    void OnUi(Action action, bool fixedTime = false, TimeSpan? time = null)
    {
        var outer = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(ui);
        ui.Thread = Thread.CurrentThread;
        try { action(); }
        catch (Exception ex) { Error("ERROR", ex); }
        Pump(fixedTime, time ?? Patience);
        SynchronizationContext.SetSynchronizationContext(outer);
    }

    // Runs queued work, for `time` if fixedTime, else until the queue is quiet and no async handler younger
    // than `time` runs (3 × time at most), or a dialog waits. Alerts waiting on pages are delivered between items.
    void Pump(bool fixedTime, TimeSpan time)
    {
        var until = DateTime.UtcNow + (fixedTime ? time : time * 3);
        var quiet = DateTime.UtcNow.AddMilliseconds(100);
        while (true)
        {
            Flush();
            var now = DateTime.UtcNow;
            bool busy;
            lock (ui.Running) busy = ui.Running.Any(t => now - t < time) && Dialogs.Count == 0 && !Quitting;
            if (now >= until || !fixedTime && !busy && now >= quiet) return;
            var wait = (fixedTime || busy ? until : quiet) - now;
            if (!ui.Queue.TryTake(out var a, wait < TimeSpan.FromMilliseconds(500) ? wait : TimeSpan.FromMilliseconds(500))) continue;
            try { a(); }
            catch (Exception ex) { Error("UNHANDLED", ex); }
            quiet = DateTime.UtcNow.AddMilliseconds(100);
        }
    }

    // A page with no platform keeps its alerts in _pendingActions; delivered, they reach the window's AlertProxy.
    void Flush()
    {
        foreach (var p in App?.Windows.SelectMany(w => Pages(w.Page).Concat(w.Navigation.ModalStack.SelectMany(Pages))).ToList() ?? [])
        {
            var pending = (List<Action>)pendingActions.GetValue(p);
            if (pending?.Count > 0) { var run = pending.ToList(); pending.Clear(); run.ForEach(r => r()); }
        }
    }

    static IEnumerable<Page> Pages(Page p) => p == null ? [] : [p, .. ((IElementController)p).LogicalChildren.OfType<Page>().SelectMany(Pages)];

    internal Window OpenWindow(IPersistedState state)
    {
        var w = (Window)((IApplication)App).CreateWindow(new ActivationState(Context, state ?? new PersistedState()));
        alertManager.SetValue(w, DispatchProxy.Create(alertManagerType, typeof(AlertProxy)));
        w.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Window.Page)) Hook(w.Page); };   // before the page's Loaded
        w.ModalPushing += (s, e) => Hook(e.Modal);
        w.DescendantAdded += (s, e) => Hook(e.Element);
        Hook(w.Page);
        ((IWindow)w).FrameChanged(new Rect(0, 0, 1280, 800));
        ((IWindow)w).Created();
        ((IWindow)w).Activated();
        return w;
    }

    readonly HashSet<Window> closing = new();

    internal void CloseWindow(Window w)
    {
        if (!App.Windows.Contains(w) || !closing.Add(w)) return;   // a window closing asks to close again
        Print($"CLOSE window \"{w.Title}\"");
        ((IWindow)w).Destroying();
        if (App.Windows.Count == 0) Quit();
    }

    internal void Quit() { if (!Quitting) Print("QUIT"); Quitting = true; }

    // Focus() needs a listener on the element, and a WebView one for its scripts and addresses.
    void Hook(Element root)
    {
        foreach (var e in root == null ? [] : ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<Element>())
        {
            if (e is VisualElement ve) { ve.FocusChangeRequested -= OnFocusRequest; ve.FocusChangeRequested += OnFocusRequest; }
            if (e is not WebView wv || Navegador.Enganchar(this, wv)) continue;
            ((IWebViewController)wv).EvaluateJavaScriptRequested -= OnScript;
            ((IWebViewController)wv).EvaluateJavaScriptRequested += OnScript;
            wv.PropertyChanged -= OnWebSource;
            wv.PropertyChanged += OnWebSource;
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
        focused = v;                                   // raises Unfocused on the one left, then Focused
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

    internal void OnDialog(object args)
    {
        Print(args switch
        {
            AlertArguments a => $"ALERT {a.Title}: {a.Message} [{(a.Accept == null ? "" : a.Accept + "/")}{a.Cancel}]",
            ActionSheetArguments a => $"ACTIONS {a.Title}: [{string.Join("|", a.Buttons ?? [])}] {a.Destruction}/{a.Cancel}",
            PromptArguments a => $"PROMPT {a.Title}: {a.Message} ({a.InitialValue})",
            _ => "DIALOG " + args,
        });
        Dialogs.Add(args);
    }

    // answer TEXT / cancel (null): an alert's Accept label, "ok" or "yes" is yes (a plain alert takes any answer);
    // an action sheet's button; a prompt's text.
    public void Answer(string text)
    {
        var d = Dialogs.Count > 0 ? Dialogs[0] : throw new InvalidOperationException("no dialog is open");
        Dialogs.RemoveAt(0);
        ui.Dispatch(() =>
        {
            if (d is AlertArguments a) a.SetResult(text != null && (text.Equals(a.Accept, StringComparison.OrdinalIgnoreCase) || text is "ok" or "yes"));
            if (d is ActionSheetArguments s) s.SetResult(text ?? s.Cancel);
            if (d is PromptArguments p) p.SetResult(text);
        });
    }

    void Error(string what, Exception ex)
    {
        while (ex is TargetInvocationException or AggregateException && ex.InnerException != null) ex = ex.InnerException;
        Print($"{what} {ex.GetType().Name}: {ex.Message}");
        Console.Error.WriteLine(ex);
    }

    public void Print(string line) => output.AppendLine(line);
}
