// Stand-in for the WebView's renderer (WebView2 on Windows): each WebView drives a page of Debian's
// chromium, headless, through PuppeteerSharp. Source (address or HTML) loads, Navigated is raised on
// each load (reloads too), EvaluateJavaScriptAsync runs the script in the page and answers its result.
// The outside servers the code names (portals, Google, WhatsApp...) are stand-in pages under
// stubs/Portales/<folder>/, served on loopback by a small file server; stubs/Portales/hosts.txt maps
// each host to its folder, and the browser sends those hosts' requests there (the page keeps its
// address). Any other outside address is refused: nothing leaves this machine.
// Without /usr/bin/chromium (MAUIHOST_CHROMIUM) the host answers scripts from its `js` queue.
using System.Net;
using System.Runtime.CompilerServices;
using PuppeteerSharp;
using IBrowser = PuppeteerSharp.IBrowser;
using Page = Microsoft.Maui.Controls.Page;

namespace MauiHost;

public static class Navegador
{
    static readonly string chromium = Environment.GetEnvironmentVariable("MAUIHOST_CHROMIUM") ?? "/usr/bin/chromium";
    static readonly ConditionalWeakTable<WebView, Pagina> paginas = new();
    static readonly object candado = new();
    static Task<IBrowser> chrome;
    static string carpeta;                               // stubs/Portales
    static Dictionary<string, string> hosts;             // outside host -> folder of its stand-in pages
    static int puerto;

    sealed class Pagina
    {
        public Task<IPage> Page;
        public Task Carga = Task.CompletedTask;
    }

