/*
 * Event handlers of the service capture page that tidy and react to its fields and drive saving
 * and reopening an expediente. Unfocus handlers trim text and hide suggestion lists. Time-entry
 * focus handlers copy the typed hour into a hidden time picker, focus it, simulate an Enter key
 * press and then call the matching Entry* refresh. The save button runs confirmations and
 * required-field checks before handing off to Expediente_SaveN; when its caption reads REACTIVAR
 * it instead asks permitted users to type that word and reopens the entry. Database calls go
 * through CapaDeNegocio with a command name and a parameter dictionary, and several paths reload
 * the form through GetDataService.
 */
using System.Data;
using Newtonsoft.Json;
using Microsoft.VisualBasic;
using HtmlAgilityPack;
using Microsoft.Maui.ApplicationModel.Communication;
namespace  DraveTra.Servicios;

using CapaDeNegocio;
using DraveTra.Usuarios;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System;
using System.Data.Common;
using System.Runtime.InteropServices.Marshalling;

public partial class ServociosDorbeno : ContentPage
{
	/// <summary>
	/// Trims the vehicle text, hides the suggestion list when nothing was picked from it, and for a
	/// new entry (Pentry_id &lt;= 0) starts a background lookup of the vehicle's weight.
	/// </summary>
	private void Pentry_vehiculo_Unfocused(object sender, FocusEventArgs e) {
		if (!string.IsNullOrEmpty(Pentry_vehiculo.Text))
		{
			// TrimStart(' ') and TrimEnd(' ') remove only space characters, so tabs or line breaks
			// at either end stay.
			Pentry_vehiculo.Text = Pentry_vehiculo.Text.TrimStart(' ').TrimEnd(' ');
		}

		// Any failure here is swallowed, including the case where the third ancestor is not a
		// VerticalStackLayout and the as-cast yields null.
		try
		{
			if (Pentry_vehiculoColl.SelectedItem == null)
			{
				// Dropping the containing layout to ZIndex -10 draws it below its siblings again
				// once the list is hidden.
				Pentry_vehiculoColl.IsVisible = false;
				(((Pentry_vehiculo.Parent.Parent.Parent) as VerticalStackLayout)).ZIndex = -10;
			}
		}
		catch { }

		// && binds tighter than ||, so this reads (new entry and a brand past the first item
		// selected) or (new entry and non-empty vehicle text). Task.Run starts the lookup off the
		// UI thread and nothing awaits it.
		if (Pentry_id <= 0 && Pentry_brand_id.SelectedIndex > 0 && Pentry_brand_id.SelectedItem != null || Pentry_id <= 0 && !string.IsNullOrEmpty(Pentry_vehiculo.Text)) Task.Run(() => { BuscarPesoVehiculoEnInternet(); });
	}

	/// <summary>
	/// Same tidy-up as the vehicle field, applied to the operator entry; here both the third and
	/// the fourth ancestors go back to ZIndex -10 when no operator was picked.
	/// </summary>
	private void Pentry_operador_id_Unfocused(object sender, FocusEventArgs e) {
		if (!string.IsNullOrEmpty(Pentry_operador_id.Text))
		{
			Pentry_operador_id.Text = Pentry_operador_id.Text.TrimStart(' ').TrimEnd(' ');
		}

		try
		{
			if (OperadorColl.SelectedItem == null)
			{
				OperadorColl.IsVisible = false;
				(((Pentry_operador_id.Parent.Parent.Parent) as VerticalStackLayout)).ZIndex = -10;
				(((Pentry_operador_id.Parent.Parent.Parent.Parent) as VerticalStackLayout)).ZIndex = -10;
			}
		}
		catch { }
	}

	/// <summary>
	/// Copies a parseable typed hour into the Pentry_fecha_hora picker, keeping hours and minutes
	/// and dropping seconds, so text 14:35:50 becomes 14:35:00. It then shows and focuses the
	/// picker, simulates Enter and refreshes the field through EntryFecha.
	/// </summary>
	private async void pentry_horaEntry_Completed(object sender, EventArgs e) {
		if (!DateTime.TryParse(pentry_horaEntry.Text, out _)) return; // una hora no válida la repone el Unfocused
		Pentry_fecha_hora.Time = TimeSpan.FromHours(DateTime.Parse(pentry_horaEntry.Text).Hour) + TimeSpan.FromMinutes(DateTime.Parse(pentry_horaEntry.Text).Minute);
		Pentry_fecha_hora.IsVisible = true;
		Pentry_fecha_hora.Focus();
		// FuncionesExternas.keybd_event injects a key event at the operating-system level; 13 is
		// the Windows virtual key for Enter and flag 0 is the press, so the focused picker
		// receives it as if typed.
		FuncionesExternas.keybd_event(13, 0, 0U, UIntPtr.Zero);
		// Simula la liberación de la tecla "Enter"
		FuncionesExternas.keybd_event(13, 0, 0x0002, UIntPtr.Zero); // Liberar tecla
		EntryFecha();
	}

