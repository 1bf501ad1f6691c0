/*
 * Builds the whole start page in code. A grid holds the menu button, the profile menu, a busy
 * indicator, a strip of open windows, a side menu list and a scrolling area where screens are
 * swapped in. An AbsoluteLayout stacks that grid under a chat icon, a chat panel and a footer bar,
 * whose bounds are reset on each size change. VerMenus and ajustariconos are the only names
 * registered in the page's name scope, so FindByName reaches just those two.
 */
using Microsoft.Maui.Controls;
using SIPSorceryMedia.Abstractions;
using System;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Json;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Maui.Graphics;
using System.Runtime.CompilerServices;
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
    /// <summary>
    /// Points at the page itself, so size handlers read Width and Height through it.
    /// </summary>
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

    /// <summary>
    /// The chat panel starts visible at 10,300 with size 300 by 300, and the footer starts at zero
    /// size, until InicioDorbeno_SizeChanged places both.
    /// </summary>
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
            ZIndex = 100,
            ItemTemplate = CreateMenuItemTemplate()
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

        Microsoft.Maui.Controls.Internals.INameScope nombres = new Microsoft.Maui.Controls.Internals.NameScope();
        Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nombres);
        nombres.RegisterName("VerMenus", VerMenus);
        nombres.RegisterName("ajustariconos", ajustariconos);

        Content = absolutecontent;
    }
}