    // Hook line of Host.Hook: takes the WebView when chromium is here (loads its Source at once).
    public static bool Enganchar(Host host, WebView wv)
    {
        if (!File.Exists(chromium)) return false;
        if (paginas.TryGetValue(wv, out _)) return true;
        var p = new Pagina();
        paginas.Add(wv, p);
        p.Page = Abrir(host, wv);
        ((IWebViewController)wv).EvaluateJavaScriptRequested += script => Evaluar(host, p, script);
        wv.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(WebView.Source)) Cargar(host, wv, p); };
        wv.Unloaded += (s, e) => { if (wv.Window == null) p.Page.ContinueWith(t => t.Result.CloseAsync(), TaskContinuationOptions.OnlyOnRanToCompletion); };
        if (wv.Source != null) Cargar(host, wv, p);
        return true;
    }

    // The user's hand in the page (driver command `web SCRIPT`): runs SCRIPT in the first WebView of
    // the page and answers its result (JSON), e.g. a click or moving the map; an error when the page gives no answer in 20 s.
    public static string EnPagina(Page page, string script)
    {
        var wv = ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<WebView>().FirstOrDefault();
        if (wv == null || !paginas.TryGetValue(wv, out var p)) return "WEB no page";
        try
        {
            return Valor(p, "(() => { var r = eval(" + System.Text.Json.JsonSerializer.Serialize(script) + "); return r === undefined ? 'undefined' : JSON.stringify(r); })()")
                is string r ? "WEB " + r : "WEB error: no answer from the page in 20 s";
        }
        catch (Exception ex) { return "WEB error " + (ex.InnerException ?? ex).Message; }
    }

    // The text the page shows (tests).
    public static string Texto(WebView wv)
    {
        if (!paginas.TryGetValue(wv, out var p)) return null;
        return Valor(p, "document.body ? document.body.innerText : ''");
    }

    // The expression's value once the page has loaded; null when the page gives no answer in 20 s.
    static string Valor(Pagina p, string expresion)
    {
        p.Carga.Wait(TimeSpan.FromSeconds(20));
        var r = p.Page.Wait(TimeSpan.FromSeconds(20)) ? p.Page.Result.EvaluateExpressionAsync<string>(expresion) : null;
        return r != null && r.Wait(TimeSpan.FromSeconds(20)) ? r.Result : null;
    }

    static async Task<IPage> Abrir(Host host, WebView wv)
    {
        var b = await Lanzar();
        var page = await b.NewPageAsync();
        await page.SetRequestInterceptionAsync(true);
        page.Request += async (s, e) =>
        {
            var u = new Uri(e.Request.Url);
            try
            {
                if (u.Scheme is "data" or "about" or "blob" || u.IsLoopback) await e.Request.ContinueAsync();
                else if (Carpeta(u.Host) is string dir)
                    await e.Request.ContinueAsync(new Payload { Url = $"http://127.0.0.1:{puerto}/{dir}{u.PathAndQuery}" });
                else { host.Print($"WEBVIEW refused {u.GetLeftPart(UriPartial.Path)}"); await e.Request.AbortAsync(); }
            }
            catch { }
        };
        page.Load += (s, e) =>
        {
            var url = page.Url;
            wv.Dispatcher.Dispatch(() =>
            {
                host.Print($"WEBVIEW navigated {(url.StartsWith("data:") ? "(html)" : url)}");
                ((IWebViewController)wv).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, wv.Source, url, WebNavigationResult.Success));
            });
        };
        return page;
    }

    static string Carpeta(string host)
    {
        for (var h = host; h != null; h = h.Contains('.') ? h[(h.IndexOf('.') + 1)..] : null)
            if (hosts.TryGetValue(h == host ? h : "*." + h, out var dir)) return dir;
        return null;
    }

    static void Cargar(Host host, WebView wv, Pagina p)
    {
        var src = wv.Source;
        var url = (src as UrlWebViewSource)?.Url;
        var html = (src as HtmlWebViewSource)?.Html;
        host.Print($"WEBVIEW loads {url ?? "(html)"}");
        lock (candado)
            p.Carga = p.Carga.ContinueWith(async _ =>
            {
                var page = await p.Page;
                try
                {
                    if (url != null) await page.GoToAsync(url, 30000, [WaitUntilNavigation.Load]);
                    else await page.GoToAsync("data:text/html;charset=utf-8;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(html ?? "")));
                }
                catch (Exception ex) { wv.Dispatcher.Dispatch(() => host.Print($"WEBVIEW failed {url ?? "(html)"}: {ex.Message}")); }
            }).Unwrap();
    }

    // As WebView2 answers ExecuteScriptAsync: the script's value JSON-encoded (the script MAUI sends
    // is already `try{JSON.stringify(eval('...'))}catch(e){'null'};`, so its value is that text).
    static async Task<string> Evaluar(Host host, Pagina p, string script)
    {
        try { await p.Carga; } catch { }
        try { return await (await p.Page).EvaluateExpressionAsync<string>(script); }
        catch { return null; }                           // page gone or navigating: WebView2 answers null
    }

    static Task<IBrowser> Lanzar()
    {
        lock (candado)
            return chrome ??= Task.Run(async () =>
            {
                Servir();
                var datos = Directory.CreateTempSubdirectory("mauihost-chromium-").FullName;
                var b = await Puppeteer.LaunchAsync(new LaunchOptions
                {
                    ExecutablePath = chromium, Headless = true, UserDataDir = datos,
                    Args = ["--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking",
                            "--disable-component-update", "--disable-sync", "--disable-features=HttpsUpgrades"],
                });
                AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { b.CloseAsync().Wait(5000); Directory.Delete(datos, true); } catch { } };
                return b;
            });
    }

    // The stand-in pages: http://127.0.0.1:PORT/<folder>/<path>; a path with no file gets the
    // index.html of the nearest folder above it (pages that read their own address).
    static void Servir()
    {
        carpeta = Environment.GetEnvironmentVariable("MAUIHOST_PORTALES");
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); carpeta == null && d != null; d = d.Parent)
            if (Directory.Exists(Path.Combine(d.FullName, "stubs", "Portales"))) carpeta = Path.Combine(d.FullName, "stubs", "Portales");
        hosts = File.ReadAllLines(Path.Combine(carpeta, "hosts.txt")).Select(l => l.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(w => w.Length == 2).ToDictionary(w => w[0], w => w[1]);
        var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        l.Start();
        puerto = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{puerto}/");
        http.Start();
        new Thread(() =>
        {
            while (true)
            {
                var c = http.GetContext();
                try
                {
                    var ruta = Path.GetFullPath(Path.Combine(carpeta, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/')));
                    while (!File.Exists(ruta) && ruta.StartsWith(carpeta + "/") && !File.Exists(Path.Combine(ruta, "index.html"))) ruta = Path.GetDirectoryName(ruta);
                    if (Directory.Exists(ruta)) ruta = Path.Combine(ruta, "index.html");
                    var bytes = ruta.StartsWith(carpeta + "/") && File.Exists(ruta) ? File.ReadAllBytes(ruta) : null;
                    c.Response.StatusCode = bytes == null ? 404 : 200;
                    c.Response.ContentType = Path.GetExtension(ruta) switch
                    {
                        ".js" => "text/javascript", ".json" => "application/json", ".css" => "text/css", ".png" => "image/png", _ => "text/html; charset=utf-8",
                    };
                    if (bytes != null) c.Response.OutputStream.Write(bytes);
                }
                catch { c.Response.StatusCode = 500; }
                c.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }
}