	/// <summary>
	/// When the picker loses focus the text entry is shown again and EntryFecha refreshes it; any
	/// exception is ignored.
	/// </summary>
	private void Pentry_fecha_hora_Unfocused(object sender, FocusEventArgs e) {
		try
		{ pentry_horaEntry.IsVisible = true; EntryFecha(); } catch { }
	}

	/// <summary>
	/// Same pattern as Pentry_fecha_hora_Unfocused for the dead-time picker, ending with
	/// EntryTiempoMuerto.
	/// </summary>
	private void Pentry_tiempomuerto_hora_Unfocused(object sender, FocusEventArgs e) {
		try
		{ Entry_tiempomuerto_hora.IsVisible = true; EntryTiempoMuerto(); } catch { }
	}

	/// <summary>
	/// Requires Entry_tiempomuerto_hora.Text to parse as a time: DateTime.Parse throws on anything
	/// else, and this handler has no TryParse guard or catch. The rest follows the
	/// pentry_horaEntry_Completed sequence.
	/// </summary>
	private async void Entry_tiempomuerto_hora_Focused(object sender, EventArgs e) {
		Pentry_tiempomuerto_hora.Time = TimeSpan.FromHours(DateTime.Parse(Entry_tiempomuerto_hora.Text).Hour) + TimeSpan.FromMinutes(DateTime.Parse(Entry_tiempomuerto_hora.Text).Minute);
		Pentry_tiempomuerto_hora.IsVisible = true;
		Pentry_tiempomuerto_hora.Focus();
		FuncionesExternas.keybd_event(13, 0, 0U, UIntPtr.Zero);
		// Simula la liberación de la tecla "Enter"
		FuncionesExternas.keybd_event(13, 0, 0x0002, UIntPtr.Zero); // Liberar tecla
		EntryTiempoMuerto();
	}

	private void Pentry_contact_time_hora_Unfocused(object sender, FocusEventArgs e) {
		try
		{ Pentry_contact_time_hora.IsVisible = true; EntryContacto(); } catch { }
	}

	/// <summary>
	/// Same parse, picker and Enter sequence for the contact time, ending with EntryContacto;
	/// unparseable text makes DateTime.Parse throw.
	/// </summary>
	private async void Entry_contact_time_hora_Focused(object sender, EventArgs e) {
		Pentry_contact_time_hora.Time = TimeSpan.FromHours(DateTime.Parse(Entry_contact_time_hora.Text).Hour) + TimeSpan.FromMinutes(DateTime.Parse(Entry_contact_time_hora.Text).Minute);
		Pentry_contact_time_hora.IsVisible = true;
		Pentry_contact_time_hora.Focus();
		FuncionesExternas.keybd_event(13, 0, 0U, UIntPtr.Zero);
		// Simula la liberación de la tecla "Enter"
		FuncionesExternas.keybd_event(13, 0, 0x0002, UIntPtr.Zero); // Liberar tecla
		EntryContacto();
	}

	private void Pentry_t_reglam_hora_Unfocused(object sender, FocusEventArgs e) {
		try
		{ Pentry_t_reglam_hora.IsVisible = true; EntryReglamentario(); } catch { }
	}

	/// <summary>
	/// Same parse, picker and Enter sequence for the regulatory time, ending with
	/// EntryReglamentario.
	/// </summary>
	private async void Entry_t_reglam_hora_Focused(object sender, EventArgs e)
	{
		Pentry_t_reglam_hora.Time = TimeSpan.FromHours(DateTime.Parse(Entry_t_reglam_hora.Text).Hour) + TimeSpan.FromMinutes(DateTime.Parse(Entry_t_reglam_hora.Text).Minute);
		Pentry_t_reglam_hora.IsVisible = true;
		Pentry_t_reglam_hora.Focus();
		FuncionesExternas.keybd_event(13, 0, 0U, UIntPtr.Zero);
		// Simula la liberación de la tecla "Enter"
		FuncionesExternas.keybd_event(13, 0, 0x0002, UIntPtr.Zero); // Liberar tecla
		EntryReglamentario();
	}

