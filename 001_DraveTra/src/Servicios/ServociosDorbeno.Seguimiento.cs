/*
 * Handles several controls of the service form. They include a follow-up dialog that saves a
 * record through the business layer, a background coordinate check on location edits, and a cost
 * toggle label. There is also a nearby-operator picker opened on a repeated Completed event, and a
 * cost save that runs with the entry id temporarily set to -1. The dialogs are built in code and
 * pushed as modal pages inside a modal shell; its named borderModal and backModal elements receive
 * the content. The follow-up and operator features act only when Pentry_id is above zero.
 */
using DraveTra.Usuarios;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using static CapaDeNegocio.CapaDeNegocio;
using System.Net.NetworkInformation;

namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
    /// <summary>
    /// Builds and shows the follow-up dialog: a close mark, a read-only timestamp, caller and
    /// comments editors, and a save button, all inside a scroll view.
    /// </summary>
    private async void seguimientobtn_Clicked(object sender, EventArgs e)
    {
        // Only an entry with a positive id can get follow-ups; for zero or a negative id the click
        // does nothing.
        if (Pentry_id > 0)
        {
            Global_modal globalmodal = new Global_modal
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 150)
            };
            Global_content_modal gmodal = new Global_content_modal
            {
                BackgroundColor = Colors.White
            };
            var scroll = new ScrollView();
            var vmodal = new VerticalStackLayout();
            scroll.Content = vmodal;
            Grid grid = new Grid();
            vmodal.Children.Add(grid);
            Label Xlbl = new Label
            {
                Text = "X",
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.Red,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 15, 0),
                FontSize = 16
            };
            grid.Add(Xlbl);
            TapGestureRecognizer gestureclose = new TapGestureRecognizer();
            gestureclose.Tapped += (s, gm) =>
            {
                {
                    globalmodal.CloseModal();
                }
            };
            Xlbl.GestureRecognizers.Add(gestureclose);
            Grid gridbuttom = new Grid();
            Button sGuardarSeguimiento = new Button
            {
                Text = "GUARDAR"
            };
            vmodal.Children.Add(gridbuttom);
            vmodal.Children.Add(sGuardarSeguimiento);
            // Text shows the time to the minute, while BindingContext keeps it to the second in a
            // sortable form, and the second value is what gets saved. At 14:05:09 the field shows
            // 14:05 but sends 14:05:09 after the date. Both are taken when the dialog opens, not
            // when it is saved.
            Entry dtTS = new Entry
            {
                Margin = new Thickness(10),
                Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm"),
                BindingContext = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                IsReadOnly = true
            };
            Editor sCaller = new Editor
            {
                Margin = new Thickness(10)
            };
            Editor sComments = new Editor
            {
                Margin = new Thickness(10),
                Text = ""
            };
            sGuardarSeguimiento.Clicked += (s, id) =>
            {
                // Null or empty editor text is stored as an empty string, so the command
                // parameters never hold null for these fields.
                if (string.IsNullOrEmpty(sCaller.Text))
                {
                    sCaller.Text = "";
                }
                if (string.IsNullOrEmpty(sComments.Text))
                {
                    sComments.Text = "";
                }
                CapaDeNegocio.CapaDeNegocio ncn = new CapaDeNegocio.CapaDeNegocio();
                ncn.commandText = "saveFollowUp";
                ncn.dataCommand = new Dictionary<string, object>();
                ncn.dataCommand.Add("iId",Pentry_id);
                ncn.dataCommand.Add("iClientId", client_id);
                ncn.dataCommand.Add("sExp", sExpediente.Text);
                ncn.dataCommand.Add("dtTS", (string)dtTS.BindingContext);
                ncn.dataCommand.Add("sCaller", sCaller.Text);
                ncn.dataCommand.Add("sComments", sComments.Text);
                // The user id comes from the first row of the application's data table, so an
                // empty table throws here.
                ncn.dataCommand.Add("iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString());
                DataTable result = ncn.ProcesarSolicitudes();
                // The reply is read three ways: a result column is shown as a message, any other
                // rows are shown as serialized JSON, and no rows at all count as success.
                if (result.Columns.Contains("result"))
                {
                    DisplayAlert("GRUAS DORBENO", result.Rows[0]["result"].ToString(), "ok");
                }
                else
                {
                    if (result.Rows.Count > 0)
                    {
                        DisplayAlert("GRUAS DORBENO", JsonConvert.SerializeObject(result), "ok");
                    }
                    else
                    {
                        DisplayAlert("GRUAS DORBENO", "SEGUIMIENTO CREADO CON EXITO", "ok");
                        // After a successful save, the command object is reused with fresh
                        // parameters to fetch the entry's observations. The first row's
                        // observaciones text is then copied to the clipboard.
                        ncn.dataCommand = new Dictionary<string, object>();
                        ncn.dataCommand.Add("pEntry_id", Pentry_id);
                        ncn.commandText = "getObsByEntryId";
                        var dt = ncn.ProcesarSolicitudes();
                        if (dt.Rows.Count > 0 && dt.Columns.Contains("observaciones"))
                        {
                            Clipboard.SetTextAsync(dt.Rows[0]["observaciones"].ToString());
                        }
                    }
                }
            };
            // Grid.Add takes the column before the row, so the three fields go in column 0, rows 0
            // to 2.
            gridbuttom.Add(dtTS, 0, 0);
            gridbuttom.Add(sCaller, 0, 1);
            gridbuttom.Add(sComments, 0, 2);
            ((Border)gmodal.FindByName("borderModal")).Content = scroll;
            ((Border)gmodal.FindByName("borderModal")).WidthRequest = 900;
            ((Border)gmodal.FindByName("borderModal")).HeightRequest = 500;
            FlexLayout flModal = (FlexLayout)globalmodal.FindByName("backModal");
            flModal.Children.Add(gmodal);
            // Saving does not close this modal; only the X mark does.
            await Navigation.PushModalAsync(globalmodal);
        }
    }
    private void Pentry_ubicacion_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Every text change starts its own RevisarCoordenadas run on the thread pool, and the task
        // is not awaited, so typing never waits for it.
        Task.Run(() =>
        {
            RevisarCoordenadas();
        });
    }
    private void tcostosave_Toggled(object sender, ToggledEventArgs e)
    {
        tcostosavelbl.Text = tcostosave.IsToggled ? "COSTO ORIG." : "COSTO DES.";
    }
    private async void Pentry_operador_id_Completed_1(object sender, EventArgs e)
    {
        // Counts Completed events only while the entry is saved and has no operator; the picker
        // opens on the second one, for example pressing Enter twice in the empty field.
        if (Pentry_id > 0 && string.IsNullOrEmpty(Pentry_operador_id.Text))
        {
            clickop = clickop + 1;
            if (clickop == 2)
            {
                Global_modal globalmodal = new Global_modal
                {
                    BackgroundColor = Color.FromRgba(0, 0, 0, 0.5),
                };
                Global_content_modal gmodal = new Global_content_modal
                {
                    BackgroundColor = Colors.White,
                };
                FlexLayout flModal = (FlexLayout)globalmodal.FindByName("backModal");
                flModal.Children.Add(gmodal);
                VerticalStackLayout vmodal = new VerticalStackLayout
                {
                    Padding = new Thickness(25),
                };
                Grid grid1 = new Grid();
                vmodal.Add(grid1);
                ((Border)gmodal.FindByName("borderModal")).Content = vmodal;
                Button xlbl = new Button
                {
                    Text = "X",
                    TextColor = Colors.Red,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                xlbl.Clicked += (s, dx) =>
                {
                    {
                        globalmodal.CloseModal();
                    }
                };
                grid1.Children.Add(xlbl);
                gps_gmtclase gps = new gps_gmtclase
                {
                    serviciosDorbeno = this
                };
                // The nearby-operator list is fetched before the dialog is shown, and the counter
                // stays at 2 during this wait.
                List<Operadores> operadores = await gps.ListaOperadoresCerca();
                TapGestureRecognizer clickoperador = new TapGestureRecognizer();
                // One recognizer is shared by every row label. The sender is the tapped Label,
                // whose text (the operator's emp_showname) is copied into the operator field.
                clickoperador.Tapped += (o, dy) =>
                {
                    Pentry_operador_id.Text = ((Label)o).Text;
                    globalmodal.CloseModal();
                };
                CollectionView Listado = new CollectionView
                {
                    ItemTemplate = new DataTemplate(() =>
                    {
                        Label label = new Label();
                        label.SetBinding(Label.TextProperty, "emp_showname");
                        label.GestureRecognizers.Add(clickoperador);
                        return label;
                    }),
                    ItemsSource = operadores
                };
                vmodal.Children.Add(Listado);
                await Navigation.PushModalAsync(globalmodal);
                // The counter is reset only after the modal has been pushed, so the next pick
                // again needs two Completed events.
                clickop = 0;
            };
        }
    }
    private void mcostot_Tapped(object sender, TappedEventArgs e)
    {
        if (!portalIA.IsToggled)
        {
            // SaveCostosDorbeno runs while Pentry_id reads -1 and the follow-up button is hidden.
            // The saved id and visibility are put back afterwards, and any exception from the save
            // is swallowed, so the restore always happens.
            var entryId = Pentry_id;
            Pentry_id = -1;
            seguimientobtn.IsVisible = Pentry_id > 0 ? true : false;
            try
            {
                SaveCostosDorbeno();
            }
            catch
            {

            }
            Pentry_id = entryId;
            seguimientobtn.IsVisible = Pentry_id > 0 ? true : false;
        }
        else
        {
            // While automatic capture is on, the cost is not saved and only this message is shown.
            DisplayAlert("GRUAS DORBENO", "PARA ACTUALIZAR EL COSTO DESMARCA LA AUTOCAPTURA", "OK");
        }
    }
}
