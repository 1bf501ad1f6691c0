/*
 * Sets up the ServociosDorbeno service form the first time the page loads and fills it from the
 * business layer. ContentPage_Loaded works only while RecargarPagina is true. It loads the
 * client's row through CapaDeNegocio, applies its color, logo, folio and window title, and shows,
 * hides or locks fields by client id and by the logged-in user's role. For a new entry it also
 * seeds the time pickers, and it then hooks many fields' Focused events to evento_ocultarLista.
 * That handler copies the first matching item of every open suggestion list into its Entry before
 * OcultarCampos runs, and GetSecondBenef builds a grid from whatever columns the "getSecondBenef"
 * command returns.
 */
using DraveTra.Usuarios;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Timers;
using CapaDeNegocio;
using System.IO.Compression;
using static DraveTra.Servicios.ServociosDorbeno;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls;
using DraveTra.Servicios;

using ImageMaui = Microsoft.Maui.Controls.Image;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using System.Security.Cryptography;

namespace DraveTra.Servicios;

public partial class ServociosDorbeno
{
    
    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        // RecargarPagina is set to false at the end, so any later Loaded event skips this whole
        // block. Because of that, the many += subscriptions below are made once; running the block
        // again would attach every handler a second time and each would then fire twice per event.
        if (RecargarPagina)
        {
            AllentryView();
            // client_id is a string compared with literal ids. Client "7" appears in both tests,
            // so it gets infocotizado shown and the extra and cost fields hidden.
            if (client_id == "7" || client_id == "29") {
                infocotizado.IsVisible = true;
            }
            // costohl is set again further down: client "44" is hidden here but falls into the
            // else branch there, so its costohl ends up visible.
            if (client_id == "7" || client_id == "5" || client_id == "44"){
                extralbl.IsVisible = false;
                Pentry_extra.IsVisible = false;
                costohl.IsVisible = false;
            }
            // The title is blanked first and replaced with the client's cnt_dx once the client row
            // has loaded.
            this.Window.Title = "";
            CapaDeNegocio.CapaDeNegocio oCapaDeNegocio = new CapaDeNegocio.CapaDeNegocio();
            oCapaDeNegocio.dataCommand = new Dictionary<string, object> { { "client_id", client_id } };
            oCapaDeNegocio.commandText = "getClientData";
            // Only the first returned row is used, so the command must return at least one row for
            // this client; an empty table makes Rows[0] throw and stops the rest of the setup.
            DataTable result = oCapaDeNegocio.ProcesarSolicitudes();
            ClientData = result.Rows[0];

            var Col= Colors.Transparent;

            // The comparison is case-sensitive, so only codes starting with lowercase "ff" get a
            // "#" prefix before FromHex: "ff0000" becomes "#ff0000". Any other value, such as
            // "#3366CC", is handed to Color.Parse unchanged.
            if (ClientData["cnt_color_code"]
                .ToString()
                .StartsWith("ff")) {
                Col = Color.FromHex("#" + ClientData["cnt_color_code"]
               .ToString());
            }
            else {
                Col = Color.Parse(ClientData["cnt_color_code"]
                            .ToString());
            }

            
            servicios_dorbeno.BackgroundColor = Col;
            // If cnt_Logo holds DBNull, the cast to byte[] throws and the empty catch swallows it,
            // so the page carries on without a logo. An empty array also leaves the default image
            // source.
            try {
                byte[] logoClient = (byte[])ClientData["cnt_Logo"];

                if (logoClient.Length > 0) {
                    // The factory lambda builds a new MemoryStream over the same array each time
                    // the image source asks for a stream.
                    cntLogo.Source = ImageSource.FromStream(() => new MemoryStream(logoClient));
                }
            }
            catch {

            }
            // A negative Pentry_id is the case treated as a new entry. It gets a temporary folio
            // made of "T - " and the client's cnt_folio, and, further down, pickers set to the
            // current time.
            if (Pentry_id < 0) {
                Pentry_folio.Text = "T - " + ClientData["cnt_folio"].ToString();
            }

            // For clients "5" and "7" the extended-total section replaces the cost field. An empty
            // cnt_ExtExpLabel, including DBNull, whose ToString is "", keeps the default ecolbl
            // text. Otherwise a colon is appended, so "Extra" shows as "Extra:".
            if (client_id == "5" || client_id == "7") {
                costohl.IsVisible = false;
                xtendedhl.IsVisible = true;

                if (ClientData["cnt_ExtExpLabel"].ToString() != "") {
                    ecolbl.Text = ClientData["cnt_ExtExpLabel"].ToString() + ":";
                }
            }
            else {
                costohl.IsVisible = true;
                xtendedhl.IsVisible = false;

            }



            this.Window.Title = ClientData["cnt_dx"].ToString();
            GetSubCuentas();

            // The role comes from the first row of the logged-in user's table. int.Parse throws if
            // usr_role_id is not numeric. Roles 2, 7, 11 and 18 may edit the operator and truck
            // fields; every other role gets both disabled.
            switch (int.Parse(DataAplication.GetInstance().dt.Rows[0]["usr_role_id"].ToString())) {
                case 2:
                case 7:
                case 11:
                case 18:
                    Pentry_operador_id.IsEnabled = true;
                    Pentry_veh_id.IsEnabled = true;
                    break;
                default:
                    Pentry_operador_id.IsEnabled = false;
                    Pentry_veh_id.IsEnabled = false;
                    break;
            }



            if (Pentry_id < 0) {
                // Only hour and minute are kept. At 14:37:52, each picker gets 14:37:00 and
                // Pentry_open_hora gets the text "14:37".
                Pentry_fecha_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);

                Pentry_tiempomuerto_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);
                Pentry_contact_time_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);

                Pentry_termino_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);
                Pentry_t_reglam_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);
                Pentry_open_hora.Text = DateTime.Now.ToString("HH:mm");
                // These calls run only after the pickers above already hold the current time.
                EntryFecha();
                EntryTiempoMuerto();
                EntryContacto();
                EntryTermino();
                EntryReglamentario();
                GetSecondBenef();
                GetFollowUpsAndComments();
                // The portal IA controls are shown only for the listed clients and, among their
                // users, only for the two usr_id values tested below.
                if (client_id == "4" || client_id == "9" || client_id == "7"|| client_id == "16" || client_id == "25" || client_id == "29")
                {
                    if (DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() == "210"
                            || DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() == "227")
                    {
                        portalIAlbl.IsVisible = true;
                        portalIA.IsVisible = true;
                        ShowPortalIA.IsVisible = false;

                        // Each click builds a fresh modal. A black overlay at 30% opacity hosts a
                        // content modal, and its named "backModal" and "borderModal" elements are
                        // fetched by FindByName; the casts throw if those names are absent from
                        // the modal's markup.
                        ShowPortalIA.Clicked += async (se, ev) =>
                        {

                            Global_modal ventanamodal = new Global_modal
                            {
                                BackgroundColor = Color.FromRgba(0, 0, 0, 0.3)
                            };
                            Global_content_modal contentModal = new Global_content_modal
                            {
                                BackgroundColor = Color.FromRgb(190, 200, 245),

                            };

                            ((FlexLayout)ventanamodal.FindByName("backModal")).Children.Add(contentModal);
                            Border borderModal = (Border)contentModal.FindByName("borderModal");


                            Grid gridm = new Grid();
                            borderModal.Content = gridm;

                            FlexLayout containerButtons = new FlexLayout
                            {
                                Wrap = FlexWrap.Wrap,
                                Direction = FlexDirection.Column,
                                Padding = new Thickness(10),
                                JustifyContent = FlexJustify.Center,
                                AlignItems = FlexAlignItems.Center
                            };

                            // Grid.Add takes column then row, so the password area goes in column
                            // 0, row 1, below the close button in row 0.
                            gridm.Add(containerButtons, 0, 1);

                            Button btnCloseModal = new Button
                            {
                                HorizontalOptions = LayoutOptions.End,
                                VerticalOptions = LayoutOptions.Start,
                                Margin = new Thickness(10),
                                Text = "X",
                                FontAttributes = FontAttributes.Bold
                            };
                            gridm.Add(btnCloseModal, 0, 0);

                            btnCloseModal.Clicked += async (s, e) =>
                            {
                                // PopModalAsync removes the topmost modal, which is this overlay
                                // because it was the last one pushed.
                                await Navigation.PopModalAsync();
                            };

                            Entry txtpass = new Entry
                            {
                                IsPassword = true,
                                WidthRequest = 220,
                                BackgroundColor = Colors.White,
                                Placeholder = "CONTRASEÑA"
                            };
                            containerButtons.Children.Add(txtpass);

                            Button verificationPass = new Button
                            {
                                Text = "Verificar"
                            };
                            containerButtons.Children.Add(verificationPass);

                            await Navigation.PushModalAsync(ventanamodal);
                        };
                    }
                }
            }



            // Subscribed here, inside the run-once block, so Ventana_Destroying is attached a
            // single time.
            this.Window.Destroying += Ventana_Destroying;
            // Service data is loaded only when an expediente number is already present; a null
            // Text is rejected by the second test.
            if (sExpediente.Text != "" && sExpediente.Text != null) {
                GetDataService();
            }

            ReconfigureControls();
            // Focusing any of these fields commits whatever suggestion list is open, so a
            // half-typed value is completed as soon as the user moves to another field.
            sSubClient.Focused += evento_ocultarLista;
            Pentry_fecha.Focused += evento_ocultarLista;

            pentry_horaEntry.Focused += evento_ocultarLista;
            Pentry_autoriza.Focused += evento_ocultarLista;
            sExpediente.Focused += evento_ocultarLista;
            Pentry_costo.Focused += evento_ocultarLista;
            Pentry_xtended_total.Focused += evento_ocultarLista;
            Pentry_extra.Focused += evento_ocultarLista;
            Pentry_diferencia.Focused += evento_ocultarLista;
            Pentry_tiempo_arribo_id.Focused += evento_ocultarLista;
            Pentry_op_has_cash.Focused += evento_ocultarLista;
            Pentry_falla.Focused += evento_ocultarLista;
            subtotal.Focused += evento_ocultarLista;
            iva.Focused += evento_ocultarLista;
            total.Focused += evento_ocultarLista;
            Pentry_bank.Focused += evento_ocultarLista;
            PformaDePago.Focused += evento_ocultarLista;
            Pentry_brand_id.Focused += evento_ocultarLista;
            Pentry_vehiculo.Focused += evento_ocultarLista;
            Pentry_modelo.Focused += evento_ocultarLista;
            Pentry_color.Focused += evento_ocultarLista;
            Pentry_placa.Focused += evento_ocultarLista;
            Pentry_vin.Focused += evento_ocultarLista;
            Pentry_titular.Focused += evento_ocultarLista;
            Pentry_contacto.Focused += evento_ocultarLista;
            Pentry_operador_id.Focused += evento_ocultarLista;
            Pentry_veh_id.Focused += evento_ocultarLista;
            Pentry_tiempomuerto.Focused += evento_ocultarLista;
            Entry_tiempomuerto_hora.Focused += evento_ocultarLista;
            Pentry_grua_tipo_id.Focused += evento_ocultarLista;
            Pentry_d_municipio_dx.Focused += evento_ocultarLista;
            Pentry_colonia_dx.Focused += evento_ocultarLista;
            Pentry_calle_dx.Focused += evento_ocultarLista;
            Pentry_num.Focused += evento_ocultarLista;

            Pentry_ubicacion.Focused += evento_ocultarLista;

            Pentry_origen_url.Focused += evento_ocultarLista;
            Pentry_d_colonia_dx.Focused += evento_ocultarLista;
            Pentry_d_calle_dx.Focused += evento_ocultarLista;
            Pentry_d_num.Focused += evento_ocultarLista;
            Pentry_destino.Focused += evento_ocultarLista;
            Pentry_destino_url.Focused += evento_ocultarLista;
            Pentry_observaciones.Focused += evento_ocultarLista;
        }

        RecargarPagina = false;
    }
    /// <summary>
    /// For each visible suggestion list, it keeps the items whose text starts with what the user
    /// typed, ignoring case, and replaces the Entry text with the first one. Typing "ben" with
    /// "Benito Juárez" first in the list fills in "Benito Juárez". Empty text matches every item,
    /// so the first suggestion is taken. The Entry text must not be null here, because StartsWith
    /// throws on a null argument.
    /// </summary>
    private void evento_ocultarLista(object sender, EventArgs e)
    {
        if (Pentry_FallaColl.IsVisible) {
            var itemParcial1 = sugerenciasFalla.Where(item =>
                        item.fail_dx.StartsWith(Pentry_falla.Text, StringComparison.OrdinalIgnoreCase));

            if (itemParcial1 != null && itemParcial1.Count() > 0) {
                Pentry_falla.Text = itemParcial1.ToList()[0].fail_dx;
            }
        }
        if (autorizacoll.IsVisible) {
            var itemParcial2 = sugerenciasAutoriza.Where(item =>
                     item.auth_fullname.StartsWith(Pentry_autoriza.Text, StringComparison.OrdinalIgnoreCase));

            if (itemParcial2 != null && itemParcial2.Count() > 0) {
                Pentry_autoriza.Text = itemParcial2.ToList()[0].auth_fullname;
            }
        }
        if (Pentry_vehiculoColl.IsVisible) {
            var itemParcial3 = sugerenciasVehiculo.Where(item =>
                     item.car_dx.StartsWith(Pentry_vehiculo.Text, StringComparison.OrdinalIgnoreCase));

            if (itemParcial3 != null && itemParcial3.Count() > 0) {
                Pentry_vehiculo.Text = itemParcial3.ToList()[0].car_dx;
            }
        }
        if (OperadorColl.IsVisible) {
            var itemParcial4 = sugerenciaOperadores.Where(item =>
                      item.emp_showname.StartsWith(Pentry_operador_id.Text, StringComparison.OrdinalIgnoreCase));

            if (itemParcial4 != null && itemParcial4.Count() > 0) {
                Pentry_operador_id.Text = itemParcial4.ToList()[0].emp_showname;
            }
        }
        if (GruaColl.IsVisible) {
            var itemParcial5 = sugerenciaGruas.Where(item =>
                     item.veh_economy.StartsWith(Pentry_veh_id.Text, StringComparison.OrdinalIgnoreCase));

            if (itemParcial5 != null && itemParcial5.Count() > 0) {
                Pentry_veh_id.Text = itemParcial5.ToList()[0].veh_economy;
            }
        }
        if (Pentry_coloniaColl.IsVisible) {
            var itemParcial6 = sugerenciasColoniaOrigen.Where(item =>
                     item.colony_dx.StartsWith(Pentry_colonia_dx.Text, StringComparison.OrdinalIgnoreCase));

            if (itemParcial6 != null && itemParcial6.Count() > 0) {
                Pentry_colonia_dx.Text = itemParcial6.ToList()[0].colony_dx;
                // The colony's Completed handler is called directly, so choosing a colony by
                // leaving the field triggers the same follow-up as pressing Enter.
                Pentry_colonia_dx_Completed(Pentry_colonia_dx, new EventArgs());
            }
        }
        if (Pentry_calleColl.IsVisible) {
            var itemParcial7 = sugerenciasCalleOrigen.Where(item =>
                     item.street_dx.StartsWith(Pentry_calle_dx.Text, StringComparison.OrdinalIgnoreCase));

            if (itemParcial7 != null && itemParcial7.Count() > 0) {
                Pentry_calle_dx.Text = itemParcial7.ToList()[0].street_dx;
            }
        }
        if (Pentry_d_coloniaColl.IsVisible) {
            var itemParcial8 = sugerenciasColoniaDestino.Where(item =>
                   item.colony_dx.StartsWith(Pentry_d_colonia_dx.Text, StringComparison.OrdinalIgnoreCase));

            if (itemParcial8 != null && itemParcial8.Count() > 0) {
                Pentry_d_colonia_dx.Text = itemParcial8.ToList()[0].colony_dx;
                // Same as for the origin: the destination colony's Completed handler runs after
                // the suggestion is committed.
                Pentry_d_colonia_dx_Completed(Pentry_d_colonia_dx, new EventArgs());
            }
        }
        if (Pentry_d_calleColl.IsVisible) {
            var itemParcial9 = sugerenciasCalleDestino.Where(item =>
                     item.street_dx.StartsWith(Pentry_d_calle_dx.Text, StringComparison.OrdinalIgnoreCase));

            if (itemParcial9 != null && itemParcial9.Count() > 0) {
                Pentry_d_calle_dx.Text = itemParcial9.ToList()[0].street_dx;
            }
        }
        // Runs whether or not any list was open or any text was replaced.
        OcultarCampos();
    }
    void AllentryView() {
        // Runs only when portalIA is off at the moment it is called, which is at the very start of
        // the first load.
        if (!portalIA.IsToggled)  {
            List<Entry> allEntry = new List<Entry>();
            allEntry.Add(Pentry_autoriza);
            allEntry.Add(Pentry_vehiculo);
            allEntry.Add(Pentry_colonia_dx);
            allEntry.Add(Pentry_calle_dx);
            allEntry.Add(Pentry_d_colonia_dx);
            allEntry.Add(Pentry_d_calle_dx);
            foreach (var Ent in allEntry) {
                // When a watched Entry loses focus with non-empty text, this searches
                // HistorialCambios for the first collection holding both that Entry and its
                // current text, and counts the collections that hold the Entry.
                Ent.Unfocused += (sn, ev) => {
                    if (!string.IsNullOrEmpty(((Entry)sn).Text)) {
                        var elementContiene = HistorialCambios
                                            .FirstOrDefault(items => items.Contains((Entry)sn) && items.Contains(((Entry)sn).Text));
                        var contieneAlmenosUno = HistorialCambios
                                    .Where(items => items.Contains((Entry)sn));
                        if (contieneAlmenosUno != null) {
                            var itemsConContieneAlmenosUno = contieneAlmenosUno.Count();
                        }
                    }
                };
            }
        }
    }
    void GetSecondBenef() {
        CapaDeNegocio.CapaDeNegocio oCapaDeNegocio = new CapaDeNegocio.CapaDeNegocio();

        oCapaDeNegocio.commandText = "getSecondBenef";
        // Pentry_id is sent as iEntryId. For a new entry this is the same negative id tested in
        // ContentPage_Loaded.
        oCapaDeNegocio.dataCommand = new Dictionary<string,object>() { { "iEntryId", Pentry_id } };

        DataTable tables = oCapaDeNegocio.ProcesarSolicitudes();

        // Rows, columns and children are all cleared, so repeated calls rebuild the grid instead
        // of adding to it.
        hissecondbenef.RowDefinitions.Clear();
        hissecondbenef.ColumnDefinitions.Clear();
        hissecondbenef.Clear();

        // Row 0 holds the gray header labels. Each data row then appends its own row, so 3 columns
        // and 2 rows give a 3 by 3 grid. An empty result leaves only the header row.
        hissecondbenef.RowDefinitions.Add(new RowDefinition());
        foreach (DataColumn column in tables.Columns) {
            var header = new Label
            {
                Text = column.ColumnName,
                Margin=new Thickness(1, 1, 1, 1),
                BackgroundColor=Colors.Gray,
                LineBreakMode=LineBreakMode.CharacterWrap
            };
            hissecondbenef.ColumnDefinitions.Add(new ColumnDefinition());
            // ColumnDefinitions.Count - 1 is the index of the column just added, so the header for
            // the i-th column lands in column i.
            hissecondbenef.Add(header, hissecondbenef.ColumnDefinitions.Count-1 , 0);
        }

        foreach (DataRow row in tables.Rows) {
            hissecondbenef.RowDefinitions.Add(new RowDefinition());
            foreach (DataColumn column in tables.Columns) {
                var myItem = new Label
                {
                    Text = row[column.ColumnName].ToString(),
                    Margin = new Thickness(1, 1, 1, 1),
                    BackgroundColor = Colors.White,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
             // IndexOf(column) gives the same column index the header used, and
             // RowDefinitions.Count - 1 is the row added for this DataRow.
             hissecondbenef.Add(myItem, tables.Columns.IndexOf(column),hissecondbenef.RowDefinitions.Count-1);
            }
        }


    }
}
