// Stand-in for the company's chat server (WebSocket on port 41459) that Usuarios/chatClaseDorbeno
// connects to; it cannot be had here. A relay on 127.0.0.1 speaking the JSON the client implies,
// every frame it sends ending in "#fin":
//   {"mensaje":"conectar","user":U}  -> to all: [{"mensaje":"ESTAS CONECTADO AL SERVICIO DE CHAT DORBENO"},{"users":[...]}]
//   {"mensaje":M,"user":U,"para":P}  -> to P: [{"mensaje":M,"deuser":U}]; to the sender: [{"mensaje":"se envio"}]
//   {"mensaje":M,"user":U}           -> (no addressee, e.g. the portals' logged-out notice) to every other
//                                       connection: [{"mensaje":M,"deuser":U}], and written on the console
// When a user leaves, the others get the list again.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace ChatServer;

public sealed class Relay
{
    public readonly int Puerto;
    readonly HttpListener listener = new();
    readonly ConcurrentDictionary<WebSocket, string> conectados = new();   // socket -> user ("" before "conectar")
    readonly SemaphoreSlim envio = new(1, 1);

    public Relay(int puerto = 41459)
    {
        Puerto = puerto;
        listener.Prefixes.Add($"http://127.0.0.1:{puerto}/");
    }

    public void Start()
    {
        listener.Start();
        _ = Task.Run(Aceptar);
    }

    public void Stop()
    {
        listener.Stop();
        foreach (var ws in conectados.Keys) ws.Abort();
        conectados.Clear();
    }

    async Task Aceptar()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); } catch { return; }
            if (!ctx.Request.IsWebSocketRequest) { ctx.Response.StatusCode = 400; ctx.Response.Close(); continue; }
            try { _ = Atender((await ctx.AcceptWebSocketAsync(null)).WebSocket); } catch { }
        }
    }

    async Task Atender(WebSocket ws)
    {
        conectados[ws] = "";
        var buffer = new byte[8192];
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                using var ms = new MemoryStream();
                WebSocketReceiveResult r;
                do { r = await ws.ReceiveAsync(buffer, CancellationToken.None); ms.Write(buffer, 0, r.Count); } while (!r.EndOfMessage);
                if (r.MessageType == WebSocketMessageType.Close) break;
                var msj = JsonNode.Parse(ms.ToArray());
                string mensaje = (string)msj["mensaje"], user = (string)msj["user"];
                if (msj["para"] != null)
                {
                    foreach (var destino in conectados.Where(c => c.Value == (string)msj["para"]).Select(c => c.Key))
                        await Enviar(destino, new JsonArray(new JsonObject { ["mensaje"] = mensaje, ["deuser"] = user }));
                    await Enviar(ws, new JsonArray(new JsonObject { ["mensaje"] = "se envio" }));
                }
                else if (mensaje == "conectar")
                {
                    conectados[ws] = user;
                    await EnviarUsuarios();
                }
                else
                {
                    Console.WriteLine($"{user}: {mensaje}");
                    foreach (var destino in conectados.Keys.Where(c => c != ws))
                        await Enviar(destino, new JsonArray(new JsonObject { ["mensaje"] = mensaje, ["deuser"] = user }));
                }
            }
        }
        catch { }
        if (conectados.TryRemove(ws, out _)) await EnviarUsuarios();
    }

    async Task EnviarUsuarios()
    {
        var users = conectados.Values.Where(u => u != "").Distinct().Order().ToList();
        foreach (var ws in conectados.Keys)
            await Enviar(ws, new JsonArray(new JsonObject { ["mensaje"] = "ESTAS CONECTADO AL SERVICIO DE CHAT DORBENO" },
                new JsonObject { ["users"] = new JsonArray(users.Select(u => (JsonNode)u).ToArray()) }));
    }

    async Task Enviar(WebSocket ws, JsonArray trama)
    {
        await envio.WaitAsync();
        try { await ws.SendAsync(Encoding.UTF8.GetBytes(trama.ToJsonString() + "#fin"), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch { }
        finally { envio.Release(); }
    }
}
