using CalendarView.MAUI;
using CapaDeNegocio;
using HtmlAgilityPack;
using SAT_Catalogos;
using System.Data;
using Image = Microsoft.Maui.Controls.Image;
using Page = Microsoft.Maui.Controls.Page;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;
using SkiaSharp;
#if ANDROID
using Android.Views;
#elif IOS
using UIKit;
#endif

namespace DraveTra.Administracion;

public partial class Facturacion : ContentView
{
    private Catalogos objetoimpuestoPrev;
    private Catalogos formapagoPrev;
    private Catalogos claveprodservPrev;
    private Catalogos receptorusocfdiPrev;
    private Catalogos tiporelacionPrev;
    bool recargarPagina = true;
    List<ConceptosFactura> list = new List<ConceptosFactura>();
    List<ConceptosComplemento> listc = new List<ConceptosComplemento>();
    List<HorizontalStackLayout> filasFact = new List<HorizontalStackLayout>();
    bool ajustarTabla = true;
    byte[] factComplemento = Array.Empty<byte>();
    TapGestureRecognizer ConceptosEvent = new TapGestureRecognizer();
    public DraveTra.Usuarios.Ds_Inicio dsinicio { get; set; }
    public Facturacion()
	{
		InitializeComponent();
    }
    private void ContentView_Loaded(object sender, EventArgs e)
    {
        if (recargarPagina)
        {
            dsinicio.CreateTaskBarWindow(this, "FACTURACION");
            GetAllClients();
            if (cntfacts.SelectedItem == null || cntfacts.SelectedIndex < 0)
            {
                cntfacts.SelectedIndex = 0;
            }
            this.Window.SizeChanged += Window_SizeChanged;
            cntfacts.Focus();
            recargarPagina = false;
        }
    }
    private async void Window_SizeChanged(object? sender, EventArgs e)
    {
        await Task.Delay(500);
        this.HeightRequest = dsinicio.Height - ((ImageButton)dsinicio.FindByName("VerMenus")).Height - 40;
    }
    private void GetAllClients()
    {
        CapaDeNegocio.CapaDeNegocio GetClients = new CapaDeNegocio.CapaDeNegocio();
        GetClients.commandText = "getAllClients";
        DataTable dt = GetClients.ProcesarSolicitudes();
        List<Cliente> list = dt.AsEnumerable().Select(row => new Cliente
        {
            Id = row["Id"].ToString(),
            Descripcion = row["Descripcion"].ToString(),
        }).ToList();
        list.Insert(0, new Cliente { Id = "0", Descripcion = "SELECCIONA UN CLIENTE...", });
        cntfacts.ItemsSource = list;
    }
    private void ImageButton_Clicked(object sender, EventArgs e)
    {
        if (cntfacts.SelectedIndex > 0)
        {
            DatosCliente();
        }
    }
    private void DatosCliente()
    {
        CapaDeNegocio.CapaDeNegocio call = new CapaDeNegocio.CapaDeNegocio();
        call.dataCommand = new Dictionary<string, object>();
        call.dataCommand.Add("iClient", ((Cliente)cntfacts.SelectedItem).Id);
        call.commandText = "GetDataClientFact";
        DataTable dt = call.ProcesarSolicitudes();
        if (dt.Rows.Count > 0)
        {
            if (!string.IsNullOrEmpty(dt.Rows[0]["emisor"].ToString()))
            {
                foreach (var item in dt.Rows[0]["emisor"].ToString().Replace("cfdi:Emisor ", "").Replace("\" ", "\"¬").Split('¬'))
                {
                    if (item.Contains("Rfc"))
                    {
                        emisorRfc.Text = item.Replace("Rfc=", "").Replace("\"", "");
                    }
                    if (item.Contains("Nombre"))
                    {
                        emisor_nombre_comercial.Text = item.Replace("Nombre=", "").Replace("\"", "");
                    }
                }
                emisorDF.Text = dt.Rows[0]["domemisor"].ToString();
            }
            if (!string.IsNullOrEmpty(dt.Rows[0]["receptor"].ToString()))
            {
                foreach (var item in dt.Rows[0]["receptor"].ToString().Replace("cfdi:Receptor ", "").Replace("\" ", "\"¬").Split('¬'))
                {
                    if (item.Contains("Rfc"))
                    {
                        receptorRfc.Text = item.Replace("Rfc=", "").Replace("\"", "");
                    }
                    if (item.Contains("Nombre"))
                    {
                        receptor_nombre_comercial.Text = item.Replace("Nombre=", "").Replace("\"", "");
                    }
                    if (item.Contains("DomicilioFiscalReceptor"))
                    {
                        receptorDF.Text = item.Replace("DomicilioFiscalReceptor=", "").Replace("\"", "");
                    }
                    cuentaordenante.Text = dt.Rows[0]["CtaOrdenante"].ToString();
                }
            }
        }
        List<Catalogos> cat = new List<Catalogos>();
        foreach (var item in RegimenFiscalSAT.RegimenFiscales)
        {
            Catalogos c = new Catalogos();
            c.clave = item.Replace(" - ", "¬").Split('¬')[0];
            c.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            c.fdescripcion = item;
            cat.Add(c);
        }
        emisorRF.ItemsSource = cat;
        cat = new List<Catalogos>();
        foreach (var item in RegimenFiscalSAT.RegimenFiscales)
        {
            Catalogos c = new Catalogos();
            c.clave = item.Replace(" - ", "¬").Split('¬')[0];
            c.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            c.fdescripcion = item;
            cat.Add(c);
        }
        receptorRF.ItemsSource = cat;
        cat = new List<Catalogos>();
        foreach (var item in UsoCFDISAT.c_usoscfd)
        {
            Catalogos c = new Catalogos();
            c.clave = item.Replace(" - ", "¬").Split('¬')[0];
            c.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            c.fdescripcion = item;
            cat.Add(c);
        }
        receptorusocfdi.ItemsSource = cat;
        dataemi.IsVisible = true;
        datarec.IsVisible = true;
        siguiente1.IsVisible = true;
        fechatimbrado.Text = DateTime.Now.ToString(@"dd/MM/yyyy HH:mm:ss");
        fechapago.Text = DateTime.Now.ToString(@"dd/MM/yyyy HH:mm:ss");
        if (fechacalendar.Children.Count < 2)
        {
            CalendarView.MAUI.CalendarView CalendarV = new CalendarView.MAUI.CalendarView { IsVisible = false };
            CalendarV.SelectionChanged += CalendarV_SelectionChanged;
            fechacalendar.Children.Add(CalendarV);
        }
        if (fechapagovl.Children.Count < 2)
        {
            CalendarView.MAUI.CalendarView fechapagocal = new CalendarView.MAUI.CalendarView { IsVisible = false };
            fechapagocal.SelectionChanged += fechapagocal_SelectionChanged;
            fechapagovl.Children.Add(fechapagocal);
        }

        List<Catalogos> tipoComprobante = new List<Catalogos>();
        foreach (var item in SAT_Catalogos.TiposComprobando.tipoComprobante)
        {
            Catalogos tc = new Catalogos();
            tc.clave = item.Replace(" - ", "¬").Split('¬')[0];
            tc.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            tc.fdescripcion = item;
            tipoComprobante.Add(tc);
        }
        tipocomprobante.ItemsSource = tipoComprobante;
        tipocomprobante.SelectedItem = tipoComprobante.FirstOrDefault(items => items.clave == "I");

        List<Catalogos> catalogo = new List<Catalogos>();
        foreach (var item in TiposRelacion.tipoRelacion)
        {
            Catalogos tc = new Catalogos();
            tc.clave = item.Replace(" - ", "¬").Split('¬')[0];
            tc.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            tc.fdescripcion = item;
            catalogo.Add(tc);
        }
        tiporelacion.ItemsSource = catalogo;
        catalogo = new List<Catalogos>();
        foreach (var item in ImpuestoTraslado.impuestoTraslado)
        {
            Catalogos tc = new Catalogos();
            tc.clave = item.Replace(" - ", "¬").Split('¬')[0];
            tc.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            tc.fdescripcion = item;
            catalogo.Add(tc);
        }
        impuestotraslado.ItemsSource = catalogo;
        catalogo = new List<Catalogos>();
        foreach (var item in MetodosPago.metodoPago)
        {
            Catalogos tc = new Catalogos();
            tc.clave = item.Replace(" - ", "¬").Split('¬')[0];
            tc.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            tc.fdescripcion = item;
            catalogo.Add(tc);
        }
        metodopago.ItemsSource = catalogo;
        catalogo = new List<Catalogos>();
        foreach (var item in ObjetoImpuesto.objetoImpuesto)
        {
            Catalogos tc = new Catalogos();
            tc.clave = item.Replace(" - ", "¬").Split('¬')[0];
            tc.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            tc.fdescripcion = item;
            catalogo.Add(tc);
        }
        objetoimpuesto.ItemsSource = catalogo;
        catalogo = new List<Catalogos>();
        foreach (var item in FormasPago.formaPago)
        {
            Catalogos tc = new Catalogos();
            tc.clave = item.Replace(" - ", "¬").Split('¬')[0];
            tc.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            tc.fdescripcion = item;
            catalogo.Add(tc);
        }
        formapago.ItemsSource = catalogo;
        catalogo = new List<Catalogos>();
        foreach (var item in ClavePtoducto.clavesProducto)
        {
            Catalogos tc = new Catalogos();
            tc.clave = item.Replace(" - ", "¬").Split('¬')[0];
            tc.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            tc.fdescripcion = tc.clave.Split(',')[2] + " - " + item.Replace(" - ", "¬").Split('¬')[1];
            catalogo.Add(tc);
        }
        claveprodserv.ItemsSource = catalogo;
        catalogo = new List<Catalogos>();
        foreach (var item in Motivosancelacion.motivoCancelacion)
        {
            Catalogos tc = new Catalogos();
            tc.clave = item.Replace(" - ", "¬").Split('¬')[0];
            tc.descripcion = item.Replace(" - ", "¬").Split('¬')[1];
            tc.fdescripcion = item;
            catalogo.Add(tc);
        }
        motivocancelacion.ItemsSource = catalogo;

        impuestotraslado.SelectedItem = (impuestotraslado.ItemsSource as List<Catalogos>).FirstOrDefault(items => items.fdescripcion.Contains("IVA"));
        metodopago.SelectedItem = (metodopago.ItemsSource as List<Catalogos>).FirstOrDefault(items => dt.Rows.Count > 0 && items.fdescripcion.Contains(dt.Rows[0]["cnt_MetodoPago"].ToString()));
        objetoimpuesto.SelectedItem = (objetoimpuesto.ItemsSource as List<Catalogos>).FirstOrDefault(items => items.clave.Contains("02"));
        formapago.SelectedItem = (formapago.ItemsSource as List<Catalogos>).FirstOrDefault(items => items.clave.Contains("99"));
        claveprodserv.SelectedItem = (claveprodserv.ItemsSource as List<Catalogos>).FirstOrDefault(items => items.fdescripcion.Contains("SERVICIO DE GRUA"));
        receptorusocfdi.SelectedItem = (receptorusocfdi.ItemsSource as List<Catalogos>).FirstOrDefault(items => dt.Rows.Count > 0 && items.fdescripcion.Contains(dt.Rows[0]["cnt_usocfdi"].ToString()));
        emisorRF.SelectedItem = (emisorRF.ItemsSource as List<Catalogos>).FirstOrDefault(items => items.fdescripcion.Contains("601 -"));
        receptorRF.SelectedItem = (receptorRF.ItemsSource as List<Catalogos>).FirstOrDefault(items => dt.Rows.Count > 0 && items.fdescripcion.Contains(dt.Rows[0]["cnt_regimenfiscal"].ToString()));
    }

    private void CalendarV_SelectionChanged(object sender, EventArgs e)
    {
        CalendarView.MAUI.CalendarView calt = (CalendarView.MAUI.CalendarView)sender;
        calt.IsVisible = false;
        fechatimbrado.Text = calt.SelectedDate.Value.ToString(@"dd/MM/yyyy " + DateTime.Now.ToString(@"HH:mm:ss"));
    }
    private void fechapagocal_SelectionChanged(object sender, EventArgs e)
    {
        CalendarView.MAUI.CalendarView calt = (CalendarView.MAUI.CalendarView)sender;
        calt.IsVisible = false;
        fechapago.Text = calt.SelectedDate.Value.ToString(@"dd/MM/yyyy " + DateTime.Now.ToString(@"HH:mm:ss"));
    }
    private void calendario_Tapped(object sender, TappedEventArgs e)
    {
        VisualElement calt = (CalendarView.MAUI.CalendarView)fechacalendar.Children[1];
        calt.IsVisible = !calt.IsVisible;
    }
    private void calendariofp_Tapped(object sender, TappedEventArgs e)
    {
        VisualElement calt = (CalendarView.MAUI.CalendarView)fechapagovl.Children[1];
        calt.IsVisible = !calt.IsVisible;
    }
}
