using CapaDeNegocio;
using System.Data;
using System.Text.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
#if ANDROID
      using Android;
      using Android.Content.PM;
      using Android.Content;
      using Android.Webkit;
      using Android.OS;
      using Android.Provider;
#endif

namespace DraveTra.Servicios;
public partial class ServociosDorbeno : ContentPage
{
    private async void TapGestureRecognizer_Tapped_1(object sender, TappedEventArgs e)
    {
        try
        {
            if (cntlogoclient == 1)
            {
                string inputalert_result = await DisplayPromptAsync("GRUAS DORBENO", "TAMAÑO DE LETRA", "OK", "Cancel", null, -1, null, Preferences.Get("ServiciosFS",4D).ToString());

                double resInput = 0;
                try
                {
                    resInput = Double.Parse(inputalert_result);
                }
                catch
                {
                  
                }
                if(resInput > 0)
                {
                    Preferences.Set("ServiciosFS", resInput);
                    ReconfigureControls();
                    cntlogoclient = 0;
                }
                else
                {

                    if (await DisplayAlert("SERVICIOS DORBENO", "¿GUARDAR, EL COPIADO PARA SER CONFIGURADO?", "ACEPTAR", "RECHAZAR"))
                    {
                        PedirconfigurarCopiado();
                    }
                    else
                    {

                        Global_modal gmodal = new Global_modal();
                        gmodal.BackgroundColor = Color.FromRgba(0, 0, 0, 150);


                        Global_content_modal mContent = new Global_content_modal();
                        mContent.BackgroundColor = Colors.White;
                        mContent.WidthRequest = 900;
                        mContent.HeightRequest = 500;

                        ScrollView scrolV = new ScrollView();
                        VerticalStackLayout mainverticalcont = new VerticalStackLayout();
                        scrolV.Content = mainverticalcont;

                        Grid ModalTitle = new Grid();
                        mainverticalcont.Children.Add(ModalTitle);

                        var closeLbl = new Label
                        {
                            Text = "X",
                            HorizontalOptions = LayoutOptions.End,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = Colors.Red,
                            Margin = new Thickness(0, 0, 15, 0),
                            FontSize = 16
                        };
                        ModalTitle.Add(closeLbl);
                        TapGestureRecognizer closeNbuttonelement = new TapGestureRecognizer();
                        closeNbuttonelement.Tapped += (s, on) =>
                        {
                            gmodal.CloseModal();
                        };
                        closeLbl.GestureRecognizers.Add(closeNbuttonelement);

                        Grid gridContent = new Grid();


                        Button sabeAjustClipboard = new Button();
                        sabeAjustClipboard.Text = "GUARDAR REMPLAZO DE PALABRAS";
                        sabeAjustClipboard.HorizontalOptions = LayoutOptions.Start;
                        sabeAjustClipboard.Margin = new Thickness(15, 0, 0, 0);

                        List<ClipboardsPortal> comboDb = new List<ClipboardsPortal>(){
                          new ClipboardsPortal()
                        {
                           fieldviewp="",
                            fieldviewstr = "CAMPO REF...",

                        },

                        new ClipboardsPortal()
                        {
                           fieldviewp= "sExpediente",
                            fieldviewstr = "EXPEDIENTE",

                        },
                        new ClipboardsPortal()
                        {
                           fieldviewp = "Pentry_brand_id",
                            fieldviewstr = "MARCA",

                        },
                        new ClipboardsPortal()
                        {
                           fieldviewp= "Pentry_vehiculo",
                            fieldviewstr = "SUBMARCA",

                        },
                        new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_modelo",
                            fieldviewstr = "MODELO",

                        },
                        new ClipboardsPortal()
                        {
                           fieldviewp= "Pentry_color",
                            fieldviewstr = "COLOR",

                        },
                        new ClipboardsPortal()
                        {
                           fieldviewp= "Pentry_placa",
                            fieldviewstr = "PLACA",

                        },
                        new ClipboardsPortal()
                        {
                           fieldviewp = "Pentry_vin",
                            fieldviewstr = "SERIE",

                        },
                        new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_titular",
                            fieldviewstr = "ASEGURADO",

                        },
                        new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_contacto",
                            fieldviewstr = "TELEFONO",

                        },
                         new ClipboardsPortal()
                        {
                           fieldviewp = "sSubClient",
                            fieldviewstr = "SUBCUENTA",

                        },
                         new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_autoriza",
                            fieldviewstr = "AUTORIZA",

                        },
                         new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_municipio_dx",
                            fieldviewstr = "MUNICIPIO ORIGEN",

                        },
                        new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_colonia_dx",
                            fieldviewstr = "COLONIA ORIGEN",

                        },
                         new ClipboardsPortal()
                        {

                            fieldviewp = "Pentry_calle_dx",
                            fieldviewstr = "CALLE ORIGEN",

                        },
                         new ClipboardsPortal()
                        {

                            fieldviewp = "Pentry_num",
                            fieldviewstr = "NUMERO ORIGEN",

                        },
                         new ClipboardsPortal()
                        {

                           fieldviewp = "Pentry_ubicacion",
                            fieldviewstr = "UBICACION",

                        },
                         new ClipboardsPortal()
                        {
                          fieldviewp = "Pentry_d_municipio_dx",
                            fieldviewstr = "MUNICIPIO DESTINO",

                        },
                        new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_d_colonia_dx",
                            fieldviewstr = "COLONIA DESTINO",

                        },
                         new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_d_calle_dx",
                            fieldviewstr = "CALLE DESTINO",

                        },
                         new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_d_num",
                            fieldviewstr = "NUMERO DESTINO",

                        },
                        new ClipboardsPortal()
                        {
                            fieldviewp = "Pentry_destino",
                            fieldviewstr = "DESTINO",

                        },

                        };


                        HorizontalStackLayout parametroscont = new HorizontalStackLayout();
                        parametroscont.Margin = new Thickness(0, 15, 0, 0);
                        Picker fieldview = new Picker() { HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(15, 0, 0, 0), ItemDisplayBinding = new Binding("fieldviewstr"), ItemsSource = comboDb };
                        Entry stringref = new Entry() { BackgroundColor = Colors.White, WidthRequest = 150, Placeholder = "REFERENCIA INICIO", Margin = new Thickness(15, 0, 0, 0) };
                        Entry stringnx = new Entry() { BackgroundColor = Colors.White, WidthRequest = 150, Placeholder = "REFERENCIA FIN", Margin = new Thickness(15, 0, 0, 0) };
                        Button GuadaFieldLimit = new Button(){ Text = "GUARDAR DATOS CAMPOS", Margin = new Thickness(15, 0, 0, 0) };

                        parametroscont.Children.Add(fieldview);
                        parametroscont.Children.Add(stringref);
                        parametroscont.Children.Add(stringnx);
                        parametroscont.Children.Add(GuadaFieldLimit);
                        fieldview.SelectedIndex = 0;
                        GuadaFieldLimit.Clicked += (s, or) =>
                        {

                            if (fieldview.SelectedIndex == 0)//indice 0
                            {
                                fieldview.BackgroundColor = Colors.Red;
                            }
                            else
                            {
                                fieldview.BackgroundColor = Colors.White;
                            }
                            if (String.IsNullOrEmpty(stringref.Text))//vacio
                            {
                                stringref.BackgroundColor = Colors.Red;
                            }
                            else
                            {
                                stringref.BackgroundColor = Colors.White;
                            }
                            if (fieldview.SelectedIndex > 0 && !String.IsNullOrEmpty(stringref.Text))
                            {

                                CapaDeNegocio.CapaDeNegocio registrosp = new CapaDeNegocio.CapaDeNegocio();
                                registrosp.dataCommand = new Dictionary<string, object>();
                                registrosp.dataCommand.Add("_field", ((ClipboardsPortal)fieldview.SelectedItem).fieldviewp);
                                registrosp.dataCommand.Add("_string_reference", stringref.Text);
                                registrosp.dataCommand.Add("_string_next", String.IsNullOrEmpty(stringnx.Text) ? "" : stringnx.Text);
                                registrosp.commandText = "entry_put_clipboard_portal";
                                registrosp.ProcesarSolicitudes();
                                fieldview.SelectedIndex = 0;
                                stringref.Text = "";
                                stringnx.Text = "";
                            }

                        };

                        FlexLayout infoCont = new FlexLayout() { Direction = Microsoft.Maui.Layouts.FlexDirection.Row, Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap };
                        Label labelInfoText = new Label { Text = "PALABRAS CLAVES= MARCA: VEHICULO: CONTACTO: EXPEDIENTE: ORIGEN: DESTINO:" };
                        Label labelError = new Label { Text = "", TextColor = Colors.Red };
                        infoCont.Children.Add(labelInfoText);
                       
                        mainverticalcont.Children.Add(sabeAjustClipboard);
                        mainverticalcont.Children.Add(parametroscont);
                      
                        mainverticalcont.Children.Add(labelError);
                        mainverticalcont.Children.Add(infoCont);
                        mainverticalcont.Children.Add(gridContent);

                        string jsonPortalString = await Clipboard.GetTextAsync();

                        Editor edittxtold = new Editor { Margin = new Thickness(10) };
                        Editor edittxtnew = new Editor { Margin = new Thickness(10) };

                        Editor edittxtptocopiarejemplo = new Editor { Margin =new Thickness(10),
                                                                      Text =string.IsNullOrEmpty(jsonPortalString)? "": jsonPortalString
                        };


                        sabeAjustClipboard.Clicked += (s, se) =>
                        {
                            labelError.Text = "";
                            if (!String.IsNullOrEmpty(edittxtold.Text) && !String.IsNullOrEmpty(edittxtnew.Text))
                            {
                                if (edittxtold.Text != edittxtnew.Text)
                                {
                                    CapaDeNegocio.CapaDeNegocio back_registrosp = new CapaDeNegocio.CapaDeNegocio();
                                    back_registrosp.dataCommand = new Dictionary<string, object>();
                                    back_registrosp.dataCommand.Add("_string_reference", edittxtold.Text.Replace("\r", "\n"));
                                    back_registrosp.dataCommand.Add("_string_replace", edittxtnew.Text.Replace("\r", "\n"));
                                    back_registrosp.commandText = "put_clipboard_adjust";
                                    back_registrosp.ProcesarSolicitudes();

                                }
                                else
                                {
                                    labelError.Text = "EL TEXTO A REMPLAZAR Y EL TEXTO DE REMPLAZO DEBEN SER DIFERENTES";
                                }
                            }
                            else
                            {
                                labelError.Text = "EL TEXTO A REMPLAZAR Y EL TEXTO DE REMPLAZO DEBEN TENER VALOR";
                            }

                        };
                        gridContent.Add(edittxtold, 0, 0);
                        gridContent.Add(edittxtnew, 1, 0);
                        gridContent.Add(edittxtptocopiarejemplo, 0, 1);
                        gridContent.SetColumnSpan(edittxtptocopiarejemplo, 2);

                        Border backModal = (Border)mContent.FindByName("borderModal");
                        backModal.Content = scrolV;
                       ((Border)mContent.FindByName("borderModal")).WidthRequest =900;
                        ((Border)mContent.FindByName("borderModal")).HeightRequest = 500;


                        ((FlexLayout)gmodal.FindByName("backModal")).Children.Add(mContent);

                        await Navigation.PushModalAsync(gmodal);
                    }
                }
            }
                cntlogoclient++;
            await Task.Delay(800);
                cntlogoclient = 0;
        }
        catch
        {
        }
    }
    async Task PedirconfigurarCopiado()
    {
        try
        {
            string bufferCopyPortal = await Clipboard.GetTextAsync();

            CapaDeNegocio.CapaDeNegocio back_registrosp1 = new CapaDeNegocio.CapaDeNegocio();
            back_registrosp1.commandText = "set_clipboard_lost";
            back_registrosp1.dataCommand = new Dictionary<string, object>();
            back_registrosp1.dataCommand.Add("_clipboard", bufferCopyPortal);

            DataTable dtoclipboard = back_registrosp1.ProcesarSolicitudes();
        }
        catch
        {

        }
    }
    private async void TapGestureRecognizer_Tapped_2(object sender, TappedEventArgs e)
    {


        try
        {
            if (nEditorTap == 1)
            {
                nEditorTap = -1;

                string inputalert_result = await DisplayPromptAsync("SERVICIOS DORBENO", "ANCHO DE LAS OBSERVACIONES", "OK", "Cancel", "SOLO NUMEROS", -1, null, Pentry_observaciones.Height.ToString());

                Pentry_observaciones.HeightRequest = Double.Parse(inputalert_result);
            }
        }
        catch
        {

        }
        nEditorTap++;
        await Task.Delay(600);
        nEditorTap = 0;

    }

    private async void pentry_horaEntry_Unfocused(object sender, FocusEventArgs e)
    {
        gv porv = new gv();
        porv.selectEntryHora = (Entry)sender;

        var horaEntry = DateTime.Now.ToString("HH:mm");

        try
        {
            horaEntry = DateTime.Parse(porv.selectEntryHora.Text).ToString("HH:mm");
        }
        catch (Exception ex_e)
        {
            _ = ex_e.Message;
            await Task.Run(porv.ato);
        }


        if (porv.selectEntryHora == pentry_horaEntry)
        {
            Pentry_fecha_hora.Time = TimeSpan.FromHours(DateTime.Parse(horaEntry).Hour) + TimeSpan.FromMinutes(DateTime.Parse(horaEntry).Minute);
        }
        if (porv.selectEntryHora == Entry_tiempomuerto_hora)
        {
            Pentry_tiempomuerto_hora.Time = TimeSpan.FromHours(DateTime.Parse(horaEntry).Hour) + TimeSpan.FromMinutes(DateTime.Parse(horaEntry).Minute);
        }
        if (porv.selectEntryHora == Entry_contact_time_hora)
        {
            Pentry_contact_time_hora.Time = TimeSpan.FromHours(DateTime.Parse(horaEntry).Hour) + TimeSpan.FromMinutes(DateTime.Parse(horaEntry).Minute);
        }

        if (porv.selectEntryHora == Entry_t_reglam_hora)
        {
            Pentry_t_reglam_hora.Time = TimeSpan.FromHours(DateTime.Parse(horaEntry).Hour) + TimeSpan.FromMinutes(DateTime.Parse(horaEntry).Minute);
        }

        if (porv.selectEntryHora == Entry_termino_hora)
        {
            Pentry_termino_hora.Time = TimeSpan.FromHours(DateTime.Parse(horaEntry).Hour) + TimeSpan.FromMinutes(DateTime.Parse(horaEntry).Minute);
        }

        porv.selectEntryHora.Text = horaEntry;
        porv.selectEntryHora.BackgroundColor = Colors.White;
    }

    private void Pentry_kms_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_kms.Text)) { Pentry_kms.Text = Pentry_kms.Text.TrimStart(' ').TrimEnd(' '); ObtenerCostosDorbeno(); }
    }
    private void Pentry_QuienRecibe_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_QuienRecibe.Text)) { Pentry_QuienRecibe.Text = Pentry_QuienRecibe.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_titular_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_titular.Text)) { Pentry_titular.Text = Pentry_titular.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_contacto_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_contacto.Text)) { Pentry_contacto.Text = Pentry_contacto.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_placa_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_placa.Text)) { Pentry_placa.Text = Pentry_placa.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_vin_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_vin.Text)) { Pentry_vin.Text = Pentry_vin.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_num_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_num.Text)) { Pentry_num.Text = Pentry_num.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_ubicacion_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_ubicacion.Text)) { Pentry_ubicacion.Text = Pentry_ubicacion.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_origen_url_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_origen_url.Text)) { Pentry_origen_url.Text = Pentry_origen_url.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_d_num_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_d_num.Text)) { Pentry_d_num.Text = Pentry_d_num.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_destino_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_destino.Text)) { Pentry_destino.Text = Pentry_destino.Text.TrimStart(' ').TrimEnd(' '); }
    }

    private void Pentry_destino_url_Unfocused(object sender, FocusEventArgs e)
    {
        if (!String.IsNullOrEmpty(Pentry_destino_url.Text)) { Pentry_destino_url.Text = Pentry_destino_url.Text.TrimStart(' ').TrimEnd(' '); }

    }

    private void Pentry_grua_tipo_id_SelectedIndexChanged(object sender, EventArgs e)
    {
        ObtenerCostosDorbeno();
    }


    void SaveCostosDorbeno()
    {

        if (Pentry_id < 0&&!portalIA.IsToggled)
        {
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
            if (string.IsNullOrEmpty(Pentry_kms.Text)) {
              
                    Pentry_kms.Text = "0"; 
            }
            if (string.IsNullOrEmpty(Pentry_costo.Text))
            {

                Pentry_costo.Text = "0";
            }

            var cityValue = tcostosave.IsToggled ? ((Cities)Pentry_municipio_dx.SelectedItem).city_id : ((Cities)Pentry_d_municipio_dx.SelectedItem).city_id;

            if (Pentry_grua_tipo_id.SelectedIndex > 0 && int.Parse(cityValue) > 0 && Pentry_costo.Text != "0")
            {
                CapaDeNegocio.CapaDeNegocio registrosp = new CapaDeNegocio.CapaDeNegocio();
                registrosp.commandText = "SaveCostosClient";
                registrosp.dataCommand = new Dictionary<string, object>();
                registrosp.dataCommand.Add("_kms_city", cityValue);
                registrosp.dataCommand.Add("_kms_client_id", client_id);
                registrosp.dataCommand.Add("_kms_pow_type", ((Powtypes)Pentry_grua_tipo_id.SelectedItem).pow_id);
                registrosp.dataCommand.Add("_kms_flags", "0");
                registrosp.dataCommand.Add("_kms_costo", Pentry_costo.Text);
                registrosp.dataCommand.Add("_kms_type", Pentry_Auxilio_Vial.IsToggled ? "1" : "2");
                registrosp.dataCommand.Add("_kms_kilometros", Pentry_kms.Text);

                DataTable dtoCostos = registrosp.ProcesarSolicitudes();
                if (showAlerts) DisplayAlert("GRUAS DORBENO", dtoCostos.Rows[0][0].ToString(), "OK");
            }
            else
            {
                if(Pentry_grua_tipo_id.SelectedIndex <= 0) {

                    if (showAlerts) DisplayAlert("GRUAS DORBENO", "TIPO DE GRUA NO SELECCIONADO", "OK");
                } else if(int.Parse(cityValue) <= 0) {

                    if (showAlerts) DisplayAlert("GRUAS DORBENO", "MUNICIPIO NO SELECCIONADO", "OK");

                } else if (double.Parse(Pentry_costo.Text) <= 0){

                    if (showAlerts) DisplayAlert("GRUAS DORBENO", "COSTO DEBE SER MAYOR A 0", "OK");
                }
            }



        }
    }
    private async void ObtenerCostosDorbeno()
    {

        if (Pentry_id < 0)
        {
            if ((String.IsNullOrEmpty(Pentry_kms.Text) || Pentry_kms.Text == "0") && Pentry_grua_tipo_id.SelectedIndex > 0 && Pentry_municipio_dx.SelectedIndex > 0)
            {

                CapaDeNegocio.CapaDeNegocio registrosp = new CapaDeNegocio.CapaDeNegocio();
                registrosp.commandText = "FindCostosClient";
                registrosp.dataCommand = new Dictionary<string, object>();
                registrosp.dataCommand.Add("_kms_city", ((Cities)Pentry_municipio_dx.SelectedItem).city_id);
                registrosp.dataCommand.Add("_kms_client_id", client_id);
                registrosp.dataCommand.Add("_kms_pow_type", ((Powtypes)Pentry_grua_tipo_id.SelectedItem).pow_id);
                registrosp.dataCommand.Add("_kms_flags", "0");

                DataTable dtoRegistro = registrosp.ProcesarSolicitudes();
                if (dtoRegistro.Rows.Count > 0)
                {
                    Pentry_kms.Text = dtoRegistro.Rows[0]["kms_kilometros"].ToString().Trim();

                    Pentry_costo.Text = dtoRegistro.Rows[0]["kms_costo"].ToString().Trim();

                    tcostoauxilio.IsToggled = dtoRegistro.Rows[0]["kms_type"].ToString().Trim() == "1" ? true : false;
                    tcostoasistencia.IsToggled = dtoRegistro.Rows[0]["kms_type"].ToString().Trim() == "2" ? true : false;
                    tcostoauxilio.IsEnabled = false;
                    tcostoasistencia.IsEnabled = false;
                }
            }
        }

    }

}