	/// <summary>
	/// Same sequence for the finish time, ending with EntryTermino; this one is synchronous.
	/// </summary>
	private void Entry_termino_hora_Focused(object sender, EventArgs e) {
		Pentry_termino_hora.Time = TimeSpan.FromHours(DateTime.Parse(Entry_termino_hora.Text).Hour) + TimeSpan.FromMinutes(DateTime.Parse(Entry_termino_hora.Text).Minute);
		Pentry_termino_hora.IsVisible = true;
		Pentry_termino_hora.Focus();
		FuncionesExternas.keybd_event(13, 0, 0U, UIntPtr.Zero);
		// Simula la liberación de la tecla "Enter"
		FuncionesExternas.keybd_event(13, 0, 0x0002, UIntPtr.Zero); // Liberar tecla
		EntryTermino();
	}

	/// <summary>
	/// Siniestro and Auxilio Vial act as opposite switches. Turning siniestro on shows the receiver
	/// block, clears Pentry_QuienRecibe, turns Auxilio Vial off and sets the fault to SINIESTRO.
	/// Turning it off clears the fault but keeps the receiver text.
	/// </summary>
	private void Pentry_siniestro_Toggled(object sender, ToggledEventArgs e) {
		quierecibehs.IsVisible = Pentry_siniestro.IsToggled;
		Pentry_QuienRecibe.Text = Pentry_siniestro.IsToggled ? "" : Pentry_QuienRecibe.Text;
		// This assignment fires Pentry_Auxilio_Vial_Toggled, which after its delay sets siniestro
		// to the value it already has, so no further Toggled event follows.
		Pentry_Auxilio_Vial.IsToggled = !Pentry_siniestro.IsToggled;
		Pentry_falla.Text = Pentry_siniestro.IsToggled ? "SINIESTRO" : "";

		if (Pentry_siniestro.IsToggled) ObtenerCostosDorbeno();
	}

	private async void Pentry_Auxilio_Vial_Toggled(object sender, ToggledEventArgs e) {
		// Waits 800 ms before mirroring, so the siniestro switch changes only after that pause.
		await Task.Delay(800);

		if (Pentry_siniestro != null)
		{
			Pentry_siniestro.IsToggled = !Pentry_Auxilio_Vial.IsToggled;
		}

		if (Pentry_Auxilio_Vial.IsToggled) ObtenerCostosDorbeno();

	}

