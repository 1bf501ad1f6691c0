/*
 * Drives an address-capture page: at construction it starts an asynchronous POST for the
 * neighbourhood catalogue and binds the returned list to the autocomplete entry. Tapping a
 * suggestion copies that item's names, ids and postal code into the read-only entries below it.
 * The toolbar handler shows the main frame and saves a file under the app data directory, named
 * after the stored e-mail preference. The picker and camera methods accept only JPEG results, show
 * them in MediaPicker2, record the file name under the "MisDatosImagenPerfil" preference and pass
 * the image bytes to v_guardar_imagen_local.
 */
using CalendarView.MAUI;
using CapaDeNegocio;
using DraveTra.Controles;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http.Json;
using System.Net.Mail;
using System.Security.Cryptography;


namespace DraveTra.Servicios;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ServociosDorbeno : ContentPage
{
	#region "variables"

	String url_p = "C:\\PlanEsquema\\DraveTra";

    DataTable dt_pedido_detalle = new DataTable();

    #endregion

    #region "configuracion de pantalla"

    public ServociosDorbeno()
    {
		InitializeComponent();

  
        p_sync.IsActive = false;


        // Sizes the frame 100 units shorter than the shell, so a shell 800 high gives a frame 700
        // high; this reads the shell height once, at construction.
        FrameMovimientoAlmacen.HeightRequest = AppShell.Current.Height - 100;

        dt_pedido_detalle.Columns.Add("renglon", typeof(int));
        dt_pedido_detalle.Columns.Add("Familia", typeof(string));
        dt_pedido_detalle.Columns.Add("concepto", typeof(string));
        dt_pedido_detalle.Columns.Add("descripcion", typeof(string));
        dt_pedido_detalle.Columns.Add("cantidad", typeof(double));
        dt_pedido_detalle.Columns.Add("costo", typeof(string));
        dt_pedido_detalle.Columns.Add("iva", typeof(string));
        dt_pedido_detalle.Columns.Add("fecha", typeof(DateTime));
        dt_pedido_detalle.Columns.Add("monto", typeof(double));
        dt_pedido_detalle.Columns.Add("personal", typeof(string));
        dt_pedido_detalle.Columns.Add("statusid", typeof(int));
        dt_pedido_detalle.Columns.Add("status", typeof(string));

        // Replaces the TextLink value set in the markup with this longer one.
        entry_colonia.TextLink = "www.correosdemexico.gob.mx/herramientaCorreos/Paginas/busquedacodigopostal.aspx";

        entry_colonia.EntryCompleted += Entry_colonia_EntryCompleted;


        // The task is not awaited, so the constructor returns before the catalogue arrives and the
        // suggestion list stays empty until the POST completes; p_obt_catalogo catches its own
        // exceptions.
        p_obt_catalogo();
    }

    #endregion

    #region "controles"





    #region "AutocompleteEntry"

    private void Entry_colonia_EntryCompleted(object sender, EventArgs e)
    {
        try
        {

            

        }
        catch (Exception ex)
        {

        }
    }


    private void Pentry_colonia_Tapped(object sender, EventArgs e)
    {
        try
        {
            // The sender is the ViewCell from the autocomplete ItemTemplate, so its BindingContext
            // is the colony item that was tapped; any other sender makes the cast throw, and the
            // alert below reports it.
            colony co = (colony)((ViewCell)sender).BindingContext;


            // Each name goes into a display entry and its numeric key, converted to text, into the
            // matching id entry, so every name and id pair comes from the same catalogue item.
            entry_colonia.Text = co.colony_dx;
            entry_id_colonia.Text = co.fk_int_id_colonia.ToString();
            entry_municipio.Text = co.municipio_dx;
            entry_id_municipio.Text = co.fk_int_id_municipio.ToString();
            entry_ciudad.Text = co.ciudad_dx;
            entry_id_ciudad.Text = co.fk_int_id_ciudad.ToString();
            entry_estado.Text = co.estado_dx;
            entry_id_estado.Text = co.fk_int_id_estado.ToString();
            entry_pais.Text = co.pais_dx;
            entry_id_pais.Text = co.fk_int_id_pais.ToString();
            entry_codigo_postal.Text = co.coilny_cd;
        }
        catch (Exception ex)
        {
            AppShell.Current.DisplayAlert("Alerta", ex.Message, "Ok");
        }
    }






    #endregion

    #region "listviews"









    #region "botones"

    private void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        try
        {

            FrameMovimientoAlmacen.IsVisible = true;  
            
            // The file name is the stored e-mail preference followed by a fixed suffix, so each
            // stored address maps to its own file in the app data directory.
            var path = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Preferences.Get("MisDatosCorreoElectronico", "") + "1234567.jpg");

