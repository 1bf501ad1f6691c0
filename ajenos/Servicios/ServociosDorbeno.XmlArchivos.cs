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

                foreach (FileResult imagen in fileToUpload)
                {

                    if (FotosExteriores.Children.OfType<Label>().FirstOrDefault(m => m.Text == imagen.FileName) == null)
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

                            string comentario = await DisplayPromptAsync("Eliminar", $"Ingresa el comentario de porque se elimina la imagen: {imagen.FileName}".ToUpper());
                            if (!string.IsNullOrEmpty(comentario))
                            {
                                if (DataImagenes.ContainsKey(imagen.FileName))
                                {
                                    DataImagenes.Remove(imagen.FileName);
                                }

                                FotosExteriores.Children.Remove(editButtonImg);

                                var etq = FotosExteriores.Children.OfType<Label>().FirstOrDefault(m => m.Text == imagen.FileName);
                                if (etq != null)
                                {
                                    FotosExteriores.Children.Remove(etq);
                                }

                                DeleteItemImg(imagen.FileName, comentario);

                            }
                        };
                        #endregion
                        FotosExteriores.Add(new Label { Text = imagen.FileName, FontSize = 15, Padding = new Thickness(5), HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.HeadTruncation });
                        FotosExteriores.Add(editButtonImg);
                    }

                    using var stream = await imagen.OpenReadAsync();

                    if (!DataImagenes.ContainsKey(imagen.FileName))
                    {
                        string base64Image;
                        using (var memoryStream = new MemoryStream())
                        {
                            await stream.CopyToAsync(memoryStream);
                            byte[] fileBytes = memoryStream.ToArray();
                            base64Image = Convert.ToBase64String(fileBytes);
                        }

                        DataImagenes.Add(imagen.FileName, base64Image);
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