	/// <summary>
	/// Sends the expediente number and the observations text (as costo) to SaveExpCotizado; an
	/// empty or null expediente sends nothing, and the returned table is ignored.
	/// </summary>
	private void ExpedienteCotizado() {
		if (sExpediente.Text != null && sExpediente.Text != "")
		{
			CapaDeNegocio tmp_cn = new CapaDeNegocio();
			tmp_cn.dataCommand = new();
			tmp_cn.dataCommand.Add("sExp", sExpediente.Text);
			tmp_cn.dataCommand.Add("costo", Pentry_observaciones.Text);
			tmp_cn.commandText = "SaveExpCotizado";
			tmp_cn.ProcesarSolicitudes();
		}
	}
	/// <summary>
	/// Three routes. With cotizado on, only the quote is stored. Otherwise, unless the caption
	/// reads REACTIVAR, the spinner starts and the save checks run. With REACTIVAR, the current
	/// user's id decides whether reopening is offered.
	/// </summary>
	private async void savebtn_Clicked(object sender, EventArgs e) {
		if (cotizado.IsToggled)
		{
			ExpedienteCotizado();

		}
		else if (savebtn.Text != "REACTIVAR")
		{
			indicadoreSave.IsVisible = true;
			indicadoreSave.IsRunning = true;
			// Yields to the UI for 400 ms after showing the spinner, before the dialogs and the
			// synchronous save run.
			await Task.Delay(400);
			bool guardar = true;

			// Confirmations apply only to new entries while showAlerts is true. A NO sets guardar
			// to false, and the && short-circuit then skips the later prompts.
			if (Pentry_id <= 0 && showAlerts)
			{
				guardar = await DisplayAlert("PAGO DEL SERVICIO!!!", "¿LA ASISTENCIA CUBRE EL PAGO TOTAL DEL SERVICIOS?", "SI", "NO");
			}

			if (!string.IsNullOrEmpty(Pentry_ubicacion.Text) && !string.IsNullOrEmpty(Pentry_destino.Text))
			{
				// Origin and destination are compared by their digits only, serialised to JSON
				// text for a string compare. For example, 19.43,-99.13 and 19.43, -99.13 both give
				// the digits 1,9,4,3,9,9,1,3 and count as equal.
				string Origen = JsonConvert.SerializeObject(Pentry_ubicacion.Text.Where(char.IsDigit).ToArray());
				string destino = JsonConvert.SerializeObject(Pentry_destino.Text.Where(char.IsDigit).ToArray());

				if (Pentry_id <= 0 && Origen == destino && showAlerts)
				{
					guardar = guardar && await DisplayAlert("COORDENADAS DEL SERVICIOS!!!", "¿LAS COORDENADAS DE ORIGEN Y DESTINO SON IGUALES?", "SI", "NO");
				}

			}

			// The URLs are compared case-insensitively through ToLower.
			if (!string.IsNullOrEmpty(Pentry_origen_url.Text)
				&& !string.IsNullOrEmpty(Pentry_destino_url.Text)
					&& Pentry_id <= 0 &&
				Pentry_origen_url.Text.ToLower() == Pentry_destino_url.Text.ToLower() && showAlerts)
			{
				guardar = guardar && await DisplayAlert("UBICACIONES SERVICIO!!!", "¿LAS URLS DE ORIGEN Y DESTINO SON IGUALES?", "SI", "NO");
			}

			// Required fields are checked in order (expediente, autoriza, arrival time, falla),
			// and only the first missing one is reported; index 0 of the arrival-time picker
			// counts as unselected.
			if (guardar)
			{
				if (string.IsNullOrEmpty(sExpediente.Text))
				{
					await DisplayAlert("CAPTURA DE SERVICIOS", "EL EXPEDIENTE ES OBLIGATORIO", "CORREGIR");
					sExpediente.Focus();
				}
				else if (string.IsNullOrEmpty(Pentry_autoriza.Text))
				{
					await DisplayAlert("CAPTURA DE SERVICIOS", "QUIEN AUTORIZA ES REQUERIDO", "CORREGIR");
					Pentry_autoriza.Focus();
				}
				else if (Pentry_tiempo_arribo_id.SelectedItem == null || Pentry_tiempo_arribo_id.SelectedIndex == 0)
				{
					await DisplayAlert("CAPTURA DE SERVICIOS", "TIEMPO DE ARRIBO ES REQUERIDO", "CORREGIR");
					Pentry_tiempo_arribo_id.Focus();
				}
				else
				{

					if (string.IsNullOrEmpty(Pentry_falla.Text))
					{
						await DisplayAlert("CAPTURA DE SERVICIOS", "LA FALLA ES REQUERIDA", "CORREGIR");
						Pentry_tiempo_arribo_id.Focus();
					}
					else
					{
						// The origin municipality is required only when portalIA is off; an index
						// of 0 or less counts as none chosen.
						if (!this.portalIA.IsToggled)
						{
							if (Pentry_municipio_dx.SelectedIndex <= 0)
							{
								await DisplayAlert("CAPTURA DE SERVICIOS", "EL MUNICIPIO DE ORIGEN ES REQUERIDO.", "CORREGIR");
							}
							else
							{
								Expediente_SaveN();
							}
						}
						else
						{
							Expediente_SaveN();
						}
					}
				}
			}
			else
			{
				// Reached when any confirmation was answered NO; the save is skipped and the
				// spinner is hidden.
				indicadoreSave.IsVisible = false;
				indicadoreSave.IsRunning = false;
			}
		}
		else
		{
			// Reopening is offered only to the user ids listed below, read from the first row of
			// the shared session table; int.Parse throws if usr_id is not numeric.
			switch (int.Parse(DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString()))
			{
				case 2:
				case 100:
				case 101:
				case 102:
				case 103:
				case 104:
				case 105:
				case 106:
				case 107:
				case 108:
				case 109:
				case 111:
				case 112:
				case 113:
				case 115:
				case 116:
				case 125:
				case 127:
				case 128:
				case 129:
				case 130:
				case 141:
				case 145:
				case 146:
				case 150:
				case 161:
				case 163:
				case 169:
				case 184:
				case 189:
				case 142:
				case 176:
				case 177:
				case 178:
				case 179:
				case 180:
				case 181:
				case 182:
				case 190:
				case 192:
				case 197:
				case 198:
				case 204:
				case 210:
				case 212:
				case 216:

					// A cancelled prompt returns null and ends the flow silently; the typed text
					// must equal REACTIVAR exactly, case included.
					var action = await DisplayPromptAsync("GRUAS DORBENO", "ESCRIBE 'REACTIVAR' PARA REACTIVAR EL SERVICIO");
					if (action != null)
					{
						if (action == "REACTIVAR")
						{
							ReopenEntry();
						}
						else
						{
							await DisplayAlert("GRUAS DORBENO", "EL TEXTO INGRESADO NO ES CORRECTO", "ok");

							// Wrong text shows an error and calls this handler again, which
							// re-opens the prompt; this repeats until the exact word is typed or
							// the prompt is cancelled.
							savebtn_Clicked(savebtn, new EventArgs());
						}
					}



					break;


				default:
					await DisplayAlert("GRUAS DORBENO", "CONTACTA UN ADMINISTRADOR PARA REACTIVAR EL SERVICIO", "ok");
					break;


			}

		}
	}

