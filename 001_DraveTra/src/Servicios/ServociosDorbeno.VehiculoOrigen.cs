/*
 * Handles the vehicle and origin/destination inputs of the service form, working through shared
 * suggestion lists and the tcostosave toggle. Picking a brand loads sugerenciasVehiculo, and
 * leaving the brand picker on a new record starts a web search whose result page is scanned for a
 * weight that sets the tow type. Picking a municipality sets tcostosave from zonasLocales, then
 * queues RevisarCoordenadas, which may override it from typed coordinates. It also loads that
 * city's colonies, and choosing a colony loads its streets. Each text entry filters its list into
 * a drop-down of up to ten matches.
 */
using System.Data;

namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
	/// <summary>
	/// Asks about payment only for a new record (Pentry_id &lt;= 0) and only when showAlerts is
	/// set; otherwise Respu stays true and the save path runs without asking. An existing record
	/// then also opens the differences page as a modal.
	/// </summary>
	async void _entry_difs_Focused(object sender, FocusEventArgs e)
	{
		indicadoreSave.IsVisible = true;
		indicadoreSave.IsRunning = true;
        // Moving focus to sExpediente takes it away from the entry that raised this event.
        sExpediente.Focus();

		bool Respu = true;
		if(Pentry_id <= 0 && showAlerts)
		{
			Respu = await DisplayAlert("PAGO DEL SERVICIO!!!", "¿LA ASISTENCIA CUBRE EL PAGO TOTAL DEL SERVICIOS?", "SI", "NO");
		}

		if(Respu)
		{
			// The save button's caption decides the mode: in "REACTIVAR" mode nothing is saved and
			// the indicator is simply stopped.
			if(savebtn.Text != "REACTIVAR")
			{
				Expediente_SaveN();
			}
			else
			{
				indicadoreSave.IsVisible = false;
				indicadoreSave.IsRunning = false;
			}
		}

		// Runs independently of Respu, so an existing record reaches the modal whatever the dialog
		// answer was.
		if (Pentry_id > 0)
		{
			var diffa = new DiferenciasDorbeno();
			diffa.iCntId = client_id;
			diffa.sExp = sExpediente.Text;
			diffa.s2ndKey = "";
			diffa.sSerie = ClientData["cnt_serie"].ToString();
			diffa.sFolio = Pentry_folio.Text;
			diffa.iEntryId = Pentry_id.ToString();
			diffa.ServicioDorbeno = this;

			// In "REACTIVAR" mode the first two buttons inside the page's "barcontrolshl" layout
			// are disabled before it is shown, so the layout must keep at least two Button
			// children in that order.
			if (savebtn.Text == "REACTIVAR")
			{
				((Button)((HorizontalStackLayout)diffa.FindByName("barcontrolshl")).Children[0]).IsEnabled = false;
				((Button)((HorizontalStackLayout)diffa.FindByName("barcontrolshl")).Children[1]).IsEnabled = false;
            }

            await Navigation.PushModalAsync(diffa);
		}
    }

    /// <summary>
    /// Rebuilds sugerenciasVehiculo from "getCarsByBrand", which Pentry_vehiculo_TextChanged
    /// filters as the user types. The query runs synchronously on the calling thread.
    /// </summary>
    private void Pentry_brand_id_SelectedIndexChanged(object sender, EventArgs e)
	{
        CapaDeNegocio.CapaDeNegocio BuscarVh = new CapaDeNegocio.CapaDeNegocio();
		BuscarVh.dataCommand = new Dictionary<string, object>();
		// Index 0 is treated as "no brand", and "-1" is sent in place of an id.
		BuscarVh.dataCommand.Add("Pbrand_id", Pentry_brand_id.SelectedIndex > 0 ? ((Brands)Pentry_brand_id.SelectedItem).brand_id : "-1");
		BuscarVh.commandText = "getCarsByBrand";
        var resQ = BuscarVh.ProcesarSolicitudes();

		sugerenciasVehiculo = new List<Vehiculos>();
		sugerenciasVehiculo.Clear();
        if (resQ.Rows.Count > 0)
		{
			foreach (DataRow rw in resQ.Rows)
			{
				Vehiculos v = new Vehiculos();
				v.car_dx = rw["car_dx"].ToString();
				v.car_id = rw["car_id"].ToString();

				sugerenciasVehiculo.Add(v);
			}
		}
    }

    /// <summary>
    /// Permite buscar el peso del vehiculo conforme a la marca y el modelo en internet
    /// </summary>
    private void Pentry_brand_id_Unfocused(object sender, FocusEventArgs e)
	{
        // Only new records trigger the lookup, and only when there is a real brand (index above 0)
        // or some vehicle text.
        if ((Pentry_id <= 0 && Pentry_brand_id.SelectedIndex > 0 && Pentry_brand_id.SelectedItem != null) || (Pentry_id <= 0 && !string.IsNullOrEmpty(Pentry_vehiculo.Text)))
        {
            // BuscarPesoVehiculoEnInternet immediately marshals back to the main thread, so the
            // background task only defers the work.
            Task.Run(() => { BuscarPesoVehiculoEnInternet(); });
        }
    }

    /// <summary>
    /// Busca el peso del vehiculo
    /// </summary>
    private void BuscarPesoVehiculoEnInternet()
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
            // With no brand chosen, brandx is empty and the query carries two adjacent encoded
            // spaces.
            string brandx = Pentry_brand_id.SelectedItem != null && Pentry_brand_id.SelectedIndex > 0 ? ((Brands)Pentry_brand_id.SelectedItem).brand_dx : "";
            // Changing Source makes the WebView load the page and raise Navigated, which
            // Htmdoc_Navigated handles to read the weight.
            htmdoc.Source = $"https://google.com/search?q=cuanto%20pesa%20un%20{brandx}%20{Pentry_vehiculo.Text}%20EN%20KILOS";
        });
	}

	/// <summary>
	/// Reads a weight from the loaded search page and chooses the tow type from it, only for new
	/// records.
	/// </summary>
	private async void Htmdoc_Navigated(object sender, WebNavigatedEventArgs e)
	{
        if(Pentry_id <= 0)
        {
            WebView webView = (WebView)sender;

            string js = "";
            js += "var pesoVh = 0;";
            // For each span containing " kg", the script splits its text on spaces and finds a
            // "kg" or "kg." token. It strips the first comma and first dot from the preceding
            // token and keeps the first value above 500. For example, "1,450 kg" becomes 1450,
            // while "300 kg" is ignored, so pesoVh is either 0 or greater than 500.
            js += @"document.querySelectorAll(""span"").forEach(items=>{
                      if(items.innerText.includes("" kg"")){
                          try{
                              items.innerText.split("" "").forEach((itm,nitm)=>{ if(itm == ""kg"" || itm == ""kg."" ){
                                  if(parseInt(items.innerText.split("" "")[nitm - 1].replace("","","""").replace(""."","""")) > 500 && pesoVh == 0){
                                      pesoVh = parseInt(items.innerText.split("" "")[nitm - 1].replace("","","""").replace(""."","""")) ;
                                      }
                                  }
                              });
                          }catch{}
                      }
                  });";

            // The last expression of the script is its value, which EvaluateJavaScriptAsync
            // returns as a string.
            js += "pesoVh;";

            var result = await webView.EvaluateJavaScriptAsync(js);

            try
            {
                // A null or non-numeric result throws here and the empty catch leaves the picker
                // unchanged.
                int res = int.Parse(result.ToString());
                // The weight-to-index mapping is 0→0, 501–3500→1, 3501–5000→2, 5001–10000→4 and
                // above 10000→3, so the picker order does not follow weight order. For example,
                // 4200 kg selects index 2.
                if (res == 0)
                {
                    Pentry_grua_tipo_id.SelectedIndex = 0;
                }
                else if (res <= 3500)
                {
                    Pentry_grua_tipo_id.SelectedIndex = 1;
                }
                else if (res <= 5000)
                {
                    Pentry_grua_tipo_id.SelectedIndex = 2;
                }
                else if (res <= 10000)
                {
                    Pentry_grua_tipo_id.SelectedIndex = 4;
                }
                else if (res > 10000)
                {
                    Pentry_grua_tipo_id.SelectedIndex = 3;
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Before filtering, fixes the parent AbsoluteLayout's maximum size at its current size and
    /// raises the third ancestor's ZIndex, so the suggestion list can draw over neighbouring
    /// controls.
    /// </summary>
    private async void Pentry_vehiculo_TextChanged(object sender, TextChangedEventArgs e)
	{
		((AbsoluteLayout)Pentry_vehiculo.Parent).MaximumHeightRequest = ((AbsoluteLayout)Pentry_vehiculo.Parent).Height;
		((AbsoluteLayout)Pentry_vehiculo.Parent).MaximumWidthRequest = ((AbsoluteLayout)Pentry_vehiculo.Parent).Width;
		((VerticalStackLayout)Pentry_vehiculo.Parent.Parent.Parent).ZIndex = 10;

		try
		{
			string texto = e.NewTextValue;
			// Clearing the text hides the suggestions instead of listing every vehicle.
			if (string.IsNullOrEmpty(texto))
			{
				Pentry_vehiculoColl.IsVisible = false;
				return;
			}

			// Case-insensitive substring match, so "cor" matches "Corolla". If sugerenciasVehiculo
			// is still null, this throws and the outer catch leaves the list as it was.
			var sgVh = sugerenciasVehiculo.Where(s => s.car_dx.Contains(texto, StringComparison.OrdinalIgnoreCase)).ToList();

			var sgfVh = new List<Vehiculos>();

			// Copies at most ten matches. Indexing past the end of sgVh throws into the inner
			// catch, so with three matches the loop adds three and skips the other seven.
			for (int n = 0; n < 10; n++)
			{
				try
				{
					Vehiculos v = new Vehiculos();
					v.car_dx = sgVh[n].car_dx;
					v.car_id = sgVh[n].car_id;

					sgfVh.Add(v);
				}
				catch
				{

				}
			}

			Pentry_vehiculoColl.ItemsSource = sgfVh;

			// The first suggestion is preselected so Vehiculo_Tapped has a SelectedItem to read.
			Pentry_vehiculoColl.IsVisible = sgfVh.Any();
			if (Pentry_vehiculoColl.IsVisible)
			{
				Pentry_vehiculoColl.SelectedItem = sgfVh[0];
			}
		}
		catch
		{
            
        }
	}

	/// <summary>
	/// Copies the selected suggestion's text into the entry and keeps the whole Vehiculos object as
	/// its BindingContext, so car_id travels with the shown text.
	/// </summary>
	private void Vehiculo_Tapped(object sender, EventArgs e)
	{
		Pentry_vehiculo.Text = ((Vehiculos)Pentry_vehiculoColl.SelectedItem).car_dx;
        Pentry_vehiculo.BindingContext = (Vehiculos)Pentry_vehiculoColl.SelectedItem;
		Pentry_vehiculoColl.IsVisible = false;
	}

    /// <summary>
    /// Runs entirely on the main thread. It reads "lat,long" pairs from the origin and destination
    /// entries and sets tcostosave when a latitude is positive but outside the fixed box
    /// 25.5959–25.763379 or longitude outside -100.443365 to -100.256589. An origin outside the box
    /// sets it to true, and a destination outside sets it to false. The destination check runs
    /// second and wins when both apply.
    /// </summary>
    private void RevisarCoordenadas()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var cdnt = "";
            var cdntd = "";

            if (!string.IsNullOrEmpty(Pentry_ubicacion.Text))
            {
                // Keeps only the characters 0–9, comma, minus, dot and space. A single-character
                // int.Parse succeeds only for a digit, so every other character goes through the
                // catch and is kept only if it is one of those four.
                foreach (var c in Pentry_ubicacion.Text)
                {
                    try
                    {
                        int.Parse(c.ToString());
                        cdnt += int.Parse(c.ToString()).ToString();
                    }
                    catch
                    {
                        if (c.ToString() == "," || c.ToString() == "-" || c.ToString() == "." || c.ToString() == " ")
                        {
                            cdnt += c.ToString();
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(Pentry_destino.Text))
            {
                foreach (var c in Pentry_destino.Text)
                {
                    try
                    {
                        int.Parse(c.ToString());
                        cdntd += int.Parse(c.ToString()).ToString();
                    }
                    catch
                    {
                        if (c.ToString() == "," || c.ToString() == "-" || c.ToString() == "." || c.ToString() == " ")
                        {
                            cdntd += c.ToString();
                        }
                    }
                }
            }

            // Only double spaces are removed, and a single space next to a comma is tolerated by
            // Double.Parse.
            cdnt = cdnt.Replace("  ", "");
            cdntd = cdntd.Replace("  ", "");

            if (cdnt != "")
            {
                if (cdnt.Split(',').Count() > 0)
                {
                    Double latitud = 0;
                    Double longitud = 0;

                    try
                    {
                        // Split always gives at least one piece. With no comma, reading piece [1]
                        // throws and longitud stays 0. For example, "25.7" gives latitud 25.7 and
                        // longitud 0, which lies east of -100.256589 and sets the toggle.
                        latitud = Double.Parse(cdnt.Split(',')[0]);
                    }
                    catch { }

                    try
                    {
                        longitud = Double.Parse(cdnt.Split(',')[1]);
                    }
                    catch { }

                    // A latitude of 0, whether from bad input or from the default, skips the check
                    // entirely.
                    if (latitud > 0)
                    {
                        if (latitud > 25.763379 || latitud < 25.5959)
                        {
                            tcostosave.IsToggled = true;
                        }
                        else if (longitud < -100.443365 || longitud > -100.256589)
                        {
                            tcostosave.IsToggled = true;
                        }
                    }
                }
            }

            // Mirrors the origin check for the destination text, but sets the toggle to false.
            if (cdntd != "")
            {
                if (cdntd.Split(',').Count() > 0)
                {
                    Double latitudd = 0;
                    Double longitudd = 0;

                    try
                    {
                        latitudd = Double.Parse(cdntd.Split(',')[0]);
                    }
                    catch { }

                    try
                    {
                        longitudd = Double.Parse(cdntd.Split(',')[1]);
                    }
                    catch { }

                    if (latitudd > 0)
                    {
                        if (latitudd > 25.763379 || latitudd < 25.5959)
                        {
                            tcostosave.IsToggled = false;
                        }
                        else if (longitudd < -100.443365 || longitudd > -100.256589)
                        {
                            tcostosave.IsToggled = false;
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Sets tcostosave from the two selected municipalities and zonasLocales, queues the coordinate
    /// check, reloads the origin colonies for the chosen city, then calls ObtenerCostosDorbeno.
    /// </summary>
    private void Pentry_municipio_dx_SelectedIndexChanged(object sender, EventArgs e)
    {
        sugerenciasColoniaOrigen = new List<Colonies>();
        sugerenciasColoniaOrigen.Clear();

        try
        {
            // A picker counts as selected only above index 0, so the placeholder row yields null.
            string OcityMtyRc = Pentry_municipio_dx.SelectedIndex > 0 && Pentry_municipio_dx.SelectedItem != null ? ((Cities)Pentry_municipio_dx.SelectedItem).city_dx : null;
            string DeicityMtyRc = Pentry_d_municipio_dx.SelectedIndex > 0 && Pentry_d_municipio_dx.SelectedItem != null ? ((Cities)Pentry_d_municipio_dx.SelectedItem).city_dx : null;

            // When both cities are chosen, the four branches reduce to one rule: the toggle is
            // true exactly when the destination city_dx is in zonasLocales, whatever the origin
            // is.
            if (OcityMtyRc != null && DeicityMtyRc != null)
            {
                var ServOr = zonasLocales.FirstOrDefault(item => item == OcityMtyRc);
                var ServD = zonasLocales.FirstOrDefault(item => item == DeicityMtyRc);

                if (ServOr != null && ServD != null)
                {
                    tcostosave.IsToggled = true;
                }
                else if (ServOr == null && ServD != null)
                {
                    tcostosave.IsToggled = true;
                }
                else if (ServOr != null && ServD == null)
                {
                    tcostosave.IsToggled = false;
                }
                else if (ServOr == null && ServD == null)
                {
                    tcostosave.IsToggled = false;
                }
            }
            else if (OcityMtyRc != null && DeicityMtyRc == null)
            {
                // With only the origin chosen the toggle is true, with only the destination it is
                // false, and with neither it is true.
                var ServOr = zonasLocales.FirstOrDefault(item => item == OcityMtyRc);
                tcostosave.IsToggled = true;
            }
            else if (OcityMtyRc == null && DeicityMtyRc != null)
            {
                var ServOr = zonasLocales.FirstOrDefault(item => item == DeicityMtyRc);
                tcostosave.IsToggled = false;
            }
            else
            {
                tcostosave.IsToggled = true;
            }

            // RevisarCoordenadas posts its work back to the main thread, so it runs after this
            // handler returns and can overwrite the toggle just set.
            Task.Run(() => { RevisarCoordenadas(); });
        }
        catch
        {
        }

        // The colony list is cleared even when no city is chosen, so colony suggestions disappear
        // with the placeholder.
        if(Pentry_municipio_dx.SelectedIndex > 0)
        {
            CapaDeNegocio.CapaDeNegocio CP = new CapaDeNegocio.CapaDeNegocio();
            CP.dataCommand = new Dictionary<string, object>();

            string CityId = ((Cities)Pentry_municipio_dx.SelectedItem).city_id;
            CP.dataCommand.Add("iCity", CityId);
            CP.commandText = "getColonies";
            var resQ = CP.ProcesarSolicitudes();
            if (resQ.Rows.Count > 0)
            {
                foreach (DataRow rw in resQ.Rows)
                {
                    Colonies c = new Colonies();
                    c.colony_dx = rw["colony_dx"].ToString();
                    c.colony_id = rw["colony_id"].ToString();

                    sugerenciasColoniaOrigen.Add(c);
                }
            }
        }

        // Called after sugerenciasColoniaOrigen has been rebuilt and the toggle set.
        ObtenerCostosDorbeno();
    }

    /// <summary>
    /// Uses the same drop-down pattern as the vehicle entry, over sugerenciasColoniaOrigen. An
    /// exact, case-sensitive name match also sets the entry's BindingContext, so typing a full
    /// colony name selects it without tapping.
    /// </summary>
    private async void Pentry_colonia_dx_TextChanged(object sender, TextChangedEventArgs e)
    {
        ((AbsoluteLayout)Pentry_colonia_dx.Parent).MaximumHeightRequest = ((AbsoluteLayout)Pentry_colonia_dx.Parent).Height;
        ((AbsoluteLayout)Pentry_colonia_dx.Parent).MaximumWidthRequest = ((AbsoluteLayout)Pentry_colonia_dx.Parent).Width;
        ((HorizontalStackLayout)Pentry_colonia_dx.Parent.Parent).ZIndex = 10;

        string texto = e.NewTextValue;
        if (string.IsNullOrEmpty(texto))
        {
            Pentry_coloniaColl.IsVisible = false;
            return;
        }

        // Skipping the filter while the list is null keeps the previous suggestions on screen.
        if (sugerenciasColoniaOrigen != null)
        {
            var sgVh = sugerenciasColoniaOrigen.Where(s => s.colony_dx.Contains(texto, StringComparison.OrdinalIgnoreCase)).ToList();

            var sgfVh = new List<Colonies>();
            for (int n = 0; n < 10; n++)
            {
                try
                {
                    Colonies c = new Colonies();
                    c.colony_dx = sgVh[n].colony_dx;
                    c.colony_id = sgVh[n].colony_id;

                    sgfVh.Add(c);
                }
                catch
                {

                }
            }

            Pentry_coloniaColl.ItemsSource = sgfVh;

            Pentry_coloniaColl.IsVisible = sgfVh.Any();
            if (Pentry_coloniaColl.IsVisible)
            {
                Pentry_coloniaColl.SelectedItem = sgfVh[0];
            }
        }

        // If the list is null, the Where throws and the catch leaves BindingContext unchanged.
        if (Pentry_colonia_dx.Text != "" && Pentry_colonia_dx.Text != null)
        {
            try
            {
                var currColonyDx = sugerenciasColoniaOrigen.Where(s => s.colony_dx == texto).ToList();
                if (currColonyDx.Count > 0)
                {
                    Pentry_colonia_dx.BindingContext = currColonyDx[0];
                }
            }
            catch
            {
                
            }
        }
    }

    /// <summary>
    /// Setting Text raises Pentry_colonia_dx_TextChanged, which reopens the list with matches.
    /// Hiding it only afterwards keeps it closed.
    /// </summary>
    private void Pentry_colonia_Tapped(object sender, EventArgs e)
    {
        Pentry_colonia_dx.Text = ((Colonies)Pentry_coloniaColl.SelectedItem).colony_dx;
        Pentry_colonia_dx.BindingContext = (Colonies)Pentry_coloniaColl.SelectedItem;

        try
        {
            Pentry_coloniaColl.IsVisible = false;
        }
        catch { }

        // Loads the streets of the colony just chosen, since typing alone does not trigger that
        // lookup.
        Pentry_colonia_dx_Completed(Pentry_colonia_dx, new EventArgs());
    }

    /// <summary>
    /// Selects a street the same way as a colony. The list is hidden after Text is set, because the
    /// TextChanged handler shows it again.
    /// </summary>
    private void Pentry_calle_Tapped(object sender, EventArgs e)
    {
        Pentry_calle_dx.Text = ((Streets)Pentry_calleColl.SelectedItem).street_dx;
        Pentry_calle_dx.BindingContext = (Streets)Pentry_calleColl.SelectedItem;

        Pentry_calleColl.IsVisible = false;
    }

    /// <summary>
    /// Rebuilds sugerenciasCalleOrigen from "getstreets" using the colony held in the entry's
    /// BindingContext. It can be called directly with any arguments, because neither argument is
    /// read.
    /// </summary>
    public void Pentry_colonia_dx_Completed(object sender, EventArgs e)
    {
        sugerenciasCalleOrigen = new List<Streets>();
        sugerenciasCalleOrigen.Clear();

        try
        {
            // If the BindingContext is not a Colonies, the cast throws into the catch and the
            // street list stays empty.
            if ((Colonies)Pentry_colonia_dx.BindingContext != null)
            {
                CapaDeNegocio.CapaDeNegocio StP = new CapaDeNegocio.CapaDeNegocio();
                StP.dataCommand = new Dictionary<string, object>();

                string ColonyId = ((Colonies)Pentry_colonia_dx.BindingContext).colony_id;
                StP.dataCommand.Add("iColony", ColonyId);
                StP.commandText = "getstreets";
                var resI = StP.ProcesarSolicitudes();
                if (resI.Rows.Count > 0)
                {
                    foreach (DataRow rw in resI.Rows)
                    {
                        Streets s = new Streets();
                        s.street_id = rw["street_id"].ToString();
                        s.street_dx = rw["street_dx"].ToString();

                        sugerenciasCalleOrigen.Add(s);
                    }
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Uses the same drop-down and exact-match pattern as the colony entry, over
    /// sugerenciasCalleOrigen, raising the ZIndex of the HorizontalStackLayout two levels up.
    /// </summary>
    private void Pentry_calle_dx_TextChanged(object sender, TextChangedEventArgs e)
    {
        ((AbsoluteLayout)Pentry_calle_dx.Parent).MaximumHeightRequest = ((AbsoluteLayout)Pentry_calle_dx.Parent).Height;
        ((AbsoluteLayout)Pentry_calle_dx.Parent).MaximumWidthRequest = ((AbsoluteLayout)Pentry_calle_dx.Parent).Width;
        ((HorizontalStackLayout)Pentry_calle_dx.Parent.Parent).ZIndex = 10;

        string texto = e.NewTextValue;
        if (string.IsNullOrEmpty(texto))
        {
            try
            {
                Pentry_calleColl.IsVisible = false;
            }
            catch { }
            return;
        }

        try
        {
            // Until a colony has been completed, sugerenciasCalleOrigen may be null, and this
            // throws into the catch without changing the list.
            var sgVh = sugerenciasCalleOrigen.Where(s => s.street_dx.Contains(texto, StringComparison.OrdinalIgnoreCase)).ToList();

            var sgfVh = new List<Streets>();
            for (int n = 0; n < 10; n++)
            {
                try
                {
                    Streets s = new Streets();
                    s.street_dx = sgVh[n].street_dx;
                    s.street_id = sgVh[n].street_id;

                    sgfVh.Add(s);
                }
                catch
                {

                }
            }

            Pentry_calleColl.ItemsSource = sgfVh;

            Pentry_calleColl.IsVisible = sgfVh.Any();
            if (Pentry_calleColl.IsVisible)
            {
                Pentry_calleColl.SelectedItem = sgfVh[0];
            }
        }
        catch
        {

        }

        // An exact, case-sensitive street name match binds that Streets object to the entry.
        if (Pentry_calle_dx.Text != "" && Pentry_calle_dx.Text != null)
        {
            try
            {
                var currStreetDx = sugerenciasCalleOrigen.Where(s => s.street_dx == texto).ToList();
                if (currStreetDx.Count > 0)
                {
                    Pentry_calle_dx.BindingContext = currStreetDx[0];
                }
            }
            catch  {  }
        }
    }

    /// <summary>
    /// Uses the same city rule as Pentry_municipio_dx_SelectedIndexChanged, so changing either
    /// picker re-evaluates both cities. The colonies it loads go into sugerenciasColoniaDestino for
    /// the destination city.
    /// </summary>
    private void Pentry_d_municipio_dx_SelectedIndexChanged(object sender, EventArgs e)
    {
        sugerenciasColoniaDestino = new List<Colonies>();
        sugerenciasColoniaDestino.Clear();

        try
        {
            string OcityMtyRc = Pentry_municipio_dx.SelectedIndex > 0 && Pentry_municipio_dx.SelectedItem != null ? ((Cities)Pentry_municipio_dx.SelectedItem).city_dx : null;
            string DeicityMtyRc = Pentry_d_municipio_dx.SelectedIndex > 0 && Pentry_d_municipio_dx.SelectedItem != null ? ((Cities)Pentry_d_municipio_dx.SelectedItem).city_dx : null;

            if (OcityMtyRc != null && DeicityMtyRc != null)
            {
                var ServOr = zonasLocales.FirstOrDefault(item => item == OcityMtyRc);
                var ServD = zonasLocales.FirstOrDefault(item => item == DeicityMtyRc);

                if (ServOr != null && ServD != null)
                {
                    tcostosave.IsToggled = true;
                }
                else if (ServOr == null && ServD != null)
                {
                    tcostosave.IsToggled = true;
                }
                else if (ServOr != null && ServD == null)
                {
                    tcostosave.IsToggled = false;
                }
                else if (ServOr == null && ServD == null)
                {
                    tcostosave.IsToggled = false;
                }
            }
            else if (OcityMtyRc != null && DeicityMtyRc == null)
            {
                var ServOr = zonasLocales.FirstOrDefault(item => item == OcityMtyRc);
                tcostosave.IsToggled = true;
            }
            else if (OcityMtyRc == null && DeicityMtyRc != null)
            {
                var ServOr = zonasLocales.FirstOrDefault(item => item == DeicityMtyRc);
                tcostosave.IsToggled = false;
            }
            else
            {
                tcostosave.IsToggled = true;
            }

            // Queued to run after this handler, so typed coordinates can override the city-based
            // toggle.
            Task.Run(() => { RevisarCoordenadas(); });
        }
        catch
        {
        }
        
        // The destination colony list is cleared when the placeholder is chosen and filled only
        // for a real city.
        if(Pentry_d_municipio_dx.SelectedIndex > 0)
        {
            CapaDeNegocio.CapaDeNegocio CP = new CapaDeNegocio.CapaDeNegocio();
            CP.dataCommand = new Dictionary<string, object>();

            string CityId = ((Cities)Pentry_d_municipio_dx.SelectedItem).city_id;
            CP.dataCommand.Add("iCity", CityId);
            CP.commandText = "getColonies";
            var resQ = CP.ProcesarSolicitudes();
            if (resQ.Rows.Count > 0)
            {
                foreach (DataRow rw in resQ.Rows)
                {
                    Colonies c = new Colonies();
                    c.colony_dx = rw["colony_dx"].ToString();
                    c.colony_id = rw["colony_id"].ToString();

                    sugerenciasColoniaDestino.Add(c);
                }
            }
        }

        ObtenerCostosDorbeno();
    }
}
