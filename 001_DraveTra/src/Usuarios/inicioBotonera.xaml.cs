/*
 * Shows a panel of client tiles and, for each, the number of today's services. On load it reads
 * the first row of the user table; when usr_showButtons is "1" it builds the tiles once from
 * getClientsForPanelAccess, then refreshes their counts unless the "ajustariconos" switch on
 * dsinicio is on. After the first load it registers botoneracv with dsinicio as the "INICIO"
 * taskbar window. Each tile is a Border around a VerticalStackLayout holding an image, a name
 * label, an activity indicator and a count label, with the client id as BindingContext. Tapping a
 * tile opens a ServociosDorbeno window for that client, and hovering highlights the tile. dsinicio
 * must be assigned before Loaded fires.
 */
using CapaDeNegocio;
using DraveTra.Servicios;
using HtmlAgilityPack;
using Microsoft.Maui.Controls;
using System.Diagnostics;
using System.IO;

namespace DraveTra.Usuarios;

public partial class inicioBotonera : ContentView
{
	bool isControl;
	public Ds_Inicio dsinicio { get; set; }
	/// <summary>
	/// Set to false after the first load, so later Loaded events neither duplicate the tiles nor
	/// register the taskbar window again.
	/// </summary>
	bool pageCreate = true;
	/// <summary>
	/// Default tile image height, replaced on load by the "sizeImg" preference.
	/// </summary>
	int altoImagen = 150;
	ContentView logocClientes = new ContentView();
	public inicioBotonera()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Queries getServicesSummaryMonitor for today and writes each client's service count into its
	/// tile's last label, matching rows on the Asistencia column against the tile's name label.
	/// </summary>
	void GetServicesSummaryMonitor() 
	{
		CapaDeNegocio.CapaDeNegocio cn = new CapaDeNegocio.CapaDeNegocio();
		cn.dataCommand = new Dictionary<string, object>();

		// The range runs from today's midnight to 23:59:59, so only the current calendar day is
		// counted.
		cn.dataCommand.Add("dtStart", DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
		cn.dataCommand.Add("dtEnd", DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
		cn.dataCommand.Add("iCnt", 0);
		cn.commandText = "getServicesSummaryMonitor";
		var dt = cn.ProcesarSolicitudes();

		if (dt.Rows.Count > 0)
		{
            // Casts assume the tile layout built by CrearBotonera: Children[1] is the name label
            // and the last child is the count label.
            foreach (View vs in botonera.Children)
            {
				Border bor = (Border)vs;
				VerticalStackLayout vt = (VerticalStackLayout)bor.Content;
				Label lblServs = (Label)vt.Children.Last();
				Label lblNombre = (Label)vt.Children[1];
				// Doubling single quotes keeps names with apostrophes valid inside the
				// DataTable.Select filter string.
				string asistencia = lblNombre.Text.Replace("'", "''");
				// If the matching row has Expedientes 3, the label reads "SERVS: 3" in blue; if
				// the row has 0 it reads "SERVS: 0" in red; with no matching row it reads "SERVS
				// :0" in red.
				lblServs.Text = dt.Select("Asistencia = '" + asistencia +"'").Length > 0 ? "SERVS: " + dt.Select("Asistencia = '" + asistencia +"'")[0]["Expedientes"].ToString() : "SERVS :0";
				lblServs.TextColor = dt.Select("Asistencia = '" + asistencia +"'").Length > 0 && dt.Select("Asistencia = '" + asistencia +"'")[0]["Expedientes"].ToString() != "0"  ? Colors.Blue: Colors.Red;
            }
        }
	}

    private void ContentView_Loaded(object sender, EventArgs e)
    {

		System.Data.DataTable dtu =  DataAplication.GetInstance().dt;
		// int.Parse throws if the stored preference is not a whole number.
		altoImagen = int.Parse(Microsoft.Maui.Storage.Preferences.Get("sizeImg", "150"));
		
		if (dtu.Rows[0]["usr_showButtons"].ToString() == "1")
		{
			System.Data.DataTable dt = new CapaDeNegocio.CapaDeNegocio()
            {
                commandText = "getClientsForPanelAccess",
                dataCommand = new Dictionary<string, object>()
            }.ProcesarSolicitudes();

            if (pageCreate)
			{
				CrearBotonera(dt);
			}


			
            if ( ((Microsoft.Maui.Controls.Switch)dsinicio.FindByName("ajustariconos")).IsToggled==false)
			{
				GetServicesSummaryMonitor();
			}
			
		}


		if (pageCreate)
		{
			
			dsinicio.CreateTaskBarWindow(botoneracv, "INICIO");
            pageCreate = false;
		}
    }

    void AbrirMonitor()
    {
		dsinicio.monitorToolStripMenuItem_click();
    }

	void AbrirBusqueda()
	{
		dsinicio.busquedaDeExpedientesToolStripMenuItem_click();
	}

	void AbrirFacturacion() 
	{
		dsinicio.facturacionToolStripMenuItem_click();
	}

	/// <summary>
	/// Adds one tile per client row to botonera, without clearing any tiles already there.
	/// </summary>
	void CrearBotonera(System.Data.DataTable dt) 
	{
		
		foreach (System.Data.DataRow dr in dt.Rows)
		{


            VerticalStackLayout vl = new VerticalStackLayout();
			
			byte[] Logo = (byte[])dr["logo"];
			ImageButton ic = new ImageButton() { MinimumHeightRequest = 0 };

			Color clr = Colors.Transparent;
			// A value starting with "ff" is read as hex with a leading alpha byte, so "ff0000ff"
			// becomes "#ff0000ff"; other values go to Color.Parse as given.
			if (dr["Color"].ToString().StartsWith("ff"))
			{
				clr = Color.FromHex("#"+dr["Color"].ToString());
            }
			else 
			{
				clr = Color.Parse(dr["Color"].ToString());
            }


            // An empty logo leaves the button without an image but keeps its height.
            if (Logo.Length!=0) { ic.Source = ImageSource.FromStream(() => new MemoryStream(Logo)); }
			ic.HeightRequest = altoImagen;
			ic.Aspect = Aspect.AspectFit;
			
			Label ld = new Label();
			ld.Text = dr["Descripcion"].ToString();
			ld.TextColor = Colors.Blue;
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The same recognizer is shared by the stack, image and label, so TapGesture_Tapped
            // tells them apart by the sender's type.
            tapGestureRecognizer.Tapped += TapGesture_Tapped;
			
			vl.GestureRecognizers.Add(tapGestureRecognizer);
            ic.GestureRecognizers.Add(tapGestureRecognizer);
			ld.GestureRecognizers.Add(tapGestureRecognizer);
            vl.BindingContext = dr["Id"].ToString();
            ic.BindingContext = dr["Id"].ToString();
			ld.BindingContext = dr["Id"].ToString();
			vl.BackgroundColor = clr;

			

            ActivityIndicator actind = new ActivityIndicator();
			actind.IsVisible = false;
			actind.IsRunning = false;
			actind.Color = Colors.Blue;
            actind.BindingContext = "indindicador";

            vl.Children.Add(ic);
			vl.Children.Add(ld);
			// The indicator must stay second-to-last, because the tap handler finds it at
			// Children.Count - 2 once the count label is added below.
			vl.Children.Add(actind);

			Border br = new Border() { StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle() { CornerRadius = 12 } };

			Label svs = new Label()
			{
				TextColor = Colors.Blue,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment =TextAlignment.Center
			};

			svs.Text = "SERVS: 0";


            vl.Children.Add(svs);


            // Hover handlers are only attached to the stack, so their sender is always the
            // VerticalStackLayout.
            PointerGestureRecognizer pointerGesture = new PointerGestureRecognizer();
            pointerGesture.PointerEntered += new EventHandler<PointerEventArgs>(PointerHover_PointerEntered);
            pointerGesture.PointerExited += new EventHandler<PointerEventArgs>(PointerHover_PointerExited);
            vl.GestureRecognizers.Add(pointerGesture);




            br.Content = vl;
			br.Margin = new Thickness(8,8,8,8);
			br.Shadow = new Shadow()
			{
				Brush = new SolidColorBrush(Colors.DarkBlue)
			};


			botonera.Add(br);
		}

	}

    /// <summary>
    /// Restores the tile colour by querying getClientData for the client, reading cnt_color_code
    /// from the first row with the same "ff" hex rule as CrearBotonera.
    /// </summary>
    private void PointerHover_PointerExited(object? sender, PointerEventArgs e)
    {
		if (((Microsoft.Maui.Controls.Switch)dsinicio.FindByName("ajustariconos")).IsToggled == false)
		{
			VerticalStackLayout vl = (VerticalStackLayout)sender;
			CapaDeNegocio.CapaDeNegocio cndt = new CapaDeNegocio.CapaDeNegocio();
			cndt.commandText = "getClientData";
			cndt.dataCommand = new Dictionary<string, object>();
			cndt.dataCommand.Add("client_id", vl.BindingContext.ToString());
			System.Data.DataTable dtcn = cndt.ProcesarSolicitudes();


            if (dtcn.Rows[0]["cnt_color_code"].ToString().StartsWith("ff"))
			{
				vl.BackgroundColor = Color.FromHex("#" + dtcn.Rows[0]["cnt_color_code"].ToString());
            }
			else
			{
				vl.BackgroundColor = Color.Parse(dtcn.Rows[0]["cnt_color_code"].ToString());
            }


            vl.Opacity = 1;
        }
    }

    /// <summary>
    /// Highlights the tile in semi-transparent yellow unless the "ajustariconos" switch is on.
    /// </summary>
    private void PointerHover_PointerEntered(object? sender, PointerEventArgs e)
    {
		if (((Microsoft.Maui.Controls.Switch)dsinicio.FindByName("ajustariconos")).IsToggled == false)
		{
            VerticalStackLayout vl = (VerticalStackLayout)sender;
            vl.BackgroundColor = Colors.Yellow;
            vl.Opacity = 0.7;
        }
	}

    async void TapGesture_Tapped(object? sender, TappedEventArgs e)
    {

        ActivityIndicator IndicadorCnt = new();




        // The type name of the tapped view decides how the client id and the tile's stack are
        // reached.
        string objSend = sender.GetType().Name;

        string client_id = "";

        if (objSend == "ImageButton")
        {
            client_id = ((ImageButton)sender).BindingContext.ToString();
            var img = (ImageButton)sender;
            // The image's parent stack holds the indicator at the second-to-last position.
            IndicadorCnt = (ActivityIndicator)((VerticalStackLayout)img.Parent).Children[((VerticalStackLayout)img.Parent).Children.Count - 2];
            IndicadorCnt.IsVisible = true;
            IndicadorCnt.IsRunning = true;
            // Yields for 100 ms after showing the spinner before the window is created.
            await Task.Delay(100);
        }
        if (objSend == "Label")
        {
            client_id = ((Label)sender).BindingContext.ToString();
            var lbl = (Label)sender;
            IndicadorCnt = (ActivityIndicator)((VerticalStackLayout)lbl.Parent).Children[((VerticalStackLayout)lbl.Parent).Children.Count - 2];
            IndicadorCnt.IsVisible = true;
            IndicadorCnt.IsRunning = true;
            await Task.Delay(100);
        }
        if (objSend == "VerticalStackLayout")
        {
            client_id = ((VerticalStackLayout)sender).BindingContext.ToString();
            IndicadorCnt = (ActivityIndicator)((VerticalStackLayout)sender).Children[((VerticalStackLayout)sender).Children.Count - 2];
            IndicadorCnt.IsVisible = true;
            IndicadorCnt.IsRunning = true;
            await Task.Delay(100);
        }





        ServociosDorbeno sDorbeno = new ServociosDorbeno();
		sDorbeno.client_id = client_id;
		

        Window window = new Window { Page = sDorbeno };
		// The new window's Parent is set to this view before it is opened.
		window.Parent = this;
        
		Application.Current?.OpenWindow(window);
        // Hides the spinner after OpenWindow has been called.
        MainThread.BeginInvokeOnMainThread(() => {
            IndicadorCnt.IsVisible = false; IndicadorCnt.IsRunning = false;
        });

    }
}
