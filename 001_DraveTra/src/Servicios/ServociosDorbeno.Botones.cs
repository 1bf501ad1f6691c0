/*
 * Button, switch and entry handlers for the service-capture page. One handler locks the form and
 * another resets it for a new service, either keeping the current data as a copy or clearing it.
 * Others open a modal to correct the expediente, folio and client, write marker text into the
 * origin colonia from two switches, copy an operator message to the clipboard, clean up the
 * expediente, and open an external portal window or trigger its capture. The handlers share page
 * state: Pentry_id (negative for an unsaved service, positive for a stored one), client_id and the
 * folio's "T - " prefix, which several checks read.
 */
using CalendarView.MAUI;
using CapaDeNegocio;
using DraveTra.WebPortales;
using System.Data;
using System.Net.Http.Json;
using System.Net.Sockets;
using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;
using DataTable = System.Data.DataTable;
using TimeSpan = System.TimeSpan;

namespace DraveTra.Servicios;
public partial class ServociosDorbeno : ContentPage
{
    /// <summary>
    /// Puts the form into a view-only state. The expediente entry gets focus but becomes read-only,
    /// and nearly every capture control, date/time entry and action button is disabled. The four
    /// amount entries stay enabled, with cost read-only, so the totals remain visible.
    /// </summary>
    private void DisableControles()
    {

        sExpediente.Focus();
        sSubClient.IsEnabled = false;
        Pentry_autoriza.IsEnabled = false;
        sExpediente.IsReadOnly = true;

        Pentry_xtended_total.IsEnabled = true;
        Pentry_costo.IsEnabled = true;
        Pentry_costo.IsReadOnly = true;
        Pentry_extra.IsEnabled = true;
        Pentry_diferencia.IsEnabled = true;

        Pentry_kms.IsEnabled = false;
        foraneo.IsEnabled = false;
        Pentry_tiempo_arribo_id.IsEnabled = false;
        Pentry_Auxilio_Vial.IsEnabled = false;
        Pentry_op_has_cash.IsEnabled = false;
        Pentry_falla.IsEnabled = false;
        Pentry_brand_id.IsEnabled = false;
        Pentry_vehiculo.IsEnabled = false;
        Pentry_modelo.IsEnabled = false;
        Pentry_color.IsEnabled = false;
        Pentry_placa.IsEnabled = false;
        Pentry_titular.IsEnabled = false;
        Pentry_contacto.IsEnabled = false;
        Pentry_vin.IsEnabled = false;
        PDREP.IsEnabled = false;
        PDREP1.IsEnabled = false;
        Pentry_has_tiempo_muertosw.IsEnabled = false;
        Pentry_operador_id.IsEnabled = false;
        Pentry_veh_id.IsEnabled = false;
        Pentry_grua_tipo_id.IsEnabled = false;

        Pentry_municipio_dx.IsEnabled = false;
        Pentry_colonia_dx.IsEnabled = false;
        Pentry_calle_dx.IsEnabled = false;
        Pentry_num.IsEnabled = false;
        Pentry_ubicacion.IsEnabled = false;
        Pentry_origen_url.IsEnabled = false;
        Pentry_d_municipio_dx.IsEnabled = false;
        Pentry_d_colonia_dx.IsEnabled = false;
        Pentry_d_calle_dx.IsEnabled = false;
        Pentry_d_num.IsEnabled = false;
        Pentry_destino.IsEnabled = false;
        Pentry_destino_url.IsEnabled = false;

        Pentry_observaciones.IsReadOnly = true;
        Pentry_horaespera_id.IsEnabled = false;
        sFolioCalidad.IsEnabled = false;
        Pentry_contact_timeSw.IsEnabled = false;
        Pentry_t_reglamsw.IsEnabled = false;
        Pentry_terminosw.IsEnabled = false;
        savebtn.IsEnabled = false;
        infoserv.IsEnabled = false;
        infoserv.IsEnabled = false;
        savebtn.IsEnabled = false;
        decopiadobtn.IsEnabled = false;
        portalwebbtn.IsEnabled = false;
        corregirbtn.IsEnabled = false;

        Pentry_fecha.IsEnabled = false;
        pentry_horaEntry.IsEnabled = false;
        Pentry_contact_time.IsEnabled = false;
        Entry_contact_time_hora.IsEnabled = false;
        Pentry_tiempomuerto.IsEnabled = false;
        Entry_tiempomuerto_hora.IsEnabled = false;
        Pentry_t_reglam.IsEnabled = false;
        Entry_t_reglam_hora.IsEnabled = false;
        Pentry_termino.IsEnabled = false;
        Entry_termino_hora.IsEnabled = false;
    }
    public async void nuevobtn_Clicked(object? sender, EventArgs e)
    {
 
        // When the client picker is enabled, LiberarExpediente runs before the form is reset.
        if (sSubClient.IsEnabled)
        {
            LiberarExpediente();
        }
        bool answer = false;
        // The keep-data question is asked only when alerts are on, Pentry_id is 0 or more and the
        // portalIA switch is off. Otherwise answer stays false and the full reset branch runs.
        if (showAlerts && Pentry_id > -1 && !portalIA.IsToggled)
        {
            answer = await DisplayAlert("SERVICIOS DORBENO", "¿DESEAS MANTENER LOS DATOS DEL SERVICIO ACTUAL EN EL NUEVO SERVICIOS?", "SI", "NO");
        }
        if (answer)
        {
            // The "T - " prefix is added only when absent, so repeated clicks never double it:
            // "123" becomes "T - 123" and stays so. corregirbtn refuses any folio containing "T".
            Pentry_folio.Text = Pentry_folio.Text.Contains("T - ") ? Pentry_folio.Text : "T - " + Pentry_folio.Text;
            // An id of -1 marks the copy as a new, unsaved service, so the seguimiento button
            // hides because it needs an id above 0.
            Pentry_id = -1;
            seguimientobtn.IsVisible = Pentry_id > 0;
            Pentry_xtended_total.Text = "0";
            Pentry_costo.Text = "0";
            Pentry_extra.Text = "0";
            Pentry_diferencia.Text = "0";
            // Appending "-1" gives the copy its own expediente, e.g. "A100" becomes "A100-1", and
            // copying that again gives "A100-1-1".
            sExpediente.Text = sExpediente.Text + "-1";
            savebtn.Text = "GUARDAR";
            infoserv.Text = "";
            infoserv.BackgroundColor = null;
            sExpediente.IsReadOnly = false;
            GetSecondBenef();
            GetFollowUpsAndComments();
        }
        else
        {
            // Full reset. The dates are set to now, and the hour picker takes only hours and
            // minutes, so 14:37:52 becomes 14:37, matching the "HH:mm" text copied into the
            // open-hour entry.
            Pentry_fecha.Date = DateTime.Now;
            Pentry_open.Date = DateTime.Now;
            Pentry_fecha_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);
            pentry_horaEntry.Text = DateTime.Now.ToString("HH:mm");
            Pentry_open_hora.Text = pentry_horaEntry.Text;

            Pentry_id = -1;
            seguimientobtn.IsVisible = Pentry_id > 0;
            sSubClient.SelectedIndex = 0;
            Pentry_autoriza.Text = "";
            // The expediente is restored from Pentry_expedienteOld rather than cleared.
            sExpediente.Text = Pentry_expedienteOld;
            Pentry_xtended_total.Text = "0";
            Pentry_costo.Text = "0";
            Pentry_extra.Text = "0";
            Pentry_diferencia.Text = "0";
            Pentry_kms.Text = "0";
            foraneo.IsToggled = false;
            Pentry_tiempo_arribo_id.SelectedIndex = 0;
            // Road assistance defaults to on for every client except "16".
            Pentry_Auxilio_Vial.IsToggled = client_id != "16" ? true : false;
            Pentry_op_has_cash.Text = "0";
            Pentry_falla.Text = "0";
            Pentry_brand_id.SelectedIndex = 0;
            Pentry_vehiculo.Text = "";
            Pentry_modelo.SelectedIndex = 0;
            Pentry_color.SelectedIndex = 0;
            Pentry_placa.Text = "";
            Pentry_titular.Text = "";
            Pentry_contacto.Text = "";
            Pentry_vin.Text = "";
            PDREP.IsToggled = false;
            PDREP1.IsToggled = false;
            Pentry_has_tiempo_muertosw.IsToggled = false;
            Pentry_operador_id.Text = "";
            Pentry_veh_id.Text = "";
            Pentry_grua_tipo_id.SelectedIndex = 0;

            Pentry_municipio_dx.SelectedIndex = 0;
            Pentry_colonia_dx.Text = "";
            Pentry_calle_dx.Text = "";
            Pentry_num.Text = "";
            Pentry_ubicacion.Text = "";
            Pentry_origen_url.Text = "";
            Pentry_d_municipio_dx.SelectedIndex = 0;
            Pentry_d_colonia_dx.Text = "";
            Pentry_d_calle_dx.Text = "";
            Pentry_d_num.Text = "";
            Pentry_destino.Text = "";
            Pentry_destino_url.Text = "";

            Pentry_observaciones.Text = "";
            Pentry_horaespera_id.Text = "0";
            sFolioCalidad.Text = "";
            Pentry_folio.Text = Pentry_folio.Text.Contains("T - ") ? Pentry_folio.Text : "T - " + Pentry_folio.Text;
            Pentry_contact_timeSw.IsToggled = false;
            Pentry_t_reglamsw.IsToggled = false;
            Pentry_terminosw.IsToggled = false;
            savebtn.Text = "GUARDAR";
            infoserv.Text = "";
            infoserv.BackgroundColor = null;
            sExpediente.IsReadOnly = false;
            // Clearing the suggestion lists keeps lookups from the previous service from showing.
            Pentry_vehiculoColl.ItemsSource = null;
            Pentry_coloniaColl.ItemsSource = null;
            Pentry_calleColl.ItemsSource = null;
            Pentry_d_calleColl.ItemsSource = null;
            Pentry_d_coloniaColl.ItemsSource = null;
            // Both branches reload the second beneficiary and the follow-ups after the id has been
            // reset.
            GetSecondBenef();
            GetFollowUpsAndComments();
        }
        EnableControles();
    }


    private async void corregirbtn_Clicked(object? sender, EventArgs e)
    {
        // Correction is offered only for a stored service (id above 0) that is not in the
        // REACTIVAR state, has an expediente, and has a folio without "T". This rejects unsaved
        // copies carrying the "T - " prefix.
        if (savebtn.Text != "REACTIVAR" && Pentry_id > 0 && sExpediente.Text != "" && !Pentry_folio.Text.Contains("T"))
        {
            CorregirExp corregirExp = new CorregirExp();
            corregirExp.servicios = this;
            // The modal's controls are found by name and cast. These names must match the ones in
            // CorregirExp's layout, or the casts or later property sets fail.
            Entry sOldExp = (Entry)corregirExp.FindByName("sOldExp");
            Entry sNewExp = (Entry)corregirExp.FindByName("sNewExp");
            Entry sOldFolio = (Entry)corregirExp.FindByName("sOldFolio");
            Entry sNewFolio = (Entry)corregirExp.FindByName("sNewFolio");
            Picker iOldClient = (Picker)corregirExp.FindByName("iOldClient");
            Picker iNewClient = (Picker)corregirExp.FindByName("iNewClient");
            sOldExp.Text = sExpediente.Text;
            sOldFolio.Text = Pentry_folio.Text;
            // getAllClients runs once. Each row builds two separate Clientes objects, so the old
            // and new pickers get distinct lists with equal content in the same order.
            CapaDeNegocio.CapaDeNegocio sql = new CapaDeNegocio.CapaDeNegocio() { commandText = "getAllClients" };
            DataTable dt_clients = sql.ProcesarSolicitudes();
            List<Clientes> clientes = new List<Clientes>();
            List<Clientes> clientes2 = new List<Clientes>();
            foreach (DataRow dr in dt_clients.Rows)
            {
                Clientes cliente = new Clientes();
                cliente.Id = dr["Id"].ToString();
                cliente.Descripcion = dr["Descripcion"].ToString();
                clientes.Add(cliente);

                Clientes cliente1 = new Clientes();
                cliente1.Id = dr["Id"].ToString();
                cliente1.Descripcion = dr["Descripcion"].ToString();
                clientes2.Add(cliente1);
            }
            iOldClient.ItemsSource = clientes;
            iNewClient.ItemsSource = clientes2;
            // Because both lists share the row order, the index of the current client in the old
            // picker also selects it in the new one. If no Id equals client_id, both pickers stay
            // unselected.
            foreach (var item in iOldClient.ItemsSource)
            {
                if (((Clientes)item).Id == client_id)
                {
                    iOldClient.SelectedItem = item;
                    iNewClient.SelectedIndex = iOldClient.SelectedIndex;
                    break;
                }
            }
            // The modal holds a reference back to this page through servicios, set above.
            await Navigation.PushModalAsync(corregirExp);
        }
        else
        {
            await DisplayAlert("GRUAS DORBENO", "NO SE ENCONTRARON DATOS A CORREGIR", "OK");
        }
    }
    private void foraneo_Toggled(object sender, ToggledEventArgs e)
    {
        // The kms section shows only while foraneo is on. Turning it off resets kms to 0, and also
        // the cost when costohl is visible. Costs are then recomputed on every toggle in either
        // direction.
        Pentry_kmshsl.IsVisible = foraneo.IsToggled;
        if (!foraneo.IsToggled)
        {
            Pentry_kms.Text = "0";
            if (costohl.IsVisible)
            {
                Pentry_costo.Text = "0";
            }
        }
        ObtenerCostosDorbeno();
    }
    private void PDREP_Toggled(object sender, ToggledEventArgs e)
    {
        // While the switch is on, "**D-ROAD**" is prepended once, guarded by the Contains check.
        // Turning it off removes every occurrence. An empty colonia gets the bare marker whatever
        // the switch state, so switching off on an empty field still writes it.
        if (!string.IsNullOrEmpty(Pentry_colonia_dx.Text))
        {
            if (PDREP.IsToggled)
            {
                if (!Pentry_colonia_dx.Text.Contains("**D-ROAD**"))
                {
                    Pentry_colonia_dx.Text = "**D-ROAD**" + Pentry_colonia_dx.Text;
                }
            }
            else
            {
                Pentry_colonia_dx.Text = Pentry_colonia_dx.Text.Replace("**D-ROAD**", "");
            }
        }
        else
        {
            Pentry_colonia_dx.Text = "**D-ROAD**";
        }
    }
    private void PDREP1_Toggled(object sender, ToggledEventArgs e)
    {
        // Same rule with "**E. PESADO**". Both markers can coexist, e.g. "**E.
        // PESADO****D-ROAD**Centro".
        if (!string.IsNullOrEmpty(Pentry_colonia_dx.Text))
        {
            if (PDREP1.IsToggled)
            {
                if (!Pentry_colonia_dx.Text.Contains("**E. PESADO**"))
                {
                    Pentry_colonia_dx.Text = "**E. PESADO**" + Pentry_colonia_dx.Text;
                }
            }
            else
            {
                Pentry_colonia_dx.Text = Pentry_colonia_dx.Text.Replace("**E. PESADO**", "");
            }
        }
        else
        {
            Pentry_colonia_dx.Text = "**E. PESADO**";
        }
    }
    private void whatsapbtn_Clicked(object sender, EventArgs e)
    {
        // getData4Clipboard is keyed by the current Pentry_id. Only the Clipboard column of the
        // first row is copied, and nothing happens when no row comes back.
        CapaDeNegocio.CapaDeNegocio sql = new()
        {
            dataCommand = new Dictionary<string, object>{
                            { "iEntryId", Pentry_id }
                        },
            commandText = "getData4Clipboard"
        };
        DataTable dt_datos = sql.ProcesarSolicitudes();
        if (dt_datos.Rows.Count > 0)
        {
            Clipboard.SetTextAsync(dt_datos.Rows[0]["Clipboard"].ToString());
            DisplayAlert("GRUAS DORBENO", "MENSAJE PARA EL OPERADOR: " + Pentry_operador_id.Text + " COPIADO, ABRE WHATSAPP PARA ENVIARLO", "OK");
        }
    }
    private void sExpediente_TextChanged(object? sender, TextChangedEventArgs e)
    {
        Entry entry = (Entry)sender;
        // Prefix stripping while typing applies only to unsaved services with text. For clients
        // "4" and "16" a leading "04" is removed. Setting Text raises this handler again, so
        // "0404123" ends as "123".
        if (Pentry_id < 0 && !string.IsNullOrEmpty(entry.Text))
        {
            if (client_id == "4" && entry.Text.StartsWith("04"))
            {
                entry.Text = entry.Text[2..];
            }
            if (client_id == "16" && entry.Text.StartsWith("04"))
            {
                entry.Text = entry.Text[2..];
            }
        }
    }
    private void sExpediente_Unfocused(object? sender, FocusEventArgs e)
    {
        try
        {
            // The loop removes newline, carriage return, tab, colon, space, semicolon, comma and
            // period. Backslash and slash are turned into "-" instead.
            string caracterestring = "\n\r\t: \\/;,.";
            for (int c = 0; c < caracterestring.Length; c++)
            {
                char caracter = caracterestring[c];
                if (caracter.ToString() == "\\" || caracter.ToString() == "/")
                {
                    if (!string.IsNullOrEmpty(sExpediente.Text))
                    {
                        sExpediente.Text = sExpediente.Text.Replace(caracter.ToString(), "-");
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(sExpediente.Text))
                    {
                        sExpediente.Text = sExpediente.Text.Replace(caracter.ToString(), "");
                    }
                }
            }
            if (!string.IsNullOrEmpty(sExpediente.Text))
            {
                // This is a single pass, so "A//B" goes to "A--B" and then to "A-B", but "A---B"
                // only becomes "A--B".
                sExpediente.Text = sExpediente.Text.Replace("--", "-");
            }
            Entry entry = (Entry)sender;
            // On leaving the field, client "4" loses a leading "04" and client "16" a leading
            // "04250", e.g. "04250789" becomes "789". Unlike the typing handler, this also applies
            // to saved services. Any exception is swallowed, leaving the text as far as it got.
            if (client_id == "4" && entry.Text.StartsWith("04"))
            {
                if (!string.IsNullOrEmpty(entry.Text))
                {
                    entry.Text = entry.Text[2..];
                }
            }
            if (client_id == "16" && entry.Text.StartsWith("04250"))
            {
                if (!string.IsNullOrEmpty(entry.Text))
                {
                    entry.Text = entry.Text[5..];
                }
            }
        }
        catch
        {
        }
    }

    private async void portalwebbtn_Clicked(object sender, EventArgs e)
    {
        // An empty expediente opens a portal. Otherwise the portal window opened earlier is asked
        // to AutoCapturar, and nothing happens if none exists.
        if (sExpediente.Text == "" || sExpediente.Text == null)
        {
            string url = "";
            // The URL is chosen by client_id, with several ids sharing one, and DeWhatsapp
            // overrides it with WhatsApp Web. An unlisted id leaves url empty, which leads to the
            // alert below.
            if (!DeWhatsapp)
            {
                switch (client_id)
                {
                    case "4":
                    case "16":
                        url = "http://pmq.qualitas.com.mx/GRUASQ-APP/firma.gq";
                        break;
                    case "7":
                    case "29":
                        url = "https://management.qonect.com.mx/#/views/login";
                        break;
                    case "9":
                        url = "https://yaab.ikeasistencia.com";
                        break;
                    case "25":
                        url = "https://app.morfeoasistencias.com";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                url = "https://web.whatsapp.com";
            }
            if (url != "")
            {
                // A new NavegadorWeb is created on each click and kept in navegador, so a later
                // click with an expediente can reach it. Its title comes from the second column of
                // ClientData, and it opens in its own window.
                navegador = new NavegadorWeb();
                WebView navegor = (WebView)navegador.FindByName("navegadorwebgmt");
                navegor.Source = url;
                navegador._windowTitle = ClientData.ItemArray[1].ToString();
                navegador.serviciosgmt = this;
                navegador.AutoRefrescar = true;
                navegador.client_id = client_id;

                Window window = new Window
                {
                    Page = navegador,
                };
                Application.Current?.OpenWindow(window);
            }
            else
            {
                await DisplayAlert("GRUAS DORBENO", "NO SE ENCONTRO UNA URL", "OK");
            }
        }
        else
        {
            navegador?.AutoCapturar();
        }
    }
}
