/*
 * Loads the rows the invoicing screen will stamp and keeps its date entries parsable. With a
 * cancellation reason chosen or a payment receipt type, each picked CFDI XML becomes a
 * ConceptosComplemento row in listc. Otherwise one spreadsheet or HTML report becomes
 * ConceptosFactura rows in list, whose expedientes are looked up in the database to fill Id and
 * capture cost, and unmatched rows are painted red. Both lists get a caption row at index 0 and
 * are shown in facConceptos through a ten-column template that is built only while none is set.
 */
using CalendarView.MAUI;
using CapaDeNegocio;
using DraveTra.Servicios;
using DraveTra.Usuarios;
using HtmlAgilityPack;
using Microsoft.Maui.Controls;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using SkiaSharp;
using System.Data;
using System.Reflection;
using System.Xml;
namespace DraveTra.Administracion;
public partial class Facturacion : ContentView
{
    /// <summary>
    /// Each keystroke starts its own check, which waits 2.2 seconds and then parses the text with
    /// the current culture. On failure the entry blinks, its text is replaced by the current time,
    /// and the calendar (the second child of fechacalendar) follows. Setting Text raises this
    /// handler again, so the new value is checked after another delay.
    /// </summary>
    private async void fechatimbrado_TextChanged(object sender, TextChangedEventArgs e)
    {
        await Task.Delay(2200);
        try
        {
            DateTime.Parse(fechatimbrado.Text);
        }
        catch
        {
            CalendarView.MAUI.CalendarView calendarV = (CalendarView.MAUI.CalendarView)(fechacalendar.Children[1]);
            // Six toggles starting from white end on white, and the assignment after the loop
            // forces white in any case.
            for (int i = 0; i < 6; i++)
            {
                fechatimbrado.BackgroundColor = fechatimbrado.BackgroundColor == Colors.White ? Colors.Red : Colors.White;
                await Task.Delay(10);
            }
            fechatimbrado.BackgroundColor = Colors.White;
            fechatimbrado.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            // Parses the text just written rather than reusing DateTime.Now, so the entry and the
            // calendar hold the same second-precision value.
            calendarV.SelectedDate = DateTime.Parse(fechatimbrado.Text);

        }
    }
    /// <summary>
    /// Same check as fechatimbrado_TextChanged, applied to the payment date and to the calendar
    /// that is the second child of fechapagovl.
    /// </summary>
    private async void fechapago_TextChanged(object sender, TextChangedEventArgs e)
    {
        await Task.Delay(2200);
        try
        {
            DateTime.Parse(fechapago.Text);
        }
        catch
        {
            CalendarView.MAUI.CalendarView calendarV = (CalendarView.MAUI.CalendarView)(fechapagovl.Children[1]);
            for (int i = 0; i < 6; i++)
            {
                fechapago.BackgroundColor = fechapago.BackgroundColor == Colors.White ? Colors.Red : Colors.White;
                await Task.Delay(10);
            }
            fechapago.BackgroundColor = Colors.White;
            fechapago.Text = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
            calendarV.SelectedDate = DateTime.Parse(fechapago.Text);
        }
    }
    private async void ImageButton_Clicked_1(object sender, EventArgs e)
    {
        dataemirec.IsVisible = false;
        tipofact.IsVisible = true;
        // The 800 ms wait lets layout size the panels. The next height then reduces to the
        // enclosing Border's height minus 120, because the tipofact terms cancel. A 700-unit
        // Border gives a 580-unit scroll view, which must be child 1 of tipofact.
        await Task.Delay(800);
        ((ScrollView)tipofact.Children[1]).HeightRequest = tipofact.Height - (tipofact.Height - ((Border)tipofact.Parent.Parent).Height) - 120;
    }

