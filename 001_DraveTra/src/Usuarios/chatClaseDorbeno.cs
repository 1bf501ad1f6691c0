/*
 * Keeps one shared WebSocket chat client and draws its conversations into MAUI controls that the
 * page assigns to the public properties. GetInstance hands out the shared object and
 * ConectarAlchat opens the socket. RecibirMensaje then loops over incoming JSON arrays, while
 * EnviarMensaje sends JSON text and also shows it in the open conversation. Each partner's history
 * is kept as one text per user in listaDeMensajes, with each message followed by '¬'. When a user
 * label is tapped, TapReg_Tapped splits that text back into bubbles. The first server message,
 * recognised by a fixed welcome text, carries the user list, and ProcesarMensajes turns it into
 * tappable labels.
 */
namespace DraveTra.Usuarios
{
    public class chatClaseDorbeno
    {
        /// <summary>
        /// Created on the first call to GetInstance and returned by every later call, so all pages
        /// share one socket and one message history.
        /// </summary>
        private static chatClaseDorbeno instance;

        //inicio de objetos
        public Microsoft.Maui.Controls.CollectionView usersChat { get; set; }
        public Microsoft.Maui.Controls.VerticalStackLayout usersgmtmensajes { get; set; }
        public Microsoft.Maui.Controls.Label userChatTo { get; set; }
        public Microsoft.Maui.Controls.Label openchat { get; set; }
        public Microsoft.Maui.Controls.Label userChat { get; set; }
        public Microsoft.Maui.Controls.Editor chatmessage { get; set; }
        public Microsoft.Maui.Controls.Label eviarChatlbl { get; set; }
        //fin de objetos

        public List<Dictionary<string, object>> listaDeMensajes = new List<Dictionary<string, object>>();

        private System.Net.WebSockets.ClientWebSocket _cliente;
        /// <summary>
        /// Holds the last received text until it is handled. The catch in RecibirMensaje only
        /// restarts reading while this is non-empty.
        /// </summary>
        public string Respuesta;

        /// <summary>
        /// Filled with the Label objects built by the user-list template, so the receive loop can
        /// flag the sender's label.
        /// </summary>
        private List<object> listaUsers = new List<object>();

