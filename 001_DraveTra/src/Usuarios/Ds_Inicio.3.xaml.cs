using Microsoft.Maui.Controls;
using SIPSorcery.Net;
using SIPSorceryMedia.Abstractions;
using System;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Json;
using DraveTra.DataBaseManager;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Maui.Graphics;
using System.Runtime.CompilerServices;
using DraveTra.Clases;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Xaml;
using System.Runtime;
using System.Drawing;
using System.Resources;
using Microsoft.Maui.Controls.Shapes;
using System.Collections.Concurrent;
namespace DraveTra.Usuarios;

public partial class Ds_Inicio : ContentPage
{
    private ObservableCollection<DS_OPENWINDOWS> ventanasOpc;

    private string opcurl = getEnv.getenv("opcurl");
    private ObservableCollection<WindowsOpened> windowsopeneds { get; set; }

    private Ds_Inicio InicioDorbeno;
    private AbsoluteLayout absolutecontent;
    private Grid iniciogrid;
    private ImageButton VerMenus;
    private ImageButton empleadoperfil;
    private Border menuuser;
    private Microsoft.Maui.Controls.Switch autologin;
    private Picker fondocolor;
    private HorizontalStackLayout testhl;
    private Microsoft.Maui.Controls.Switch testsw;
    private ActivityIndicator Indicador;
    private Border winopenborder;
    private FlexLayout windowsopened;
    private CollectionView MiCollectionView;
    private VerticalStackLayout botoneraIni;
    private FlexLayout botonera;
    private Label openchat;
    private Border chatgmt;
    private Label userChat;
    private Label closechat;
    private Label reloadChat;
    private Label backChat;
    private Label userChatTo;
    private CollectionView usersgmtactivos;
    private VerticalStackLayout usersgmtmensajes;
    private Editor chatmessage;
    private Label eviarChatlbl;
    private Border footervl;
    private Label footerLbl;
    private Microsoft.Maui.Controls.Switch ajustariconos;

    public Ds_Inicio()
	{
        InitializeComponent();
       
    }

