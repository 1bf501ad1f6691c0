// The chat between users (Ds_Inicio chat panel, chatClaseDorbeno) through the stand-in relay
// stubs/ChatServer, run in-process on 127.0.0.1:41459; the other user is a plain WebSocket client.
using System.Net.WebSockets;
using System.Text;
using DraveTra.Usuarios;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DraveTra.Tests;

public class ChatTests
{
    // The other user's side runs synchronously: the test thread is the host's UI thread, so the program (p) runs while it waits.
    static ClientWebSocket Conectar(string usuario)
    {
        var ws = new ClientWebSocket();
        ws.ConnectAsync(new Uri("ws://127.0.0.1:41459"), CancellationToken.None).Wait();
        Enviar(ws, new JObject { ["mensaje"] = "conectar", ["user"] = usuario });
        Assert.Contains(usuario, Recibir(ws)[1]["users"].ToString());
        return ws;
    }

    static void Enviar(ClientWebSocket ws, JObject msj) =>
        ws.SendAsync(Encoding.UTF8.GetBytes(msj.ToString()), WebSocketMessageType.Text, true, CancellationToken.None).Wait();

    static JArray Recibir(ClientWebSocket ws, Programa p = null)
    {
        var buffer = new byte[8192];
        var recibe = ws.ReceiveAsync(buffer, new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token);
        p?.Esperar(() => recibe.IsCompleted, 20);
        var r = recibe.Result;
        string texto = Encoding.UTF8.GetString(buffer, 0, r.Count);
        Assert.EndsWith("#fin", texto);
        return JArray.Parse(texto.Replace("#fin", ""));
    }

    // The next frame that is not a user list.
    static JArray Mensaje(ClientWebSocket ws, Programa p)
    {
        JArray trama;
        do trama = Recibir(ws, p); while (trama.Count > 1);
        return trama;
    }

    static List<string> Burbujas(chatClaseDorbeno chat) => chat.usersgmtmensajes.Children.OfType<Border>().Select(b => ((Label)b.Content).Text).ToList();

    static bool Recibido(chatClaseDorbeno chat, string de, string texto) => chat.listaDeMensajes.Any(d => d.TryGetValue(de, out var m) && m.ToString().Contains(texto));

    [Fact]
    public void EnviarYRecibirEntreDosUsuarios()
    {
        var relay = new ChatServer.Relay();
        relay.Start();
        try
        {
            string otro = BaseDatos.Unico("OTRO");
            var ws = Conectar(otro);
            string usuario = BaseDatos.NuevoUsuario("Chat.123");
            using var p = new Programa();
            p.Host.Patience = TimeSpan.FromSeconds(2);   // the receive loop never ends: the host waits for it only this long
            p.Ingresar(usuario, "Chat.123");
            var inicio = Assert.IsType<Ds_Inicio>(p.Pagina);
            var chat = chatClaseDorbeno.GetInstance();
            string yo = "NOMBRE " + usuario;
            Assert.Contains(yo, Recibir(ws, p)[1]["users"].ToString());

            // Open the panel, pick the other user and send: the other side gets the text and the sender.
            p.Run("tap closechat", "tap openchat", "wait 300", $"tap {otro}", "set chatmessage hola", "tap eviarChatlbl");
            Assert.Equal(otro, chat.userChatTo.Text);
            var recibido = Mensaje(ws, p);
            Assert.Equal("hola", (string)recibido[0]["mensaje"]);
            Assert.Equal(yo, (string)recibido[0]["deuser"]);

            // The answer shows in the open conversation, after the message sent.
            Enviar(ws, new JObject { ["mensaje"] = "respuesta", ["user"] = otro, ["para"] = yo });
            p.Run("wait 1500");
            Assert.Equal(["hola", "respuesta"], Burbujas(chat));

            // With a third user's conversation open: their first message shows in it, the other user's does not.
            string tercero = BaseDatos.Unico("TERCERO");
            using var ws3 = Conectar(tercero);
            p.Run("wait 1000", "tap backChat", $"tap {tercero}");
            Enviar(ws3, new JObject { ["mensaje"] = "primero", ["user"] = tercero, ["para"] = yo });
            Enviar(ws, new JObject { ["mensaje"] = "para otro", ["user"] = otro, ["para"] = yo });
            p.Esperar(() => Recibido(chat, otro, "para otro"), 30);
            Assert.Equal(["primero"], Burbujas(chat));

            // Back to the list: two messages in a row mark their sender, and both are kept.
            p.Run("tap backChat");
            Assert.False(chat.usersgmtmensajes.IsVisible);
            Enviar(ws, new JObject { ["mensaje"] = "otra", ["user"] = otro, ["para"] = yo });
            Enviar(ws, new JObject { ["mensaje"] = "y otra", ["user"] = otro, ["para"] = yo });
            p.Esperar(() => Recibido(chat, otro, "y otra"), 30);
            Assert.True(Recibido(chat, otro, "\"otra\"") && Recibido(chat, otro, "y otra"));
            Assert.Contains(otro + " nuevo mensaje", p.Run("show"));
            Assert.Same(inicio, p.Pagina);

            // The relay restarts: the receive loop ends once it finds the relay gone, then the reconnect button connects again.
            relay.Stop();
            var socket = (ClientWebSocket)typeof(chatClaseDorbeno).GetField("_cliente", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(chat);
            p.Esperar(() => socket.State != WebSocketState.Open, 30);
            ws.Dispose();
            relay = new ChatServer.Relay();
            relay.Start();
            ws = Conectar(otro);
            p.Run("tap reloadChat");
            Assert.Contains(yo, Recibir(ws, p)[1]["users"].ToString());
            Enviar(ws, new JObject { ["mensaje"] = "tras reinicio", ["user"] = otro, ["para"] = yo });
            p.Esperar(() => Recibido(chat, otro, "tras reinicio"), 30);
            Assert.True(Recibido(chat, otro, "tras reinicio"));
            // The user ends the program (its own close disconnects the chat; the next test's program runs in this process).
            p.Run("close");
        }
        finally { relay.Stop(); }
    }

    // A reply the program cannot read (no list) does not end its receiving: the next message still arrives.
    [Fact]
    public void UnaRespuestaIlegibleNoCortaElChat()
    {
        string de = BaseDatos.Unico("SERVIDOR");
        var servidor = new System.Net.HttpListener();
        servidor.Prefixes.Add("http://127.0.0.1:41459/");
        servidor.Start();
        async Task Atender(System.Net.HttpListenerContext ctx)
        {
            var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            await ws.ReceiveAsync(new byte[8192], CancellationToken.None);   // {"mensaje":"conectar",...}
            foreach (var trama in new[] { "{\"mensaje\":\"sin lista\"}#fin", $"[{{\"mensaje\":\"sigue\",\"deuser\":\"{de}\"}}]#fin" })
                await ws.SendAsync(Encoding.UTF8.GetBytes(trama), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        _ = Task.Run(async () => { while (servidor.IsListening) _ = Atender(await servidor.GetContextAsync()); });
        try
        {
            using var p = new Programa();
            p.Host.Patience = TimeSpan.FromSeconds(2);
            p.Ingresar(BaseDatos.NuevoUsuario("Chat.123"), "Chat.123");
            var chat = chatClaseDorbeno.GetInstance();
            p.Esperar(() => Recibido(chat, de, "sigue"), 20);
            Assert.True(Recibido(chat, de, "sigue"));
            p.Run("close");
        }
        finally { servidor.Stop(); }
    }
}