        private chatClaseDorbeno() { }
        //conectar
        public async Task<string> ConectarAlchat()
        {
            String xRespuesta = "";
            bool conectar = true;

            // An already open socket is reused. A null client or any state other than Open gets a
            // brand-new ClientWebSocket.
            if (_cliente != null && _cliente.State == System.Net.WebSockets.WebSocketState.Open)
            {
                conectar = false;
                xRespuesta = "CLIENTE CONECTADO";
            }

            if (conectar)
            {
                _cliente = new System.Net.WebSockets.ClientWebSocket();

                try
                {
                    //local
                    String urlserver = "192.168.200.9";
                    // The Remote setting switches to the other host, and the environment variable
                    // overrides either choice whenever it is set.
                    if (CapaDeNegocio.SettingsClase.GetInstance().Remote)
                    {
                        //remoto
                        urlserver = "203.0.113.9";
                    }
                    urlserver = Environment.GetEnvironmentVariable("DRAVETRA_CHAT_SERVER") ?? urlserver;

                    // The chosen host is put into a ws URI on a fixed port. The call waits without
                    // a cancellation token until the connect succeeds or throws.
                    await _cliente.ConnectAsync(new Uri("ws://" + urlserver + ":41459"), CancellationToken.None);
                    xRespuesta = "CLIENTE CONECTADO";
                }
                catch (Exception ex)
                {
                    // A failure is returned as the exception text rather than thrown, so both
                    // outcomes reach the caller as a string.
                    xRespuesta = ex.Message;
                }
            }
            return xRespuesta;
        }
        /// <summary>
        /// Expects a JSON object. Only when it has a "para" key is it recorded in history and drawn
        /// as a bubble; otherwise it is just sent.
        /// </summary>
        public async void EnviarMensaje(String _mensaje)
        {
            var buffer = System.Text.Encoding.UTF8.GetBytes(_mensaje);
            // When the socket is not open, the message is neither recorded nor sent.
            if (_cliente.State == System.Net.WebSockets.WebSocketState.Open)
            {
                // When "para" is present, the message must also carry "mensaje", because the
                // bubble text below reads that key.
                Dictionary<string, object> dicMensaje = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(_mensaje);

                if (dicMensaje.ContainsKey("para"))
                {
                    // The partner key uses underscores for spaces, matching how the receive and
                    // tap paths build their keys.
                    var dicUserExiste = listaDeMensajes.FirstOrDefault(item => item.ContainsKey(dicMensaje["para"].ToString().Replace(" ", "_")));
                    if (dicUserExiste != null && dicUserExiste.Count > 0)
                    {
                        // Wrapping the object in brackets stores it as a one-element JSON array,
                        // the same shape as received messages, so TapReg_Tapped can parse both
                        // alike.
                        dicUserExiste[dicMensaje["para"].ToString().Replace(" ", "_")] = dicUserExiste[dicMensaje["para"].ToString().Replace(" ", "_")]?.ToString() + "[" + _mensaje + "]¬";
                    }
                    else
                    {
                        listaDeMensajes.Add(new Dictionary<string, object> { { dicMensaje["para"].ToString().Replace(" ", "_"), "[" + _mensaje + "]¬" } });
                    }

                    // Own messages get a right margin of 40 and green labels. Received ones use a
                    // left margin and yellow, which gives the two-sided chat layout.
                    var bordo = new Microsoft.Maui.Controls.Border
                    {
                        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                        {
                            CornerRadius = 10,
                        },
                        Margin = new Microsoft.Maui.Thickness(0, 2, 40, 2)
                    };

                    var lblIzq = new Microsoft.Maui.Controls.Label
                    {
                        BackgroundColor = Microsoft.Maui.Graphics.Colors.LightGreen,
                        Padding = new Microsoft.Maui.Thickness(10, 0, 0, 0) 
                    };
                    lblIzq.Text = dicMensaje["mensaje"].ToString(); ;
                    bordo.Content = lblIzq;

                    // The bubble is added through the main thread because the control tree may
                    // only be changed there.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        usersgmtmensajes.Children.Add(bordo);
                    });
                }
                // The bubble is shown and stored before the send is awaited, so it appears even if
                // SendAsync then throws.
                await _cliente.SendAsync(new ArraySegment<byte>(buffer), System.Net.WebSockets.WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }

