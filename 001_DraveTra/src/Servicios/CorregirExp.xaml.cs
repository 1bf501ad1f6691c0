/*
 * A modal page that sends an old and a new value (expediente, folio or client, picked by toggle)
 * plus the current user's id to the business layer. "validarbtn" runs "validateFixExpedienteNew"
 * and enables "corregirbetn" only when the result allows it. "corregirbetn" then runs
 * "changeFixExpediente" with the same parameters and closes the page. When the new expediente
 * field loses focus, its text is normalized.
 */
using CapaDeNegocio;
using DraveTra.Usuarios;

namespace DraveTra.Servicios;

public partial class CorregirExp : ContentPage
{
    /// <summary>
    /// Set by the caller before showing this page; used only after a change in expediente mode, to
    /// write the new expediente back into that page.
    /// </summary>
    public ServociosDorbeno? servicios { get; set; }
    public CorregirExp()
	{
		InitializeComponent();
	}

    private async void cerrarbtn_Clicked(object sender, EventArgs e)
    {
		await Navigation.PopModalAsync();
    }

    private void validarbtn_Clicked(object sender, EventArgs e)
    {
        // A mode toggle must be on with both of its own inputs filled or picked; otherwise only an
        // alert is shown and no command is sent.
        if ((iType.IsToggled == true && sOldExp.Text != "" && sNewExp.Text != "") || (iType1.IsToggled == true && sOldFolio.Text != "" && sNewFolio.Text != "") || (iType2.IsToggled == true && iOldClient.SelectedIndex >= 0 && iNewClient.SelectedIndex >= 0))
        {
            DataAplication dataAplication = DataAplication.GetInstance();
            CapaDeNegocio.CapaDeNegocio capaDeNegocio = new CapaDeNegocio.CapaDeNegocio
            {
                dataCommand = new()
            };
            capaDeNegocio.dataCommand.Add("sOldExp", String.IsNullOrEmpty(sOldExp.Text) ? "" : sOldExp.Text);
            capaDeNegocio.dataCommand.Add("sNewExp", String.IsNullOrEmpty(sNewExp.Text) ? "" : sNewExp.Text);
            // Reads "usr_id" from the first row of the shared DataAplication table, so that table
            // must already hold at least one row.
            capaDeNegocio.dataCommand.Add("iUi", dataAplication.dt.Rows[0]["usr_id"].ToString());
            // iType is checked before iType1, so if both are on the type is 0; client mode sends
            // -1.
            capaDeNegocio.dataCommand.Add("iType", iType.IsToggled ? 0 : iType1.IsToggled ? 1 : -1);
            // An empty folio is sent as "0", while an empty expediente is sent as "".
            capaDeNegocio.dataCommand.Add("sOldFolio", string.IsNullOrEmpty(sOldFolio.Text) ? "0" : sOldFolio.Text);
            capaDeNegocio.dataCommand.Add("sNewFolio", string.IsNullOrEmpty(sNewFolio.Text) ? "0" : sNewFolio.Text);
            // A client id of 0 is sent when no client is picked.
            capaDeNegocio.dataCommand.Add("iOldClient", iOldClient.SelectedItem == null ? 0 : ((Clientes)iOldClient.SelectedItem).Id);
            capaDeNegocio.dataCommand.Add("iNewClient", iNewClient.SelectedItem == null ? 0 : ((Clientes)iNewClient.SelectedItem).Id);
            capaDeNegocio.commandText = "validateFixExpedienteNew";
            var dt = capaDeNegocio.ProcesarSolicitudes();
            // Only the first result row is read: NUEVO "0" with VIEJO "1" enables the button, and
            // any other pair, such as NUEVO "1", leaves it disabled.
            corregirbetn.IsEnabled = dt.Rows[0]["NUEVO"].ToString() == "0" && dt.Rows[0]["VIEJO"].ToString() == "1";
        }
        else
        {
            DisplayAlert("GRUAS DORBENO", "DEBES SELECCIONAR QUE SE VA A CORREGIR", "ok");
        }
    }