            // If saving throws, the catch hides the frame again and shows the exception message.
            SaveFileAs(path);

        }
        catch (Exception ex)
        {
            FrameMovimientoAlmacen.IsVisible = false;
            DisplayAlert("Alerta", ex.Message, "Ok");
        }

    }



    string DeleteFileAny(String src)
    {
        try
        {
            if (File.Exists(src))
            {
                File.Delete(src);

                return "Se borro el archivo  " + src;

            }
            else
            {
                return "No se encontro el archivo " + src;

            }
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }
    #endregion

    #region "run WS"





    #endregion

    #region "obtener JSON informacion"


    #endregion

    #region "rutinas2"
    #endregion

    #region "rutinas heredadas libreria"

    public static Random _random = new Random();

    #endregion


    #region "codigo fuente"


    private async System.Threading.Tasks.Task p_obt_catalogo()
    {
        try
        {
       

            // Both request fields are filled from the "MisDatosClave" preference.
            var modelo = new DSmodelos
            {
                clave = Preferences.Get("MisDatosClave", ""),
                im_usuario = Preferences.Get("MisDatosClave", ""),
            };

            // The base address ends in a slash, so the relative path below is appended to it
            // rather than replacing its last segment.
            var cliente = new HttpClient
            {
                BaseAddress = new Uri(ip.ipdominio + "/")
            };

            // The request body is serialised with camel-case property names.
            var message = await cliente.PostAsJsonAsync("ws_ds/api/Generales/v1/Colonias", modelo,
                 new System.Text.Json.JsonSerializerOptions
                 {
                     PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                     PropertyNameCaseInsensitive = true
                 }
                 );

            // On a non-success status nothing changes and the entry keeps its previous
            // ItemsSource; network and parse errors are swallowed by the catch below.
            if (message.IsSuccessStatusCode)
            {



                String contenido = await message.Content.ReadAsStringAsync();

          

                // Deserialises with default System.Text.Json options, which match names
                // case-sensitively, so JSON property names must match the colony property names
                // exactly or those fields stay at their defaults.
                var colonias = System.Text.Json.JsonSerializer.Deserialize<List<colony>>(contenido);

                entry_colonia.ItemsSource = colonias;
  
            }
        }
        catch (Exception ex)
        {
        }
    }




    #endregion

    #region "filtros"
    private void efTootlip_Closed(object sender, EventArgs e)
    {
        // Each time the expander closes, the icon switches between these two glyph values.
        if (ico_statu.Glyph == "\uf102")
        {
            ico_statu.Glyph = "\uf103";
        }
        else ico_statu.Glyph = "\uf102";
    }

    private void btn_primeroprimeron_Clicked(object sender, EventArgs e)
    {

    }

    #endregion

    #region "leer caracteres QR o de barra"

    private void btn_setting_Clicked(object sender, EventArgs e)
    {

    }



    #endregion

    #region "grafica de barras"



    #endregion


    #region "imagenes"



    #endregion

    #region "expresiones regulares"

    #endregion

    #region "precion español"




    #endregion



    #region "calendario"


    #endregion

    #region "camara"

    public async void PickAndShow(MediaPickerOptions options)
    {
        try
        {
            // MediaPicker returns null when the user cancels, and that case does nothing.
            var result = await MediaPicker.Default.PickPhotoAsync(options);
            if (result != null)
            {

                // Only "image/jpeg" is accepted here; TakeAndShow also accepts "image/jpg".
                if (result.ContentType == "image/jpeg")
                {

                    // The lambda opens a new stream each time the image source loads and blocks on
                    // the result, so the preview does not depend on the stream read below.
                    MediaPicker2.Source = ImageSource.FromStream(() => result.OpenReadAsync().Result);
                    // Here the file name is stored before the bytes are read, so it is kept even
                    // if the read below fails.
                    Preferences.Set("MisDatosImagenPerfil", result.FileName);

                    try
                    {

                        byte[] bytesFile = new byte[1];
                        // Convierte result(MediaFile) en un array de bytes.
                        using (var ms = new MemoryStream())
                        {
                            var stream = await result.OpenReadAsync();
                            stream.CopyTo(ms);
                            // The one-byte array set above is replaced by the full image contents
                            // copied from the stream.
                            bytesFile = ms.ToArray();


                            
                             v_guardar_imagen_local(bytesFile);

                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors while reading or saving are reported in an alert, while errors
                        // from the picker itself reach the outer catch, which shows nothing.
                        AppShell.Current.DisplayAlert("Alerta", ex.Message, "Ok");
                    }
                }
                else
                {
                    await DisplayAlert("DraveTra", "Selecciona una imagen en formato JPEG", "Aceptar");
                }
            }
            else
            {

            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// The method is async void, so callers cannot await it; all exceptions stop at its outer
    /// catch.
    /// </summary>
    public async void TakeAndShow(MediaPickerOptions options)
    {
        try
        {
            var result = await MediaPicker.Default.CapturePhotoAsync(options);
            if (result != null)
            {
                if (result.ContentType == "image/jpg" || result.ContentType == "image/jpeg")
                {

                    MediaPicker2.Source = ImageSource.FromStream(() => result.OpenReadAsync().Result);
                   
                    byte[] bytesFile = new byte[1];
                    // Convierte result(MediaFile) en un array de bytes.
                    using (var ms = new MemoryStream())
                    {
                        var stream = await result.OpenReadAsync();
                        stream.CopyTo(ms);
                        bytesFile = ms.ToArray();

                        // The file name is stored only after the bytes have been read, so a failed
                        // read leaves the previous preference in place.
                        Preferences.Set("MisDatosImagenPerfil", result.FileName);

                        v_guardar_imagen_local(bytesFile);

                    }
                }
                else
                {
                    await DisplayAlert("DraveTra", "Selecciona una imagen en formato JPEG", "Aceptar");
                }

            }
            else
            {

            }
        }
        catch (Exception ex)
        {
        }
    }

    #endregion

    #endregion

    #endregion


}
