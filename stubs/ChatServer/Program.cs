// Stand-in for the company's chat server: `dotnet run --project stubs/ChatServer` relays chat on
// ws://127.0.0.1:41459 until stopped (Ctrl+C). The program connects to it when DRAVETRA_CHAT_SERVER=127.0.0.1.
var relay = new ChatServer.Relay();
relay.Start();
Console.WriteLine("chat relay on ws://127.0.0.1:" + relay.Puerto);
Thread.Sleep(Timeout.Infinite);