    private async void corregirbetn_Clicked(object sender, EventArgs e)
    {
        if ((iType.IsToggled == true && sOldExp.Text != "" && sNewExp.Text != "") || (iType1.IsToggled == true && sOldFolio.Text != "" && sNewFolio.Text != "") || (iType2.IsToggled == true && iOldClient.SelectedIndex >= 0 && iNewClient.SelectedIndex >= 0))
        {
            DataAplication dataAplication = DataAplication.GetInstance();
            CapaDeNegocio.CapaDeNegocio capaDeNegocio = new CapaDeNegocio.CapaDeNegocio
            {
                dataCommand = new()
            };
            capaDeNegocio.dataCommand.Add("sOldExp", String.IsNullOrEmpty(sOldExp.Text) ? "" : sOldExp.Text);
            capaDeNegocio.dataCommand.Add("sNewExp", String.IsNullOrEmpty(sNewExp.Text) ? "" : sNewExp.Text);
            capaDeNegocio.dataCommand.Add("iUi", dataAplication.dt.Rows[0]["usr_id"].ToString());
            capaDeNegocio.dataCommand.Add("iType", iType.IsToggled ? 0 : iType1.IsToggled ? 1 : -1);
            capaDeNegocio.dataCommand.Add("sOldFolio", string.IsNullOrEmpty(sOldFolio.Text) ? "0" : sOldFolio.Text);
            capaDeNegocio.dataCommand.Add("sNewFolio", string.IsNullOrEmpty(sNewFolio.Text) ? "0" : sNewFolio.Text);
            capaDeNegocio.dataCommand.Add("iOldClient", iOldClient.SelectedItem == null ? 0 : ((Clientes)iOldClient.SelectedItem).Id);
            capaDeNegocio.dataCommand.Add("iNewClient", iNewClient.SelectedItem == null ? 0 : ((Clientes)iNewClient.SelectedItem).Id);
            capaDeNegocio.commandText = "changeFixExpediente";
            var dt = capaDeNegocio.ProcesarSolicitudes();
            // Disabled so that another change needs a new validation first.
            corregirbetn.IsEnabled = false;
            if (servicios != null && iType.IsToggled)
            {
                // Looks up the named element in the other page's XAML name scope.
                Entry? sExpediente = (Entry)servicios.FindByName("sExpediente");
                sExpediente.Text = sNewExp.Text;
            }
            await DisplayAlert("GRUAS DORBENO", "EXPEDIENTE CORREGIDO CON EXITO", "OK");
            await Task.Delay(600);
            await Navigation.PopModalAsync();
        }
        else
        {
            await DisplayAlert("GRUAS DORBENO", "DEBES SELECCIONAR QUE SE VA A CORREGIR", "ok");
        }
    }

    private void sNewExp_Unfocused(object sender, FocusEventArgs e)
    {
        if (string.IsNullOrEmpty(sNewExp.Text))
        {
            return;
        }
        // Slashes and backslashes become hyphens; newline, carriage return, tab, colon, space,
        // semicolon, comma and period are removed.
        var special = "\n\r\t: \\/;,.";
        for (int i = 0; i < special.Length; i++)
        {
            var c = special[i];
            if (c.ToString() == @"\" || c.ToString() == "/")
            {
                sNewExp.Text = sNewExp.Text.Replace(c.ToString(), "-");
            }
            else
            {
                sNewExp.Text = sNewExp.Text.Replace(c.ToString(), "");
            }
            // Runs on each pass, after that pass's character is handled. Example "12/ /3": the
            // space pass gives "12//3", then the slash pass gives "12--3", which this line turns
            // into "12-3".
            sNewExp.Text = sNewExp.Text.Replace("--","-");
        }
    }
}
