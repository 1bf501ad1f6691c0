using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CapaDeNegocio;
using static DraveTra.Servicios.SService;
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
            Text = "Busca la Ubicación: ".toUpper(),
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
            Text = "Busca la Ubicación: ".toUpper(),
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

    void EntryTermino()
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
            EntryTermino();
        }
        catch { }
    }

    public async Task agregarXml(SService.ServicioInfo servicio, bool esnuevo)
    {
        if (string.IsNullOrEmpty(servicio.id.ToString()))
        {
            throw new Exception("El id del servicio no puede ser null.");
        }

        string acciones = esnuevo ? "ALTA" : "MODIFICADO";
        #region Agregar destino

        if (!string.IsNullOrEmpty(servicio.destino) || !string.IsNullOrEmpty(servicio.destino_url))
        {
            var destinoInfo = new Under();
            if (servicio.id > 0)
            {
                destinoInfo.auto_id = servicio.id;
                destinoInfo.type_events_id = 43;
                destinoInfo.change_date = servicio.service_date_day;
                destinoInfo.change_time = servicio.service_date_time;
                destinoInfo.elaboro = nom;
                destinoInfo.belongs_to = "SERVICE";
                destinoInfo.acciones = esnuevo ? "Se guardo: " : "MODIFICADO: ";
                destinoInfo.concepto = $"DESTINO";
                destinoInfo.anterior = servicio.service_date_day;
            }
            else
            {
                destinoInfo.auto_id = 0;
                destinoInfo.type_events_id = 43;
                destinoInfo.change_date = Pentry_fecha.Date.ToString("dd-MM-yyyy");
                destinoInfo.change_time = $"{Pentry_hora_activator.Text} {hora}";
                destinoInfo.elaboro = nom;
                destinoInfo.belongs_to = "SERVICE";
                destinoInfo.acciones = "ALTA: ";
                destinoInfo.concepto = "DESTINO";
                destinoInfo.anterior = Pentry_fecha.Date.ToString("dd-MM-yyyy");

            }

            if (!string.IsNullOrEmpty(servicio.destino_url))
            {
                destinoInfo.acciones += $"Url destino: {servicio.destino_url}, ";
                destinoInfo.anterior += $" Url: {servicio.destino_url}, ";
                destinoInfo.acciones += $"coordenadas: {servicio.destino},";
                destinoInfo.anterior += $" coordenadas: {servicio.destino},";
            }
            else
            {
                destinoInfo.acciones += $" Dirección: {Pentry_destino_calle.Text}, ";
                destinoInfo.anterior += $" Dirección: {Pentry_destino_calle.Text}, ";
                destinoInfo.acciones += $"coordenadas: {servicio.destino},";
                destinoInfo.anterior += $" coordenadas: {servicio.destino},";
            }

            destinoInfo.comentario = "";
            await xmlmanager.WriteChangeReporXml(destinoInfo);
        }

        #endregion
        //Escribir en XML
        Under proceso = new Under();
        proceso.type_events_id = 12;
        proceso.auto_id = servicio.id;
        proceso.change_date = servicio.service_date_day;
        proceso.change_time = servicio.service_date_time;
        proceso.elaboro = nom;
        proceso.belongs_to = "SERVICE";
        proceso.acciones = $"{acciones}, Paquete: {servicio.professional}, Operador: {servicio.operatorx_name}, Coordinador: {servicio.coordinator_name_day}, Cliente/Aseguradora {servicio.client_name_day}/{servicio.aseguradora_name_day}, Kms: {servicio.kms}, Costo: {servicio.service_cost}, Folio/Referencia {servicio.service_number_day}/{servicio.reference_number_day}," +
                       $" Grua: {Picker_potencia.SelectedItem}, Placa: {servicio.service_plate}, Titulo: {servicio.service_description_day}, Tipo:{servicio.service_type_day}, Status: {servicio.service_status_day}," +
                       $" Fecha/Hora del servicio: {servicio.service_date_day} {servicio.service_date_time_day}, URL de la ubicación: [{servicio.origen_url}], Kms: {servicio.kms}";

        proceso.anterior = "";
        proceso.concepto = $"{acciones} SERVICIO";
        proceso.comentario = servicio.service_description;
        await xmlmanager.WriteChangeReporXml(proceso);
    }

    private async void GuardaArchivos(object sender, EventArgs e)
    {
        try
        {
            var files = await Util.Images.PickImagesAsync();
            if (files != null)
            {

                fileToUpload = files;

                foreach (FileResult imgs in fileToUpload)
                {

                    if (FotosExteriores.Children.OfType<Label>().FirstOrDefault(m => m.Text == imgs.FileName) == null)
                    {
                        #region EliminarArchivo

                        var editButtonImg = new Button
                        {
                            HeightRequest = 40,
                            ImageSource = "editarc.png",
                            BackgroundColor = Colors.White,
                            BorderColor = Colors.Black,
                            BorderWidth = 1
                        };

                        editButtonImg.Clicked += async (s, ev) =>
                        {

                            string idr = await DisplayPromptAsync("Eliminar", $"Ingresa el comentario de porque se elimina la imagen: {imgs.FileName}".toUpper());
                            if (!string.IsNullOrEmpty(idr))
                            {
                                if (DataImagenes.ContainsKey(imgs.FileName))
                                {
                                    DataImagenes.Remove(imgs.FileName);
                                }

                                FotosExteriores.Children.Remove(editButtonImg);

                                var etq = FotosExteriores.Children.OfType<Label>().FirstOrDefault(m => m.Text == imgs.FileName);
                                if (etq != null)
                                {
                                    FotosExteriores.Children.Remove(etq);
                                }

                                DeleteItemImg(imgs.FileName, idr);

                            }
                        };
                        #endregion
                        FotosExteriores.Add(new Label { Text = imgs.FileName, FontSize = 15, Padding = new Thickness(5), HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.HeadTruncation });
                        FotosExteriores.Add(editButtonImg);
                    }

                    using var stream2 = await imgs.OpenReadAsync();

                    if (!DataImagenes.ContainsKey(imgs.FileName))
                    {
                        string base64Image;
                        using (var memoryStream = new MemoryStream())
                        {
                            await stream2.CopyToAsync(memoryStream);
                            byte[] fileBytes = memoryStream.ToArray();
                            base64Image = Convert.ToBase64String(fileBytes);
                        }

                        DataImagenes.Add(imgs.FileName, base64Image);
                    }
                }
            }

        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"No se pudieron seleccionar los archivos: {ex.Message}", "OK");
        }
    }
}