    private async void ImageButton_Clicked_2(object sender, EventArgs e)
    {
        conceptosgrd.IsVisible = true;
        tipofact.IsVisible = false;
        // After the same wait, the next line sizes the scroll view inside conceptosgrd's first
        // VerticalStackLayout to the enclosing Border's height minus 180; for example, 700 gives
        // 520.
        await Task.Delay(800);
        ((ScrollView)((VerticalStackLayout)conceptosgrd.Children[0]).Children[1]).HeightRequest = conceptosgrd.Height - (conceptosgrd.Height - ((Border)conceptosgrd.Parent.Parent).Height) - 180;
    }

    private async void cargararchivo_Clicked(object sender, EventArgs e)
    {
        indicadorFile.IsVisible = true;
        indicadorFile.IsRunning = true;
        ajustarTabla = true;
        // Short-circuiting leaves tipocomprobante unread when a cancellation reason is selected.
        // Otherwise tipocomprobante must have a selection, and its fdescripcion picks between the
        // multi-XML branch and the single-report branch.
        if (motivocancelacion.SelectedItem != null || ((SAT_Catalogos.Catalogos)tipocomprobante.SelectedItem).fdescripcion == "P - PAGO")
        {
            // A null result leaves listc and the grid unchanged; otherwise listc is rebuilt from
            // only the files picked now.
            var path = await FilePicker.PickMultipleAsync();
            if (path != null)
            {
                listc = new List<ConceptosComplemento>();
                foreach (var item in path)
                {
                    using (var x = System.IO.File.OpenRead(item.FullPath))
                    {

                        XmlDocument xd = new XmlDocument();
                        xd.Load(x);
                        ConceptosComplemento comp = new ConceptosComplemento();
                        // Reads by position: the root Comprobante must be the document's last
                        // node, its last child the Complemento, and that element's first child the
                        // stamp carrying UUID. A missing Serie, Folio, Moneda or Total attribute
                        // throws when .Value is read.
                        comp.UUID = xd.LastChild.LastChild.FirstChild.Attributes["UUID"].Value;
                        comp.Serie = xd.LastChild.Attributes["Serie"].Value;
                        comp.Folio = xd.LastChild.Attributes["Folio"].Value;
                        comp.MonedaDR = xd.LastChild.Attributes["Moneda"].Value;
                        // Each invoice is treated as settled in one instalment at parity. A Total
                        // of 1160.00 gives ImpSaldoAnt 1160.00, ImpPagado 1160.00 and
                        // ImpSaldoInsoluto 0.00.
                        comp.EquivalenciaDR = "1";
                        comp.NumParcialidad = "1";
                        comp.ImpSaldoAnt = xd.LastChild.Attributes["Total"].Value;
                        comp.ImpPagado = xd.LastChild.Attributes["Total"].Value;
                        comp.ImpSaldoInsoluto = "0.00";
                        comp.ObjetoImpDR = ((SAT_Catalogos.Catalogos)objetoimpuesto.SelectedItem).clave;
                        // Only direct children of the root are scanned, so the invoice-level
                        // cfdi:Impuestos is read and the per-concept taxes under Conceptos are
                        // not.
                        foreach (XmlNode nodo in xd.LastChild.ChildNodes)
                        {
                            if (nodo.Name == "cfdi:Impuestos")
                            {
                                if (nodo.Attributes.GetNamedItem("TotalImpuestosRetenidos") != null)
                                {
                                    comp.ImporteDRRet = nodo.Attributes.GetNamedItem("TotalImpuestosRetenidos").Value;
                                    // The amount comes from the invoice, but the rate comes from
                                    // column sisret of the first dtConfig row, written with six
                                    // decimals, so 0.5 becomes 0.500000.
                                    comp.TasaOCuotaDRRet = decimal.Parse(DataAplication.GetInstance().dtConfig.Rows[0]["sisret"].ToString()).ToString("0.000000");
                                    // Retenciones and Traslados may come in either order; when the
                                    // first child is not Retenciones, the second is assumed to be.
                                    // Only the first tax inside the group supplies the Impuesto
                                    // code.
                                    if (nodo.ChildNodes[0].Name == "cfdi:Retenciones")
                                    {
                                        comp.ImpuestoDRRet = nodo.ChildNodes[0].ChildNodes[0].Attributes["Impuesto"].Value;
                                    }
                                    else
                                    {
                                        comp.ImpuestoDRRet = nodo.ChildNodes[1].ChildNodes[0].Attributes["Impuesto"].Value;
                                    }
                                }
                                // Mirrors the retention block for transferred tax, with the rate
                                // taken from sisiva; Traslados is read as the second child when
                                // Retenciones comes first.
                                if (nodo.Attributes.GetNamedItem("TotalImpuestosTrasladados") != null)
                                {
                                    comp.ImporteDRIva = nodo.Attributes.GetNamedItem("TotalImpuestosTrasladados").Value;
                                    comp.TasaOCuotaDRIva = decimal.Parse(DataAplication.GetInstance().dtConfig.Rows[0]["sisiva"].ToString()).ToString("0.000000");
                                    if (nodo.ChildNodes[0].Name == "cfdi:Retenciones")
                                    {
                                        comp.ImpuestoDRIva = nodo.ChildNodes[1].ChildNodes[0].Attributes["Impuesto"].Value;
                                    }
                                    else
                                    {
                                        comp.ImpuestoDRIva = nodo.ChildNodes[0].ChildNodes[0].Attributes["Impuesto"].Value;
                                    }
                                }
                            }
                        }
                        listc.Add(comp);
                    }

                }
                // Caption row for the grid header; its tax fields stay null because no column
                // shows them.
                ConceptosComplemento titulos = new ConceptosComplemento()
                {
                    UUID = "UUID",
                    Serie = "SERIE",
                    Folio = "FOLIO",
                    MonedaDR = "MONEDA",
                    EquivalenciaDR = "EQUIVALENCIA",
                    NumParcialidad = "PARCIALIDAD",
                    ImpSaldoAnt = "SALDO ANTERIOR",
                    ImpPagado = "PAGO",
                    ImpSaldoInsoluto = "SALDO PENDIENTE",
                    ObjetoImpDR = "OBJ. IMP",
                };
                listc.Insert(0, titulos);
                facConceptos.ItemsSource = listc;
                // The template and the Tapped subscription are created only while no template
                // exists, so the handler is attached once, and a template built earlier by the
                // other branch stays in use.
                if (facConceptos.ItemTemplate == null)
                {
                    ConceptosEvent.Tapped += ConceptosEvent_Tapped;
                    facConceptos.ItemTemplate = new DataTemplate(() =>
                    {
                        HorizontalStackLayout filahsl = new HorizontalStackLayout();
                        // Column i binds one property, from UUID at 0 to ObjetoImpDR at 9; ERROR
                        // is only the text a label shows before its binding applies.
                        for (int i = 0; i < 10; i++)
                        {
                            Border b = new Border()
                            {
                                StrokeThickness = 0.5,
                            };
                            Label info = new Label() { Text = "ERROR", BackgroundColor = Colors.White, Padding = new Thickness(10, 5, 10, 5) };
                            if (i == 0)
                                info.SetBinding(Label.TextProperty, "UUID");
                            if (i == 1)
                                info.SetBinding(Label.TextProperty, "Serie");
                            if (i == 2)
                                info.SetBinding(Label.TextProperty, "Folio");
                            if (i == 3)
                                info.SetBinding(Label.TextProperty, "MonedaDR");
                            if (i == 4)
                                info.SetBinding(Label.TextProperty, "EquivalenciaDR");
                            if (i == 5)
                                info.SetBinding(Label.TextProperty, "NumParcialidad");
                            if (i == 6)
                                info.SetBinding(Label.TextProperty, "ImpSaldoAnt");
                            if (i == 7)
                                info.SetBinding(Label.TextProperty, "ImpPagado");
                            if (i == 8)
                                info.SetBinding(Label.TextProperty, "ImpSaldoInsoluto");
                            if (i == 9)
                                info.SetBinding(Label.TextProperty, "ObjetoImpDR");
                            // The colour bindings apply to every cell, so the caption row and rows
                            // marked red are coloured across their full width.
                            info.SetBinding(Label.BackgroundColorProperty, "BgColor");
                            info.SetBinding(Label.TextColorProperty, "TxColor");
                            // One shared recognizer instance serves every label of every row, so
                            // ConceptosEvent_Tapped receives taps from all cells.
                            info.GestureRecognizers.Add(ConceptosEvent);
                            b.Content = info;
                            filahsl.Children.Add(b);
                        }
                        // Every row layout the template creates is added to filasFact, and its
                        // BindingContextChanged is handled when the row receives a data item.
                        filasFact.Add(filahsl);
                        filahsl.BindingContextChanged += filahsl_BindingContextChanged;
                        return filahsl;
                    });
                }
            }
        }
        else
        {
            var path = await FilePicker.PickAsync();
            if (path != null)
            {
                FileInfo archivo = new FileInfo(path.FullPath);
                // The extension comparison is case-sensitive; a file that is neither .xlsx nor
                // .html leaves list as it was.
                if (archivo.Extension == ".xlsx")
                {
                    // Creates the spreadsheet application's COM automation object by ProgID and
                    // drives it through late-bound InvokeMember calls, reading the active sheet of
                    // the opened workbook.
                    object? Excel = Interaction.CreateObject("excel.application");
                    list = new List<ConceptosFactura>();
                    try
                    {
                        object workbooks = Excel.GetType()?.InvokeMember("workbooks", BindingFlags.GetProperty, null, Excel, null);
                        Object workbook = workbooks.GetType()?.InvokeMember("open", BindingFlags.InvokeMethod, null, workbooks, new Object[] { path.FullPath });
                        Object worksheet = workbook.GetType()?.InvokeMember("activesheet", BindingFlags.GetProperty, null, workbook, null);
                        // Reads rows 1 to 499 and stops at the first row whose column 1 is empty.
                        // Column 1 holds the expediente, column 2 the price, column 3 a fallback
                        // price and column 4 the description.
                        for (int i = 1; i < 500; i++)
                        {
                            object cells = worksheet.GetType()?.InvokeMember("cells", BindingFlags.GetProperty, null, worksheet, new object[] { i, 1 });
                            object cell = cells.GetType()?.InvokeMember("value", BindingFlags.GetProperty, null, cells, null);
                            object cells2 = worksheet.GetType()?.InvokeMember("cells", BindingFlags.GetProperty, null, worksheet, new object[] { i, 2 });
                            object cell2 = cells2.GetType()?.InvokeMember("value", BindingFlags.GetProperty, null, cells2, null);
                            object cells3 = worksheet.GetType()?.InvokeMember("cells", BindingFlags.GetProperty, null, worksheet, new object[] { i, 3 });
                            object cell3 = cells3.GetType()?.InvokeMember("value", BindingFlags.GetProperty, null, cells3, null);
                            object cells4 = worksheet.GetType()?.InvokeMember("cells", BindingFlags.GetProperty, null, worksheet, new object[] { i, 4 });
                            object cell4 = cells4.GetType()?.InvokeMember("value", BindingFlags.GetProperty, null, cells4, null);
                            if (cell == null)
                                break;
                            ConceptosFactura cp = new ConceptosFactura();
                            cp.Expediente = cell.ToString();
                            // When column 2 is empty, the price comes from column 3 (or is 0) and
                            // Importe keeps 0.00. Otherwise Importe is Cantidad times the price in
                            // format #.00, so 1500 gives 1500.00 and 0.5 gives .50.
                            if (cell2 == null)
                            {
                                if (cell3 != null)
                                    cp.PrecioUnitario = cell3.ToString();
                                else
                                    cp.PrecioUnitario = "0";
                            }
                            else
                            {
                                cp.PrecioUnitario = cell2.ToString();
                                cp.Importe = (double.Parse(cp.Cantidad) * double.Parse(cell2.ToString())).ToString("#.00");
                            }
                            if (cell4 == null)
                            {
                                cp.Descripcion = "";
                            }
                            else
                            {
                                cp.Descripcion = cell4.ToString();
                            }
                            list.Add(cp);
                        }
                        // Any exception ends the reading; rows already added stay in list, and
                        // QUIT runs after the catch to close the spreadsheet application.
                        workbook.GetType()?.InvokeMember("close", BindingFlags.InvokeMethod, null, workbooks, null);
                    }
                    catch
                    {

                    }
                    Excel.GetType()?.InvokeMember("QUIT", BindingFlags.InvokeMethod, null, Excel, null);
                }
                else if (archivo.Extension == ".html")
                {
                    list = new List<ConceptosFactura>();
                    HtmlDocument html = new HtmlDocument();
                    html.Load(path.FullPath);
                    // Every td whose markup contains tddata adds its inner text as one line.
                    // SelectNodes returns null when nothing matches, hence the empty fallback.
                    HtmlNodeCollection celdasHtml = html.DocumentNode.SelectNodes("//td");
                    string lineas = "";
                    foreach (HtmlNode item in celdasHtml ?? Enumerable.Empty<HtmlNode>())
                    {
                        if (item.OuterHtml.Contains("tddata"))
                        {
                            lineas += item.InnerText + "\n";
                        }
                    }
                    for (int i = 0; i + 4 < lineas.Split('\n').Length; i++)
                    {
                        if (i == 0)
                        {
                            ConceptosFactura cp = new ConceptosFactura();
                            cp.Expediente = lineas.Split('\n')[i];
                            // Dollar signs and thousands separators are removed before parsing, so
                            // $1,234.50 becomes 1234.50 with Importe 1234.50.
                            cp.PrecioUnitario = lineas.Split('\n')[i + 4].Replace("$", "").Replace(",", "");
                            cp.Importe = (double.Parse(cp.Cantidad) * double.Parse(cp.PrecioUnitario)).ToString("#.00");
                            list.Add(cp);
                        }
                        else
                        {
                            try
                            {
                                ConceptosFactura cp = new ConceptosFactura();
                                cp.Expediente = lineas.Split('\n')[i].Replace("\n", "").Replace(" ", "");
                                cp.PrecioUnitario = lineas.Split('\n')[i + 4].Replace("$", "").Replace(",", "");
                                cp.Importe = (double.Parse(cp.Cantidad) * double.Parse(cp.PrecioUnitario)).ToString("#.00");
                                // The result is unused; the call throws when the preceding line is
                                // not a date, which skips this position.
                                DateTime.Parse(lineas.Split('\n')[i - 1]);
                                list.Add(cp);
                            }
                            catch { }
                        }
                    }
                }
                // The caption is inserted before the lookup, so its EXPEDIENTE text is sent along
                // with the real values.
                if (list.Count > 0)
                {
                    ConceptosFactura titulos = new ConceptosFactura()
                    {
                        Cantidad = "CANTIDAD",
                        Descripcion = "DESCRIPCION",
                        Expediente = "EXPEDIENTE",
                        Id = "#",
                        Importe = "IMPORTE",
                        nIdentificacion = "NO. IDENTIFICACION",
                        ObjetoImp = "OBJ IMPORTE",
                        PrecioUnitario = "PRECIO UNITARIO",
                        PrecioUnitario1 = "COSTO CAPT.",
                        Unidad = "UNIDAD",
                    };
                    list.Insert(0, titulos);
                    // Turns the JSON array into one pipe-separated parameter, with hyphens also
                    // becoming separators: ["EXPEDIENTE","AB-12"] becomes EXPEDIENTE|AB|12.
                    string expedientes = JsonConvert.SerializeObject(list.Select(items => items.Expediente));
                    expedientes = expedientes.Replace("\",\"", "|").Replace("[", "").Replace("]", "").Replace("-", "|").Replace("\"", "");
                    CapaDeNegocio.CapaDeNegocio cpn = new CapaDeNegocio.CapaDeNegocio();
                    cpn.commandText = "ExpedientesFacturar";
                    cpn.dataCommand = new Dictionary<string, object>();
                    cpn.dataCommand.Add("AllExp", expedientes);
                    DataTable dt = cpn.ProcesarSolicitudes();
                    foreach (var item in list)
                    {
                        // Index 0 is the caption row, painted dark grey with white text; every
                        // other row is searched for in the result.
                        if (list.IndexOf(item) > 0)
                        {
                            bool encontrado = false;
                            foreach (DataRow dtr in dt.Rows)
                            {
                                // Database values lose newlines, spaces, carriage returns and
                                // tabs, and backslashes become hyphens, so AB\12 matches AB-12.
                                // The comparison is exact and case-sensitive; when several rows
                                // match, the last one's id and cost remain.
                                if (item.Expediente == dtr["entry_expediente"].ToString().Replace("\n", "").Replace(" ", "").Replace("\r", "").Replace("\t", "").Replace("\\", "-"))
                                {
                                    item.Id = dtr["entry_id"].ToString();
                                    item.PrecioUnitario1 = dtr["entry_costo"].ToString();
                                    encontrado = true;
                                }
                            }
                            if(!encontrado)
                                item.BgColor = Colors.Red;
                        }
                        else
                        {
                            item.BgColor = Color.FromRgb(70, 70, 70);
                            item.TxColor = Colors.White;
                        }
                    }
                    // The grid switches to list only when some rows were parsed; otherwise it
                    // keeps its previous source.
                    facConceptos.ItemsSource = list;
                }
                // Builds the invoice-line template on the same pattern. Its TwoWay bindings on Id,
                // Cantidad, Unidad, nIdentificacion and ObjetoImp let text set on those labels
                // write back to the row.
                if (facConceptos.ItemTemplate == null)
                {
                    ConceptosEvent.Tapped += ConceptosEvent_Tapped;
                    facConceptos.ItemTemplate = new DataTemplate(() =>
                    {
                        HorizontalStackLayout filahsl = new HorizontalStackLayout();
                        for (int i = 0; i < 10; i++)
                        {
                            Border b = new Border()
                            {
                                StrokeThickness = 0.5,
                            };
                            Label info = new Label() { Text = "ERROR", BackgroundColor = Colors.White, Padding = new Thickness(10, 5, 10, 5) };
                            if (i == 0)
                            {
                                info.SetBinding(Label.TextProperty, "Id", BindingMode.TwoWay);
                            }
                            if (i == 1)
                                info.SetBinding(Label.TextProperty, "Expediente");
                            if (i == 2)
                                info.SetBinding(Label.TextProperty, "Cantidad", BindingMode.TwoWay);
                            if (i == 3)
                                info.SetBinding(Label.TextProperty, "Unidad", BindingMode.TwoWay);
                            if (i == 4)
                                info.SetBinding(Label.TextProperty, "nIdentificacion", BindingMode.TwoWay);
                            if (i == 5)
                                info.SetBinding(Label.TextProperty, "Descripcion");
                            if (i == 6)
                                info.SetBinding(Label.TextProperty, "PrecioUnitario");
                            if (i == 7)
                                info.SetBinding(Label.TextProperty, "PrecioUnitario1");
                            if (i == 8)
                                info.SetBinding(Label.TextProperty, "ObjetoImp", BindingMode.TwoWay);
                            if (i == 9)
                                info.SetBinding(Label.TextProperty, "Importe");
                            info.SetBinding(Label.BackgroundColorProperty, "BgColor");
                            info.SetBinding(Label.TextColorProperty, "TxColor");
                            info.GestureRecognizers.Add(ConceptosEvent);
                            b.Content = info;
                            filahsl.Children.Add(b);
                        }
                        filasFact.Add(filahsl);
                        filahsl.BindingContextChanged += filahsl_BindingContextChanged;
                        return filahsl;
                    });
                }
            }
        }
        indicadorFile.IsVisible = false;
        indicadorFile.IsRunning = false;
    }
}
