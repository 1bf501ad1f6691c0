/*
 * Edits the cells of concept rows in the invoice grid, choosing the action by which column was
 * tapped. Column 0 takes an expediente ID only once, column 2 takes a quantity, column 3 takes a
 * product key from a catalog picker in a modal (and also fills column 4), and column 8 takes a
 * tax-object value from another catalog. Each row is a HorizontalStackLayout of Borders, and each
 * Border holds a Label. A binding-context handler evens out column widths across the rows in
 * filasFact. The next-step button leaves the concepts grid for the stamping grid, unless a payment
 * voucher still lacks a complement.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DraveTra.Administracion;

public partial class Facturacion : ContentView
{
    /// <summary>
    /// The sender must be the Label inside a cell Border, and that Border must sit directly in the
    /// row. The Border's index among the row's children gives the column. Any other layout makes
    /// these casts throw.
    /// </summary>
    private async void ConceptosEvent_Tapped(object sender, TappedEventArgs e)
    {
        HorizontalStackLayout hParent = (HorizontalStackLayout)((Label)sender).Parent.Parent;

        // Traer las columnas en el renglon padre
        // Evaluar en qué posición se encuentra
        int position = hParent.Children.IndexOf((Border)((Label)sender).Parent);

        // Columns other than 0, 2, 3 and 8 do nothing when tapped.
        switch (position)
        {
            case 0:
                // Empty or non-numeric text leaves idActual at 0, which counts as "no ID yet". Any
                // other value, including a negative one, blocks editing.
                int idActual = 0;
                try
                {
                    idActual = int.Parse(((Label)sender).Text);
                }
                catch
                {

                }

                if (idActual == 0)
                {
                    // If the prompt is cancelled it returns null, which passes the != "" test.
                    // int.Parse(null) then throws, the catch swallows it, id stays 0, and nothing
                    // changes.
                    string select = await App.Current.MainPage.DisplayPromptAsync("ID DEL EXPEDIENTE A FACTURAR",
                    "INGRESA EL ID DEL EXPEDIENTE",
                    "ACEPTAR",
                    "CANCELAR",
                    null,
                    maxLength: -1
                    );

                    if (select != "")
                    {
                        int id = 0;

                        try
                        {
                            id = int.Parse(select);
                        }
                        catch { }

                        // Only positive integers are accepted. For example, "12" writes 12 and
                        // repaints the whole row white, while "abc", "0" or "-3" leave the cell as
                        // it was.
                        if (id > 0)
                        {
                            ((Label)sender).Text = id.ToString();

                            // Pintar el renglon en blanco
                            foreach (Border row in hParent.Children)
                            {
                                ((Label)row.Content).BackgroundColor = Colors.White;
                            }
                        }
                    }
                }
                else
                {
                    // Once a cell has a non-zero ID it cannot be replaced from here.
                    await App.Current.MainPage.DisplayAlert("ID DEL EXPEDIENTE A FACTURAR",
                    "NO SE PUEDE MODIFICAR EL ID DE UN EXPEDIENTE",
                    "ACEPTAR");
                }

                break;
            case 2:
                // A quantity can be edited any number of times. It follows the same parsing as the
                // ID: "5" is stored, while "0", "2.5" or a cancelled prompt leave the cell
                // unchanged.
                string select2 = await App.Current.MainPage.DisplayPromptAsync("CANTIDAD DE PRODUCTO",
                    "CANTIDAD",
                    "ACEPTAR",
                    "CANCELAR",
                    null,
                    maxLength: -1
                    );

                if (select2 != "")
                {
                    int cant = 0;

                    try
                    {
                        cant = int.Parse(select2);
                    }
                    catch { }

                    if (cant > 0)
                    {
                        ((Label)sender).Text = cant.ToString();

                        // Pintar el renglon en blanco
                        foreach (Border row in hParent.Children)
                        {
                            ((Label)row.Content).BackgroundColor = Colors.White;
                        }
                    }
                }

                break;

            case 3:
                // The modal is built in layers. A Global_modal with a translucent black backdrop
                // (alpha 148 of 255) holds a Global_content_modal. The content goes into that
                // modal's "borderModal" Border, and the content modal is added to the "backModal"
                // FlexLayout before the modal is pushed.
                Global_modal modalCU = new Global_modal();
                modalCU.BackgroundColor = Color.FromRgba(0, 0, 0, 148);

                // Info modal
                Global_content_modal cmodalCU = new Global_content_modal();

                cmodalCU.viewInvoke = this;
                cmodalCU.modal = modalCU;

                Border bodyModalCU = (Border)cmodalCU.FindByName("borderModal");

                VerticalStackLayout contentModalCU = new VerticalStackLayout()
                {
                    BackgroundColor = Colors.White,
                    Spacing = 10,
                    Padding = 20
                };

                // Clave de producto
                HorizontalStackLayout claveProductoCU = new HorizontalStackLayout();

                Label tituloCU = new Label()
                {
                    Text = "CLAVE DE PRODUCTO:"
                };

                Picker pickCU = new Picker()
                {
                    Margin = new Thickness(10, 0, 0, 0),
                };

                Label unidadcu = new Label()
                {
                    Text = ""
                };

                Label noidentcu = new Label()
                {
                    Text = ""
                };

                // Each catalog entry is a comma-separated string. Its last field is shown in the
                // picker, the whole string is kept for the cell, and field index 1 is the unit.
                // noIdent is the integer before the first '-' of the last field, with surrounding
                // spaces trimmed. For example, "a,pz,0123 - Item" gives claveProd "0123 - Item",
                // unidad "pz" and noIdent "123", so leading zeros are lost. An entry whose last
                // field does not start with an integer makes int.Parse throw and ends the handler.
                List<Dictionary<string, string>> listCU = new List<Dictionary<string, string>>();
                foreach (string item in SAT_Catalogos.ClavePtoducto.clavesProducto)
                {
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("claveProd", item.Split(',')[item.Split(',').Length - 1]);
                    data.Add("claveProd1", item);
                    data.Add("unidad", item.Split(',')[1]);
                    data.Add("noIdent", int.Parse(item.Split(',')[item.Split(',').Length - 1].Split('-')[0].Trim(' ')).ToString());

                    listCU.Add(data);
                }

                // Mostrar simples
                pickCU.ItemDisplayBinding = new Binding("[claveProd]");
                pickCU.ItemsSource = listCU;

                // Only refreshes the unit and identification preview labels inside the modal; the
                // row is not touched until the modal closes.
                pickCU.SelectedIndexChanged += (s, e) =>
                {
                    if (pickCU.SelectedItem != null)
                    {
                        unidadcu.Text = "UNIDAD: " + ((Dictionary<string, string>)pickCU.SelectedItem)["unidad"];
                        noidentcu.Text = "NO. IDENTIFICACION: " + ((Dictionary<string, string>)pickCU.SelectedItem)["noIdent"];
                    }
                };

                claveProductoCU.Children.Add(tituloCU);
                claveProductoCU.Children.Add(pickCU);

                Grid cancelar2 = new Grid();

                Label xclose2 = new Label()
                {
                    Text = "X",
                    TextColor = Colors.Red,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End
                };

                TapGestureRecognizer tapClose2 = new TapGestureRecognizer();

                // The red X is the only way to close this modal, and closing is also what commits
                // the choice. With a selection, the tapped cell gets the full catalog string and
                // column 4 gets noIdent. With no selection, the cell keeps its value.
                tapClose2.Tapped += (s, e) =>
                {
                    modalCU.CloseModal();

                    if (pickCU.SelectedItem != null)
                    {
                        ((Label)sender).Text = ((Dictionary<string, string>)pickCU.SelectedItem)["claveProd1"];

                        // Establecer el no. DE IDENTIFICACION
                        ((Label)((Border)hParent.Children[4]).Content).Text = ((Dictionary<string, string>)pickCU.SelectedItem)["noIdent"];
                    }
                };

                xclose2.GestureRecognizers.Add(tapClose2);
                cancelar2.Add(xclose2);

                contentModalCU.Children.Add(cancelar2);
                contentModalCU.Children.Add(claveProductoCU);
                contentModalCU.Children.Add(unidadcu);
                contentModalCU.Children.Add(noidentcu);

                bodyModalCU.Content = contentModalCU;

                ((FlexLayout)modalCU.FindByName("backModal")).Children.Add(cmodalCU);
                await Navigation.PushModalAsync(modalCU);

                break;

            case 8:
                // Follows the same modal pattern as column 3, but catalog entries are used whole,
                // with no splitting.
                Global_modal modal = new Global_modal();
                modal.BackgroundColor = Color.FromRgba(0, 0, 0, 148);

                // Info modal
                Global_content_modal cmodal = new Global_content_modal();

                cmodal.viewInvoke = this;
                cmodal.modal = modal;

                Border bodyModal = (Border)cmodal.FindByName("borderModal");

                VerticalStackLayout contentModal = new VerticalStackLayout()
                {
                    BackgroundColor = Colors.White,
                    Spacing = 10,
                    Padding = 20
                };

                // Objeto impuesto
                HorizontalStackLayout objeto_impuesto = new HorizontalStackLayout();

                Label titulo = new Label()
                {
                    Text = "OBJETO DE IMPUESTO:"
                };

                Picker pickOI = new Picker()
                {
                    Margin = new Thickness(10, 0, 0, 0),
                };

                List<Dictionary<string, string>> listOI = new List<Dictionary<string, string>>();
                foreach (string item in SAT_Catalogos.ObjetoImpuesto.objetoImpuesto)
                {
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("objetoImp", item);

                    listOI.Add(data);
                }

                // Mostrar simples
                pickOI.ItemDisplayBinding = new Binding("[objetoImp]");
                pickOI.ItemsSource = listOI;

                objeto_impuesto.Children.Add(titulo);
                objeto_impuesto.Children.Add(pickOI);

                Grid cancelar = new Grid();

                Label xclose = new Label()
                {
                    Text = "X",
                    TextColor = Colors.Red,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End
                };

                TapGestureRecognizer tapClose = new TapGestureRecognizer();

                // Closing commits the chosen tax object to the tapped cell. If nothing was chosen,
                // the cell is left unchanged.
                tapClose.Tapped += (s, e) =>
                {
                    modal.CloseModal();

                    if (pickOI.SelectedItem != null)
                    {
                        ((Label)sender).Text = ((Dictionary<string, string>)pickOI.SelectedItem)["objetoImp"];
                    }
                };

                xclose.GestureRecognizers.Add(tapClose);
                cancelar.Add(xclose);

                contentModal.Children.Add(cancelar);
                contentModal.Children.Add(objeto_impuesto);

                bodyModal.Content = contentModal;

                ((FlexLayout)modal.FindByName("backModal")).Children.Add(cmodal);
                await Navigation.PushModalAsync(modal);

                break;

            case 1:
                break;
        }
    }

    /// <summary>
    /// The 800 ms wait lets the rows finish layout, because Width stays -1 until a view has been
    /// measured. Then, for each column index of the first row, the widest cell across all rows
    /// becomes the WidthRequest of every cell in that column. For example, widths 80, 120 and 95
    /// all become 120. Column 3 is always fixed at 130. filasFact must not be empty, and every row
    /// needs at least as many cells as the first row, or the indexing throws.
    /// </summary>
    private async void filahsl_BindingContextChanged(object sender, EventArgs e)
    {
        await Task.Delay(800);

        HorizontalStackLayout fila1 = filasFact[0]; // renglon 1
        // Buscar el ANCHO MAXIMO de cada celda

        int i = 0;
        foreach (Border row in fila1.Children)
        {
            // Comprobar con todas las filas
            double maxWidthCell = 0;
            foreach (HorizontalStackLayout hsl in filasFact)
            {
                if (((Border)hsl.Children[i]).Width > maxWidthCell)
                {
                    maxWidthCell = ((Border)hsl.Children[i]).Width;
                }
            }

            // Establecer el ancho asignado en las celdas con el mismo indice
            foreach (HorizontalStackLayout hsl in filasFact)
            {
                if (i == 3)
                {
                    ((Border)hsl.Children[i]).WidthRequest = 130;
                }
                else
                {
                    ((Border)hsl.Children[i]).WidthRequest = maxWidthCell;
                }
            }

            i++;
        }
    }

    
    private async void ImageButton_Clicked_3(object sender, EventArgs e)
    {
        // A loaded complement skips the voucher-type check entirely and goes straight to the
        // stamping grid.
        if (factComplemento.Length != 0)
        {
            conceptosgrd.IsVisible = false;
            facturargrd.IsVisible = true;

            return;
        }

        // Needs a voucher type to be selected. Without one, the cast yields null and reading
        // fdescripcion throws.
        if (((SAT_Catalogos.Catalogos)tipocomprobante.SelectedItem).fdescripcion == "P - PAGO")
        {
            await App.Current.MainPage.DisplayAlert("FACTURAS DORBENO",
                "PARA TIMBRAR UN COMPLEMENTO ES NECESARIO AGREGAR UN COMPROBANTE",
                "OK"
            );

            // Six toggles 255 ms apart, starting from opacity 1, give 0.3, 1, 0.3, 1, 0.3, 1. That
            // makes three blinks over about 1.5 s, drawing the eye to the complement button.
            for (int i = 0; i < 6; i++)
            {
                if (cargarcomplemento.Opacity == 0.3)
                {
                    cargarcomplemento.Opacity = 1;
                }
                else
                {
                    cargarcomplemento.Opacity = 0.3;
                }
                await Task.Delay(255);
            }

            cargarcomplemento.Opacity = 1;
        }
        else
        {
            conceptosgrd.IsVisible = false;
            facturargrd.IsVisible = true;
        }
    }
}
