/*
 * Builds and sends the full save of an expediente, and opens the extras and economic-concept
 * editors. Expediente_SaveN fills defaults for unset pickers and blank numbers, may store new cost
 * data, stamps the observations with the coverage note and normalises the expediente number. It
 * then maps the form fields into one parameter dictionary for expediente_SaveN. On an ok result it
 * reports success, deletes the quote record and reloads through GetDataService. The two Focused
 * handlers save first when allowed and then, for an existing entry, push EconomicosDorbeno or
 * ExtrasDorbeno with a reference back to this page, whose Remove* methods adjust the displayed
 * totals.
 */
using System.Data;
using CapaDeNegocio;

using DraveTra.Usuarios;

using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
	
     /// <summary>
     /// Runs synchronously on the UI thread. Callers show the spinner, and the last two lines hide
     /// it on every path that completes without an exception. When showAlerts is false, exactly one
     /// result message is suppressed and the flag is set back to true.
     /// </summary>
     public void Expediente_SaveN()
    {
        // With portalIA on and no model year chosen, the item whose entry_modelo equals the
        // current year is selected and the observations are overwritten with a correction notice;
        // if no item matches, nothing changes. Each item is cast to Años, so another item type
        // throws.
        if(portalIA.IsToggled)
        {
            if (Pentry_modelo.SelectedItem == null || Pentry_modelo.SelectedIndex == 0)
            {
                foreach(var item in Pentry_modelo.ItemsSource)
                {
                    if(((Años)item).entry_modelo == DateTime.Now.Year.ToString())
                    {
                        Pentry_modelo.SelectedItem = item;
                        Pentry_observaciones.Text = "**SE PUSO EL AÑO ACTUAL PORQUE NO SE ENCONTRO EN LOS DATOS, CORREGIRLO.**";
                        break;
                    }
                }
            }
        }
        // Unselected pickers fall back to index 0 and blank kms or cost become 0, so the casts and
        // parses below receive values.
        if (Pentry_grua_tipo_id.SelectedItem == null) Pentry_grua_tipo_id.SelectedIndex = 0;
        if(Pentry_municipio_dx.SelectedItem == null)  Pentry_municipio_dx.SelectedIndex = 0;
        if(Pentry_d_municipio_dx.SelectedItem == null)  Pentry_d_municipio_dx.SelectedIndex = 0;
        if (string.IsNullOrEmpty(Pentry_kms.Text)) Pentry_kms.Text = "0";
        if (string.IsNullOrEmpty(Pentry_costo.Text)) Pentry_costo.Text = "0";

        double dCosto = 0;

        // Non-numeric cost text leaves dCosto at 0, which also skips the cost save below.
        try
        {
            dCosto = double.Parse(Pentry_costo.Text);
        }
        catch(Exception ex)
        {
            string err = ex.Message;
        }
        
        // tcostosave chooses which municipality keys the cost check: origin when on, destination
        // when off. int.Parse(sSave) below throws if that city_id is not numeric.
        string sSave = tcostosave.IsToggled ?((Cities)Pentry_municipio_dx.SelectedItem).city_id:((Cities)Pentry_d_municipio_dx.SelectedItem).city_id;

        // New costs are saved only when kms is still 0, the tow type is past index 0, the city id
        // is positive and the cost is positive; for example kms 0, type index 2, city 15 and cost
        // 850 triggers the save. Any failure is ignored so the main save still runs.
        if (Pentry_kms.Text == "0" && Pentry_grua_tipo_id.SelectedIndex > 0 && int.Parse(sSave) > 0 && dCosto > 0)
        {
            // Guardar Costos Nuevos
            try
            {
                SaveCostosDorbeno();
            }
            catch (Exception ex) 
            {
                
            }
        }
            
        // The coverage note is set when the observations are empty, and otherwise appended after a
        // space unless either variant is already present, so repeated saves do not stack it. The
        // bot variant is used while portalIA is on.
        if (string.IsNullOrEmpty(Pentry_observaciones.Text))
        {
            if(portalIA.IsToggled)
            {
                Pentry_observaciones.Text = "**** LA ASISTENCIA CUBRE TOTAL DEL SERVICIO, PUESTO POR EL BOT ****";
            }
            else
            Pentry_observaciones.Text = "**** LA ASISTENCIA CUBRE TOTAL DEL SERVICIO ****";
        }
        else if(!Pentry_observaciones.Text.Contains("**** LA ASISTENCIA CUBRE TOTAL DEL SERVICIO ****") && !Pentry_observaciones.Text.Contains("**** LA ASISTENCIA CUBRE TOTAL DEL SERVICIO, PUESTO POR EL BOT ****"))
        {
            if (portalIA.IsToggled)
            {
                Pentry_observaciones.Text += " **** LA ASISTENCIA CUBRE TOTAL DEL SERVICIO, PUESTO POR EL BOT ****";
            }
            else
            Pentry_observaciones.Text += " **** LA ASISTENCIA CUBRE TOTAL DEL SERVICIO ****";
        }

        // Same expediente clean-up as sExpediente_Completed, so the saved number is normalised
        // even when that handler never ran.
        foreach (char chr in "\n\r\t: \\/;,.")
        {
            if (chr.ToString() == "\\" || chr.ToString() == "/")
            {
                sExpediente.Text = sExpediente.Text.Replace(chr.ToString(), "-");
            }
            else
                sExpediente.Text = sExpediente.Text.Replace(chr.ToString(), "");
            sExpediente.Text = sExpediente.Text.Replace("--", "-");
        }

        DataAplication cConf = DataAplication.GetInstance();
        Dictionary<string, object> sDictionary = new Dictionary<string, object>();

        sDictionary.Add("Pentry_id", Pentry_id);
        sDictionary.Add("iClient", ClientData["cnt_id"].ToString());
        sDictionary.Add("sSubClient", sSubClient.SelectedItem != null ? ((SubCuentas)sSubClient.SelectedItem).Descripcion : "");
        sDictionary.Add("sExpediente", sExpediente.Text);
        sDictionary.Add("sAutoriza", Pentry_autoriza.Text);
        sDictionary.Add("iUi", cConf.dt.Rows[0]["usr_id"].ToString());
        // Dates go as yyyy-MM-dd followed by a space and the time text; a null date leaves only a
        // space and the time.
        sDictionary.Add("Pentry_open", Pentry_open.Date?.ToString("yyyy-MM-dd") + " " + Pentry_open_hora.Text);
        sDictionary.Add("Pentry_fecha", Pentry_fecha.Date?.ToString("yyyy-MM-dd") + " " + pentry_horaEntry.Text);
        // The assignment time is sent only when the operator entry has a BindingContext; otherwise
        // the value is 1900-01-01 00:00:00, the same placeholder every unset timestamp below uses.
        sDictionary.Add("Pentry_assign", Pentry_operador_id.BindingContext != null ? Pentry_assign.Text : "1900-01-01 00:00:00");
        sDictionary.Add("Pentry_autoriza", Pentry_autoriza.Text);
        sDictionary.Add("Pentry_grua_tipo_id", Pentry_grua_tipo_id.SelectedItem != null ? ((Powtypes)Pentry_grua_tipo_id.SelectedItem).pow_id : "0");
        sDictionary.Add("Pentry_tiempo_arribo_id", Pentry_tiempo_arribo_id.SelectedItem != null ? ((TAs)Pentry_tiempo_arribo_id.SelectedItem).ta_id : "0");
        sDictionary.Add("Pentry_costo", Pentry_costo.Text == null ? 0 : Pentry_costo.Text);
        // Vehicle text longer than 50 characters is cut to its first 45; text of exactly 50 passes
        // unchanged.
        sDictionary.Add("Pentry_vehiculo",(Pentry_vehiculo.Text != null && Pentry_vehiculo.Text.Length > 50 ? Pentry_vehiculo.Text.Substring(0,45) : Pentry_vehiculo.Text));
        sDictionary.Add("Pentry_modelo", Pentry_modelo.SelectedItem == null || Pentry_modelo.SelectedItem == "" ? "" : ((Años)Pentry_modelo.SelectedItem).entry_modelo);
        sDictionary.Add("Pentry_color", Pentry_color.SelectedItem == null || Pentry_color.SelectedItem == "" ? "" : ((Colores)Pentry_color.SelectedItem).color_dx);
        sDictionary.Add("Pentry_placas", Pentry_placa.Text);
        sDictionary.Add("Pentry_vin", Pentry_vin.Text);
        sDictionary.Add("Pentry_falla", Pentry_falla.Text);

        // Operator and tow ids are found by exact match of the displayed text against the loaded
        // suggestion lists; without a match they stay 0. The tow lookup runs only when operator
        // text is present, and it matches Pentry_veh_id against veh_economy.
        string sOperador = "0";

        if(Pentry_operador_id.Text != null && Pentry_operador_id.Text != "" && sugerenciaOperadores != null)
        {
            var filter = sugerenciaOperadores.Where(items => items.emp_showname == Pentry_operador_id.Text);

            if(filter != null && filter.ToList().Count > 0)
            {
                sOperador = filter.ToList()[0].emp_id;
            }
        }

        string sGrua = "0";
        
        if (Pentry_operador_id.Text != null && Pentry_operador_id.Text != "" && sugerenciaGruas != null)
        {
            var filter = sugerenciaGruas.Where(items => items.veh_economy == Pentry_veh_id.Text);

            if (filter != null && filter.ToList().Count > 0)
            {
                sGrua = filter.ToList()[0].veh_id;
            }
        }
        // With blank operator text both ids are sent as integer 0; otherwise they are sent as the
        // resolved string ids.
        sDictionary.Add("Pentry_operador_id", Pentry_operador_id.Text == null || Pentry_operador_id.Text == "" ? 0 : sOperador);
        sDictionary.Add("Pentry_veh_id", Pentry_operador_id.Text == null || Pentry_operador_id.Text == "" ? 0 : sGrua);
        sDictionary.Add("Pentry_op_has_cash", Pentry_op_has_cash.Text == null ? 0 : Pentry_op_has_cash.Text);
        sDictionary.Add("Pentry_contacto", Pentry_contacto.Text);
        // Optional timestamps share one rule: while the switch is on, the value is the date plus
        // the picker's TimeSpan in hh:mm:ss form, and while it is off, the 1900-01-01 placeholder.
        sDictionary.Add("Pentry_contact_time", Pentry_contact_timeSw.IsToggled ? (Pentry_contact_time.Date?.ToString("yyyy-MM-dd") + " " + Pentry_contact_time_hora.Time.ToString()) : "1900-01-01 00:00:00");


        sDictionary.Add("Pentry_termino_id", Pentry_terminosw.IsToggled ? 1 : 0);
        sDictionary.Add("Pentry_termino", Pentry_terminosw.IsToggled ? (Pentry_termino.Date?.ToString("yyyy-MM-dd") + " " + Pentry_termino_hora.Time.ToString()) : "1900-01-01 00:00:00");
        sDictionary.Add("Pentry_tiempomuerto_id", Pentry_has_tiempo_muertosw.IsToggled ? 1 : 0);
        sDictionary.Add("Pentry_has_tiempo_muerto", Pentry_has_tiempo_muerto.IsToggled ? 1 : 0);
        sDictionary.Add("Pentry_tiempomuerto", Pentry_has_tiempo_muertosw.IsToggled ? (Pentry_tiempomuerto.Date?.ToString("yyyy-MM-dd") + " " + Pentry_tiempomuerto_hora.Time.ToString()) : "1900-01-01 00:00:00");
        sDictionary.Add("Pentry_municipio_id", Pentry_municipio_dx.SelectedItem == null ? -1 : ((Cities)Pentry_municipio_dx.SelectedItem).city_id);

        // Origin and destination colony and street ids use the same exact-text match against their
        // suggestion lists, and default to -1 when the text is empty, the list is null or nothing
        // matches.
        string sCol = "-1";
        if(!string.IsNullOrEmpty(Pentry_colonia_dx.Text) && sugerenciasColoniaOrigen != null)
        {
            var filter = sugerenciasColoniaOrigen.Where(items => items.colony_dx == Pentry_colonia_dx.Text);
            if(filter != null && filter.ToList().Count > 0)
            {
                sCol = filter.ToList()[0].colony_id;
            }
        }
        sDictionary.Add("Pentry_colonia_id", sCol);
        
        string sStr = "-1";
        if(!string.IsNullOrEmpty(Pentry_calle_dx.Text) && sugerenciasCalleOrigen != null)
        {
            var filter = sugerenciasCalleOrigen.Where(items => items.street_dx == Pentry_calle_dx.Text);
            if(filter != null && filter.ToList().Count > 0)
            {
                sStr = filter.ToList()[0].street_id;
            }
        }
        
        sDictionary.Add("Pentry_calle_id", sStr);

        sDictionary.Add("Pentry_num", Pentry_num.Text);
        sDictionary.Add("Pentry_CP", "");
        sDictionary.Add("Pentry_ubicacion", Pentry_ubicacion.Text);
        sDictionary.Add("Pentry_d_municipio_id", Pentry_d_municipio_dx.SelectedItem == null ? -1 : ((Cities)Pentry_d_municipio_dx.SelectedItem).city_id);
        string sCola = "-1";
        if (!string.IsNullOrEmpty(Pentry_d_colonia_dx.Text) && sugerenciasColoniaDestino != null)
        {
            var filter = sugerenciasColoniaDestino.Where(items => items.colony_dx == Pentry_d_colonia_dx.Text);
            if (filter != null && filter.ToList().Count > 0)
            {
                sCola = filter.ToList()[0].colony_id;
            }
        }
        sDictionary.Add("Pentry_d_colonia_id", sCola);
        string sStre = "-1";
        if (!string.IsNullOrEmpty(Pentry_d_calle_dx.Text) && sugerenciasCalleDestino != null)
        {
            var filter = sugerenciasCalleDestino.Where(items => items.street_dx == Pentry_d_calle_dx.Text);
            if (filter != null && filter.ToList().Count > 0)
            {
                sStre = filter.ToList()[0].street_id;
            }
        }
        sDictionary.Add("Pentry_d_calle_id", sStre);
        sDictionary.Add("Pentry_d_num", Pentry_d_num.Text);
        sDictionary.Add("Pentry_d_CP", "");
        sDictionary.Add("Pentry_destino", Pentry_destino.Text);
        sDictionary.Add("Pentry_titular", Pentry_titular.Text);
        sDictionary.Add("Pentry_kms", Pentry_kms.Text == null ? 0 : Pentry_kms.Text);
        sDictionary.Add("Pentry_diferencia", Pentry_diferencia.Text == null ? 0 : Pentry_diferencia.Text);
        sDictionary.Add("Pentry_horaespera_id", Pentry_horaespera_id.Text == null ? 0 : Pentry_horaespera_id.Text);
        sDictionary.Add("Pentry_horaespera", Pentry_horaespera_id.Text == null ? 0 : Pentry_horaespera_id.Text);
        sDictionary.Add("Pentry_maniobras", "");
        sDictionary.Add("Pentry_siniestro", Pentry_siniestro.IsToggled ? "True" : "False");
        sDictionary.Add("Pentry_economico", "");
        sDictionary.Add("Pentry_facturacion", "");
        sDictionary.Add("Pentry_terrazeria", "");
        sDictionary.Add("Pentry_carga", "");
        sDictionary.Add("Pentry_sierra", "");
        sDictionary.Add("Pentry_observaciones", Pentry_observaciones.Text);
        // The close time is the current local time whenever the termino switch is on, so every
        // save with it on sends a fresh close time.
        sDictionary.Add("Pentry_close", Pentry_terminosw.IsToggled ? DateTime.Now.ToString("yyyy-MM-dd HH:mm") : "1900-01-01 00:00:00");
        sDictionary.Add("Pentry_canceled", Pentry_canceled.IsToggled ? 1 : 0);
        sDictionary.Add("Pst", "1");
        sDictionary.Add("Pservice_type_id", "1");
        sDictionary.Add("Pentry_brand_id", Pentry_brand_id.SelectedItem == null ? 0 : ((Brands)Pentry_brand_id.SelectedItem).brand_id);
        sDictionary.Add("Pentry_t_reglam", Pentry_t_reglamsw.IsToggled ? Pentry_t_reglam.Date?.ToString("yyyy-MM-dd") + " " + Pentry_t_reglam_hora.Time.ToString() : "1900-01-01 00:00:00");
        sDictionary.Add("Pentry_Auxilio_Vial", Pentry_Auxilio_Vial.IsToggled ? "True" : "False");
        sDictionary.Add("Pentry_extra", Pentry_extra.Text == null || Pentry_extra.Text == "" ? 0 : Pentry_extra.Text);
        sDictionary.Add("Pentry_xtended_total", Pentry_xtended_total.Text == null ? 0 : Pentry_xtended_total.Text);
        sDictionary.Add("Pentry_municipio_dx", Pentry_municipio_dx.SelectedItem == null ? "" : ((Cities)Pentry_municipio_dx.SelectedItem).city_dx);
        // Descriptions of 51 characters or more are sent as empty strings, not truncated.
        sDictionary.Add("Pentry_colonia_dx", Pentry_colonia_dx.Text != null && Pentry_colonia_dx.Text.Length < 51 ? Pentry_colonia_dx.Text : "");
        sDictionary.Add("Pentry_calle_dx", Pentry_calle_dx.Text != null && Pentry_calle_dx.Text.Length < 51 ? Pentry_calle_dx.Text : "");
        sDictionary.Add("Pentry_d_municipio_dx", Pentry_d_municipio_dx.SelectedItem == null ? "" : ((Cities)Pentry_d_municipio_dx.SelectedItem).city_dx);
        sDictionary.Add("Pentry_d_colonia_dx", Pentry_d_colonia_dx.Text != null && Pentry_d_colonia_dx.Text.Length < 51 ? Pentry_d_colonia_dx.Text : "");
        sDictionary.Add("Pentry_d_calle_dx", Pentry_d_calle_dx.Text != null && Pentry_d_calle_dx.Text.Length < 51 ? Pentry_d_calle_dx.Text : "");
        // A folio containing T - is sent as -1; Pentry_folio.Text must be non-null here or
        // Contains throws.
        sDictionary.Add("Pentry_folio", Pentry_folio.Text.Contains("T - ")?"-1":Pentry_folio.Text);
        sDictionary.Add("Pentry_op_has_cashBenef", "0");
        sDictionary.Add("PDREP", PDREP.IsToggled ? 1: 0);
        sDictionary.Add("SinCom", "0");
        sDictionary.Add("Pentry_origen_url", Pentry_origen_url.Text);
        sDictionary.Add("Pentry_destino_url", Pentry_destino_url.Text);
        sDictionary.Add("Puser_ext", cConf.dt.Rows[0]["usr_default_ext"].ToString());
        sDictionary.Add("PSurvey", "0");
        sDictionary.Add("entry_XFer", "0");
        sDictionary.Add("sVer", "");
        sDictionary.Add("sFolioCalidad", sFolioCalidad.Text);
        sDictionary.Add("Pentry_QuienRecibe", Pentry_QuienRecibe.Text);
        sDictionary.Add("Pentry_Comision", "0");
        sDictionary.Add("PchkReqFact", PchkReqFact.IsToggled ? 1 : 0);
        sDictionary.Add("PformaDePago", PformaDePago.SelectedItem != null ? PformaDePago.SelectedItem.ToString() : "0");
        sDictionary.Add("Pentry_bank", Pentry_bank.SelectedItem != null ? Pentry_bank.SelectedItem.ToString() : "0");

        sDictionary.Add("Pclient_email", "");

        CapaDeNegocio.CapaDeNegocio Cg = new();
        Cg.dataCommand = sDictionary;
        Cg.commandText = "expediente_SaveN";
        // Only the first row's result column is read: ok means saved, any other value is shown as
        // the error text, and an empty table gives a generic error and calls OcultarCampos.
        DataTable dtData = Cg.ProcesarSolicitudes();

        if (dtData.Rows.Count > 0)
        {
            if (dtData.Rows[0]["result"].ToString() == "ok")
            {

                if (showAlerts)
                {
                    // An id of -1 selects the created message, and the termino or dead-time switch
                    // selects the finished one. DisplayAlert is not awaited, so execution
                    // continues while the dialog is open.
                    if (Pentry_id == -1)
                        DisplayAlert("GRUAS DORBENO", "EXPEDIENTE CREADO CON EXITO", "CERRAR");

                    else if (Pentry_terminosw.IsToggled || Pentry_has_tiempo_muertosw.IsToggled)
                        DisplayAlert("GRUAS DORBENO", "EXPEDIENTE FINALIZADO CON EXITO", "CERRAR");

                    else
                        DisplayAlert("GRUAS DORBENO", "EXPEDIENTE ACTUALIZADO CON EXITO", "CERRAR");
                }
                else
                    showAlerts = true;

                // After a successful save, any quote record for this expediente is deleted with
                // errors ignored, and the form then reloads from the database.
                try
                {
                    Cg.dataCommand = new Dictionary<string, object>();
                    Cg.dataCommand.Add("sExp", sExpediente.Text);
                    Cg.commandText = "DeleteExpCotizado";
                    Cg.ProcesarSolicitudes();
                }
                catch 
                {  

                }
                GetDataService();
            }
            else
            {
                if (showAlerts)
                    DisplayAlert("GRUAS DORBENO", dtData.Rows[0]["result"].ToString(), "CERRAR");
                else
                    showAlerts = true;
            }

            
        }
        else
        {
            if (showAlerts)
                DisplayAlert("GRUAS DORBENO", "ERROR SIN ESPECIFICAR", "CERRAR");
            else
                showAlerts = true;
            OcultarCampos();
        }

        string qr = "";
        foreach (var item in sDictionary) 
        {
            qr += $"'{item.Value}',";
        }
        qr = "call expediente_SaveN(" + qr.TrimEnd(',') + ")";

        indicadoreSave.IsVisible = false;
        indicadoreSave.IsRunning = false;
    }

    /// <summary>
    /// Subtracts a removed amount from the displayed economic total and formats it to two decimals;
    /// for example 1500.00 minus 250.5 gives 1249.50. decimal.Parse throws on blank or non-numeric
    /// text.
    /// </summary>
    public void RemoveEconomicos(string ValRemove)
    {
        Pentry_xtended_total.Text = (decimal.Parse(Pentry_xtended_total.Text) - decimal.Parse(ValRemove)).ToString("0.00");
    }
    
    /// <summary>
    /// The parameterless overload only re-saves the whole expediente.
    /// </summary>
    public void RemoveEconomicos()
    {
        Expediente_SaveN();
    }

    /// <summary>
    /// Focus is moved away to sExpediente at once. The expediente is saved when allowed, and for an
    /// existing entry the economic-concept editor then opens as a modal page.
    /// </summary>
    private async void _entry_xtended_total_Focused(System.Object sender, FocusEventArgs e)
	{
        indicadoreSave.IsVisible = true;
        indicadoreSave.IsRunning = true;
        sExpediente.Focus();
        bool btnshow = true;
        // A new entry gets the coverage question first, and NO skips the save. Pentry_id is read
        // again after the save, so the editor opens only if it is positive by then.
        if (Pentry_id <= 0 && showAlerts == true)
        {
            btnshow = await DisplayAlert("PAGO DEL SERVICIO!!!", "¿LA ASISTENCIA CUBRE EL PAGO TOTAL DEL SERVICIOS?", "SI", "NO");
        }
        if (btnshow)
        {
            if (savebtn.Text != "REACTIVAR")
            {
                Expediente_SaveN();
            }
            else
            {
                indicadoreSave.IsVisible = false;
                indicadoreSave.IsRunning = false;
            }
        }
        if(Pentry_id > 0)
        {
            // The editor receives the client, expediente, serie, folio and entry id, plus a
            // reference back to this page.
            EconomicosDorbeno s = new();
            s.iCntId = client_id;
            s.sExp = sExpediente.Text;
            s.s2ndKey = "";
            s.sSerie = ClientData["cnt_serie"].ToString();
            s.sFolio = Pentry_folio.Text;
            s.iEntryId = Pentry_id.ToString();
            s.ServicioDorbeno = this;

            // For a service showing REACTIVAR, the first two buttons of the editor's barcontrolshl
            // bar are disabled before it opens; FindByName returns null if that name is absent,
            // and reading Children then throws.
            if (savebtn.Text == "REACTIVAR")
            {
                ((Button)((HorizontalStackLayout)s.FindByName("barcontrolshl")).Children[0]).IsEnabled = false;
                ((Button)((HorizontalStackLayout)s.FindByName("barcontrolshl")).Children[1]).IsEnabled = false;
            }
            await Navigation.PushModalAsync(s);
        }
	}

    /// <summary>
    /// Same subtraction as RemoveEconomicos, applied to the extras total.
    /// </summary>
    public void RemoveExtras(string ValRemove)
    {
        Pentry_extra.Text = (decimal.Parse(Pentry_extra.Text) - decimal.Parse(ValRemove)).ToString("0.00");
    }

    /// <summary>
    /// Same flow as _entry_xtended_total_Focused, opening ExtrasDorbeno instead.
    /// </summary>
    private async void _entry_extra_Focused(System.Object sender, FocusEventArgs e)
    {
        indicadoreSave.IsVisible = true;
        indicadoreSave.IsRunning = true;
        sExpediente.Focus();
        bool btnshow = true;
        if (Pentry_id <= 0 && showAlerts == true)
        {
            btnshow = await DisplayAlert("PAGO DEL SERVICIO!!!", "¿LA ASISTENCIA CUBRE EL PAGO TOTAL DEL SERVICIOS?", "SI", "NO");
        }
        if (btnshow)
        {
            if (savebtn.Text != "REACTIVAR")
            {
                Expediente_SaveN();
            }
            else
            {
                indicadoreSave.IsVisible = false;
                indicadoreSave.IsRunning = false;
            }
        }
        if (Pentry_id > 0)
        {
            ExtrasDorbeno s = new();
            s.iCntId = client_id;
            s.sExp = sExpediente.Text;
            s.s2ndKey = "";
            s.sSerie = ClientData["cnt_serie"].ToString();
            s.sFolio = Pentry_folio.Text;
            s.iEntryId = Pentry_id.ToString();
            s.ServicioDorbeno = this;

            // Same disabling of the editor's first two bar buttons when the caption is REACTIVAR.
            if (savebtn.Text == "REACTIVAR")
            {
                ((Button)((HorizontalStackLayout)s.FindByName("barcontrolshl")).Children[0]).IsEnabled = false;
                ((Button)((HorizontalStackLayout)s.FindByName("barcontrolshl")).Children[1]).IsEnabled = false;
            }
            
            await Navigation.PushModalAsync(s);
        }
    }
}
