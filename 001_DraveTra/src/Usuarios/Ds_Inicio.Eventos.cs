/*
 * Handles the start page's menu actions, profile menu, preferences and chat panel. Most menu
 * handlers first close the side menu if it is showing. They then build a screen, give it a back
 * reference through dsinicio and size it to the page height minus the menu button height minus 40.
 * Last, they replace whatever botoneraIni holds with it, and botoneraIni_SizeChanged keeps that
 * single child's height in step later. Other handlers open their screen in a separate window, or
 * fetch a URL by name from the business layer and load it into a web view window. The chat
 * handlers switch the panel between its icon, a user list and a conversation view, and send or
 * reconnect through _chatClaseDorbeno.
 */
using CapaDeNegocio;
using DraveTra.Administracion;
using DraveTra.Herramientas;
using DraveTra.Neuronas;
using DraveTra.Servicios;
using DraveTra.WebPortales;
using Newtonsoft.Json;
using System.Data;
using System.Diagnostics;
using System.Net.Mail;
using System.Net.WebSockets;
using static System.Net.Mime.MediaTypeNames;
using static Microsoft.Maui.ApplicationModel.Permissions;


namespace DraveTra.Usuarios
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ds_Inicio : ContentPage
    {
        /// <summary>
        /// Example: with the page 800 high and VerMenus 50 high, the search screen asks for 800 -
        /// 50 - 40 = 710.
        /// </summary>
        public async void busquedaDeExpedientesToolStripMenuItem_click()
        {
            // VerMenus_Clicked is called with the menu button as sender, as if it were clicked,
            // only while the side menu list is showing.
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            BusquedaServiciosDorbeno window_busqueda = new BusquedaServiciosDorbeno();
            window_busqueda.dsinicio = this;
            window_busqueda.HeightRequest = this.Height - VerMenus.Height - 40;
            // Clearing first removes whatever botoneraIni held, including the botonera button
            // panel built with the page. The new screen is then its only child, the Children[0]
            // that botoneraIni_SizeChanged resizes.
            botoneraIni.Children.Clear();
            botoneraIni.Children.Add(window_busqueda);
        }
        /// <summary>
        /// Same steps as the search screen, hosting the quality sheet screen.
        /// </summary>
        public async void cumplimientohojacalidad_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            HojaCalidad window_hoja_calidad = new HojaCalidad();
            window_hoja_calidad.dsinicio = this;
            window_hoja_calidad.HeightRequest = this.Height - VerMenus.Height - 40;
            botoneraIni.Children.Clear();
            botoneraIni.Children.Add(window_hoja_calidad);
        }
        public async void busquedallamadas_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            CallSearch window_callsearch = new CallSearch();
            window_callsearch.dsinicio = this;
            window_callsearch.HeightRequest = this.Height - VerMenus.Height - 40;
            botoneraIni.Children.Clear();
            botoneraIni.Children.Add(window_callsearch);
        }
        public void facturacionToolStripMenuItem_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            Facturacion window_facturacion = new Facturacion();
            window_facturacion.dsinicio = this;
            window_facturacion.HeightRequest = this.Height - VerMenus.Height - 40;
            botoneraIni.Children.Clear();
            botoneraIni.Children.Add(window_facturacion);
        }
        /// <summary>
        /// Unlike most handlers, this leaves the side menu as it is and opens the capture page in
        /// its own window. client_id and DeWhatsapp are set before the page is shown.
        /// </summary>
        public void whappcaptToolStripMenuItem_click()
        {
            ServociosDorbeno window_captura = new ServociosDorbeno();
            window_captura.client_id = "4";
            window_captura.DeWhatsapp = true;
            Window window = new Window { Page = window_captura };
            Microsoft.Maui.Controls.Application.Current.OpenWindow(window);
        }
        public void crearclave_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            NeuronasDorbeno window_clave = new NeuronasDorbeno();
            window_clave.dsinicio = this;
            window_clave.HeightRequest = this.Height - VerMenus.Height - 40;
            botoneraIni.Children.Clear();
            botoneraIni.Children.Add(window_clave);
        }

        /// <summary>
        /// The calculator page opens in a new window rather than in botoneraIni, so the current
        /// screen stays in place.
        /// </summary>
        public void calculadoraToolStripMenuItem1_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());

            calculadoraIvaRet window_calculadora = new calculadoraIvaRet();
            Window window = new Window { Page = window_calculadora };
            Microsoft.Maui.Controls.Application.Current.OpenWindow(window);
        }
        public void calculadoraToolStripMenuItem_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            // Starts calc.exe by file name through the operating system, so this depends on that
            // program being found on the host.
            Process.Start("calc.exe");
        }
        public async void exitToolStripMenuItem_click()
        {
            // Awaiting the alert means no window closes until the user dismisses it.
            await DisplayAlert("GRUAS DORBENO", "ADIOS!!!", "OK");

            // Cierra todas las ventanas menos la principal
            foreach (var window in Microsoft.Maui.Controls.Application.Current.Windows.ToList())
            {
                // The page's own window is skipped here and closed last. Windows was copied with
                // ToList, so the loop does not walk the live collection that CloseWindow changes.
                if (window != this.Window)
                {
                    Microsoft.Maui.Controls.Application.Current.CloseWindow(window);
                }
            }

            // Cierra la ventana principal
            Microsoft.Maui.Controls.Application.Current.CloseWindow(this.Window);
        }
        public void zonasToolStripMenuItem_click()
        {
            if(MiCollectionView.IsVisible)VerMenus_Clicked(VerMenus, new EventArgs());
            CapaDeNegocio.CapaDeNegocio getUrls = new CapaDeNegocio.CapaDeNegocio();
            // getUrlByName looks a link up by its name key, here zones_map, and the link is read
            // from url_link in the first returned row. With no rows, Rows[0] throws and no window
            // opens.
            getUrls.commandText = "getUrlByName";
            getUrls.dataCommand = new Dictionary<string, object>();
            getUrls.dataCommand.Add("name", "zones_map");
            var url = getUrls.ProcesarSolicitudes().Rows[0]["url_link"].ToString();
            NavegadorWeb window_navDORBENO = new NavegadorWeb();
            // The web view inside NavegadorWeb is found by its registered name and cast to
            // WebView, and its Source is set before the window opens.
            var web = (WebView)window_navDORBENO.FindByName("navegadorwebgmt");
            web.Source = url;
            Window window = new Window { Page = window_navDORBENO };
            // If there is no current application, the null-conditional call skips opening the
            // window.
            Microsoft.Maui.Controls.Application.Current?.OpenWindow(window);
        }
        public void MpiosToolStripMenuItem_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            // Same lookup and window as the zones map, using the zones_mpio key.
            CapaDeNegocio.CapaDeNegocio getUrls = new CapaDeNegocio.CapaDeNegocio();
            getUrls.commandText = "getUrlByName";
            getUrls.dataCommand = new Dictionary<string, object>();
            getUrls.dataCommand.Add("name", "zones_mpio");
            var url = getUrls.ProcesarSolicitudes().Rows[0]["url_link"].ToString();
            NavegadorWeb window_navDORBENO = new NavegadorWeb();            
            var web = (WebView)window_navDORBENO.FindByName("navegadorwebgmt");
            web.Source = url;
            Window window = new Window { Page = window_navDORBENO };
            Microsoft.Maui.Controls.Application.Current?.OpenWindow(window);
        }
        public void costosToolStripMenuItem_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            // Same lookup and window as the zones map, using the costos_tag key.
            CapaDeNegocio.CapaDeNegocio getUrls = new CapaDeNegocio.CapaDeNegocio();
            getUrls.commandText = "getUrlByName";
            getUrls.dataCommand = new Dictionary<string, object>();
            getUrls.dataCommand.Add("name", "costos_tag");
            var url = getUrls.ProcesarSolicitudes().Rows[0]["url_link"].ToString();
            NavegadorWeb window_navDORBENO = new NavegadorWeb();
            var web = (WebView)window_navDORBENO.FindByName("navegadorwebgmt");
            web.Source = url;
            Window window = new Window { Page = window_navDORBENO };
            Microsoft.Maui.Controls.Application.Current?.OpenWindow(window);
        }
        public void navegadorMAPSToolStripMenuItem_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            NavegadorMaps window_nav_maps = new NavegadorMaps();
            window_nav_maps.dsinicio = this;
            window_nav_maps.HeightRequest = this.Height - VerMenus.Height - 40;
            botoneraIni.Children.Clear();
            botoneraIni.Children.Add(window_nav_maps);
        }
        public void permisosYFaltasToolStripMenuItem_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            PermisosFaltas window_permisos = new PermisosFaltas();
            window_permisos.dsinicio = this;
            window_permisos.HeightRequest = this.Height - VerMenus.Height - 40;
            botoneraIni.Children.Clear();
            botoneraIni.Children.Add(window_permisos);
        }
        /// <summary>
        /// Shared body for the daily services summary, kept separate so other callers can reach it
        /// as well as the menu handler below.
        /// </summary>
        private void AbrirResumenServiciosDiarios()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            ServicesReportDorbeno servicesReportDorbeno = new ServicesReportDorbeno();
            servicesReportDorbeno.dsinicio = this;
            servicesReportDorbeno.HeightRequest = this.Height - VerMenus.Height - 40;
            botoneraIni.Children.Clear();
            botoneraIni.Children.Add(servicesReportDorbeno);
        }
        public void resumenDeServiciosDiariosToolStripMenuItem_click()
        {
            AbrirResumenServiciosDiarios();
        }
        public void administactionDeFacturasYServiciosCobradosToolStripMenuItem_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            Adminfacts adminfacts = new Adminfacts();
            adminfacts.dsinicio = this;
            adminfacts.HeightRequest = this.Height - VerMenus.Height - 40;
            botoneraIni.Children.Clear();
            botoneraIni.Children.Add(adminfacts);
        }
        /// <summary>
        /// Opens a modal form for correcting an expediente. Its controls are found by name,
        /// handlers are attached to them, and both client pickers are filled before the modal is
        /// pushed.
        /// </summary>
        public async void correctExp_click()
        {
            if (MiCollectionView.IsVisible) VerMenus_Clicked(VerMenus, new EventArgs());
            CapaDeNegocio.CapaDeNegocio getClients;

            DraveTra.Servicios.CorregirExp capturaview = new DraveTra.Servicios.CorregirExp();
            capturaview.BackgroundColor = Color.FromRgba(200, 200, 200, 0.5);
            capturaview.Padding = new Thickness(20);

            var sOldExp = (Entry)capturaview.FindByName("sOldExp");
            var sNewExp = (Entry)capturaview.FindByName("sNewExp");

            var sOldFolio = (Entry)capturaview.FindByName("sOldFolio");
            var sNewFolio = (Entry)capturaview.FindByName("sNewFolio");

            var iOldClient = (Picker)capturaview.FindByName("iOldClient");
            var iNewClient = (Picker)capturaview.FindByName("iNewClient");

            var save_btn = (Button)capturaview.FindByName("corregirbetn");


            // The old expediente entry stays disabled until the handler below sees SelectedIndex
            // above 0 with an item selected.
            sOldExp.IsEnabled = false;

            iOldClient.SelectedIndexChanged += ((s, e) =>
            {
                if (iOldClient.SelectedIndex > 0 && iOldClient.SelectedItem != null)
                {
                    sOldExp.IsEnabled = true;
                }
                else
                {
                    sOldExp.IsEnabled = false;
                }
            });

            // These locals are captured by the Unfocused and save handlers, so they carry the
            // looked-up expediente between events for as long as the modal lives.
            string oldExp = "";
            string Pentry_id = "";

            // Leaving the field with text looks the expediente up under the chosen client. Leaving
            // it empty sends entry_set_ExpClosed for the stored entry id and clears every field.
            sOldExp.Unfocused += (async (s, e) =>
            {
                if (!string.IsNullOrEmpty(sOldExp.Text))
                {
                    DataAplication userdt = DataAplication.GetInstance();
                    oldExp = sOldExp.Text;

                    CapaDeNegocio.CapaDeNegocio create_exp = new CapaDeNegocio.CapaDeNegocio();
                    create_exp.dataCommand = new Dictionary<string, object>();
                    create_exp.dataCommand.Add("sExp", oldExp);
                    // The old client picker's selected item is cast to Clientes for its Id. The
                    // field is only enabled once a client is selected.
                    create_exp.dataCommand.Add("iClient", (((DraveTra.Servicios.Clientes)iOldClient.SelectedItem)).Id);
                    create_exp.dataCommand.Add("iUi", $"{userdt.dt.Rows[0]["usr_id"]}");
                    create_exp.dataCommand.Add("sIP", userdt.ipUser);
                    create_exp.dataCommand.Add("sVer", "");

                    create_exp.commandText = "entry_get_DataN";
                    var result = create_exp.ProcesarSolicitudes();
                    // With no matching row, the handler returns and oldExp keeps the typed text
                    // while Pentry_id keeps its earlier value.
                    if (result.Rows.Count == 0) return;

                    // A record flagged in edit by another user is refused. Example:
                    // entry_exp_enEdicion "1", entry_usr_editando "12" and current usr_id "7" give
                    // the alert, but if the editor is "7" the lookup continues.
                    if (result.Rows[0]["entry_exp_enEdicion"].ToString() == "1" && result.Rows[0]["entry_usr_editando"].ToString() != userdt.dt.Rows[0]["usr_id"].ToString())
                    {
                        // A second query by entry id fetches the editing user's display name.
                        // Without a row, the alert omits the name.
                        create_exp.commandText = "entry_get_OpenExps_ByEntryId";
                        create_exp.dataCommand = new Dictionary<string, object>();
                        create_exp.dataCommand.Add("Pentry_id", result.Rows[0]["entry_id"].ToString());
                        var resultOpenEdit = create_exp.ProcesarSolicitudes();
                        if (resultOpenEdit.Rows.Count > 0)
                        {
                            await DisplayAlert("SERVICIOS DORBENO", "EL EXPEDIENTE ESTA SIENDO EDITADO POR " + resultOpenEdit.Rows[0]["usr_show_name"].ToString(), "ok");
                        }
                        else
                        {
                            await DisplayAlert("SERVICIOS DORBENO", "EL EXPEDIENTE ESTA SIENDO EDITADO", "ok");
                        }
                        
                        // State is cleared so nothing refers to the refused record.
                        sOldExp.Text = "";
                        oldExp = "";
                        Pentry_id = "";
                        return;
                    }
                    // This saved id is what the empty-field branch later sends to
                    // entry_set_ExpClosed.
                    Pentry_id = result.Rows[0]["entry_id"].ToString();
                }
                else
                {
                    DataAplication userdt = DataAplication.GetInstance();
                    CapaDeNegocio.CapaDeNegocio create_exp = new CapaDeNegocio.CapaDeNegocio();
                    create_exp.dataCommand = new Dictionary<string, object>();
                    create_exp.dataCommand.Add("iEntryId", Pentry_id);
                    create_exp.dataCommand.Add("iUi", $"{userdt.dt.Rows[0]["usr_id"]}");
                    create_exp.dataCommand.Add("sIP", userdt.ipUser);
                    create_exp.commandText = "entry_set_ExpClosed";                    
                    create_exp.ProcesarSolicitudes();
                    
                    sOldExp.Text = "";
                    oldExp = "";
                    Pentry_id = "";
                    sNewExp.Text = "";
                    sOldFolio.Text = "";
                    sNewFolio.Text = "";
                }
            });

            
            // The two Focus calls move focus into sOldExp and out again while its text is empty,
            // the condition under which its Unfocused handler sends entry_set_ExpClosed. Pentry_id
            // is cleared only after these calls.
            save_btn.Clicked += ((s, e) =>
            {
                sOldExp.Text = "";
                oldExp = "";
                sNewExp.Text = "";
                sOldFolio.Text = "";
                sNewFolio.Text = "";
                sOldExp.Focus();

                sNewFolio.Focus();
                Pentry_id = "";

            });

            getClients = new CapaDeNegocio.CapaDeNegocio();
            getClients.commandText = "getAllClients";
            // Clients come from getAllClients. Each row becomes two separate Clientes objects with
            // the same Id and Descripcion, one list per picker.
            var resultValoresClients = getClients.ProcesarSolicitudes();
            List<DraveTra.Servicios.Clientes> LClientsOld = new List<Servicios.Clientes>();

            List<DraveTra.Servicios.Clientes> LClientsNew = new List<Servicios.Clientes>();
            foreach (DataRow row in resultValoresClients.Rows)
            {
                DraveTra.Servicios.Clientes clienteOld = new DraveTra.Servicios.Clientes();
                clienteOld.Id = row["Id"].ToString();
                clienteOld.Descripcion = row["Descripcion"].ToString();
                LClientsOld.Add(clienteOld);
                DraveTra.Servicios.Clientes clienteNew = new DraveTra.Servicios.Clientes();
                clienteNew.Id = row["Id"].ToString();
                clienteNew.Descripcion = row["Descripcion"].ToString();
                LClientsNew.Add(clienteNew);
            }

            iOldClient.ItemsSource = LClientsOld;
            iNewClient.ItemsSource = LClientsNew;
            // The modal is pushed after handlers and item lists are in place, and awaiting it
            // returns once the page is shown.
            await this.Navigation.PushModalAsync(capturaview);
        }

        /// <summary>
        /// Hover highlight for labels hosted in a StackLayout.
        /// </summary>
        private void PointerGestureRecognizer_PointerEntered(object sender, PointerEventArgs e)
        {
            ((Label)sender).BackgroundColor = Colors.LightGray;
            ((Label)sender).TextColor = Colors.DarkOrange;
        }

        /// <summary>
        /// Restores the label's background from its parent StackLayout and sets white text.
        /// </summary>
        private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
        {
            ((Label)sender).BackgroundColor = ((StackLayout)((Label)sender).Parent).BackgroundColor;
            ((Label)sender).TextColor = Colors.White;
        }

        /// <summary>
        /// Toggles the profile menu under the profile image.
        /// </summary>
        private void empleadoperfil_Clicked(object sender, EventArgs e)
        {
            if (menuuser.IsVisible)
            {
                menuuser.IsVisible = false;
            }
            else
            {
                menuuser.IsVisible = true;
            }
        }

        /// <summary>
        /// Hover highlight for the password change label. Opacity is 0.7 both here and on exit, so
        /// it never returns to full.
        /// </summary>
        private void PointerGestureRecognizer_PointerEntered_1(object sender, PointerEventArgs e)
        {
            ((Label)sender).BackgroundColor = Colors.Blue;
            ((Label)sender).TextColor = Colors.White;
            ((Label)sender).Opacity = 0.7;
        }

        private void PointerGestureRecognizer_PointerExited_1(object sender, PointerEventArgs e)
        {
            ((Label)sender).BackgroundColor = Colors.White;
            ((Label)sender).TextColor = Colors.Black;
            ((Label)sender).Opacity = 0.7;
        }

        /// <summary>
        /// The password reset page opens in its own window.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, TappedEventArgs e)
        {
            passwordReset passchange = new passwordReset();
            Window window = new Window { Page = passchange };
            Microsoft.Maui.Controls.Application.Current.OpenWindow(window);
        }

        /// <summary>
        /// Keeps the grid at the page size and places the overlay items from the bottom edge. All
        /// backgrounds get alpha 200 of 255, letting the page background show through.
        /// </summary>
        private void InicioDorbeno_SizeChanged(object sender, EventArgs e)
        {
            // Ajusta las dimensiones de iniciogrid para que coincidan con el tamaño de InicioDorbeno
            iniciogrid.WidthRequest = InicioDorbeno.Width;
            iniciogrid.HeightRequest = InicioDorbeno.Height;
            ((View)windowsopened.Parent).BackgroundColor = Color.FromRgba(255, 255, 255, 200);
            windowsopened.BackgroundColor = Color.FromRgba(255, 255, 255, 200);
            footervl.BackgroundColor = Color.FromRgba(255, 255, 255, 200);

            // Example with the page 1000 wide and 700 high: the footer sits at 100,670 and is 800
            // by 25, the chat icon at 100,640 is 30 by 30, and the chat panel at 100,270 is 350 by
            // 400, ending at the icon's top.
            absolutecontent.SetLayoutBounds(footervl, new Rect(100, InicioDorbeno.Height-30, InicioDorbeno.Width-200, 25));

            absolutecontent.SetLayoutBounds(openchat, new Rect(100, InicioDorbeno.Height - 60, 30, 30));

            absolutecontent.SetLayoutBounds(chatgmt, new Rect(100, InicioDorbeno.Height - 430, 350, 400));


        }

        private void autologin_Toggled(object sender, ToggledEventArgs e)
        {
            // The switch state is stored under autologinsw. Switching off also removes the stored
            // passWD entry from SecureStorage, while switching on stores nothing more here.
            Preferences.Set("autologinsw", autologin.IsToggled);
            if (!autologin.IsToggled)
            {
                SecureStorage.Remove("passWD");
            }
        }

        /// <summary>
        /// Opening the chat panel hides its icon, and closing does the reverse, so one of the two
        /// is showing.
        /// </summary>
        private void TapGestureRecognizer_Tapped_2(object sender, TappedEventArgs e)
        {
            chatgmt.IsVisible = true;
            openchat.IsVisible = false;
        }

        private void TapGestureRecognizer_Tapped_3(object sender, TappedEventArgs e)
        {
            chatgmt.IsVisible = false;
            openchat.IsVisible = true;
        }

        private async void EnviarChatApp(object sender, TappedEventArgs e)
        {
            DataAplication userdt = DataAplication.GetInstance();

            var dataPost = new Dictionary<string, object>();

            // The payload carries the text, the logged user's full name from the first user row
            // and the recipient shown in userChatTo, serialized to JSON before sending.
            dataPost.Add("mensaje", chatmessage.Text);
            dataPost.Add("user", $"{userdt.dt.Rows[0]["usr_full_name"]}");
            dataPost.Add("para", userChatTo.Text);
            

            // EnviarMensaje is not awaited, so the editor is cleared right after the message is
            // handed off.
            _chatClaseDorbeno.EnviarMensaje(JsonConvert.SerializeObject(dataPost));

            chatmessage.Text = "";            


        }

        /// <summary>
        /// The back arrow leaves a conversation for the user list. It clears the messages, hides
        /// the editor and send label, and empties the recipient.
        /// </summary>
        private void TapGestureRecognizer_Tapped_4(object sender, TappedEventArgs e)
        {

            usersgmtmensajes.Children.Clear();
            usersgmtactivos.IsVisible = true;
            usersgmtmensajes.IsVisible = false;
            chatmessage.IsVisible = false;
            eviarChatlbl.IsVisible = false;
            userChatTo.Text = "";


        }

        /// <summary>
        /// Keeps the message scroll area and editor within 300 together. Example: a 60 high editor
        /// leaves the scroll area at 240. Parent.Parent of usersgmtmensajes is that scroll view.
        /// </summary>
        private void chatmessage_SizeChanged(object sender, EventArgs e)
        {
            ((View)usersgmtmensajes.Parent.Parent).HeightRequest = 300 - chatmessage.Height;
        }

        private async void TapGestureRecognizer_Tapped_5(object sender, TappedEventArgs e)
        {
            // Only the exact result CLIENTE CONECTADO leads to ConectarMensaje and then
            // RecibirMensaje. Any other result does nothing.
            var resultado = await _chatClaseDorbeno.ConectarAlchat();
            if (resultado == "CLIENTE CONECTADO")
            {
                ConectarMensaje();
                _chatClaseDorbeno.RecibirMensaje();
            }
        }

        private void fondocolor_SelectedIndexChanged(object sender, EventArgs e)
        {


            // Index 0 and no selection both store an empty BACKCOLOR and change nothing on screen.
            // Higher indexes store the chosen color as JSON, drop the background image and apply
            // _color read back from that stored value.
            if (fondocolor.SelectedIndex > 0)
            {
                Preferences.Set("BACKCOLOR", JsonConvert.SerializeObject((ColoresFondo)fondocolor.SelectedItem));
                BackgroundImageSource = null;
                BackgroundColor = JsonConvert.DeserializeObject<ColoresFondo>(Preferences.Get("BACKCOLOR", ""))._color;
                return;
            }
            Preferences.Set("BACKCOLOR", "");
        }

        private void testsw_Toggled(object sender, ToggledEventArgs e)
        {
            // The test flag lives on the shared SettingsClase instance, and FooterIni runs after
            // it is set, so it sees the new value.
            SettingsClase.GetInstance().Test = testsw.IsToggled;
            FooterIni();
        }

        /// <summary>
        /// Children[0] is whichever screen a menu handler last placed, or the button panel at
        /// start, sized by the same height formula those handlers use.
        /// </summary>
        private void botoneraIni_SizeChanged(object sender, EventArgs e)
        {
            ((View)this.botoneraIni.Children[0]).HeightRequest = this.Height - this.VerMenus.Height - 40;
        }
    }
}
