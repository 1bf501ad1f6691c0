// Stand-in for LanguageTool (https://api.languagetool.org), which SpellClase asks to mend words whose letter came
// through broken (U+FFFD) in pasted text; the outside server cannot be had here.
// `dotnet run --project stubs/LanguageTool [-- PORT [WORDLIST]]` answers GET /v2/check?language=es&text=... on
// 127.0.0.1:PORT (default 8010) until stopped; the program asks it when DRAVETRA_LANGUAGETOOL=http://127.0.0.1:PORT.
// WORDLIST: one word a line (a hunspell .dic is read plainly: its count line and "/flags" are skipped);
// default palabras.txt beside it. Each word of the text not in the list is a match; its replacements are the
// list's words of the same length that differ from it only where it has U+FFFD (or else in one letter),
// in the text's case: {"matches":[{"replacements":[{"value":"..."}]}]}.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

int puerto = args.Length > 0 ? int.Parse(args[0]) : 8010;
string lista = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "palabras.txt");
var palabras = new HashSet<string>(File.ReadLines(lista).Select(l => l.Split('/')[0].Trim().ToLowerInvariant())
    .Where(l => l.Length > 0 && !l.All(char.IsDigit)));

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{puerto}/");
listener.Start();
Console.WriteLine($"languagetool stand-in on http://127.0.0.1:{puerto} ({palabras.Count} words)");
while (true)
{
    var ctx = listener.GetContext();
    var matches = new JsonArray();
    string texto = ctx.Request.Url.AbsolutePath == "/v2/check" ? ctx.Request.QueryString["text"] ?? "" : null;
    foreach (string w in Regex.Matches(texto ?? "", "[\\p{L}\uFFFD]+").Select(m => m.Value))
    {
        string p = w.ToLowerInvariant();
        if (palabras.Contains(p)) continue;
        var reemplazos = new JsonArray();
        foreach (string c in palabras.Where(c => c.Length == p.Length && Difiere(p, c)))
            reemplazos.Add(new JsonObject { ["value"] = w == w.ToUpperInvariant() ? c.ToUpperInvariant() : c });
        matches.Add(new JsonObject { ["replacements"] = reemplazos });
    }
    byte[] cuerpo = Encoding.UTF8.GetBytes(new JsonObject { ["matches"] = matches }.ToJsonString());
    ctx.Response.StatusCode = texto == null ? 404 : 200;
    ctx.Response.ContentType = "application/json";
    ctx.Response.OutputStream.Write(cuerpo);
    ctx.Response.Close();
}

// Same letters except at the broken ones (U+FFFD), or except one letter when none is broken.
static bool Difiere(string p, string c)
{
    int distintas = 0;
    for (int i = 0; i < p.Length; i++)
        if (p[i] != c[i] && p[i] != '\uFFFD') distintas++;
    return p.Contains('\uFFFD') ? distintas == 0 : distintas == 1;
}