	/// <summary>
	/// Sends the entry id and user id to entry_ReOpen, shows the sMsg column of the first result
	/// row and reloads the form; an empty result does nothing.
	/// </summary>
	private async void ReopenEntry() {
		DataAplication dataAplication = DataAplication.GetInstance(); //Get data of Local User

		CapaDeNegocio tmp_cn = new CapaDeNegocio();
		tmp_cn.dataCommand = new();
		tmp_cn.dataCommand.Add("iEntryId", Pentry_id);
		tmp_cn.dataCommand.Add("iUi", dataAplication.dt.Rows[0]["usr_id"].ToString());
		tmp_cn.commandText = "entry_ReOpen";

		DataTable temporal = tmp_cn.ProcesarSolicitudes();
		if (temporal.Rows.Count > 0)
		{
			await DisplayAlert("GRUAS DORBENO", temporal.Rows[0]["sMsg"].ToString(), "OK");
			GetDataService();
		}
	}

    /// <summary>
    /// Normalises the typed expediente number, then asks validateFixExpediente whether it exists
    /// and offers to load it.
    /// </summary>
    private async void sExpediente_Completed(object sender, EventArgs e)
    {
        // Define the characters to be replaced
        string charactersToReplace = "\n\r\t: \\/;,.";

        // Backslash and slash become hyphens and the other listed characters are removed; after
        // each character one pass collapses double hyphens. Example: AB / 12.3 loses its spaces
        // first, giving AB/12.3, then the slash becomes a hyphen and the period goes, giving
        // AB-123.
        foreach (char character in charactersToReplace)
        {
            // Reemplazar el carácter '\' o '/' con un guion '-'
            if (character.ToString() == "\\" || character.ToString() == "/")
            {
                sExpediente.Text = sExpediente.Text.Replace(character.ToString(), "-");
            }
            else
            {
                sExpediente.Text = sExpediente.Text.Replace(character.ToString(), "");
            }

            // Remove multiple consecutive guions
            sExpediente.Text = sExpediente.Text.Replace("--", "-");
        }

        DataAplication dataAplication = DataAplication.GetInstance();


        CapaDeNegocio oCapaDeNegocio = new CapaDeNegocio();
        oCapaDeNegocio.commandText = "validateFixExpediente";
        // The same number is sent as both old and new expediente, with type, folios and clients
        // all 0.
        oCapaDeNegocio.dataCommand = new()
        {            
            { "sOldExp" , sExpediente.Text},
            { "sNewExp" , sExpediente.Text},
            { "iUi" , dataAplication.dt.Rows[0]["usr_id"].ToString()},
            {"iType" , 0},
            {"sOldFolio" , 0},
            {"sNewFolio" , 0},
            {"iOldClient" , 0},
            {"iNewClient" , 0}
        };


        var temporal = oCapaDeNegocio.ProcesarSolicitudes();

        // A positive Nuevo in the first row triggers the already-exists question; int.Parse throws
        // if that column is not numeric.
        if (temporal.Rows.Count > 0 && int.Parse(temporal.Rows[0]["Nuevo"].ToString()) > 0)
        {
            var action = await DisplayAlert("GRUAS DORBENO", "EL EXPEDIENTE " + sExpediente.Text + " YA EXISTE, DESEAS ACTUALIZARLO?", "SI", "NO");

            if (action) GetDataService();
        }
    }


