/*
 * Loads one existing service record, taken from the first row of a DataTable, into the page's
 * controls, then sets the status banner, the save button text and which controls are editable.
 * DataService first resets the form through nuevobtn_Clicked with alerts turned off. It then maps
 * each column to a control found by name and assigns the value according to the control's runtime
 * type. Afterwards it runs the colony and operator Completed handlers, hides the panels through
 * OcultarCampos, and locks the form when the row says another user is editing it.
 * LiberarExpediente runs when the window is destroyed, and the Toggled handlers stamp the current
 * date and time into their matching pickers and text boxes.
 */
using CalendarView;
using CapaDeNegocio;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using static System.Runtime.InteropServices.JavaScript.JSType;
using String = System.String;

namespace DraveTra.Servicios;
using System;
using System.Diagnostics;
using System.Linq;
using DraveTra.Usuarios;
using System.Drawing;
using Color = Microsoft.Maui.Graphics.Color;
using HtmlAgilityPack;
using System.Data;
using Microsoft.Maui.Platform;
using System.Xml.Serialization;

public partial class ServociosDorbeno : ContentPage
{
    /***********************************/
    // el servicio se esta editando.
    /***********************************/

    private async System.Threading.Tasks.Task DataService(DataTable dt)
    {
        // o is the shared DataAplication instance; the usr_id in the first row of its dt is the
        // logged-in user, compared later with the record's editing user.
        DataAplication o = DataAplication.GetInstance();

        // The current expediente text is held in Pentry_expedienteOld only while the form is reset
        // below, and is cleared right after the reset returns.
        Pentry_expedienteOld = sExpediente.Text;
        // Alerts are switched off only around the reset, so nuevobtn_Clicked runs without
        // prompting, and are turned back on as soon as it returns.
        showAlerts = false;
        // The id is set to -1 before the reset; the real id from the row replaces it right after,
        // so anything the reset reads sees no saved record.
        Pentry_id = -1; this.nuevobtn_Clicked(nuevobtn, new EventArgs());
        showAlerts = true;
        Pentry_expedienteOld = "";


        // Only row 0 is ever read, so an empty table makes this indexer throw; int.Parse also
        // throws when entry_id is not an integer string.
        Pentry_id = int.Parse(dt.Rows[0]["entry_id"].ToString());
        if (sExpediente.Text != dt.Rows[0]["entry_expediente"].ToString())
        {
            sExpediente.Text = dt.Rows[0]["entry_expediente"].ToString();
        }
        // The follow-up button is shown only for a saved record, meaning a positive id.
        seguimientobtn.IsVisible = Pentry_id > 0;
        Pentry_folio.Text = dt.Rows[0]["entry_folio"].ToString();
        // Each column is visited once; a column with no matching control gets a null lookup and is
        // skipped by the null check below.
        foreach (System.Data.DataColumn dtc in dt.Columns)
        {
            // The default control name is "P" plus the column name; for example, column entry_kms
            // resolves to Pentry_kms.
            var VisualElement = this.FindByName("P" + dtc.ColumnName);

            // These overrides cover columns whose control does not follow the "P" rule; for
            // example, entry_placas maps to Pentry_placa and entry_DREP maps to PDREP.
            if (dtc.ColumnName == "entry_subclient")
            {
                VisualElement = this.FindByName("sSubClient");
            }
            if (dtc.ColumnName == "entry_Open")
            {
                VisualElement = this.FindByName("Pentry_open");
            }
            if (dtc.ColumnName == "entry_placas")
            {
                VisualElement = this.FindByName("Pentry_placa");
            }
            if (dtc.ColumnName == "entry_DREP")
            {
                VisualElement = this.FindByName("PDREP");
            }
            if (dtc.ColumnName == "entry_folio_calidad")
            {
                VisualElement = this.FindByName("sFolioCalidad");
            }


            // Dispatch compares the exact runtime type name, so each control goes through only the
            // branch for its own type: Entry, Editor, DatePicker, Switch or Picker.
            if (VisualElement != null)
            {
                if (VisualElement.GetType().Name == "Entry")
                {
                    // The operator column holds an id, but the box shows a name: the id is matched
                    // in sugerenciaOperadores and the first match's emp_showname is shown. An id
                    // of "0", a null list or no match leaves the box empty, and continue skips the
                    // raw assignment below.
                    if (dtc.ColumnName == "entry_operador_id")
                    {
                        string vpos = "";
                        if (dt.Rows[0][dtc.ColumnName].ToString() != "0")
                        {
                            var op = sugerenciaOperadores?.Where(item => item.emp_id == dt.Rows[0][dtc.ColumnName].ToString())
                                .ToList();
                            vpos = op?.Count > 0 ? op[0].emp_showname : vpos;
                        }
                        Pentry_operador_id.Text = vpos;
                        continue;
                    }
                    // The vehicle id gets the same lookup in sugerenciaGruas and shows
                    // veh_economy, or an empty box when there is no match or the id is "0".
                    if (dtc.ColumnName == "entry_veh_id")
                    {
                        string vpos = "";
                        if (dt.Rows[0][dtc.ColumnName].ToString() != "0")
                        {
                            var op = sugerenciaGruas?.Where(item => item.veh_id == dt.Rows[0][dtc.ColumnName].ToString())
                                .ToList();
                            vpos = op?.Count > 0 ? op[0].veh_economy : vpos;
                        }
                        Pentry_veh_id.Text = vpos;

                        continue;
                    }
                    ((Entry)VisualElement).Text = dt.Rows[0][dtc.ColumnName].ToString();
                    // entry_assign is first written raw and then, when non-empty, reparsed and
                    // shown as yyyy-MM-dd HH:mm, which drops the seconds. DateTime.Parse uses the
                    // current culture and throws on text it cannot read.
                    if (dtc.ColumnName == "entry_assign" && dt.Rows[0][dtc.ColumnName].ToString() != "")
                    {
                        Pentry_assign.Text = DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).ToString("yyyy-MM-dd HH:mm");
                    }
                }
                if (VisualElement.GetType().Name == "Editor")
                {
                    ((Editor)VisualElement).Text = dt.Rows[0][dtc.ColumnName].ToString();
                }

                // An empty date is replaced in the DataTable itself with the year-1900 midnight
                // placeholder, so every parse below succeeds. The Year > 1900 checks then treat
                // that placeholder as not recorded, and later reads of this column see the
                // placeholder rather than an empty string.
                if (VisualElement.GetType().Name == "DatePicker")
                {
                    if (dt.Rows[0][dtc.ColumnName].ToString() == "")
                    {
                        dt.Rows[0][dtc.ColumnName] = "1900-01-01 00:00:00";
                    }
                    ((DatePicker)VisualElement).Date = DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString());
                    if (dtc.ColumnName == "entry_fecha")
                    {
                        // Only the hour and minute are carried into the time picker and the text
                        // box; for a stored 14:35:20 the picker gets 14:35 and the box shows
                        // "14:35".
                        Pentry_fecha_hora.Time = TimeSpan.FromHours(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Hour) + TimeSpan.FromMinutes(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Minute);

                        pentry_horaEntry.Text = DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).ToString("HH:mm");
                    }

                    // This column reaches the DatePicker through the Pentry_open override above;
                    // only its hour text is filled here.
                    if (dtc.ColumnName == "entry_Open")
                    {
                        Pentry_open_hora.Text = DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).ToString("HH:mm");
                    }
                    // For each of the four milestone columns, a year after 1900 means the moment
                    // was recorded, so its switch is turned on. Turning it on fires that switch's
                    // Toggled handler, which stamps the current time; that is why the stored time
                    // is written after the switch.
                    if (dtc.ColumnName == "entry_tiempomuerto")
                    {
                        if (DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Year > 1900)
                        {
                            Pentry_has_tiempo_muertosw.IsToggled = true;
                        }


                        // al final estableces el tiempo
                        Pentry_tiempomuerto_hora.Time = TimeSpan.FromHours(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Hour) + TimeSpan.FromMinutes(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Minute);

                        // obtenerlo como string
                        Entry_tiempomuerto_hora.Text = DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).ToString("HH:mm");
                    }
                    if (dtc.ColumnName == "entry_contact_time")
                    {
                        if (DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Year > 1900)
                        {
                            Pentry_contact_timeSw.IsToggled = true;
                        }


                        // al final estableces el tiempo
                        Pentry_contact_time_hora.Time = TimeSpan.FromHours(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Hour) + TimeSpan.FromMinutes(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Minute);

                        // obtenerlo como string
                        Entry_contact_time_hora.Text = DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).ToString("HH:mm");
                    }
                    if (dtc.ColumnName == "entry_t_reglam")
                    {
                        if (DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Year > 1900)
                        {
                            Pentry_t_reglamsw.IsToggled = true;
                        }


                        // al final estableces el tiempo
                        Pentry_t_reglam_hora.Time = TimeSpan.FromHours(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Hour) + TimeSpan.FromMinutes(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Minute);

                        // obtenerlo como string
                        Entry_t_reglam_hora.Text =  DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).ToString("HH:mm");
                    }
                    if (dtc.ColumnName == "entry_termino")
                    {

                        if (DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Year > 1900)
                        {
                            Pentry_terminosw.IsToggled = true;
                        }


                        // al final estableces el tiempo
                        Pentry_termino_hora.Time = TimeSpan.FromHours(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Hour) + TimeSpan.FromMinutes(DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).Minute);

                        // obtenerlo como string
                        Entry_termino_hora.Text = DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString()).ToString("HH:mm");
                    }
                    ((DatePicker)VisualElement).Date = DateTime.Parse(dt.Rows[0][dtc.ColumnName].ToString());

                }

                // A switch is turned on for "1" or any casing of "true"; any other text, including
                // empty, turns it off.
                if (VisualElement.GetType().Name == "Switch")
                    ((Microsoft.Maui.Controls.Switch)VisualElement).IsToggled = dt.Rows[0][dtc.ColumnName].ToString() == "1" || dt.Rows[0][dtc.ColumnName].ToString().ToLower() == "true" ? true : false;

                // A picker's selection is found by comparing each item's key with the stored text;
                // the first match is selected and the loop stops. When nothing matches, or
                // ItemsSource is null, the selection is left as it was.
                if (VisualElement.GetType().Name == "Picker")
                {


                    if (((Picker)VisualElement).ItemsSource != null)
                    {
                        foreach (var item in ((Picker)VisualElement).ItemsSource)
                        {
                            // The default key is the item serialized to JSON with the surrounding
                            // quotes trimmed, which gives the bare text for plain string items;
                            // for example, item ABC serializes to "ABC" and trims to ABC. For the
                            // listed columns a cast to the typed item replaces the key with one
                            // property, and that cast throws if an item is of another type.
                            string id = Newtonsoft.Json.JsonConvert.SerializeObject(item).Trim('"');
                            if (dtc.ColumnName == "entry_subclient")
                            {
                                id = ((SubCuentas)item).Descripcion;
                            }
                            if (dtc.ColumnName == "entry_tiempo_arribo_id")
                            {
                                id = ((TAs)item).ta_id;
                            }
                            if (dtc.ColumnName == "entry_brand_id")
                            {
                                id = ((Brands)item).brand_id;
                            }
                            if (dtc.ColumnName == "entry_modelo")
                            {
                                id = ((Años)item).entry_modelo;
                            }
                            if (dtc.ColumnName == "entry_color")
                            {
                                id = ((Colores)item).color_dx;
                            }
                            if (dtc.ColumnName == "entry_municipio_dx")
                            {
                                id = ((Cities)item).city_dx;
                            }
                            if (dtc.ColumnName == "entry_d_municipio_dx")
                            {
                                id = ((Cities)item).city_dx;
                            }
                            if (dtc.ColumnName == "entry_grua_tipo_id")
                            {
                                id = ((Powtypes)item).pow_id;
                            }

                            // The match is an exact, case-sensitive string comparison against the
                            // stored column text.
                            if (id.ToString() == dt.Rows[0][dtc.ColumnName].ToString())
                            {
                                ((Picker)VisualElement).SelectedItem = item;
                                break;
                            }
                        }
                    }
                }

                

            }

        }

        // Colony texts are set after the loop and their Completed handlers are then called
        // directly, together with the operator's, each passing its own control as the sender.
        Pentry_colonia_dx.Text = dt.Rows[0]["entry_colonia_dx"].ToString();
        Pentry_d_colonia_dx.Text = dt.Rows[0]["entry_d_colonia_dx"].ToString();
        Pentry_colonia_dx_Completed(Pentry_colonia_dx, new EventArgs());
        Pentry_d_colonia_dx_Completed(Pentry_d_colonia_dx, new EventArgs());
        Pentry_operador_id_Completed(Pentry_operador_id, new EventArgs());
        // The street texts are written only after the colony and operator handlers have run.
        Pentry_calle_dx.Text = dt.Rows[0]["entry_calle_dx"].ToString();
        Pentry_d_calle_dx.Text = dt.Rows[0]["entry_d_calle_dx"].ToString();

        // The vehicle text is worked out again with the same lookup as in the loop, this time
        // after the operator Completed handler has run.
        string resultado = "";
        if (dt.Rows[0]["entry_veh_id"].ToString() != "0")
        {
            var op = sugerenciaGruas?.Where(item => item.veh_id == dt.Rows[0]["entry_veh_id"].ToString()).ToList();
            resultado = op?.Count > 0 ? op[0].veh_economy : resultado;
        }
        Pentry_veh_id.Text = resultado;
        // Any kms value other than empty or "0" turns foraneo on; a record with no kms leaves it
        // as the reset left it.
        if (!string.IsNullOrEmpty(Pentry_kms.Text) && Pentry_kms.Text != "0")
        {
            foraneo.IsToggled = true;
        }

       

        // Each panel is hidden inside its own try, so an exception on one does not stop the
        // others; the exceptions are discarded.
        try
        {
            Pentry_FallaColl.IsVisible = false;

        }
        catch { }

        try
        {
            GruaColl.IsVisible = false;

        }
        catch { }

        try
        {
            Pentry_vehiculoColl.IsVisible = false;

        }
        catch { }

        try
        {
            Pentry_coloniaColl.IsVisible = false;

        }
        catch { }

        try
        {
            Pentry_d_coloniaColl.IsVisible = false;

        }
        catch { }
        try
        {
            Pentry_calleColl.IsVisible = false;

        }
        catch { }
        try
        {

            Pentry_d_calleColl.IsVisible = false;

        }
        catch { }

        // An operator text of exactly "0" clears both the operator box and the vehicle box.
        if (Pentry_operador_id.Text == "0")
        {
            Pentry_operador_id.Text = "";
            Pentry_veh_id.Text = "";
        }

        // The banner follows a fixed order: tiempo muerto, then cancelled, then finished, contact
        // and reglamentario; only the first state that is on applies. The first three states also
        // change the save button to REACTIVAR, and when no state is on the button keeps
        // ACTUALIZAR.
        savebtn.Text = "ACTUALIZAR";
        if (Pentry_has_tiempo_muerto.IsToggled)
        {
            infoserv.Text = "TIEMPO MUERTO";
            infoserv.BackgroundColor = Colors.Orange;
            infoserv.TextColor = Colors.Red;
            savebtn.Text = "REACTIVAR";
        }
        else if (Pentry_canceled.IsToggled)
        {
            infoserv.Text = "CANCELADO";
            infoserv.BackgroundColor = Colors.Red;
            infoserv.TextColor = Colors.Wheat;
            savebtn.Text = "REACTIVAR";
        }
        else if (Pentry_terminosw.IsToggled)
        {
            // A finished record that is neither siniestro nor Auxilio_Vial keeps the banner the
            // reset left, but still gets REACTIVAR.
            if (Pentry_siniestro.IsToggled)
            {
                infoserv.Text = "SINIESTRO TERMINADO";
                infoserv.BackgroundColor = Colors.Green;
                infoserv.TextColor = Colors.White;
            }
            else if(Pentry_Auxilio_Vial.IsToggled)
            {
                infoserv.Text = "ASIS. VIAL TERMINADO";
                infoserv.BackgroundColor = Colors.LightGreen;
                infoserv.TextColor = Colors.Blue;
            }
            savebtn.Text = "REACTIVAR";

        }
        else if (Pentry_contact_timeSw.IsToggled)
        {
            infoserv.Text = "CONTACTO";
            infoserv.BackgroundColor = Colors.Blue;
            infoserv.TextColor = Colors.Yellow;
        }
        else if (Pentry_t_reglamsw.IsToggled)
        {
            infoserv.Text = "REGLAMENTARIO";
            infoserv.BackgroundColor = Colors.Yellow;
            infoserv.TextColor = Colors.Blue;
        }
        // Once a record is loaded, the expediente box cannot be typed over.
        sExpediente.IsReadOnly = true;

        // Related data is loaded only now, when Pentry_id already holds the record's id.
        GetSecondBenef();
        GetFollowUpsAndComments();


        // The record counts as held by someone else when entry_exp_enEdicion is "1" and the
        // editing user differs from the logged-in usr_id. In that case the holder's name is
        // fetched with entry_get_OpenExps_ByEntryId and shown, and the form is locked whether or
        // not a row came back.
        if (dt.Rows[0]["entry_exp_enEdicion"].ToString()=="1" && dt.Rows[0]["entry_usr_editando"].ToString() != o.dt.Rows[0]["usr_id"].ToString())
        {
            CapaDeNegocio.CapaDeNegocio c = new CapaDeNegocio.CapaDeNegocio();
            c.commandText = "entry_get_OpenExps_ByEntryId";
            c.dataCommand = new Dictionary<string, object>();
            c.dataCommand.Add("Pentry_id", dt.Rows[0]["entry_id"].ToString());

            DataTable res = c.ProcesarSolicitudes();
            if (res.Rows.Count > 0)
            {
                await DisplayAlert("SERVICIOS DORBENO", "EL EXPEDIENTE ESTA SIENDO EDITADO POR " + res.Rows[0]["usr_show_name"], "ok");
            }
            DisableControles();
        }




        // sSubClient.IsEnabled is the test for whether the form is still unlocked. A finished,
        // cancelled or tiempo muerto record is locked except for its save button, so the only
        // action left is reactivating it.
        if (savebtn.Text == "REACTIVAR" && sSubClient.IsEnabled) // no si otro usuario lo está editando (DisableControles arriba)
        {
            DisableControles();
            savebtn.IsEnabled = true;
        }

        // The panels are hidden again, this time also the autorization and operator panels that
        // the earlier block leaves alone.
        OcultarCampos();

        // SaveAutoEconFact runs only when both sExtras and damnt hold non-empty text.
        if (!string.IsNullOrEmpty(sExtras) && !string.IsNullOrEmpty(damnt))
        {
            SaveAutoEconFact();
        }

    }

    /// <summary>
    /// Hides the nine panel controls whose names end in Coll. Each one sits in its own try with the
    /// exception ignored, so one failing control does not keep the rest visible.
    /// </summary>
    public void OcultarCampos()
    {

        try
        {
            autorizacoll.IsVisible = false;

        }
        catch { }
        try
        {
            Pentry_FallaColl.IsVisible = false;

        }
        catch { }
        try
        {
            Pentry_vehiculoColl.IsVisible = false;

        }
        catch { }
        try
        {

            OperadorColl.IsVisible = false;

        }
        catch { }
        try
        {
            GruaColl.IsVisible = false;

        }
        catch { }
        try
        {
            Pentry_coloniaColl.IsVisible = false;

        }
        catch { }
        try
        {
            Pentry_calleColl.IsVisible = false;

        }
        catch { }
        try
        {

            Pentry_d_coloniaColl.IsVisible = false;

        }
        catch { }
        try
        {

            Pentry_d_calleColl.IsVisible = false;

        }
        catch { }
    }

    /// <summary>
    /// This handler runs on every change, on or off, and stamps the current date and hour:minute
    /// into the picker and its text box; when DataService sets the switch from stored data, it
    /// overwrites these values afterwards.
    /// </summary>
    private void Pentry_terminosw_Toggled(object sender, ToggledEventArgs e)
    {
        Pentry_termino.Date = DateTime.Now;
        Pentry_termino_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);

        // obtenerlo como string
        Entry_termino_hora.Text = DateTime.Now.ToString("HH:mm");
    }

    private void Pentry_t_reglamsw_Toggled(object sender, ToggledEventArgs e)
    {
        Pentry_t_reglam.Date = DateTime.Now;
        Pentry_t_reglam_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);

        // obtenerlo como string
        Entry_t_reglam_hora.Text = DateTime.Now.ToString("HH:mm");
    }

    private void Pentry_contact_timeSw_Toggled(object sender, ToggledEventArgs e)
    {
        Pentry_contact_time.Date = DateTime.Now;
        Pentry_contact_time_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);

        // obtenerlo como string
        Entry_contact_time_hora.Text = DateTime.Now.ToString("HH:mm");
    }

    /// <summary>
    /// Like the other milestone handlers, this one stamps the current time first. Switching on
    /// shows muertocanceladohl; switching off hides it and also turns off Pentry_canceled and
    /// Pentry_has_tiempo_muerto.
    /// </summary>
    private void Pentry_has_tiempo_muertosw_Toggled(object sender, ToggledEventArgs e)
    {
        Pentry_tiempomuerto.Date = DateTime.Now;
        Pentry_tiempomuerto_hora.Time = TimeSpan.FromHours(DateTime.Now.Hour) + TimeSpan.FromMinutes(DateTime.Now.Minute);


        // obtenerlo como string
        Entry_tiempomuerto_hora.Text = DateTime.Now.ToString("HH:mm");


        if (Pentry_has_tiempo_muertosw.IsToggled == true)
        {
            muertocanceladohl.IsVisible = true;
            return;
        }

        muertocanceladohl.IsVisible = false;
        Pentry_canceled.IsToggled = false;
        Pentry_has_tiempo_muerto.IsToggled = false;
    }

    /// <summary>
    /// When the window is destroyed, the record held open by this page is released.
    /// </summary>
    private void Ventana_Destroying(object sender, EventArgs e)
    {
        LiberarExpediente();
    }

    /// <summary>
    /// Only a saved record, meaning a positive id, is released. entry_set_ExpClosed receives the
    /// id, the logged-in usr_id and ipUser from DataAplication; the call runs synchronously and its
    /// result is not used.
    /// </summary>
    private void LiberarExpediente()
    {
        if (Pentry_id > 0)
        {
            DataAplication dataApp = DataAplication.GetInstance();

            CapaDeNegocio.CapaDeNegocio c = new CapaDeNegocio.CapaDeNegocio();
            c.dataCommand = new Dictionary<string, object>();
            c.dataCommand.Add("iEntryId", Pentry_id);
            c.dataCommand.Add("iUi", dataApp.dt.Rows[0]["usr_id"].ToString());
            c.dataCommand.Add("sIP", dataApp.ipUser);
            c.commandText = "entry_set_ExpClosed";
            c.ProcesarSolicitudes();
        }
    }



    /// <summary>
    /// Sets IsEnabled back to true for the form's inputs, date and time fields, milestone switches
    /// and action buttons, so a form locked earlier becomes editable again.
    /// </summary>
    private void EnableControles()
    {
        sSubClient.IsEnabled = true;
        Pentry_autoriza.IsEnabled = true;
        sExpediente.IsEnabled = true;
        Pentry_xtended_total.IsEnabled = true;
        Pentry_costo.IsEnabled = true;
        Pentry_extra.IsEnabled = true;
        Pentry_diferencia.IsEnabled = true;
        Pentry_kms.IsEnabled = true;
        foraneo.IsEnabled = true;
        Pentry_tiempo_arribo_id.IsEnabled = true;
        Pentry_Auxilio_Vial.IsEnabled = true;
        Pentry_op_has_cash.IsEnabled = true;
        Pentry_falla.IsEnabled = true;
        Pentry_brand_id.IsEnabled = true;
        Pentry_vehiculo.IsEnabled = true;
        Pentry_modelo.IsEnabled = true;
        Pentry_color.IsEnabled = true;
        Pentry_placa.IsEnabled = true;
        Pentry_titular.IsEnabled = true;
        Pentry_contacto.IsEnabled = true;
        Pentry_vin.IsEnabled = true;
        PDREP.IsEnabled = true;
        PDREP1.IsEnabled = true;
        Pentry_has_tiempo_muertosw.IsEnabled = true;
        Pentry_operador_id.IsEnabled = true;
        Pentry_veh_id.IsEnabled = true;
        Pentry_grua_tipo_id.IsEnabled = true;
        Pentry_municipio_dx.IsEnabled = true;
        Pentry_colonia_dx.IsEnabled = true;
        Pentry_calle_dx.IsEnabled = true;
        Pentry_num.IsEnabled = true;
        Pentry_ubicacion.IsEnabled = true;
        Pentry_origen_url.IsEnabled = true;
        Pentry_d_municipio_dx.IsEnabled = true;
        Pentry_d_colonia_dx.IsEnabled = true;
        Pentry_d_calle_dx.IsEnabled = true;
        Pentry_d_num.IsEnabled = true;
        Pentry_destino.IsEnabled = true;
        Pentry_destino_url.IsEnabled = true;
        Pentry_observaciones.IsEnabled = true;
        Pentry_horaespera_id.IsEnabled = true;
        sFolioCalidad.IsEnabled = true;
        Pentry_contact_timeSw.IsEnabled = true;
        Pentry_t_reglamsw.IsEnabled = true;
        Pentry_terminosw.IsEnabled = true;
        savebtn.IsEnabled = true;
        infoserv.IsEnabled = true;
        infoserv.IsEnabled = true;
        savebtn.IsEnabled = true;
        savebtn.IsEnabled = true;
        decopiadobtn.IsEnabled = true;
        portalwebbtn.IsEnabled = true;
        corregirbtn.IsEnabled = true;
        Pentry_fecha.IsEnabled = true;
        pentry_horaEntry.IsEnabled = true;
        Pentry_contact_time.IsEnabled = true;
        Entry_contact_time_hora.IsEnabled = true;
        Pentry_tiempomuerto.IsEnabled = true;
        Entry_tiempomuerto_hora.IsEnabled = true;
        Pentry_t_reglam.IsEnabled = true;
        Entry_t_reglam_hora.IsEnabled = true;
        Pentry_termino.IsEnabled = true;
        Entry_termino_hora.IsEnabled = true;
    }
}
