/*
 * Builds a CFDI 4.0 invoice XML from the form's selections and the concept rows in `list`, has it
 * stamped, saves the returned XML and PDF, and records the result through CapaDeNegocio. A first
 * database command returns the `fac_id` used as the Folio and as the key for every later command,
 * so it must run before the XML is built. While the concept nodes are built, three running totals
 * are kept; they feed the root's SubTotal and Total and the document-level Impuestos block. The
 * serialized XML goes to the test or production stamping call, chosen by
 * `SettingsClase.GetInstance().Test`. On success, the invoice record is updated with the UUID and
 * both documents, and one entry per concept is stored.
 */
namespace DraveTra.Administracion;

using System.Data;
using System.Text;
using System.Xml;
using CapaDeNegocio;
using DraveTra.Usuarios;
using Microsoft.Maui.Controls;
using SAT_Catalogos;

public partial class Facturacion {
    /// <summary>
    /// Shows the `timbrando` spinner for the whole run. Only exceptions raised inside the try block
    /// around stamping, file saving and the follow-up commands are caught and shown to the user;
    /// failures while creating the record or building the XML propagate to the caller.
    /// </summary>
    private async Task TimbrarFacturas() {
        timbrando.IsVisible = true;
        timbrando.IsRunning = true;

        // Sends "CrearFacCompgmt" with iId "0", "prf" text placeholders, empty byte arrays and
        // zero cost; column `fac_id` of the first returned row becomes the Folio here and the iId
        // of every later command.
        CapaDeNegocio negocios = new();
        negocios.commandText = "CrearFacCompgmt";
        negocios.dataCommand = new Dictionary<string, object>() {
            {"iId", "0" }, {"iClient", ((Cliente)cntfacts.SelectedItem).Id },
            {"Factura", "prf" }, {"FolioFiscal", "prf"},
            {"DocFact", new byte[0] }, {"DocFactPdf", new byte[0]}, {"FactComp", new byte[0] },
            {"Costo", "0.00" }, {"Descripcion", comentario.Text }, {"stFact", "1" },
            {"iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() }
        };
        DataTable dt = negocios.ProcesarSolicitudes();

        // Creacion del documento xml
        XmlDocument doc = new XmlDocument();
        // Each element below is created with the same "cfdi" prefix and namespace URI as this
        // root, so all of them serialize under one prefix.
        XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "cfdi", "Comprobante", "http://www.sat.gob.mx/cfd/4");

        // The attribute is created empty, then its value is set by looking it up under its
        // qualified name "xsi:schemaLocation".
        XmlAttribute attribute = doc.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
        rootNode.Attributes.Append(attribute);
        rootNode.Attributes.GetNamedItem("xsi:schemaLocation").Value = "http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd";

        attribute = doc.CreateAttribute("Version");
        attribute.Value = "4.0";
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Serie");
        attribute.Value = "DORBENO";
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Folio");
        attribute.Value = dt.Rows[0]["fac_id"].ToString();
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Fecha");
        // The date text is parsed with the current culture and rewritten without fractional
        // seconds or offset, as year-month-day, a literal 'T', then hours, minutes and seconds.
        attribute.Value = DateTime.Parse(fechatimbrado.Text).ToString("yyyy-MM-dd'T'HH:mm:ss");
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("FormaPago");
        // Parentheses are stripped from the catalog key, so a key stored as "(03)" is written as
        // "03".
        attribute.Value = ((Catalogos)formapago.SelectedItem).clave.Replace("(", "").Replace(")", "");
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("NoCertificado");
        attribute.Value = "00001000000510170054";
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Moneda");
        attribute.Value = "MXN";
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("TipoDeComprobante");
        attribute.Value = ((Catalogos)tipocomprobante.SelectedItem).clave;
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Exportacion");
        attribute.Value = "01";
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("MetodoPago");
        attribute.Value = ((Catalogos)metodopago.SelectedItem).clave;
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("LugarExpedicion");
        attribute.Value = emisorDF.Text;
        rootNode.Attributes.Append(attribute);
        // CfdiRelacionados is added only when a related UUID was typed; it carries the selected
        // TipoRelacion and exactly one CfdiRelacionado.
        if (!string.IsNullOrEmpty(uuidrelacionfact.Text)) {
            XmlNode Cfdisrelacionados = doc.CreateNode(XmlNodeType.Element, "cfdi", "CfdiRelacionados", "http://www.sat.gob.mx/cfd/4");
            attribute = doc.CreateAttribute("TipoRelacion");
            attribute.Value = ((Catalogos)tiporelacion.SelectedItem).clave;
            Cfdisrelacionados.Attributes.Append(attribute);
            XmlNode Cfdirelacionado = doc.CreateNode(XmlNodeType.Element, "cfdi", "CfdiRelacionado", "http://www.sat.gob.mx/cfd/4");
            attribute = doc.CreateAttribute("UUID");
            attribute.Value = uuidrelacionfact.Text;
            Cfdirelacionado.Attributes.Append(attribute);
            Cfdisrelacionados.AppendChild(Cfdirelacionado);
            rootNode.AppendChild(Cfdisrelacionados);
        }

        XmlNode Emisor = doc.CreateNode(XmlNodeType.Element, "cfdi", "Emisor", "http://www.sat.gob.mx/cfd/4");
        attribute = doc.CreateAttribute("Rfc");
        attribute.Value = emisorRfc.Text;
        Emisor.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Nombre");
        attribute.Value = emisor_nombre_comercial.Text;
        Emisor.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("RegimenFiscal");
        attribute.Value = ((Catalogos)emisorRF.SelectedItem).clave;
        Emisor.Attributes.Append(attribute);
        rootNode.AppendChild(Emisor);

        // The receptor's Nombre attribute is read again later to build the saved file names.
        XmlNode Receptor = doc.CreateNode(XmlNodeType.Element, "cfdi", "Receptor", "http://www.sat.gob.mx/cfd/4");
        attribute = doc.CreateAttribute("Rfc");
        attribute.Value = receptorRfc.Text;
        Receptor.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Nombre");
        attribute.Value = receptor_nombre_comercial.Text;
        Receptor.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("RegimenFiscalReceptor");
        attribute.Value = ((Catalogos)receptorRF.SelectedItem).clave;
        Receptor.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("DomicilioFiscalReceptor");
        attribute.Value = receptorDF.Text;
        Receptor.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("UsoCFDI");
        attribute.Value = ((Catalogos)receptorusocfdi.SelectedItem).clave;
        Receptor.Attributes.Append(attribute);
        rootNode.AppendChild(Receptor);

        XmlNode Conceptos = doc.CreateNode(XmlNodeType.Element, "cfdi", "Conceptos", "http://www.sat.gob.mx/cfd/4");
        // Running totals: subtotal adds line bases, totaltrasladado adds rounded transferred
        // amounts, and totalretenido adds rounded withheld amounts.
        decimal subtotal = decimal.Parse("0.0");
        decimal totaltrasladado = decimal.Parse("0.0");
        decimal totalretenido = decimal.Parse("0.0");
        // The row at index 0 is skipped here and in both storage loops below, so the XML and the
        // stored entries cover the same rows.
        foreach (ConceptosFactura concepto in list) {
            if (list.IndexOf(concepto) == 0)
                continue;

            XmlNode cConcepto = doc.CreateNode(XmlNodeType.Element, "cfdi", "Concepto", "http://www.sat.gob.mx/cfd/4");
            attribute = doc.CreateAttribute("ClaveProdServ");
            // Unidad is a comma-separated value: field 0 is ClaveProdServ, field 1 is ClaveUnidad,
            // and field 2 up to its first '-' is the unit name. For example, "A,B,C - D" gives
            // "A", "B" and "C"; fewer than three fields throws IndexOutOfRangeException.
            attribute.Value = concepto.Unidad.Split(',')[0];
            cConcepto.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("NoIdentificacion");
            attribute.Value = concepto.nIdentificacion;
            cConcepto.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("Cantidad");
            attribute.Value = concepto.Cantidad;
            cConcepto.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("ClaveUnidad");
            attribute.Value = concepto.Unidad.Split(',')[1];
            cConcepto.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("Unidad");
            attribute.Value = concepto.Unidad.Split(',')[2].Split('-')[0].Trim(' ');
            cConcepto.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("Descripcion");
            attribute.Value = concepto.Descripcion;
            cConcepto.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("ValorUnitario");
            attribute.Value = concepto.PrecioUnitario;
            cConcepto.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("Importe");
            attribute.Value = concepto.Importe;
            cConcepto.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("ObjetoImp");
            // Only the first space-separated token is kept, so "02 algo" becomes "02"; this token
            // decides below whether a retention is written.
            attribute.Value = concepto.ObjetoImp.Split(' ')[0].Trim(' ');
            cConcepto.Attributes.Append(attribute);

            // Every concept gets its own Impuestos node with one Traslado whose Base is the
            // concept's Importe text.
            XmlNode Impuestos = doc.CreateNode(XmlNodeType.Element, "cfdi", "Impuestos", "http://www.sat.gob.mx/cfd/4");
            XmlNode Traslados = doc.CreateNode(XmlNodeType.Element, "cfdi", "Traslados", "http://www.sat.gob.mx/cfd/4");
            XmlNode Traslado = doc.CreateNode(XmlNodeType.Element, "cfdi", "Traslado", "http://www.sat.gob.mx/cfd/4");
            attribute = doc.CreateAttribute("Base");
            attribute.Value = concepto.Importe;
            Traslado.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("Impuesto");
            attribute.Value = ((Catalogos)impuestotraslado.SelectedItem).clave;
            Traslado.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("TipoFactor");
            attribute.Value = "Tasa";
            Traslado.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("TasaOCuota");
            // The rate comes from config column `sisiva` and is written with six decimals, so 0.16
            // becomes "0.160000".
            attribute.Value = decimal.Parse(DataAplication.GetInstance().dtConfig.Rows[0]["sisiva"].ToString()).ToString("0.000000");
            Traslado.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("Importe");
            // The amount is computed from the attribute strings just written and rounded to two
            // decimals; with Base 1000.00 and rate 0.160000 it is 160.00.
            attribute.Value = (decimal.Parse(Traslado.Attributes["Base"].Value) * decimal.Parse(Traslado.Attributes["TasaOCuota"].Value)).ToString("0.00");
            Traslado.Attributes.Append(attribute);
            Traslados.AppendChild(Traslado);
            Impuestos.AppendChild(Traslados);
            // The total is summed from the rounded per-line amounts, so the document total equals
            // the sum of the lines exactly.
            subtotal += decimal.Parse(Traslado.Attributes["Base"].Value);
            totaltrasladado += decimal.Parse(Traslado.Attributes["Importe"].Value);

            // A retention is added only for ObjetoImp "02". It uses config column `sisret` as its
            // rate and goes in the same Impuestos node after Traslados.
            if (cConcepto.Attributes["ObjetoImp"].Value == "02") {
                XmlNode Retenciones = doc.CreateNode(XmlNodeType.Element, "cfdi", "Retenciones", "http://www.sat.gob.mx/cfd/4");
                XmlNode Retencion = doc.CreateNode(XmlNodeType.Element, "cfdi", "Retencion", "http://www.sat.gob.mx/cfd/4");
                attribute = doc.CreateAttribute("Base");
                attribute.Value = concepto.Importe;
                Retencion.Attributes.Append(attribute);
                attribute = doc.CreateAttribute("Impuesto");
                attribute.Value = ((Catalogos)impuestotraslado.SelectedItem).clave;
                Retencion.Attributes.Append(attribute);
                attribute = doc.CreateAttribute("TipoFactor");
                attribute.Value = "Tasa";
                Retencion.Attributes.Append(attribute);
                attribute = doc.CreateAttribute("TasaOCuota");
                attribute.Value = decimal.Parse(DataAplication.GetInstance().dtConfig.Rows[0]["sisret"].ToString()).ToString("0.000000");
                Retencion.Attributes.Append(attribute);
                attribute = doc.CreateAttribute("Importe");
                attribute.Value = (decimal.Parse(Retencion.Attributes["Base"].Value) * decimal.Parse(Retencion.Attributes["TasaOCuota"].Value)).ToString("0.00");
                Retencion.Attributes.Append(attribute);
                Retenciones.AppendChild(Retencion);
                Impuestos.AppendChild(Retenciones);

                totalretenido += decimal.Parse(Retencion.Attributes["Importe"].Value);
            }

            cConcepto.AppendChild(Impuestos);
            Conceptos.AppendChild(cConcepto);
        }
        //  Total: Subtotal + IVA - IVA Impuestos retenidos 
        attribute = doc.CreateAttribute("SubTotal");
        // SubTotal and Total are appended after the loop because they need the finished sums. For
        // one "02" concept with Importe 1000.00, `sisiva` 0.16 and `sisret` 0.04, SubTotal is
        // 1000.00 and Total is 1000.00 + 160.00 - 40.00 = 1120.00.
        attribute.Value = subtotal.ToString("0.00");
        rootNode.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Total");
        attribute.Value = (subtotal + totaltrasladado - totalretenido).ToString("0.00");
        rootNode.Attributes.Append(attribute);
        // Conceptos is appended after Emisor and Receptor, and after CfdiRelacionados when
        // present, which fixes the element order in the output.
        rootNode.AppendChild(Conceptos);

        // In the document-level Impuestos, TotalImpuestosRetenidos is written only when something
        // was withheld, while TotalImpuestosTrasladados is always written, even as "0.00".
        XmlNode Impuestos0 = doc.CreateNode(XmlNodeType.Element, "cfdi", "Impuestos", "http://www.sat.gob.mx/cfd/4");
        attribute = doc.CreateAttribute("TotalImpuestosRetenidos");
        attribute.Value = totalretenido.ToString("0.00");
        if (totalretenido > decimal.Zero)
            Impuestos0.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("TotalImpuestosTrasladados");
        attribute.Value = totaltrasladado.ToString("0.00");
        Impuestos0.Attributes.Append(attribute);
        XmlNode Traslados0 = doc.CreateNode(XmlNodeType.Element, "cfdi", "Traslados", "http://www.sat.gob.mx/cfd/4");
        // The summary Traslado uses the subtotal as Base and the sum of line amounts as Importe;
        // it is not recomputed as subtotal times rate, so rounding stays consistent with the
        // lines.
        XmlNode Traslado0 = doc.CreateNode(XmlNodeType.Element, "cfdi", "Traslado", "http://www.sat.gob.mx/cfd/4");
        attribute = doc.CreateAttribute("Base");
        attribute.Value = subtotal.ToString("0.00");
        Traslado0.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Impuesto");
        attribute.Value = ((Catalogos)impuestotraslado.SelectedItem).clave;
        Traslado0.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("TipoFactor");
        attribute.Value = "Tasa";
        Traslado0.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("TasaOCuota");
        attribute.Value = decimal.Parse(DataAplication.GetInstance().dtConfig.Rows[0]["sisiva"].ToString()).ToString("0.000000");
        Traslado0.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Importe");
        attribute.Value = totaltrasladado.ToString("0.00");
        Traslado0.Attributes.Append(attribute);
        Traslados0.AppendChild(Traslado0);
        Impuestos0.AppendChild(Traslados0);
        XmlNode Retenciones0 = doc.CreateNode(XmlNodeType.Element, "cfdi", "Retenciones", "http://www.sat.gob.mx/cfd/4");
        // The summary Retencion has only Impuesto and Importe, and is attached only when
        // totalretenido is above zero.
        XmlNode Retencion0 = doc.CreateNode(XmlNodeType.Element, "cfdi", "Retencion", "http://www.sat.gob.mx/cfd/4");
        attribute = doc.CreateAttribute("Impuesto");
        attribute.Value = ((Catalogos)impuestotraslado.SelectedItem).clave;
        Retencion0.Attributes.Append(attribute);
        attribute = doc.CreateAttribute("Importe");
        attribute.Value = totalretenido.ToString("0.00");
        Retencion0.Attributes.Append(attribute);
        Retenciones0.AppendChild(Retencion0);
        if (totalretenido > decimal.Zero)
            Impuestos0.AppendChild(Retenciones0);

        rootNode.AppendChild(Impuestos0);
        // The root is attached to the document last, after all of its children and attributes are
        // in place.
        doc.AppendChild(rootNode);

        using (var msCfdi = new MemoryStream()) {
            // The whole document is serialized to memory and decoded as UTF-8 to produce the
            // string sent for stamping.
            doc.Save(msCfdi);
            try {
                // Both branches run the same steps; they differ only in the stamping call and its
                // response type.
                if (SettingsClase.GetInstance().Test) {
                    wsTestTimbrado.XmlYPdfResponse result = await this.FacturarTest(Encoding.UTF8.GetString(msCfdi.ToArray()));
                    // Output goes to the "Downloads" folder under the user profile.
                    string dlPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                    XmlDocument docUuid = new XmlDocument();
                    docUuid.LoadXml(result.xml);
                    // The UUID is read by position in the stamped XML: the document's last child,
                    // then that node's last child, then its first child. If that shape differs, a
                    // null reference is raised and reported by the catch below.
                    string UUID = docUuid.LastChild.LastChild.FirstChild.Attributes["UUID"].Value;
                    // The file name joins the UUID, the receptor name, and the Fecha value. In the
                    // name, each invalid file-name character becomes "_" (through split and join)
                    // and spaces become "_", so "A B/C" becomes "A_B_C". In Fecha, '-', 'T' and
                    // ':' become '_'.
                    string saveFile = $"{UUID}_{string.Join("_", Receptor.Attributes["Nombre"].Value.Split(Path.GetInvalidFileNameChars())).Replace(" ", "_")}_{rootNode.Attributes["Fecha"].Value.Replace("-", "_").Replace("T", "_").Replace(":", "_")}";
                    // FileMode.Create replaces any existing file with the same name.
                    using (FileStream file1 = new FileStream(dlPath + Path.DirectorySeparatorChar + saveFile + ".xml", FileMode.Create, System.IO.FileAccess.ReadWrite)) {
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(result.xml);
                        file1.Write(bytes, 0, bytes.Length);
                    }

                    using (FileStream file2 = new FileStream(dlPath + Path.DirectorySeparatorChar + saveFile + ".pdf", FileMode.Create, System.IO.FileAccess.ReadWrite)) {
                        // The PDF arrives as base64 text and is decoded before writing.
                        byte[] streamPdf = Convert.FromBase64String(result.pdf);
                        file2.Write(streamPdf, 0, streamPdf.Length);
                    }

                    // Runs only after both files are written: it sends the same command again with
                    // the real `fac_id`, the "DORBENO" prefix plus folio as the invoice name, the
                    // UUID, the XML and PDF bytes, and the subtotal as cost.
                    negocios.commandText = "CrearFacCompgmt";
                    negocios.dataCommand = new Dictionary<string, object>() {
                            {"iId", dt.Rows[0]["fac_id"].ToString() }, {"iClient", ((Cliente)cntfacts.SelectedItem).Id },
                            {"Factura", "DORBENO" + dt.Rows[0]["fac_id"].ToString() },
                            {"FolioFiscal", UUID}, {"DocFact", Encoding.UTF8.GetBytes(result.xml) },
                            {"DocFactPdf", Convert.FromBase64String(result.pdf)}, {"FactComp", new byte[0] },
                            {"Costo", subtotal.ToString("0.00") }, {"Descripcion", comentario.Text }, {"stFact", "1" },
                            {"iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() }
                        };
                    negocios.ProcesarSolicitudes();

                    foreach (ConceptosFactura concepto in list) {
                        if (list.IndexOf(concepto) == 0)
                            continue;
                        // One "FactsEntries" command per concept links it to the invoice; an empty
                        // or null concept Id is sent as "0", and the unit price text is sent as
                        // the cost.
                        negocios.commandText = "FactsEntries";
                        negocios.dataCommand = new Dictionary<string, object>() {
                                {"iId", dt.Rows[0]["fac_id"].ToString() }, {"iEntryid", string.IsNullOrEmpty(concepto.Id)?"0":concepto.Id },
                                {"Costo", concepto.PrecioUnitario},
                                {"iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() }
                            };
                        negocios.ProcesarSolicitudes();
                    }
                } else {
                    // Production path: the same steps as the test branch, through Facturar.
                    wsTimbrado.XmlYPdfResponse result = await this.Facturar(Encoding.UTF8.GetString(msCfdi.ToArray()));
                    string dlPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                    XmlDocument docUuid = new XmlDocument();
                    docUuid.LoadXml(result.xml);
                    // Same positional UUID lookup as in the test branch.
                    string UUID = docUuid.LastChild.LastChild.FirstChild.Attributes["UUID"].Value;
                    string saveFile = $"{UUID}_{string.Join("_", Receptor.Attributes["Nombre"].Value.Split(Path.GetInvalidFileNameChars())).Replace(" ", "_")}_{rootNode.Attributes["Fecha"].Value.Replace("-", "_").Replace("T", "_").Replace(":", "_")}";
                    using (FileStream file1 = new FileStream(dlPath + Path.DirectorySeparatorChar + saveFile + ".xml", FileMode.Create, System.IO.FileAccess.ReadWrite)) {
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(result.xml);
                        file1.Write(bytes, 0, bytes.Length);
                    }

                    using (FileStream file2 = new FileStream(dlPath + Path.DirectorySeparatorChar + saveFile + ".pdf", FileMode.Create, System.IO.FileAccess.ReadWrite)) {
                        byte[] streamPdf = Convert.FromBase64String(result.pdf);
                        file2.Write(streamPdf, 0, streamPdf.Length);
                    }

                    // Same record update as in the test branch, after both files are saved.
                    negocios.commandText = "CrearFacCompgmt";
                    negocios.dataCommand = new Dictionary<string, object>() {
                            {"iId", dt.Rows[0]["fac_id"].ToString() }, {"iClient", ((Cliente)cntfacts.SelectedItem).Id },
                            {"Factura", "DORBENO" + dt.Rows[0]["fac_id"].ToString() },
                            {"FolioFiscal", UUID}, {"DocFact", Encoding.UTF8.GetBytes(result.xml) },
                            {"DocFactPdf", Convert.FromBase64String(result.pdf)}, {"FactComp", new byte[0] },
                            {"Costo", subtotal.ToString("0.00") }, {"Descripcion", comentario.Text }, {"stFact", "1" },
                            {"iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() }
                        };
                    negocios.ProcesarSolicitudes();

                    foreach (ConceptosFactura concepto in list) {
                        if (list.IndexOf(concepto) == 0)
                            continue;
                        // Same per-concept storage as in the test branch.
                        negocios.commandText = "FactsEntries";
                        negocios.dataCommand = new Dictionary<string, object>() {
                                {"iId", dt.Rows[0]["fac_id"].ToString() }, {"iEntryid", string.IsNullOrEmpty(concepto.Id)?"0":concepto.Id },
                                {"Costo", concepto.PrecioUnitario},
                                {"iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString() }
                            };
                        negocios.ProcesarSolicitudes();
                    }
                }
            } catch (Exception ex) {
                // Any failure inside the try is shown by its message only; the method then
                // continues and hides the spinner.
                await App.Current.MainPage.DisplayAlert("FACTURAS DORBENO", ex.Message, "OK");
            }
        }
        // Reached after success or after a caught error, so the spinner is cleared in both cases.
        timbrando.IsVisible = false;
        timbrando.IsRunning = false;
    }
}