        /// <summary>
        /// Call after a successful ConectarAlchat. It keeps reading until the socket leaves the
        /// Open state, handling one whole message per pass.
        /// </summary>
        public async void RecibirMensaje()
        {
            try
            {
                while (_cliente.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    // A message can be larger than 8192 bytes. Frames are collected in the
                    // MemoryStream until EndOfMessage; for example, a 20000-byte message takes
                    // three reads of up to 8192 bytes.
                    var buffer = new ArraySegment<byte>(new byte[8192]);
                    using (var ms = new System.IO.MemoryStream())
                    {
                        System.Net.WebSockets.WebSocketReceiveResult result;
                        do
                        {
                            result = await _cliente.ReceiveAsync(buffer, CancellationToken.None);
                            if (result != null)
                            {
                                // Copying from offset 0 of buffer.Array works because the segment
                                // covers the whole array.
                                ms.Write(buffer.Array, 0, result.Count);
                            }
                        }
                        while (result.EndOfMessage == false);

                        ms.Position = 0;
                        // Convertir el MemoryStream a un array de bytes con un tamaño exacto
                        Respuesta = System.Text.Encoding.UTF8.GetString(ms.ToArray());


                        // Every "#fin" marker is removed from the text, wherever it appears.
                        Respuesta = Respuesta.Replace("#fin", "");
                        if (!string.IsNullOrEmpty(Respuesta))
                        {
                            // Element 0's "mensaje" decides the case. The welcome text carries the
                            // user list, the "se envio" acknowledgement is ignored, and anything
                            // else is treated as a chat message that has a "deuser" sender.
                            if (Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JArray>(Respuesta)[0]["mensaje"].ToString() == "ESTAS CONECTADO AL SERVICIO DE CHAT DORBENO")
                            {
                                ProcesarMensajes(Respuesta);
                                Respuesta = "";
                            }
                            else if (Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JArray>(Respuesta)[0]["mensaje"].ToString() != "se envio")
                            {
                                var mensaje = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JArray>(Respuesta)[0]["mensaje"];
                                var user = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JArray>(Respuesta)[0]["deuser"];

                                // The sender's history entry is looked up here with the same
                                // underscore key that EnviarMensaje uses.
                                var dicUserExiste = listaDeMensajes.FirstOrDefault(item => item.ContainsKey(user.ToString().Replace(" ", "_")));

                                // Verifica si la conversación abierta es la de quien lo envía
                                if (usersgmtmensajes.IsVisible && userChatTo.Text == user.ToString())
                                {
                                    //Agregamos la respuesta
                                    var bordo = new Microsoft.Maui.Controls.Border
                                    {
                                        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                                        {
                                            CornerRadius = 10,
                                        },
                                        Margin = new Microsoft.Maui.Thickness(40, 2, 0, 2) // Margen: izquierda, arriba, derecha, abajo
                                    };
                                    // Crear un label para mostrar el texto

                                    var lblDer = new Microsoft.Maui.Controls.Label
                                    {
                                        BackgroundColor = Microsoft.Maui.Graphics.Colors.LightYellow,
                                        Padding = new Microsoft.Maui.Thickness(10, 0, 0, 0)
                                    };
                                    lblDer.Text = mensaje.ToString();
                                    bordo.Content = lblDer;

                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        usersgmtmensajes.Children.Add(bordo);
                                    });
                                }
                                // The received text is stored unchanged because it is already a
                                // JSON array. Its "deuser" field later makes TapReg_Tapped draw it
                                // on the yellow side.
                                if (dicUserExiste != null && dicUserExiste.Count > 0)
                                {
                                    dicUserExiste[user.ToString().Replace(" ", "_")] = dicUserExiste[user.ToString().Replace(" ", "_")]?.ToString() + Respuesta + "¬";
                                }
                                else
                                {
                                    listaDeMensajes.Add(new Dictionary<string, object> { { user.ToString().Replace(" ", "_"), Respuesta + "¬" } });
                                }

                                // Every window's page background alternates between dark and red
                                // five times, 100 ms apart, and then gets its original colour
                                // back. Windows are handled one after another, each page is cast
                                // to ContentPage, and the loop pauses at each await.
                                var ventanas = Microsoft.Maui.Controls.Application.Current.Windows.ToList();
                                foreach (var ventana in ventanas)
                                {
                                    var colorActual = ((Microsoft.Maui.Controls.ContentPage)ventana.Page).BackgroundColor;
                                    for (int i = 0; i < 5; i++)
                                    {
                                        ((Microsoft.Maui.Controls.ContentPage)ventana.Page).BackgroundColor = i % 2 == 0 ? Microsoft.Maui.Graphics.Color.FromRgba(0, 0, 0, 127) : Microsoft.Maui.Graphics.Color.FromRgba(255, 0, 0, 127);
                                        await Task.Delay(100); // Espera un poco entre parpadeos
                                    }
                                    ((Microsoft.Maui.Controls.ContentPage)ventana.Page).BackgroundColor = colorActual;
                                }

                                // When the message is not from the open partner, the sender's
                                // label in the list is flagged. Stripping the suffix before adding
                                // it keeps it single, so "Ana" becomes "Ana nuevo mensaje" and
                                // stays that way on later messages.
                                if (userChatTo.Text != user.ToString())
                                {

                                    foreach (Microsoft.Maui.Controls.Label lblUsers in listaUsers)
                                    {
                                        if (user.ToString() == lblUsers.Text.Replace(" nuevo mensaje", ""))
                                        {
                                            lblUsers.Text = lblUsers.Text.Replace(" nuevo mensaje", "") + " nuevo mensaje";
                                            // Twenty-five toggles at 100 ms take about 2.5
                                            // seconds. An odd count leaves the label red, so the
                                            // colour is set back to black afterwards.
                                            for (int i = 0; i < 25; i++)
                                            {
                                                lblUsers.TextColor = lblUsers.TextColor == Microsoft.Maui.Graphics.Colors.Black ? Microsoft.Maui.Graphics.Colors.Red : Microsoft.Maui.Graphics.Colors.Black;
                                                // Espera un poco entre parpadeos
                                                await Task.Delay(100);
                                            }
                                            lblUsers.TextColor = Microsoft.Maui.Graphics.Colors.Black;
                                        }
                                    }
                                    // openchat's font size swaps between 24 and 5 while userChat
                                    // blinks. Both are put back to 24 and black afterwards.
                                    for (int i = 0; i < 25; i++)
                                    {
                                        openchat.FontSize = openchat.FontSize == 24 ? 5 : 24;
                                        userChat.TextColor = userChat.TextColor == Microsoft.Maui.Graphics.Colors.Black ? Microsoft.Maui.Graphics.Colors.Red : Microsoft.Maui.Graphics.Colors.Black;
                                        // Espera un poco entre parpadeos
                                        await Task.Delay(100);
                                    }
                                    openchat.FontSize = 24;
                                    userChat.TextColor = Microsoft.Maui.Graphics.Colors.Black;

                                    // Console.Beep with frequency and duration is only called on
                                    // Windows, where that overload is supported.
                                    if (OperatingSystem.IsWindows()) System.Console.Beep(300, 2000);
                                }
                                // Clearing this marks the message as handled, so an exception
                                // later on does not make the catch restart for it.
                                Respuesta = "";
                            }
                        }
                    }
                }
            }
            catch
            {
                // A message that could not be read or shown does not end the chat: while the connection
                // is open, the next messages are still received (a failed receive leaves none pending).
                if (Respuesta != "" && _cliente.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    Respuesta = "";
                    // Starts a new receive loop. Because the method is async void, the catch
                    // returns right away while the new loop keeps running.
                    RecibirMensaje();
                }
            }
        }


        /// <summary>
        /// Element 0 holds "mensaje" and element 1 holds "users", a JSON list of names that is
        /// deserialized again into strings.
        /// </summary>
        private void ProcesarMensajes(String xRespuesta)
        {
            Newtonsoft.Json.Linq.JArray listas = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JArray>(xRespuesta);
            String mensaje = (listas[0]["mensaje"]).ToString();
            List<string> users = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>((listas[1]["users"]).ToString());

            // A new list replaces the old one. It fills when the template runs, so it holds the
            // labels currently on screen.
            listaUsers = new List<object>();

            // Definir el template para cada elemento
            usersChat.ItemTemplate = new Microsoft.Maui.Controls.DataTemplate(() =>
            {
                // Crear un VerticalStackLayout para contener los labels
                var stackLayout = new Microsoft.Maui.Controls.VerticalStackLayout
                {
                    Padding = 10
                };

                // Agregar un label por cada usuario
                foreach (string user in users)
                {
                    var label = new Microsoft.Maui.Controls.Label
                    {
                        Text = user,
                    };
                    var tapGestureRecognizer = new Microsoft.Maui.Controls.TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += TapReg_Tapped;
                    label.GestureRecognizers.Add(tapGestureRecognizer);
                    stackLayout.Children.Add(label);
                    listaUsers.Add(label);
                }

                return stackLayout;
            });

            // A source with a single item makes the template run once, giving one stack that holds
            // every user label. The item's own value is never shown.
            usersChat.ItemsSource = new List<string>
            {
                "nada"
            };
        }

        /// <summary>
        /// Opens the tapped user's conversation. It clears the new-message flag on the label, sets
        /// the partner name and replays that partner's stored messages.
        /// </summary>
        private void TapReg_Tapped(object sender, Microsoft.Maui.Controls.TappedEventArgs e)
        {
            ((Microsoft.Maui.Controls.Label)sender).Text = ((Microsoft.Maui.Controls.Label)sender).Text.Replace(" nuevo mensaje", "");
            userChatTo.Text = ((Microsoft.Maui.Controls.Label)sender).Text.Replace(" nuevo mensaje", "");
            usersgmtmensajes.IsVisible = true;

            //agregamos los que esten guardados en memoria
            var dicUserExiste = listaDeMensajes.FirstOrDefault(
                items => items.ContainsKey(userChatTo.Text.Replace(" ", "_"))
                );
            // A partner with no history shows no replayed bubbles, but the editor still opens.
            if (dicUserExiste != null)
            {
                char[] delimitadores = ['¬'];
                // TrimEnd drops the final '¬' so Split leaves no empty last piece. For example,
                // "[a]¬[b]¬" becomes "[a]" and "[b]", and each is parsed as a JSON array.
                foreach (String mensjCadaUno in dicUserExiste[userChatTo.Text.Replace(" ", "_")].ToString().TrimEnd('¬').Split(delimitadores))
                {
                    Newtonsoft.Json.Linq.JArray listas = Newtonsoft.Json.Linq.JArray.Parse(mensjCadaUno);
                    // A message with no "deuser" field came from EnviarMensaje and is drawn green
                    // on the left. A sender field means it was received and is drawn yellow on the
                    // right.
                    if (listas[0]["deuser"] == null)
                    {
                        //Agregamos el mensaje
                        var bordo = new Microsoft.Maui.Controls.Border
                        {
                            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                            {
                                CornerRadius = 10,
                            },
                            Margin = new Microsoft.Maui.Thickness(0, 2, 40, 2) // Margen: izquierda, arriba, derecha, abajo
                        };

                        // Crear un label para mostrar el texto
                        var lblIzq = new Microsoft.Maui.Controls.Label
                        {
                            BackgroundColor = Microsoft.Maui.Graphics.Colors.LightGreen,
                            Padding = new Microsoft.Maui.Thickness(10, 0, 0, 0)
                        };
                        lblIzq.Text = listas[0]["mensaje"].ToString();
                        bordo.Content = lblIzq;

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            usersgmtmensajes.Children.Add(bordo);
                        });

                    }
                    else
                    {
                        var bordo = new Microsoft.Maui.Controls.Border
                        {
                            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
                            {
                                CornerRadius = 10,
                            },
                            Margin = new Microsoft.Maui.Thickness(40, 2, 0, 2) // Margen: izquierda, arriba, derecha, abajo
                        };
                        // Crear un label para mostrar el texto

                        var lblDer = new Microsoft.Maui.Controls.Label
                        {
                            BackgroundColor = Microsoft.Maui.Graphics.Colors.LightYellow,
                            Padding = new Microsoft.Maui.Thickness(10, 0, 0, 0)
                        };
                        lblDer.Text = listas[0]["mensaje"].ToString();
                        bordo.Content = lblDer;

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            usersgmtmensajes.Children.Add(bordo);
                        });
                    }
                }
            }

            // Hides the user list and shows the message editor and the send label for the open
            // conversation.
            usersChat.IsVisible = false;
            chatmessage.IsVisible = true;
            eviarChatlbl.IsVisible = true;
        }

        /// <summary>
        /// Asks for a normal close and disposes the client. Any exception, including the one raised
        /// when no client was ever created, is swallowed.
        /// </summary>
        public void Desconectar()
        {
            try
            {
                _cliente.CloseAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "cierre normal", CancellationToken.None);
                _cliente.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Creates the shared instance on the first call and returns the same one on every later
        /// call.
        /// </summary>
        public static chatClaseDorbeno GetInstance()
        {
            if (instance == null)
            {
                instance = new chatClaseDorbeno();
            }
            return instance;
        }
    }
}
