using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CapaDeNegocio;
#if WINDOWS
using Microsoft.UI.Xaml; //Para la CalendarView
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;

#endif
namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
    async void Ventana_desplazamiento(object sender, EventArgs e)
    {
        string urlcords = "";
        #region Navegador GMAPS:
        var navegadorgmt = new WebView
        {
            Source = "https://www.google.com/maps",
            WidthRequest = 700,
            HeightRequest = 500
        };

        navegadorgmt.Navigated += async (sn, ev) =>
       {
           await Task.Delay(3000);
           try
           {
               urlcords = await navegadorgmt.EvaluateJavaScriptAsync("location.href");
               urlcords = urlcords.Substring(urlcords.IndexOf("@") + 1);
           }
           catch { }
       };

        var TitlePagOrig = new Label
        {
            Text = "Busca la Ubicación: ".ToUpper(),
            FontSize = 22,
            Padding = new Thickness(5),
            VerticalTextAlignment = TextAlignment.Center
        };
        var btnObtenerDireccion = new Button
        {
            Text = "Agregar Coordenadas",
            Padding = new Thickness(5)
        };
        var stack = new Grid
        {
            Padding = new Thickness(20, 2, 20, 10),
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto }, // Para TitlePagOrig
                new RowDefinition { Height = GridLength.Star }, // Para navegadorgmt
                new RowDefinition { Height = GridLength.Auto }  // Para el bot√≥n
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star }
            }
        };
        Grid.SetRow(TitlePagOrig, 0);
        Grid.SetRow(navegadorgmt, 1);
        Grid.SetRow(btnObtenerDireccion, 2);
        Grid.SetColumnSpan(TitlePagOrig, 2);
        Grid.SetColumnSpan(navegadorgmt, 2);

        stack.Children.Add(TitlePagOrig);
        stack.Children.Add(navegadorgmt);
        stack.Children.Add(btnObtenerDireccion);
        btnObtenerDireccion.Clicked += async (sn, ev) =>
        {
            string text = await Clipboard.GetTextAsync();
            try
            {
                if (text.Contains("https://maps.app"))
                {
                    Pentry_destino_url.Text = text;
                }
                Pentry_destino.Text = $"{urlcords.Split(',')[0]},{urlcords.Split(',')[1]}";
            }
            catch { }

        };
        #endregion


        if (string.IsNullOrEmpty(Pentry_destino_url.Text))
        {
            AlertSuccessFailure($"Debe agregar ingresar la URL del destino", 2);
            return;
        }

        Application.Current.OpenWindow(new Microsoft.Maui.Controls.Window { Page = new ContentPage { Content = stack } });
        #region Buscar coordenadas de destino en segundo plano.
        _ = Task.Run(async () =>
        {
            await Task.Delay(3000);
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    urlcords = await navegadorgmt.EvaluateJavaScriptAsync("location.href");
                    urlcords = urlcords.Substring(urlcords.IndexOf("@") + 1);
                }
                catch { }

            });
        });
        #endregion
    }

    async void Ventana_origen(object sender, EventArgs e)
    {
        string urlcords = "";
        #region Navegador GMAPS:
        var navegadorgmt = new WebView
        {
            Source = "https://www.google.com/maps",
            WidthRequest = 700,
            HeightRequest = 500
        };
        navegadorgmt.Navigated += async (sn, ev) =>
       {
           await Task.Delay(3000);
           try
           {
               urlcords = await navegadorgmt.EvaluateJavaScriptAsync("location.href");
               urlcords = urlcords.Substring(urlcords.IndexOf("@") + 1);
           }
           catch { }
       };

        var TitlePagOrig = new Label
        {
            Text = "Busca la Ubicación: ".ToUpper(),
            FontSize = 22,
            Padding = new Thickness(5),
            VerticalTextAlignment = TextAlignment.Center
        };
        var btnObtenerDireccion = new Button
        {
            Text = "Agregar Coordenadas",
            Padding = new Thickness(5)
        };
        var stack = new Grid
        {
            Padding = new Thickness(20, 2, 20, 10),
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto }, // Para TitlePagOrig
                new RowDefinition { Height = GridLength.Star }, // Para navegadorgmt
                new RowDefinition { Height = GridLength.Auto }  // Para el bot√≥n
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star }
            }
        };
        Grid.SetRow(TitlePagOrig, 0);
        Grid.SetRow(navegadorgmt, 1);
        Grid.SetRow(btnObtenerDireccion, 2);
        Grid.SetColumnSpan(TitlePagOrig, 2);
        Grid.SetColumnSpan(navegadorgmt, 2);

        stack.Children.Add(TitlePagOrig);
        stack.Children.Add(navegadorgmt);
        stack.Children.Add(btnObtenerDireccion);
        btnObtenerDireccion.Clicked += async (sn, ev) =>
        {
            string text = await Clipboard.GetTextAsync();

            try
            {
                if (text.Contains("https://maps.app"))
                {
                    Pentry_origen_url.Text = text;
                }
                Pentry_ubicacion.Text = $"{urlcords.Split(',')[0]},{urlcords.Split(',')[1]}";
            }
            catch { }

        };
        #endregion

        Application.Current.OpenWindow(new Microsoft.Maui.Controls.Window { Page = new ContentPage { Content = stack } });
        #region Buscar coordenadas de destino en segundo plano.
        _ = Task.Run(async () =>
        {
            await Task.Delay(3000);
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    urlcords = await navegadorgmt.EvaluateJavaScriptAsync("location.href");
                    urlcords = urlcords.Substring(urlcords.IndexOf("@") + 1);
                }
                catch { }

            });
        });
        #endregion
    }

    void HoraTermino_Clicked(object sender, EventArgs e)
    {
        if (Pentry_termino_hora.IsVisible == false)
        {
            Pentry_termino_hora.IsVisible = true;
            return;
        }
        Pentry_termino_hora.IsVisible = false;
    }

    void ParpadearHoraTermino()
    {
        var selectEntryHora = Pentry_termino_hora;
        _ = Task.Run(async () =>
        {
            var contador = 0;
            while (contador < 5)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    selectEntryHora.BackgroundColor = selectEntryHora.BackgroundColor == Colors.White ? Colors.Red : Colors.White;
                });
                await Task.Delay(200);
                contador++;
            }
        });
    }

    async void ontextchanged(object sender, EventArgs e)
    {
        try
        {
            #region Seleccionar primer indice si en default
            if (Pentry_grua_tipo_id.SelectedItem == null)
            {
                Pentry_grua_tipo_id.SelectedIndex = 0;
            }
            if (Pentry_municipio_dx.SelectedItem == null)
            {
                Pentry_municipio_dx.SelectedIndex = 0;
            }
            if (Pentry_d_municipio_dx.SelectedItem == null)
            {
                Pentry_d_municipio_dx.SelectedIndex = 0;
            }
            if (string.IsNullOrEmpty(Pentry_kms.Text))
            {
                Pentry_kms.Text = "0";
            }
            if (Pentry_status.SelectedItem == null)
            {
                Pentry_status.SelectedIndex = 0;
            }
            // inicializar si el status es 2, capturamos el costo
            var statusint = Pentry_status.SelectedIndex;
            if(Pentry_id > 0 && statusint == 3){
                entrypayment.IsVisible = true;
            }else if(entrypayment.IsVisible){
                entrypayment.IsVisible = false;
            }
            #endregion

            /*Metodo para calcular el costo, en el costo esp√©cial barremos todos los servicios con status actual*/
            if (Pentry_id <= 0 && Pentry_grua_tipo_id.SelectedIndex > 0 && costohl.IsVisible == true)
            {
                if (Pentry_municipio_dx.SelectedIndex > 0 || Pentry_d_municipio_dx.SelectedIndex > 0 || Pentry_kms.Text != "0")
                {
                    #region Gruas DORBENO
                    CapaDeNegocio.CapaDeNegocio objop = new CapaDeNegocio.CapaDeNegocio();
                    objop.commandText = "ObtenerCostsosDorbeno";
                    objop.dataCommand = new Dictionary<string, object>();
                    objop.dataCommand.Add("powId", ((Powtypes)Pentry_grua_tipo_id.SelectedItem).pow_id);
                    objop.dataCommand.Add("clientId", client_id);
                    objop.dataCommand.Add("MunicipioId", ((Cities)Pentry_municipio_dx.SelectedItem).city_id);
                    objop.dataCommand.Add("MunicipiodId", ((Cities)Pentry_d_municipio_dx.SelectedItem).city_id);
                    objop.dataCommand.Add("Kms", Pentry_kms.Text);
                    objop.dataCommand.Add("kmstype", Pentry_Auxilio_Vial.IsToggled ? "1" : "2");
                    var dtcostos = objop.ProcesarSolicitudes();
                    if (dtcostos.Rows.Count > 0)
                    {
                        var costoOrigen = double.Parse(dtcostos.Rows[0]["ORIGEN"].ToString());
                        var costoDestino = double.Parse(dtcostos.Rows[0]["DESTINO"].ToString());
                        var costoKms = double.Parse(dtcostos.Rows[0]["KMS"].ToString());
                        Pentry_costo.Text = $"{Math.Max(Math.Max(costoOrigen, costoDestino),costoKms):0.00}";
                    }
                    #endregion
                }
            }
        }
        catch { }
    }

    async void MostrarHoraTermino()
    {
        try
        {
            Pentry_termino_hora.IsVisible = true;
            ParpadearHoraTermino();
        }
        catch { }
    }
}