    private void InitializeComponent()
    {
        InicioDorbeno = this;
        Title = "";
        BackgroundImageSource = "pano_11.jpg";
        Loaded += ContentPage_Loaded;
        SizeChanged += InicioDorbeno_SizeChanged;

        absolutecontent = new AbsoluteLayout();

        iniciogrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        VerMenus = new ImageButton
        {
            Margin = new Thickness(8, 8, 0, 0),
            Source = "logui.png",
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            Aspect = Aspect.AspectFit,
            HeightRequest = 10
        };
        Grid.SetColumn(VerMenus, 0);
        Grid.SetRow(VerMenus, 0);
        VerMenus.Clicked += VerMenus_Clicked;
        iniciogrid.Children.Add(VerMenus);

        var perfilStack = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Start,
            ZIndex = 100,
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 15, 0),
            MaximumHeightRequest = 600
        };
        Grid.SetColumn(perfilStack, 2);
        Grid.SetRow(perfilStack, 0);
        Grid.SetRowSpan(perfilStack, 2);

        empleadoperfil = new ImageButton
        {
            Source = "usuario.png",
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 50,
            HeightRequest = 50,
            Margin = new Thickness(0, 5, 0, 0)
        };
        empleadoperfil.Clicked += empleadoperfil_Clicked;
        perfilStack.Children.Add(empleadoperfil);

        menuuser = new Border
        {
            HorizontalOptions = LayoutOptions.End,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            IsVisible = false
        };

        var menuStack = new VerticalStackLayout
        {
            Background = Brush.White,
            Padding = new Thickness(5)
        };

        var cambioPasswordLbl = new Label { Text = "CAMBIO DE PASSWORD" };
        var cambioPasswordPointer = new PointerGestureRecognizer();
        cambioPasswordPointer.PointerExited += PointerGestureRecognizer_PointerExited_1;
        cambioPasswordPointer.PointerEntered += PointerGestureRecognizer_PointerEntered_1;
        cambioPasswordLbl.GestureRecognizers.Add(cambioPasswordPointer);
        var cambioPasswordTap = new TapGestureRecognizer();
        cambioPasswordTap.Tapped += TapGestureRecognizer_Tapped_1;
        cambioPasswordLbl.GestureRecognizers.Add(cambioPasswordTap);
        menuStack.Children.Add(cambioPasswordLbl);

        var autoLoginStack = new HorizontalStackLayout();
        autoLoginStack.Children.Add(new Label { VerticalOptions = LayoutOptions.Center, Text = "AUTO INGRESAR" });
        autologin = new Microsoft.Maui.Controls.Switch { VerticalOptions = LayoutOptions.Center };
        autologin.Toggled += autologin_Toggled;
        autoLoginStack.Children.Add(autologin);
        menuStack.Children.Add(autoLoginStack);

        var fondoStack = new HorizontalStackLayout();
        fondoStack.Children.Add(new Label { VerticalOptions = LayoutOptions.Center, Text = "COLOR DE FONDO" });
        fondocolor = new Picker
        {
            ItemDisplayBinding = new Binding("_colorNm"),
            VerticalOptions = LayoutOptions.Center
        };
        fondocolor.SelectedIndexChanged += fondocolor_SelectedIndexChanged;
        fondoStack.Children.Add(fondocolor);
        menuStack.Children.Add(fondoStack);

        testhl = new HorizontalStackLayout();
        testhl.Children.Add(new Label { VerticalOptions = LayoutOptions.Center, Text = "TEST" });
        testsw = new Microsoft.Maui.Controls.Switch { VerticalOptions = LayoutOptions.Center };
        testsw.Toggled += testsw_Toggled;
        testhl.Children.Add(testsw);
        menuStack.Children.Add(testhl);

        menuuser.Content = menuStack;
        perfilStack.Children.Add(menuuser);
        iniciogrid.Children.Add(perfilStack);

        Indicador = new ActivityIndicator
        {
            Margin = new Thickness(30, 0, 0, 0),
            IsVisible = false,
            IsRunning = false,
            Color = Colors.Blue
        };
        Grid.SetRow(Indicador, 0);
        Grid.SetColumn(Indicador, 1);
        iniciogrid.Children.Add(Indicador);

        winopenborder = new Border
        {
            Stroke = Brush.Gray,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            Margin = new Thickness(10)
        };
        Grid.SetColumn(winopenborder, 1);
        Grid.SetRow(winopenborder, 0);

        windowsopened = new FlexLayout
        {
            VerticalOptions = LayoutOptions.Start,
            Direction = FlexDirection.Row,
            Wrap = FlexWrap.Wrap,
            BackgroundColor = Colors.GhostWhite
        };
        winopenborder.Content = windowsopened;
        iniciogrid.Children.Add(winopenborder);

        MiCollectionView = new CollectionView
        {
            Margin = new Thickness(5, 0, 0, 0),
            HorizontalOptions = LayoutOptions.Start,
            IsVisible = false,
            BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#383838"),
            ZIndex = 100
        };
        Grid.SetRow(MiCollectionView, 1);
        Grid.SetColumn(MiCollectionView, 0);
        Grid.SetColumnSpan(MiCollectionView, 2);
        iniciogrid.Children.Add(MiCollectionView);

        var botoneraScroll = new ScrollView();
        Grid.SetRow(botoneraScroll, 1);
        Grid.SetColumn(botoneraScroll, 0);
        Grid.SetColumnSpan(botoneraScroll, 4);

        botoneraIni = new VerticalStackLayout();
        botoneraIni.SizeChanged += botoneraIni_SizeChanged;

        botonera = new FlexLayout
        {
            FlowDirection = FlowDirection.LeftToRight,
            Wrap = FlexWrap.Wrap,
            Padding = new Thickness(20)
        };
        botoneraIni.Children.Add(botonera);
        botoneraScroll.Content = botoneraIni;
        iniciogrid.Children.Add(botoneraScroll);

        var inicioScroll = new ScrollView { Content = iniciogrid };
        absolutecontent.Children.Add(inicioScroll);

        openchat = new Label
        {
            IsVisible = false,
            Text = "💬",
            TextColor = Colors.Black,
            FontSize = 24
        };
        var openchatTap = new TapGestureRecognizer();
        openchatTap.Tapped += TapGestureRecognizer_Tapped_2;
        openchat.GestureRecognizers.Add(openchatTap);
        absolutecontent.Children.Add(openchat);

        chatgmt = new Border
        {
            IsVisible = true,
            Stroke = Brush.Gray,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5) },
            BackgroundColor = Colors.White
        };
        AbsoluteLayout.SetLayoutBounds(chatgmt, new Rect(10, 300, 300, 300));

        var chatGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            Padding = new Thickness(10)
        };

        var chatHeader = new VerticalStackLayout();
        Grid.SetColumn(chatHeader, 0);
        Grid.SetRow(chatHeader, 0);

        var chatHeaderGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        userChat = new Label { Text = "" };
        Grid.SetColumn(userChat, 0);
        Grid.SetRow(userChat, 0);
        chatHeaderGrid.Children.Add(userChat);

        closechat = new Label
        {
            Text = "X",
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Red
        };
        Grid.SetColumn(closechat, 3);
        Grid.SetRow(closechat, 0);
        var closechatTap = new TapGestureRecognizer();
        closechatTap.Tapped += TapGestureRecognizer_Tapped_3;
        closechat.GestureRecognizers.Add(closechatTap);
        chatHeaderGrid.Children.Add(closechat);

        reloadChat = new Label
        {
            Text = "↺",
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0, 0, 10, 0),
            TextColor = Colors.Green
        };
        Grid.SetColumn(reloadChat, 2);
        Grid.SetRow(reloadChat, 0);
        var reloadChatTap = new TapGestureRecognizer();
        reloadChatTap.Tapped += TapGestureRecognizer_Tapped_5;
        reloadChat.GestureRecognizers.Add(reloadChatTap);
        chatHeaderGrid.Children.Add(reloadChat);

        backChat = new Label
        {
            Text = "↩",
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0, 0, 10, 0),
            TextColor = Colors.Blue
        };
        Grid.SetColumn(backChat, 1);
        Grid.SetRow(backChat, 0);
        var backChatTap = new TapGestureRecognizer();
        backChatTap.Tapped += TapGestureRecognizer_Tapped_4;
        backChat.GestureRecognizers.Add(backChatTap);
        chatHeaderGrid.Children.Add(backChat);

        chatHeader.Children.Add(chatHeaderGrid);

        userChatTo = new Label { Text = "" };
        chatHeader.Children.Add(userChatTo);
        chatGrid.Children.Add(chatHeader);

        var mensajesScroll = new ScrollView { HeightRequest = 290 };
        Grid.SetColumn(mensajesScroll, 0);
        Grid.SetRow(mensajesScroll, 1);
        Grid.SetColumnSpan(mensajesScroll, 3);

        var mensajesStack = new VerticalStackLayout();

        usersgmtactivos = new CollectionView { ItemTemplate = new DataTemplate() };
        mensajesStack.Children.Add(usersgmtactivos);

        usersgmtmensajes = new VerticalStackLayout
        {
            BackgroundColor = Colors.AliceBlue,
            IsVisible = false,
            Padding = new Thickness(10)
        };
        mensajesStack.Children.Add(usersgmtmensajes);

        mensajesScroll.Content = mensajesStack;
        chatGrid.Children.Add(mensajesScroll);

        chatmessage = new Editor
        {
            IsVisible = false,
            AutoSize = EditorAutoSizeOption.TextChanges
        };
        chatmessage.SizeChanged += chatmessage_SizeChanged;
        Grid.SetColumn(chatmessage, 0);
        Grid.SetRow(chatmessage, 2);
        chatGrid.Children.Add(chatmessage);

        eviarChatlbl = new Label
        {
            IsVisible = false,
            Text = "➣",
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            TextColor = Colors.Blue
        };
        Grid.SetColumn(eviarChatlbl, 1);
        Grid.SetRow(eviarChatlbl, 2);
        var enviarTap = new TapGestureRecognizer();
        enviarTap.Tapped += EnviarChatApp;
        eviarChatlbl.GestureRecognizers.Add(enviarTap);
        chatGrid.Children.Add(eviarChatlbl);

        chatgmt.Content = chatGrid;
        absolutecontent.Children.Add(chatgmt);

        footervl = new Border
        {
            Stroke = Brush.Gray,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5) },
            BackgroundColor = Colors.White
        };
        AbsoluteLayout.SetLayoutBounds(footervl, new Rect(0, 0, 0, 0));

        var footerFlex = new FlexLayout { Wrap = FlexWrap.Wrap };

        footerLbl = new Label
        {
            Margin = new Thickness(15, 0, 0, 0),
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.Green
        };
        var footerTap = new TapGestureRecognizer();
        footerTap.Tapped += TapGestureRecognizer_Tapped;
        footerLbl.GestureRecognizers.Add(footerTap);
        footerFlex.Children.Add(footerLbl);

        footerFlex.Children.Add(new Label { Text = "AJUSTAR ICONOS", IsVisible = false });

        ajustariconos = new Microsoft.Maui.Controls.Switch { IsVisible = false };
        footerFlex.Children.Add(ajustariconos);

        footervl.Content = footerFlex;
        absolutecontent.Children.Add(footervl);

        Content = absolutecontent;
    }

    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        _colorN.Add(new DS_COLORES_DATA { id = 0, NAME = "predeterminado", COLOR_FONDO = "pano_11.jpg", IS_IMAGE = true });
        _colorN.OrderBy(l => l.id);

        ventanasOpc = new();

        CargarVentasMenu();

        mosicoInicio.ItemsSource = _colorN;

    }

    private ObservableCollection<DS_COLORES_DATA> _colorN = new();



    private void InicioDorbeno_SizeChanged(object? sender, EventArgs e)
    {
        absolutecontent.ForceLayout();
        iniciogrid.ForceLayout();

       
    }

    public async Task CargarVentasMenu()
    {
        botonera.Clear();
        windowsopened.Clear();

        var result = await DSSqlite.SearchMenuChat();

        ventanasOpc.Clear();

        if (result != null)
        {
            foreach (var item in result)
            {
                this.ventanasOpc.Add(item);

                var cus = new WindowsOpened()
                {
                    windowId = 0,
                    windowName = item.NOMBRE_VENTANA,
                    windowTitle = "",
                    windowMax = false,
                    mostrarIcono = item.SHOW_DESKTOP,
                    imagen = item.IMAGENURL,
                    viewConstract = null,
                    className = item.CLASSNAME,
                    ruta = item.URL_RUTA,
                    ventanaMostrada = false,
                    archivoAbrir = item.NOMBREUUID,
                    isWebView = false,
                };

                botonera.Add(cus);
            }
        }

        var enc = _colorN.Where(l => l.ComboName == Preferences.Get("fondodescripcion", "predeterminado")).FirstOrDefault();

        if (enc != null && enc.ComboName != "predeterminado")
        {
            await Fondocolor(enc.ComboName);
        }
    }

    public async Task CargarChatNoLeidos()
    {
        ToPage inicio = (ToPage)Application.Current.MainPage;

        int cuenta = 0;

        int chatcounter = await DSSqlite.NoreadChatCount(Global.Entorno, Global.Usuario, this.userChatTo.ClassId, "SISTEMA");

        foreach (var item in Global.contactos)
        {
            cuenta += 1;

            StackLayout stacklabel = new StackLayout()
            {
                WidthRequest = 100,
            };

            Label labelChat = new Label()
            {
                Text = cuenta.ToString(),
                FontAttributes = FontAttributes.Bold,
                TextColor = chatcounter == item.ClassId ? Colors.Red : Colors.Black
            };

            stacklabel.Children.Add(labelChat);

            chatcolumns.Add(stacklabel);

            if (Global.Usuario == "ADMIN" || (item.ClassId == inicio.getMenssageEmisor((int)item.ClassId)))
            {
                var mensajesNoLeidos = await DSSqlite.NoreadChatCount(Global.Entorno, Global.Usuario, item.ClassId, "SISTEMA");

                stacklabel.Children.Add(new Label
                {
                    Text = item.USERNAME
                });
                stacklabel.Children.Add(new Label
                {
                    Text = " ("
                });

                stacklabel.Children.Add(new Label
                {
                    Text = mensajesNoLeidos.ToString(),
                    TextColor = Colors.Red,
                    FontAttributes = FontAttributes.Bold
                });

                stacklabel.Children.Add(new Label
                {
                    Text = ")"
                });
            }
            else
            {
                var emName = Global.contactos.Where(l => l.EMPNAME == item.USERNAME).FirstOrDefault();

                var mensajesNoLeidos = await DSSqlite.NoreadChatCount(Global.Entorno, Global.Usuario, item.ClassId, "SISTEMA");

                stacklabel.Children.Add(new Label
                {
                    Text = emName.USERNAME
                });
                stacklabel.Children.Add(new Label
                {
                    Text = " ("
                });

                stacklabel.Children.Add(new Label
                {
                    Text = mensajesNoLeidos.ToString(),
                    TextColor = Colors.Red,
                    FontAttributes = FontAttributes.Bold
                });

                stacklabel.Children.Add(new Label
                {
                    Text = ")"
                });
            }
        }
    }



    private void VerMenus_Clicked(object sender, EventArgs e)
    {
        for (int i = 0; i < menuuser.Content.HeightRequest; i += 5)
        {
            menuuser.Content.HeightRequest = i;
            menuuser.Content.ForceLayout();
        }

        menuuser.Content.HeightRequest = -1;

        menuuser.IsVisible = !menuuser.IsVisible;
    }

    private void empleadoperfil_Clicked(object sender, EventArgs e)
    {
        for (int i = 10; i < 200; i += 5)
        {
            menuuser.Content.HeightRequest = i;
            menuuser.Content.ForceLayout();
        }

        menuuser.Content.HeightRequest = 200;
    }

    private void autologin_Toggled(object sender, ToggledEventArgs e)
    {
        try
        {
            Preferences.Set("LastUserDS", autologin.IsToggled == true ? Global.Usuario : "");
            Preferences.Set("LastPassDS", autologin.IsToggled == true ? Global.Password : "");
            Preferences.Set("AutoLogin", autologin.IsToggled);
        }
        catch
        {

        }
    }

    private async void fondocolor_SelectedIndexChanged(object? sender, EventArgs e)
    {
        Indicador.IsVisible = Indicador.IsRunning = true;

        mosicoInicio.IsVisible = false;

        if (fondocolor.SelectedIndex != 0)
        {
            Preferences.Set("coloreapplicationdigis", _colorN[fondocolor.SelectedIndex].COLOR_FONDO);
            Preferences.Set("fondodescripcion", _colorN[fondocolor.SelectedIndex].ComboName);
            await Fondocolor(_colorN[fondocolor.SelectedIndex].ComboName);
        }
        else
        {
            Preferences.Set("coloreapplicationdigis", _colorN[fondocolor.SelectedIndex].ComboName);
            Preferences.Set("fondodescripcion", _colorN[fondocolor.SelectedIndex].ComboName);
            await Fondocolor(_colorN[fondocolor.SelectedIndex].ComboName);
        }

        Indicador.IsVisible = Indicador.IsRunning = false;
    }

    public async Task Fondocolor(string m)
    {
        var ultimoselect = (ToPage)Application.Current.MainPage;

        if (ultimoselect != null)
        {
            ultimoselect.Fondocolor(m);
        }
    }

    #region CHAT
    private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
    {
        openchat.IsVisible = !openchat.IsVisible;

        if (openchat.IsVisible == true)
        {
            CargarChatNoLeidos();
        }

        botonera.IsVisible = botoneraIni.IsVisible = false;

    }


    private async void TapGestureRecognizer_Tapped_3(object sender, TappedEventArgs e)
    {
        await DSSqlite.DescargarConversacion(Global.Entorno, Global.Usuario, "DORBENO");

        botonera.IsVisible = botoneraIni.IsVisible = false;

        openchat.IsVisible = false;
    }

    private void TapGestureRecognizer_Tapped_4(object sender, TappedEventArgs e)
    {
        chatgmt.IsVisible = false;

        MiCollectionView.IsVisible = true;

        botonera.IsVisible = botoneraIni.IsVisible = true;

        openchat.IsVisible = true;
    }

    private void TapGestureRecognizer_Tapped_5(object sender, TappedEventArgs e)
    {
        LoadChat();
    }

    void ScrollTo(ScrollView scrollView, double value)
    {
        int duration = 250;

        new Animation(y => scrollView.ScrollToAsync(0, value, false), scrollView.ScrollY, value).Commit(scrollView, "ScrollToAsync",
                                16, (uint)(1000 * (Math.Log(Math.Abs(scrollView.ScrollY - value) + 1) / Math.Log(16)) / 50 *
                                (uint)duration));
    }

    private static string SqlText(object value)
    {
        return Convert.ToString(value)?.Replace("'", "''");
    }

    private async void LoadChat(bool reload = false)
    {
        if (string.IsNullOrEmpty(chatmessage.Text))
            return;

        reloadChat.IsVisible = false;

        if (windowsopeneds.Where(l => l.ClassId == "chatgmt").Count() == 0)
            botonera.IsVisible = botoneraIni.IsVisible = false;

        if (chatgmt.IsVisible == false && reload == false)
        {
            MiCollectionView.IsVisible = false;

            chatgmt.IsVisible = true;

            var endenc = Global.contactos.Where(l => l.EMPNAME == this.userChatTo.ClassId).FirstOrDefault();

            if (endenc == null)
                return;

            CargarChatNoLeidos();
        }

        userChatTo.ClassId = chatgmt.ClassId = chatmessage.Text;

        usersgmtmensajes.HeightRequest = 150;

        usersgmtactivos.HeightRequest = 210;


        var status = await DSSqlite.Search("Conversaciones", $"select M.* from Messages M where (M.enviador = '{SqlText(Global.Usuario)}' or M.receptor = '{SqlText(Global.Usuario)}') and GrupoId = '{SqlText(Global.grupo)}' and (M.enviador = '{SqlText(userChatTo.ClassId)}' or M.receptor = '{SqlText(userChatTo.ClassId)}') ORDER BY M.fecha DESC;", Global.empid);

        ScrollView mensajesScroll = (ScrollView)usersgmtmensajes.Parent.Parent;

        int count = 0;

        while (count <= 100)
        {
            usersgmtmensajes.ForceLayout();

            await Task.Delay(500);

            if (mensajesScroll.ScrollY != status.Rows.Count)
            {
                await Task.Delay(50);

                ScrollTo(mensajesScroll, status.Rows.Count);

                await Task.Delay(50);
            }
            else
            {
                break;
            }

            count++;
        }

        for (int i = 100; i < 200; i += 10)
        {
            usersgmtmensajes.HeightRequest = i;
            usersgmtmensajes.ForceLayout();
        }

        usersgmtmensajes.HeightRequest = 150;
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        usersgmtmensajes.HeightRequest = 150;

        usersgmtactivos.HeightRequest = 210;

        chatgmt.WidthRequest = 300;
            chatgmt.TranslationX = 0;
            chatgmt.TranslationY = 0;

            chatmessage.WidthRequest = chatgmt.WidthRequest - 30;

            AbsoluteLayout.SetLayoutBounds(chatgmt, new Rect(0, 0, chatgmt.WidthRequest, chatgmt.HeightRequest));

        chatmessage.WidthRequest = chatgmt.WidthRequest - 40;
        chatmessage.HeightRequest = eviarChatlbl.Height;
    }

    private void chatmessage_SizeChanged(object? sender, EventArgs e)
    {
        chatmessage.WidthRequest = chatgmt.WidthRequest - 30;
        chatmessage.HeightRequest = eviarChatlbl.Height;
    }

    private async void EnviarChatApp(object sender, TappedEventArgs e)
    {
        eviarChatlbl.IsVisible = false;

        if (string.IsNullOrEmpty(chatmessage.Text))
            return;

        usersgmtmensajes.HeightRequest = 150;

        usersgmtactivos.HeightRequest = 210;

        for (int i = 100; i < 200; i += 10)
        {
            usersgmtmensajes.HeightRequest = i;
            usersgmtmensajes.ForceLayout();
        }

        bool print = false;
        try
        {
            if (await DSSqlite.LastMessage(Global.Entorno, Global.Usuario, this.userChatTo.ClassId, this.chatmessage.Text, "SISTEMA") == true)
            {
                await DSSqlite.PrintMessage(true, this.userChatTo.ClassId, false);
                print = true;
            }
        }
        catch
        {

        }
        try
        {
            Conexiones Sysconndata = Ds_Login.LoadContextConnections();

            var endenc = Global.conndata.Where(l => l.EMPNAME == this.userChatTo.ClassId).FirstOrDefault();

            await DSSqlite.SaveMytMessage(false, Global.Usuario, userChatTo.ClassId, chatmessage.Text, Global.Entorno,
                    Global.grupo, Global.empid,"SISTEMA");


            var conndataconn = Global.conndata.Select(l => new
            {
                idusuario = l.EMPID,
                loginstatus = l.STATUS,
                entorno = l.EMPNAME,
                nombreentorno = l.EMPENT,
                nombre = l.USERNAME,
                grupo = l.StatusCode,
                emailAdress = l.UrlConection,
                recibir = (l.StatusCode == Global.grupo || Global.Usuario == "ADMIN") ? false : true,
            });

            var contssys = Sysconndata.conns.Where(l => l.ENTORNO == Global.Entorno).Select(l => new
            {
                grupo = l.ID,
                emailAdress = l.UrlConection,
                logins = l.CONEXIONID
            });

            var jsoncur = JsonConvert.SerializeObject(new
            {
                connections = conndataconn,
                user = endenc.EMPNAME,
                status = 101,//receptor
                grupo = endenc.EMPENT,
                entorno = Global.Entorno,
                data = "",
                columns = "",
                counts = await DSSqlite.NoreadChatCount(Global.Entorno, Global.Usuario, endenc.EMPNAME, "SISTEMA"),//Nuero de mensajes no leidos
                message = chatmessage.Text,
                color = "",
                sysconn = contssys,
                msgscodes = Global.MsgCode.AddDays(1),
            });

            var result = await Global.serverWebSocket.CurrentWindows[0].miWebSocket.SendMessage(jsoncur);

            await DSSqlite.LoadMessage(Global.Usuario, this.userChatTo.ClassId, "SISTEMA");

            await DSSqlite.LastCountMessage(Global.Entorno, Global.Usuario, this.userChatTo.ClassId, "SISTEMA");

            eviarChatlbl.IsVisible = true;
        }
        catch
        {

        }

        if (print == true)
        {
            await DSSqlite.PrintMessage(false, this.userChatTo.ClassId, false);
            print = true;
        }
        else
        {
            await DSSqlite.PrintMessage(true, this.userChatTo.ClassId, false);
            print = false;
        }

        chatmessage.Text = "";
    }

    

    private void botoneraIni_SizeChanged(object? sender, EventArgs e)
    {
        botoneraIni.ForceLayout();
    }

    private void ContentPage_SizeChanged(object? sender, EventArgs e)
    {
        menuuser.TranslationX = menuuser.Content.Width * -1;

        windowsopened.WidthRequest = 600;
        windowsopened.FlowDirection = FlowDirection.LeftToRight;
        botonera.WidthRequest = 600;
        botonera.FlowDirection = FlowDirection.LeftToRight;
    }

    private static bool isPosOk(int posx, int posy, int tam)
    {
        posx += tam;

        posy += tam;

        if (posx > DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density)
            return true;

        if (posy > DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density)
            return true;

        return false;
    }
    #endregion
}