    /// <summary>
    /// Loads an expediente for the current client through entry_get_DataN and passes the table to
    /// DataService when it has an entry_id column. For clients 4 and 16 a miss is retried with 04
    /// in front of the number, so 1234 becomes 041234. Exceptions from either call are swallowed.
    /// </summary>
    public void GetDataService()
    {

		DataAplication dataAplication = DataAplication.GetInstance(); //Get data of Local User
		try
		{
            CapaDeNegocio tmp_cn = new CapaDeNegocio();
            tmp_cn.dataCommand = new();
            // A null expediente is sent as an empty string.
            tmp_cn.dataCommand.Add("sExp", sExpediente.Text != null ? sExpediente.Text : "");
            tmp_cn.dataCommand.Add("iClient", client_id);
            tmp_cn.dataCommand.Add("iUi", dataAplication.dt.Rows[0]["usr_id"].ToString());
            tmp_cn.dataCommand.Add("sIP", dataAplication.ipUser);
            tmp_cn.dataCommand.Add("sVer", "");

            tmp_cn.commandText = "entry_get_DataN";
            DataTable temporal = tmp_cn.ProcesarSolicitudes();

       
            if (temporal.Rows.Count > 0 && temporal.Columns.Contains("entry_id"))
                {
                    bool isEditing = temporal.Rows[0]["entry_exp_enEdicion"].ToString() == "1";
                    DataService(temporal);

                }
                else if (client_id == "4" || client_id == "16")
                {
                    tmp_cn.dataCommand = new();
                    tmp_cn.dataCommand.Add("sExp", sExpediente.Text != null ? "04" + sExpediente.Text : "");
                    tmp_cn.dataCommand.Add("iClient", client_id);
                    tmp_cn.dataCommand.Add("iUi", dataAplication.dt.Rows[0]["usr_id"].ToString());
                    tmp_cn.dataCommand.Add("sIP", dataAplication.ipUser);
                    tmp_cn.dataCommand.Add("sVer", "");

                    tmp_cn.commandText = "entry_get_DataN";
                    temporal = tmp_cn.ProcesarSolicitudes();

                    if (temporal.Rows.Count > 0)
                        if (temporal.Columns.Contains("entry_id"))
                        {
                            bool isEditing = temporal.Rows[0]["entry_exp_enEdicion"].ToString() == "1";
                            DataService(temporal);
                        }
                }
        }
		catch
		{
			String Cadena = "call entry_get_DataN('" + this.sExpediente.Text + "', '" + client_id + "', '" + dataAplication.dt.Rows[0]["usr_id"].ToString() + "', '" + dataAplication.ipUser + "','')";
		}
	}


	/// <summary>
	/// Sends the pending extras and amount held in sExtras and damnt to entry_save_Xtended, but
	/// only when both are non-empty, then clears both so the same pair is not sent again. Spaces
	/// are stripped from the extras; $, commas and spaces are stripped from the amount, so $
	/// 1,250.00 becomes 1250.00.
	/// </summary>
	private void SaveAutoEconFact() {
		if (!string.IsNullOrEmpty(sExtras) && !string.IsNullOrEmpty(damnt))
		{
			DataAplication dataAplication = DataAplication.GetInstance(); //Get data of Local User
			CapaDeNegocio tmp_cn = new CapaDeNegocio();
			tmp_cn.commandText = "entry_save_Xtended";
			tmp_cn.dataCommand = new();
			tmp_cn.dataCommand.Add("iCntId", client_id);
			tmp_cn.dataCommand.Add("sExp", sExpediente.Text);
			tmp_cn.dataCommand.Add("s2ndKey", "");
			tmp_cn.dataCommand.Add("sSerie", ClientData["cnt_serie"].ToString());
			tmp_cn.dataCommand.Add("sFolio", Pentry_folio.Text);
			tmp_cn.dataCommand.Add("sExtras", sExtras.Replace(" ", ""));
			tmp_cn.dataCommand.Add("damnt",
				damnt.Replace("$", "").Replace(",", "").Replace(" ", ""));
			tmp_cn.dataCommand.Add("iUI", dataAplication.dt.Rows[0]["usr_id"].ToString());
			tmp_cn.dataCommand.Add("sDifDX", "GRUA");
			tmp_cn.dataCommand.Add("iEntryId", Pentry_id);
			tmp_cn.dataCommand.Add("iId", "-1");

			tmp_cn.ProcesarSolicitudes();
			sExtras = "";
			damnt = "";
		}
	}


}
