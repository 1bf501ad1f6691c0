/*
 * Builds the entire billing view in code. At the top is a header with a client picker and search
 * button, followed by hidden issuer and receiver panels and a hidden invoice-properties panel.
 * Below them come a hidden concepts grid with file-loading buttons and a CollectionView, then a
 * hidden stamping grid. The fields keep the controls that other handlers read, fill or toggle, and
 * switching grid visibility moves the user from one step to the next.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace DraveTra.Administracion;

public partial class Facturacion : ContentView
{
    private Grid dataemirec;
    private Picker cntfacts;
    private VerticalStackLayout dataemi;
    private Entry emisor_nombre_comercial;
    private Entry emisorRfc;
    private Picker emisorRF;
    private Entry emisorDF;
    private VerticalStackLayout datarec;
    private Entry receptor_nombre_comercial;
    private Entry receptorRfc;
    private Picker receptorRF;
    private Entry receptorDF;
    private Entry cuentaordenante;
    private ImageButton siguiente1;
    private Grid tipofact;
    private VerticalStackLayout datarec1;
    private VerticalStackLayout fechacalendar;
    private Entry fechatimbrado;
    private TapGestureRecognizer calendario;
    private VerticalStackLayout fechapagovl;
    private Entry fechapago;
    private TapGestureRecognizer calendariofp;
    private Picker tipocomprobante;
    private Picker impuestotraslado;
    private Picker receptorusocfdi;
    private Switch defaultConcept;
    private Picker tiporelacion;
    private Picker metodopago;
    private Picker objetoimpuesto;
    private Picker formapago;
    private Picker claveprodserv;
    private Entry uuidrelacionfact;
    private Picker motivocancelacion;
    private Grid conceptosgrd;
    private ImageButton cargararchivo;
    private ImageButton cargarcomplemento;
    private Label tipofacturacionlbl;
    private Switch tipofacturacion;
    private ActivityIndicator indicadorFile;
    private CollectionView facConceptos;
    private Grid facturargrd;
    private Button timbrar;
    private Button timbrarprod;
    private Editor comentario;
    private ActivityIndicator timbrando;
    private Button cancelaruuidsbtn;

    #region InitializeComponent
    /// <summary>
    /// Every field is assigned here, so this must run before any handler uses them.
    /// tipofacturacion.IsToggled is set to true after Toggled is attached, which makes its handler
    /// run once during construction.
    /// </summary>
    private void InitializeComponent()
    {
        BindingContext = "Facturacion";
        this.Loaded += ContentView_Loaded;

        VerticalOptions = LayoutOptions.FillAndExpand;

        Border container = new Border
        {
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
            {
                CornerRadius = new CornerRadius(10, 10, 10, 10)
            },
            BackgroundColor = Colors.White
        };
        VerticalStackLayout content = new VerticalStackLayout();
        content.Spacing = 10;

        #region encabezado
        dataemirec = new Grid();
        dataemirec.ColumnDefinitions = new ColumnDefinitionCollection(
        new ColumnDefinition { Width = GridLength.Star },
        new ColumnDefinition { Width = GridLength.Star });

        dataemirec.RowDefinitions = new RowDefinitionCollection(
            new RowDefinition { Height = GridLength.Auto },
            new RowDefinition { Height = GridLength.Auto },
            new RowDefinition { Height = GridLength.Auto });

        FlexLayout layout_encabezado = new FlexLayout();
        Grid.SetColumn(layout_encabezado, 0); Grid.SetRow(layout_encabezado, 0); Grid.SetColumnSpan(layout_encabezado, 2);
        layout_encabezado.Padding = new Thickness(20);
        layout_encabezado.BackgroundColor = new Color(235, 230, 230);

        HorizontalStackLayout hor_cliente = new HorizontalStackLayout();
        Label cliente = new Label
        {
            Text = "CLIENTE:",
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(20, 0, 5, 0),
            VerticalOptions = LayoutOptions.Center,
            
        };
        hor_cliente.Children.Add(cliente);
        cntfacts = new Picker();
        cntfacts.BackgroundColor = Colors.White;

        cntfacts.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("Descripcion");
        cntfacts.VerticalOptions = LayoutOptions.Start;
        hor_cliente.Children.Add(cntfacts);

        ImageButton siguiente = new ImageButton();
        siguiente.Clicked += ImageButton_Clicked;
        siguiente.Source = ImageSource.FromFile("lupa.png");
        siguiente.Aspect = Aspect.AspectFit;
        siguiente.HeightRequest = 25;
        siguiente.Margin = new Thickness(10, 0, 0, 0);
        hor_cliente.Children.Add(siguiente);

        layout_encabezado.Children.Add(hor_cliente);

        dataemirec.Children.Add(layout_encabezado);
        //DATOS DE EMISOR
        VerticalStackLayout dataemi = this.dataemi = new VerticalStackLayout();
        Grid.SetRow(dataemi, 1); Grid.SetColumn(dataemi, 0);
        dataemi.Spacing = 10;
        dataemi.IsVisible = false;
        dataemi.Padding = new Thickness(20);

        Label lblemi = new Label
        {
            Text = "EMISOR",
            FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
        };

        dataemi.Children.Add(lblemi);

        Label emisor_nombre_comercial_txt = new Label
        {
            WidthRequest = 150,
            Text = "NOMBRE COMERCIAL"
        };

        HorizontalStackLayout hor_emisor_nombre_comercial = new HorizontalStackLayout();
        hor_emisor_nombre_comercial.Children.Add(emisor_nombre_comercial_txt);
        emisor_nombre_comercial = new Entry();
        hor_emisor_nombre_comercial.Children.Add(emisor_nombre_comercial);
        dataemi.Children.Add(hor_emisor_nombre_comercial);

        Label emisorRfc_txt = new Label
        {
            WidthRequest = 150,
            Text = "RFC"
        };

        HorizontalStackLayout hor_emisor_Rfc = new HorizontalStackLayout();
        hor_emisor_Rfc.Children.Add(emisorRfc_txt);
        emisorRfc = new Entry();
        hor_emisor_Rfc.Children.Add(emisorRfc);
        dataemi.Children.Add(hor_emisor_Rfc);

        Label emisorRF_txt = new Label
        {
            WidthRequest = 150,
            Text = "REGIMEN FISCAL"
        };

        HorizontalStackLayout hor_emisor_RF = new HorizontalStackLayout();
        hor_emisor_RF.Children.Add(emisorRF_txt);
        emisorRF = new Picker();
        emisorRF.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_emisor_RF.Children.Add(emisorRF);
        dataemi.Children.Add(hor_emisor_RF);

        Label emisorDF_txt = new Label
        {
            WidthRequest = 150,
            Text = "DOMICILIO FISCAL"
        };
        HorizontalStackLayout hor_emisor_DF = new HorizontalStackLayout();
        hor_emisor_DF.Children.Add(emisorDF_txt);
        emisorDF = new Entry();
        hor_emisor_DF.Children.Add(emisorDF);
        dataemi.Children.Add(hor_emisor_DF);

        dataemirec.Children.Add(dataemi);

        //DATOS DE RECEPTOR
        VerticalStackLayout datarec = this.datarec = new VerticalStackLayout();
        Grid.SetRow(datarec, 1); Grid.SetColumn(datarec, 1);
        datarec.Spacing = 10;
        datarec.IsVisible = false;

        Label lblrec = new Label
        {
            Text = "RECEPTOR",
            FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
        };

        datarec.Children.Add(lblrec);

        Label receptor_nombre_comercial_txt = new Label
        {
            WidthRequest = 150,
            Text = "NOMBRE COMERCIAL"
        };

        HorizontalStackLayout hor_recepto_nomcom = new HorizontalStackLayout();
        hor_recepto_nomcom.Children.Add(receptor_nombre_comercial_txt);
        receptor_nombre_comercial = new Entry();
        hor_recepto_nomcom.Children.Add(receptor_nombre_comercial);
        datarec.Children.Add(hor_recepto_nomcom);

        Label receptorRfc_txt = new Label
        {
            WidthRequest = 150,
            Text = "RFC"
        };

        HorizontalStackLayout hor_recepto_rfc = new HorizontalStackLayout();
        hor_recepto_rfc.Children.Add(receptorRfc_txt);
        receptorRfc = new Entry();
        hor_recepto_rfc.Children.Add(receptorRfc);
        datarec.Children.Add(hor_recepto_rfc);

        Label receptorRF_txt = new Label
        {
            WidthRequest = 150,
            Text = "REGIMEN FISCAL"
        };

        HorizontalStackLayout hor_recepto_rfc1 = new HorizontalStackLayout();
        hor_recepto_rfc1.Children.Add(receptorRF_txt);
        receptorRF = new Picker();
        receptorRF.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_recepto_rfc1.Children.Add(receptorRF);
        datarec.Children.Add(hor_recepto_rfc1);

        Label receptorDF_txt = new Label
        {
            WidthRequest = 150,
            Text = "DOMICILIO FISCAL"
        };

        HorizontalStackLayout hor_recepto_df = new HorizontalStackLayout();
        hor_recepto_df.Children.Add(receptorDF_txt);
        receptorDF = new Entry();
        hor_recepto_df.Children.Add(receptorDF);
        datarec.Children.Add(hor_recepto_df);

        Label cuentaordenante_txt = new Label
        {
            WidthRequest = 150,
            Text = "CUENTA"
        };

        HorizontalStackLayout hor_cuentaordenante = new HorizontalStackLayout();
        hor_cuentaordenante.Children.Add(cuentaordenante_txt);
        cuentaordenante = new Entry();
        hor_cuentaordenante.Children.Add(cuentaordenante);
        datarec.Children.Add(hor_cuentaordenante);

        dataemirec.Children.Add(datarec);

        siguiente1 = new ImageButton();
        siguiente1.IsVisible = false;
        siguiente1.Clicked += ImageButton_Clicked_1;
        Grid.SetRow(siguiente1, 2); Grid.SetColumn(siguiente1, 0);
        siguiente1.Source = ImageSource.FromFile("flecha_correcta.png");
        siguiente1.Aspect = Aspect.AspectFit;
        siguiente1.HeightRequest = 25;

        dataemirec.Children.Add(siguiente1);

        content.Children.Add(dataemirec);
        #endregion

        #region tipofacturacion
        tipofact = new Grid();
        tipofact.ColumnDefinitions = new ColumnDefinitionCollection(
        new ColumnDefinition { Width = GridLength.Star },
        new ColumnDefinition { Width = GridLength.Star });

        tipofact.RowDefinitions = new RowDefinitionCollection(
            new RowDefinition { Height = GridLength.Auto },
            new RowDefinition { Height = GridLength.Star });
        tipofact.IsVisible = false;

        //PARTE DE DATA 2
        FlexLayout layout_encabezado_fact = new FlexLayout();
        Grid.SetColumn(layout_encabezado_fact, 0); Grid.SetRow(layout_encabezado_fact, 0);
        layout_encabezado_fact.Direction = FlexDirection.Row;
        layout_encabezado_fact.Wrap = FlexWrap.Wrap;
        layout_encabezado_fact.Padding = new Thickness(20);

        Label lbl_fact = new Label
        {
            Text = "PROPIEDADES FACTURA / COMPLEMENTO",
            FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label))
        };

        layout_encabezado_fact.Children.Add(lbl_fact);

        ImageButton siguiente3 = new ImageButton();
        siguiente3.Clicked += ImageButton_Clicked_2;
        siguiente3.Margin = new Thickness(15, 10, 0, 0);
        siguiente3.Source = ImageSource.FromFile("flecha_correcta.png");
        siguiente3.Aspect = Aspect.AspectFit;
        siguiente3.HeightRequest = 25;
        layout_encabezado_fact.Children.Add(siguiente3);

        tipofact.Children.Add(layout_encabezado_fact);

        //FIN DATA2


        datarec1 = new VerticalStackLayout();
        datarec1.Spacing = 10;
        datarec1.Padding = new Thickness(20);

        Label fechatimbrado_txt = new Label
        {
            WidthRequest = 150,
            Text = "FECHA TIMBRADO"
        };

        HorizontalStackLayout hor_fechatimbrado_txt = new HorizontalStackLayout();
        hor_fechatimbrado_txt.Children.Add(fechatimbrado_txt);
        fechatimbrado = new Entry();
        fechatimbrado.TextChanged += fechatimbrado_TextChanged;
        fechacalendar = new VerticalStackLayout();
        fechacalendar.Children.Add(fechatimbrado);
        HorizontalStackLayout hor_fechacalendar = new HorizontalStackLayout();
        hor_fechacalendar.Children.Add(fechacalendar);
        hor_fechatimbrado_txt.Children.Add(hor_fechacalendar);

        Label calendarioicono = new Label
        {
            Text = "📅",
        };

        calendario = new TapGestureRecognizer();
        calendario.Tapped += calendario_Tapped;
        calendarioicono.GestureRecognizers.Add(calendario);

        hor_fechatimbrado_txt.Children.Add(calendarioicono);

        datarec1.Children.Add(hor_fechatimbrado_txt);

        Label fechapago_txt = new Label
        {
            WidthRequest = 150,
            Text = "FECHA PAGO"
        };

        HorizontalStackLayout hor_fechapago_txt = new HorizontalStackLayout();
        hor_fechapago_txt.Children.Add(fechapago_txt);
        fechapago = new Entry();
        fechapago.TextChanged += fechapago_TextChanged;
        fechapagovl = new VerticalStackLayout();
        fechapagovl.Children.Add(fechapago);
        HorizontalStackLayout hor_fechapagovl = new HorizontalStackLayout();
        hor_fechapagovl.Children.Add(fechapagovl);
        hor_fechapago_txt.Children.Add(hor_fechapagovl);

        Label calendariofpicono = new Label
        {
            Text = "📅",
        };

        calendariofp = new TapGestureRecognizer();
        calendariofp.Tapped += calendariofp_Tapped;
        calendariofpicono.GestureRecognizers.Add(calendariofp);

        hor_fechapago_txt.Children.Add(calendariofpicono);

        datarec1.Children.Add(hor_fechapago_txt);

        Label tipocomprobante_txt = new Label
        {
            WidthRequest = 150,
            Text = "TIPO DE COMPROBANTE"
        };

        HorizontalStackLayout hor_tipocomprobante = new HorizontalStackLayout();
        hor_tipocomprobante.Children.Add(tipocomprobante_txt);
        tipocomprobante = new Picker();
        tipocomprobante.SelectedIndexChanged += tipocomprobante_SelectedIndexChanged;
        tipocomprobante.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_tipocomprobante.Children.Add(tipocomprobante);

        datarec1.Children.Add(hor_tipocomprobante);

        Label impuestotraslado_txt = new Label
        {
            WidthRequest = 150,
            Text = "IMPUESTO TRASLADO"
        };

        HorizontalStackLayout hor_impuestotraslado = new HorizontalStackLayout();
        hor_impuestotraslado.Children.Add(impuestotraslado_txt);
        impuestotraslado = new Picker();
        impuestotraslado.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_impuestotraslado.Children.Add(impuestotraslado);

        datarec1.Children.Add(hor_impuestotraslado);

        Label receptorusocfdi_txt = new Label
        {
            WidthRequest = 150,
            Text = "USO CFDI"
        };

        HorizontalStackLayout hor_receptorusocfdi = new HorizontalStackLayout();
        hor_receptorusocfdi.Children.Add(receptorusocfdi_txt);
        receptorusocfdi = new Picker();
        receptorusocfdi.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_receptorusocfdi.Children.Add(receptorusocfdi);

        datarec1.Children.Add(hor_receptorusocfdi);

        Label defaultConcept_txt = new Label
        {
            Text = "CONCEPTO DEFAULT",
            WidthRequest = 150,
        };

        HorizontalStackLayout hor_defaultConcept = new HorizontalStackLayout();
        hor_defaultConcept.Children.Add(defaultConcept_txt);
        defaultConcept = new Switch();
        hor_defaultConcept.Children.Add(defaultConcept);

        datarec1.Children.Add(hor_defaultConcept);

        Label tiporelacion_txt = new Label
        {
            WidthRequest = 150,
            Text = "TIPO DE RELACION"
        };

        HorizontalStackLayout hor_tiporelacion = new HorizontalStackLayout();
        hor_tiporelacion.Children.Add(tiporelacion_txt);
        tiporelacion = new Picker();
        tiporelacion.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_tiporelacion.Children.Add(tiporelacion);

        datarec1.Children.Add(hor_tiporelacion);

        //metodopago

        Label metodopago_txt = new Label
        {
            WidthRequest = 150,
            Text = "METODO DE PAGO"
        };

        HorizontalStackLayout hor_metodopago_txt = new HorizontalStackLayout();
        hor_metodopago_txt.Children.Add(metodopago_txt);
        metodopago = new Picker();
        metodopago.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_metodopago_txt.Children.Add(metodopago);

        datarec1.Children.Add(hor_metodopago_txt);

        Label objetoimpuesto_txt = new Label
        {
            WidthRequest = 150,
            Text = "OBJETO DE IMPUESTO"
        };

        HorizontalStackLayout hor_objetoimpuesto_txt = new HorizontalStackLayout();
        hor_objetoimpuesto_txt.Children.Add(objetoimpuesto_txt);
        objetoimpuesto = new Picker();
        objetoimpuesto.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_objetoimpuesto_txt.Children.Add(objetoimpuesto);

        datarec1.Children.Add(hor_objetoimpuesto_txt);

        Label formapago_txt = new Label
        {
            WidthRequest = 150,
            Text = "FORMA DE PAGO"
        };

        HorizontalStackLayout hor_formapago_txt = new HorizontalStackLayout();
        hor_formapago_txt.Children.Add(formapago_txt);
        formapago = new Picker();
        formapago.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_formapago_txt.Children.Add(formapago);

        datarec1.Children.Add(hor_formapago_txt);

        Label claveprodserv_txt = new Label
        {
            WidthRequest = 150,
            Text = "CLAVE PRODUCTO SERVICIO"
        };

        HorizontalStackLayout hor_claveprodserv_txt = new HorizontalStackLayout();
        hor_claveprodserv_txt.Children.Add(claveprodserv_txt);
        claveprodserv = new Picker();
        claveprodserv.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_claveprodserv_txt.Children.Add(claveprodserv);

        datarec1.Children.Add(hor_claveprodserv_txt);

        Label uuidrelacionfact_txt = new Label
        {
            WidthRequest = 150,
            Text = "FAC. UUID RELACIONADO"
        };

        HorizontalStackLayout hor_uuidrelacionfact_txt = new HorizontalStackLayout();
        hor_uuidrelacionfact_txt.Children.Add(uuidrelacionfact_txt);
        uuidrelacionfact = new Entry();
        hor_uuidrelacionfact_txt.Children.Add(uuidrelacionfact);

        datarec1.Children.Add(hor_uuidrelacionfact_txt);

        Label motivocancelacion_txt = new Label
        {
            WidthRequest = 150,
            Text = "MOTIVO CANCELAR"
        };

        HorizontalStackLayout hor_motivocancelacion_txt = new HorizontalStackLayout();
        hor_motivocancelacion_txt.Children.Add(motivocancelacion_txt);
        motivocancelacion = new Picker();
        motivocancelacion.ItemDisplayBinding = new Microsoft.Maui.Controls.Binding("fdescripcion");
        hor_motivocancelacion_txt.Children.Add(motivocancelacion);

        datarec1.Children.Add(hor_motivocancelacion_txt);



        ScrollView scroll = new ScrollView();
        Grid.SetColumn(scroll, 0); Grid.SetRow(scroll, 1);
        scroll.Content = datarec1;

        tipofact.Children.Add(scroll);

        content.Children.Add(tipofact);
        #endregion

        #region facturacion
        conceptosgrd = new Grid();
        conceptosgrd.ColumnDefinitions = new ColumnDefinitionCollection(
        new ColumnDefinition { Width = GridLength.Star },
        new ColumnDefinition { Width = GridLength.Star });

        conceptosgrd.RowDefinitions = new RowDefinitionCollection(
            new RowDefinition { Height = GridLength.Auto },
            new RowDefinition { Height = GridLength.Auto });
        conceptosgrd.IsVisible = false;

        VerticalStackLayout conceptos = new VerticalStackLayout();

        Grid.SetColumn(conceptos, 0); Grid.SetRow(conceptos, 0); Grid.SetColumnSpan(conceptos, 2);
        conceptos.Padding = new Thickness(20);

        FlexLayout layout = new FlexLayout();
        layout.Direction = FlexDirection.Row;
        layout.Wrap = FlexWrap.Wrap;

        cargararchivo = new ImageButton();
        cargararchivo.Clicked += cargararchivo_Clicked;
        cargararchivo.Source = ImageSource.FromFile("abrir_documento.png");
        cargararchivo.Aspect = Aspect.AspectFit;
        cargararchivo.HeightRequest = 50;
        cargararchivo.WidthRequest = 50;
        layout.Children.Add(cargararchivo);

        cargarcomplemento = new ImageButton();
        cargarcomplemento.Margin = new Thickness(10, 0, 10, 0);
        cargarcomplemento.Clicked += cargarcomplemento_Clicked;
        cargarcomplemento.Source = ImageSource.FromFile("recibo.png");
        cargarcomplemento.Aspect = Aspect.AspectFit;
        cargarcomplemento.HeightRequest = 50;
        cargarcomplemento.WidthRequest = 50;
        layout.Children.Add(cargarcomplemento);

        tipofacturacionlbl = new Label();
        tipofacturacionlbl.Text = "UNA FACTURA PARA TODOS LOS CONCEPTOS";

        HorizontalStackLayout hor_tipofacturacion = new HorizontalStackLayout();
        hor_tipofacturacion.Children.Add(tipofacturacionlbl);

        tipofacturacion = new Switch();
        tipofacturacion.VerticalOptions = LayoutOptions.Start;
        tipofacturacion.Toggled += tipofacturacion_Toggled;
        tipofacturacion.IsToggled = true;
        tipofacturacion.Margin = new Thickness(10, 0, 0, 0);
        hor_tipofacturacion.Children.Add(tipofacturacion);

        layout.Children.Add(hor_tipofacturacion);


        indicadorFile = new ActivityIndicator();
        indicadorFile.IsRunning = false;
        indicadorFile.IsVisible = false;
        indicadorFile.Margin = new Thickness(20, 0, 0, 0);
        indicadorFile.Color = Colors.Green;
        layout.Children.Add(indicadorFile);

        ImageButton siguiente4 = new ImageButton();
        siguiente4.Clicked += ImageButton_Clicked_3;
        siguiente4.Margin = new Thickness(0, 10, 0, 0);
        siguiente4.Source = ImageSource.FromFile("flecha_correcta.png");
        siguiente4.Aspect = Aspect.AspectFit;
        siguiente4.HeightRequest = 25;
        layout.Children.Add(siguiente4);



        conceptos.Children.Add(layout);

        ScrollView scroll2 = new ScrollView();
        scroll2.Orientation = ScrollOrientation.Both;
        facConceptos = new CollectionView();
        scroll2.Content = facConceptos;


        conceptos.Children.Add(scroll2);

        conceptosgrd.Children.Add(conceptos);

        content.Children.Add(conceptosgrd);

        facturargrd = new Grid();
        facturargrd.ColumnDefinitions = new ColumnDefinitionCollection(
        new ColumnDefinition { Width = GridLength.Star },
        new ColumnDefinition { Width = GridLength.Star });

        facturargrd.RowDefinitions = new RowDefinitionCollection(
            new RowDefinition { Height = GridLength.Auto },
            new RowDefinition { Height = GridLength.Auto });
        facturargrd.IsVisible = false;

        FlexLayout hor_factConceptos = new FlexLayout();
        hor_factConceptos.Direction = FlexDirection.Row;
        hor_factConceptos.Wrap = FlexWrap.Wrap;
        hor_factConceptos.Padding = new Thickness(20);

        timbrar = new Button();
        timbrar.Text = "TIMBRAR PRUEBA";
        timbrar.Clicked += timbrar_Clicked;

        hor_factConceptos.Children.Add(timbrar);

        timbrarprod = new Button();
        timbrarprod.Margin = new Thickness(10, 0, 0, 0);
        timbrarprod.Text = "TIMBRAR";
        timbrarprod.Clicked += timbrarprod_Clicked;

        hor_factConceptos.Children.Add(timbrarprod);

        Label comentariolbl = new Label
        {
            Text = "COMENTARIO ADICIONAL"
        };

        HorizontalStackLayout hor_comentariolbl = new HorizontalStackLayout();
        hor_comentariolbl.Margin = new Thickness(20, 0, 0, 0);
        hor_comentariolbl.Children.Add(comentariolbl);

        comentario = new Editor();
        comentario.Margin = new Thickness(10, 0, 0, 0);
        comentario.WidthRequest = 300;
        hor_comentariolbl.Children.Add(comentario);

        hor_factConceptos.Children.Add(hor_comentariolbl);


        timbrando = new ActivityIndicator();
        timbrando.Margin = new Thickness(10, 0, 0, 0);
        timbrando.IsRunning = false;
        timbrando.IsVisible = false;
        timbrando.Color = Colors.DarkGreen;

        hor_factConceptos.Children.Add(timbrando);

        cancelaruuidsbtn = new Button();
        cancelaruuidsbtn.BackgroundColor = Colors.OrangeRed;
        cancelaruuidsbtn.Margin = new Thickness(10, 0, 0, 0);
        cancelaruuidsbtn.Text = "CANCELAR UUIDS";
        cancelaruuidsbtn.Clicked += cancelaruuidsbtn_Clicked;
        hor_factConceptos.Children.Add(cancelaruuidsbtn);

        facturargrd.Children.Add(hor_factConceptos);

        content.Children.Add(facturargrd);

        container.Content = content;
        Content = container;
        #endregion
    }
    #endregion
}
