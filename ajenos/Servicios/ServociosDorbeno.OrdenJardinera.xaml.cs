/*
 * Drives a data-entry page for a service visit. The constructor fills the colony picker and the
 * list of upcoming visits. Picking a colony copies its da and ds into static fields and rebuilds
 * the calendar's event dates; the same handler is also wired to each cell of the upcoming list.
 * Both save buttons call ValidarProceso first, which walks the required controls in a fixed order
 * and stops at the first empty one with an alert and focus. Only when that passes does
 * SaveJobOrder run, followed by a completion notice. The save buttons show an error in an alert;
 * the colony handlers swallow theirs, so a failure there ends them silently.
 */
using System.Collections.Generic;
using CapaDeNegocio;
using HtmlAgilityPack;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using static CapaDeNegocio.ProgressBarManager;

namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
    #region VARIABLES
    #region LISTAS

    /// <summary>
    /// Catalog loaded once in the constructor under the colony key and used as the picker's
    /// ItemsSource, so the picker's SelectedItem is one of these CatalogoModelo objects, which the
    /// colony handlers cast back.
    /// </summary>
    private List<CatalogoModelo> colony;
    private List<CatalogoModelo> record_type;
    private List<CatalogoModelo> schedule;
    /// <summary>
    /// Rows backing cvjardineras, replaced as a whole each time LLenar_proximas_jardineras runs.
    /// </summary>
    private List<JardineraModelo> jardinera;
    #endregion
    #region VARIABLES STATICAS

    /// <summary>
    /// Static, so every instance of this page shares these: the latest colony pick on any instance
    /// overwrites them. Only the two colony handlers write them, from the selected item's da and
    /// ds.
    /// </summary>
    protected static string colony_da;
    protected static string colony_ds;

    protected static string record_da;
    protected static string record_ds;

    protected static string schedule_da;
    protected static string schedule_ds;
    #endregion
    #endregion

    #region EVENTOS
    public ServociosDorbeno()
	{
		// Must run first: it creates the named controls from the markup, and every later line
		// touches one of them.
		InitializeComponent();
        colony = Select_scrt.Select_ddl("colony");
        pentry_d_colonia.ItemsSource = colony;

        pentry_d_hogar_sector.Focus();
        // Fills the upcoming-visits list once while the page is built.
        LLenar_proximas_jardineras();
	}

    /// <summary>
    /// Runs on SelectedIndexChanged of pentry_d_colonia and, through the markup, on Tapped of each
    /// upcoming-visit cell. It stores the selected colony's da and ds, then recomputes the calendar
    /// events. If SelectedItem is null, as when the selection is cleared, colonia.da throws, and
    /// the empty catch leaves the static fields and the calendar unchanged.
    /// </summary>
    private void Pentry_d_colonia_Tapped(object sender, EventArgs e)
    {
        try
        {
            CatalogoModelo colonia = (CatalogoModelo)pentry_d_colonia.SelectedItem;

            colony_da = colonia.da;
            colony_ds = colonia.ds;
// The start date and weekday are fixed values, not taken from the selected colony, so every
// selection passes the same arguments to ObtenerFechasConEventos.
DateTime fechaInput = new DateTime(2024, 11, 22);
DayOfWeek? diaSemanaEspecifico = null; // por ejemplo, DayOfWeek.Monday o DayOfWeek.Tuesday o DayOfWeek.Wednesday o DayOfWeek.Thursday o DayOfWeek.Friday o DayOfWeek.Saturday o DayOfWeek.Sunday o null

// The result goes to the shared CustomCalendar.Events first and is then handed to this page's
// calendar, so both hold the same value.
CustomCalendar.Events = FechasConEventosRecurrentes.ObtenerFechasConEventos(fechaInput, diaSemanaEspecifico);
            ucalendarioproximasjardineras.Events = CustomCalendar.Events;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Repeats the SelectedIndexChanged steps when the picker loses focus, so leaving the picker
    /// re-applies the current selection even if no change event fired.
    /// </summary>
    private void Pentry_d_colonia_unfocused(object sender, FocusEventArgs e)
    {
        try
        {
            var pentry = (DateTimePicker.MAUI.Pentry)sender;
            CatalogoModelo colonia = (CatalogoModelo)pentry.SelectedItem;

            colony_da = colonia.da;
            colony_ds = colonia.ds;
DateTime fechaInput = new DateTime(2024, 11, 22);
DayOfWeek? diaSemanaEspecifico = null; // por ejemplo, DayOfWeek.Monday o DayOfWeek.Tuesday o DayOfWeek.Wednesday o DayOfWeek.Thursday o DayOfWeek.Friday o DayOfWeek.Saturday o DayOfWeek.Sunday o null

CustomCalendar.Events = FechasConEventosRecurrentes.ObtenerFechasConEventos(fechaInput, diaSemanaEspecifico);
            ucalendarioproximasjardineras.Events = CustomCalendar.Events;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Validation gates the save, and SaveJobOrder gets no callback, unlike the rejection path of
    /// the edit button. The notice follows the save, so if the save throws, the catch skips the
    /// success message and shows the error instead.
    /// </summary>
    private void BtnGenerarOrden_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (ValidarProceso())
            {
                SaveJobOrder(null);
                LocalNotification.ReinicioCompleto(this, "Orden generada con exito.");
            }
        }
        catch (Exception ex)
        {
            LocalNotification.SendAsync("Alerta", ex.Message).Wait();
        }
    }

    /// <summary>
    /// Resets this page's progress bar to 0 whenever the social-reason entry loads. It then
    /// constructs ObtenerDatosProceso for the Falla process type; the instance is not kept, so any
    /// effect happens inside its constructor.
    /// </summary>
    private void telent_d_social_reason_Loaded(object sender, EventArgs e)
    {
        uprogressbarprocess2.PercentageCompleted = 0;
        new ObtenerDatosProceso(Jo.ProcessTypeEnum.Falla);
    }

    /// <summary>
    /// Uses the same validation gate as BtnGenerarOrden_Clicked, plus one branch. When the
    /// social-reason text matches the sample literal exactly (case and spacing included), fixed
    /// values are written to GenerateJobOrder. The save then runs with a callback that sets
    /// JobState, and with a second argument of true. Any other text takes the plain save.
    /// </summary>
    private void BtnEditar_Jardinera_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (ValidarProceso())
            {
                if (telent_d_social_reason.Text == "COLONIA EJEMPLO (0000-X0-0000)")
                {
                    GenerateJobOrder.ServiceId = "FAL-001";
                    GenerateJobOrder.Folio = "AAA08";
                    GenerateJobOrder.JobDesc = "TRABAJO DESDE SUCURSAL EJEMPLO - AJUSTE DE INFORMACIÓN";
                    GenerateJobOrder.JobNotes = "MOTIVO DEL RECHAZO DEL CLIENTE POR DATOS INCOMPLETOS";
                    // Enum ToString stores the member name Rechazado as text, not its numeric
                    // value.
                    SaveJobOrder(jo => jo.JobState = Jo.EdoJoEnum.Rechazado.ToString(), true);
                }
                else
                {
                    SaveJobOrder(null);
                }
                // Both branches reach the same success notice once the save returns without
                // throwing.
                LocalNotification.ReinicioCompleto(this, "Orden generada con exito.");
            }
        }
        catch (Exception ex)
        {
            LocalNotification.SendAsync("Alerta", ex.Message).Wait();
        }
    }

    #endregion

    #region METODOS

    /// <summary>
    /// Blanks the inputs of two containers. Only direct children are matched: a control wrapped in
    /// another layout is not a direct child and keeps its value. Entries and editors become empty
    /// strings and pickers lose their selection, so the matching ValidarProceso checks fail again
    /// afterwards.
    /// </summary>
    void LimpiarCampos()
    {
        // Removes every key in the app's default Preferences store, not only keys written by this
        // page.
        Preferences.Clear();

        foreach (var child in stack_data.Children)
        {
            switch (child)
            {
                case Entry entry:
                    entry.Text = "";
                    break;
                case DateTimePicker.MAUI.Pentry entry:
                    entry.SelectedItem = null;
                    break;
                case Editor entry:
                    entry.Text = "";
                    break;
            };
        }

        // This container resets only editors and pickers; an Entry placed directly here keeps its
        // text.
        foreach (var child in Job_orderData.Children)
        {
            switch (child)
            {
                case Editor entry:
                    entry.Text = "";
                    break;
                case DateTimePicker.MAUI.Pentry entry:
                    entry.SelectedItem = null;
                    break;
            };
        }
    }

    /// <summary>
    /// Public, so callers can refresh the list. Each call queries again and assigns a new
    /// ItemsSource, which redraws the ListView; each cell binds colony_dx of its JardineraModelo.
    /// </summary>
    public void LLenar_proximas_jardineras()
    {
        jardinera = Select_scrt.Select_ddl_Jardineras("seguimientos", "all", 2);

        cvjardineras.ItemsSource = jardinera;
    }

    /// <summary>
    /// Returns true only when every required control has a value. For pickers,
    /// SelectedItem?.ToString() turns "no selection" into null, which IsNullOrEmpty rejects.
    /// Several pickers and entries start with values set in the markup, so those checks fail only
    /// after the user clears them.
    /// </summary>
    private bool ValidarProceso()
    {
        // Starts true; a failing branch sets it false, shows its alert and focuses the control.
        // Because the chain is else-if, each call raises at most one alert, for the first empty
        // field in this order.
        bool response = true;

        if (string.IsNullOrEmpty(tpentry_d_estado.SelectedItem?.ToString()))
        {
            response = false;
            // Wait() blocks the handler until the alert task completes, so Focus runs after the
            // alert. Every branch repeats this pattern.
            LocalNotification.SendAsync("Alerta", "Seleccione el Estado del Trabajo.").Wait();
            tpentry_d_estado.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_hogar_sector.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Hogar/Sector.").Wait();
            pentry_d_hogar_sector.Focus();
        }
        else if (DatePhLastWorkDate.Date == null)
        {
            // The test reads DatePhLastWorkDate, while focus goes to telent_d_last_work_date, the
            // text entry the user edits.
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la Fecha al Ultimo Trabajo.").Wait();
            telent_d_last_work_date.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDMotive.SelectedItem?.ToString()))
        {
            // PentryDMotive starts at index 6 in the markup (Programación de trabajo), so this
            // branch is reached only after that selection is cleared.
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Motivo de la Llamada.").Wait();
            PentryDMotive.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDQuercus.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione la Llegada de Quercus.").Wait();
            PentryDQuercus.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_colonia.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione la Colonia.").Wait();
            pentry_d_colonia.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_address.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la Calle.").Wait();
            telent_d_address.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDProductType.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Tipo de Producto.").Wait();
            PentryDProductType.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_height.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la Altura.").Wait();
            telent_d_height.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDTypeJ.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Tipo de Jardinera.").Wait();
            PentryDTypeJ.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_record_type.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Tipo Registro.").Wait();
            pentry_d_record_type.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_last_c_for_plant.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la Ultima cual se le agrego.").Wait();
            telent_d_last_c_for_plant.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_schedule.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Horario.").Wait();
            pentry_d_schedule.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDQueChemical.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Tipo de Quimico.").Wait();
            PentryDQueChemical.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDCommentQueFall.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese el Comentario Motivo de Falla.").Wait();
            PentryDCommentQueFall.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_client_name.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese el Nombre del Cliente.").Wait();
            telent_d_client_name.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_phone_home.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese el Telefono de casa.").Wait();
            telent_d_phone_home.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_phone_cel.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese el Telefono Movil.").Wait();
            telent_d_phone_cel.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDlocation.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la Ubicación.").Wait();
            PentryDlocation.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_ph_value_one.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el PH.").Wait();
            pentry_d_ph_value_one.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_chlorine_value_one.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Cloro.").Wait();
            pentry_d_chlorine_value_one.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_cyanuric_value_one.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Cyanuric.").Wait();
            pentry_d_cyanuric_value_one.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_bro_value_one.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el BRO.").Wait();
            pentry_d_bro_value_one.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_cyp_value_one.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el CYP.").Wait();
            pentry_d_cyp_value_one.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_ph_value_two.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Ph.").Wait();
            pentry_d_ph_value_two.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_chlorine_value_two.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Cloro.").Wait();
            pentry_d_chlorine_value_two.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_cyanuric_value_two.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Cyanuric.").Wait();
            pentry_d_cyanuric_value_two.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_bro_value_two.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el BRO.").Wait();
            pentry_d_bro_value_two.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_cyp_value_two.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el CYP.").Wait();
            pentry_d_cyp_value_two.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_ph_value_newer.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Ph.").Wait();
            pentry_d_ph_value_newer.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_chlorine_value_newer.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Cloro Free.").Wait();
            pentry_d_chlorine_value_newer.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_cyanuric_value_newer.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el Cyanuric.").Wait();
            pentry_d_cyanuric_value_newer.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_bro_value_newer.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el BRO.").Wait();
            pentry_d_bro_value_newer.Focus();
        }
        else if (string.IsNullOrEmpty(TelentPHvalueold.Text))
        {
            // TelentPHvalueold starts with the text 0 in the markup, so it passes unless emptied.
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese el Valor para Cloro Nuevo.").Wait();
            TelentPHvalueold.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_cyp_value_newer.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el CYP.").Wait();
            pentry_d_cyp_value_newer.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDJardinera2.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Se calculo cuantos productos se van a agregar.").Wait();
            PentryDJardinera2.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_bromide_kilos_old.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la cantidad de Kilos de Bromuro Nuevo.").Wait();
            telent_d_bromide_kilos_old.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_chlorine_liters.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la cantidad de Litros de Cloro.").Wait();
            telent_d_chlorine_liters.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_cyanuric_acid_kilos.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la cantidad de Kilos de Ácido Cianúrico.").Wait();
            telent_d_cyanuric_acid_kilos.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_bromide_kilos_news.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la cantidad de Kilos de Bromuro Anterior.").Wait();
            telent_d_bromide_kilos_news.Focus();
        }
        else if (string.IsNullOrEmpty(telent_d_sodium_carb_kilos.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la cantidad de Kilos de Soda.").Wait();
            telent_d_sodium_carb_kilos.Focus();
        }
        else if (string.IsNullOrEmpty(TelentDliquid_extraOld.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese la cantidad de Litros de Líquido Extra.").Wait();
            TelentDliquid_extraOld.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDirincrease.SelectedItem?.ToString()) &&
        TelentDType.SelectedIndex == 1)
        {
            // Requires TelentDType at index 1, which is Osmosis in the markup's list (Clorinador,
            // Osmosis, Pendientes). With Clorinador at index 0, an empty IR choice passes and the
            // chain moves on; with Osmosis it stops here. The DISR, totalizer and retrowashing
            // checks use the same condition.
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione si aumento el IR.").Wait();
            PentryDirincrease.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDadjustingpres.SelectedItem?.ToString()))
        {
            // Preselected at index 1 (No) in the markup, so it passes by default; unlike the IR
            // and DISR checks, it applies to every system type.
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione si realizo ajustes en el equipo de presurización.").Wait();
            PentryDadjustingpres.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDdisr.SelectedItem?.ToString()) &&
        TelentDType.SelectedIndex == 1)
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione DISR.").Wait();
            PentryDdisr.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDreplacementmembrane.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione si realizo algun recambio de membrana o de panel.").Wait();
            PentryDreplacementmembrane.Focus();
        }
        else if (string.IsNullOrEmpty(PentryDflowmetertotalize.SelectedItem?.ToString()) &&
        TelentDType.SelectedIndex == 1)
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el flujo totalizado.").Wait();
            PentryDflowmetertotalize.Focus();
        }
        else if (string.IsNullOrEmpty(PentryD_color_Water.SelectedItem?.ToString()))
        {
            // Preselected at index 0 in the markup, so it fails only after the selection is
            // cleared.
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el color de agua.").Wait();
            PentryD_color_Water.Focus();
        }
        else if (string.IsNullOrEmpty(PentryD_turbidity_Water.SelectedItem?.ToString()))
        {
            // The preselected first item is the text NULL, a non-empty string, so this check
            // passes until the selection is cleared.
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione la turbidez de agua.").Wait();
            PentryD_turbidity_Water.Focus();
        }
        else if (string.IsNullOrEmpty(pentry_d_state_ph_two.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione el estado.").Wait();
            pentry_d_state_ph_two.Focus();
        }
        else if (string.IsNullOrEmpty(PentryD_pump_sequece.SelectedItem?.ToString()))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Seleccione la secuencia de bombas.").Wait();
            PentryD_pump_sequece.Focus();
        }
        else if (string.IsNullOrEmpty(TelentDProductsUsed.Text))
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese los Productos Utilizados.").Wait();
            TelentDProductsUsed.Focus();
        }
        else if (string.IsNullOrEmpty(TelentDRetrowashingTime.Text) &&
        TelentDType.SelectedIndex == 1)
        {
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese el Retrolavado(TIEMPO DE).").Wait();
            TelentDRetrowashingTime.Focus();
        }
        else if (TalkBack.Text == null)
        {
            // Unlike the other text checks, only null fails here; an empty string passes. The
            // editor starts with default text from the markup.
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese el Comentario del Trabajo.").Wait();
            TalkBack.Focus();
        }
        else if (string.IsNullOrEmpty(TelentDAnvance.Text))
        {
            // TelentDAnvance starts as 0 in the markup, so this fails only once its text is
            // removed.
            response = false;
            LocalNotification.SendAsync("Alerta", "Ingrese Avance con Quercus(0-100).").Wait();
            TelentDAnvance.Focus();
        }

        // True here means no branch matched, so the caller may save.
        return response;
    }

    #endregion
}
