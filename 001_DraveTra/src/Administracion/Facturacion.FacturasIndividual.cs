/*
 * Builds, stamps and records one invoice for each line item in list except the one at position
 * zero, and each invoice holds exactly that one item. For every item it first runs CrearFacCompgmt
 * to get a fac_id, then assembles a CFDI 4.0 Comprobante with XmlDocument from the selected
 * pickers, text fields and configuration rates. It sends the serialized XML to the test or the
 * production stamping service, chosen by SettingsClase. It saves the returned XML and PDF to the
 * user's Downloads folder, then writes them back through CrearFacCompgmt and links the item
 * through FactsEntries. A failure during stamping shows an alert and the loop moves on to the next
 * item.
 */
using CapaDeNegocio;
using DraveTra.Usuarios;
using HtmlAgilityPack;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using static DraveTra.Administracion.Facturacion;

namespace DraveTra.Administracion;

public partial class Facturacion : ContentView
{
      /// <summary>
      /// Takes no parameters and reads all its input from page state: list, cntfacts, comentario,
      /// fechatimbrado, the emitter and receiver fields, and the catalog pickers. Every picker cast
      /// below needs a selected item, or the cast throws before the try block is reached.
      /// </summary>
      private async Task TimbrarFacturasIndividual()
      {
            // The busy indicator is switched on once for the whole batch and switched off only
            // after the loop finishes. An exception thrown while the XML is being built is outside
            // the try, so it leaves the method without reaching the lines that hide the indicator.
            timbrando.IsVisible = true;
            timbrando.IsRunning = true;

            foreach (ConceptosFactura conceptosFacts in list)
            {
                  // IndexOf returns the first position whose item is Equal to this one, so only
                  // items whose first position is above zero get an invoice. For a list of three
                  // items, the items at positions 1 and 2 are stamped as two separate invoices.
                  if (list.IndexOf(conceptosFacts) > 0)
                  {
                        // A single negocios instance serves every database call for this item;
                        // commandText and dataCommand are replaced before each ProcesarSolicitudes
                        // call.
                        CapaDeNegocio.CapaDeNegocio negocios = new CapaDeNegocio.CapaDeNegocio();
                        negocios.commandText = "CrearFacCompgmt";
                        // The first call passes iId "0", placeholder text for Factura and
                        // FolioFiscal, empty byte arrays for the documents, and Costo "0.00". The
                        // returned table's first row must carry fac_id, which becomes the Folio
                        // here and the iId of the later update calls.
                        negocios.dataCommand = new Dictionary<string, object>{
                              {"iId","0"},
                              {"iClient",((Cliente)cntfacts.SelectedItem).Id},
                              {"Factura","prf" },
                              {"FolioFiscal", "prf"},
                              {"DocFact", new byte[]{ } },
                              {"DocFactPdf",new byte[]{ } },
                              {"FactComp", new byte[]{ } },
                              {"Costo","0.00" },{"Descripcion", comentario.Text},
                              {"stFact", "1"},
                              {"iUi",DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString()}
                        };
                        var dt = negocios.ProcesarSolicitudes();

                        var xmldocraiz = new XmlDocument();
                        // The root is created with the "cfdi" prefix in the CFDI 4.0 namespace;
                        // every child element below uses the same prefix and namespace so they
                        // serialize under the single declaration on the root.
                        XmlNode rootNode = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Comprobante", "http://www.sat.gob.mx/cfd/4");
                        // The xsi:schemaLocation attribute is appended first and then set by
                        // looking it up by its qualified name, so the lookup key must stay
                        // "xsi:schemaLocation".
                        XmlAttribute atributo = xmldocraiz.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
                        rootNode.Attributes.Append(atributo);
                        rootNode.Attributes.GetNamedItem("xsi:schemaLocation").Value = "http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd";
                        atributo = xmldocraiz.CreateAttribute("Version");
                        atributo.Value = "4.0";
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Serie");
                        atributo.Value = "DORBENO";
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Folio");
                        // Folio is the fac_id returned by the first CrearFacCompgmt call, so the
                        // same number later also appears in the Factura value "DORBENO"+fac_id.
                        atributo.Value = dt.Rows[0]["fac_id"].ToString();
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Fecha");
                        // fechatimbrado.Text is parsed with the current culture and rewritten as
                        // yyyy-MM-ddTHH:mm:ss, with no fraction of a second and no time zone
                        // offset. Text that cannot be parsed throws here, outside the try block.
                        atributo.Value = DateTime.Parse(fechatimbrado.Text).ToString("yyyy-MM-dd'T'HH:mm:ss");
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("FormaPago");
                        // Parentheses are stripped from the catalog key, so a clave shown as "(X)"
                        // is written as "X". The other pickers use their clave unchanged.
                        atributo.Value = ((SAT_Catalogos.Catalogos)formapago.SelectedItem).clave.Replace("(", "").Replace(")", "");
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("NoCertificado");
                        atributo.Value = "00001000000510170054";
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Moneda");
                        atributo.Value = "MXN";
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("TipoDeComprobante");
                        atributo.Value = ((SAT_Catalogos.Catalogos)tipocomprobante.SelectedItem).clave;
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Exportacion");
                        atributo.Value = "01";
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("MetodoPago");
                        atributo.Value = ((SAT_Catalogos.Catalogos)metodopago.SelectedItem).clave;
                        rootNode.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("LugarExpedicion");
                        atributo.Value = emisorDF.Text;
                        rootNode.Attributes.Append(atributo);

                        // CfdiRelacionados is added only when a related UUID was typed. Exactly
                        // one CfdiRelacionado is written, with the TipoRelacion taken from the
                        // tiporelacion picker, which must then have a selection.
                        if (!string.IsNullOrEmpty(uuidrelacionfact.Text))
                        {
                              XmlNode cfdirelacionados = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "CfdiRelacionados", "http://www.sat.gob.mx/cfd/4");
                              atributo = xmldocraiz.CreateAttribute("TipoRelacion");
                              atributo.Value = ((SAT_Catalogos.Catalogos)tiporelacion.SelectedItem).clave;
                              cfdirelacionados.Attributes.Append(atributo);
                              XmlNode cfdirelacionado = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "CfdiRelacionado", "http://www.sat.gob.mx/cfd/4");
                              atributo = xmldocraiz.CreateAttribute("UUID");
                              atributo.Value = uuidrelacionfact.Text;
                              cfdirelacionado.Attributes.Append(atributo);
                              cfdirelacionados.AppendChild(cfdirelacionado);
                              rootNode.AppendChild(cfdirelacionados);
                        }

                        // Emisor comes from the emitter text fields and the emisorRF picker. It is
                        // appended before Receptor and Conceptos, and that append order is the
                        // order of the elements in the output.
                        XmlNode emisor = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Emisor", "http://www.sat.gob.mx/cfd/4");
                        atributo = xmldocraiz.CreateAttribute("Rfc");
                        atributo.Value = emisorRfc.Text;
                        emisor.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Nombre");
                        atributo.Value = emisor_nombre_comercial.Text;
                        emisor.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("RegimenFiscal");
                        atributo.Value = ((SAT_Catalogos.Catalogos)emisorRF.SelectedItem).clave;
                        emisor.Attributes.Append(atributo);
                        rootNode.AppendChild(emisor);
                        // The Receptor Nombre set here is read back later to build the names of
                        // the saved files.
                        XmlNode receptor = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Receptor", "http://www.sat.gob.mx/cfd/4");
                        atributo = xmldocraiz.CreateAttribute("Rfc");
                        atributo.Value = receptorRfc.Text;
                        receptor.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Nombre");
                        atributo.Value = receptor_nombre_comercial.Text;
                        receptor.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("RegimenFiscalReceptor");
                        atributo.Value = ((SAT_Catalogos.Catalogos)receptorRF.SelectedItem).clave;
                        receptor.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("DomicilioFiscalReceptor");
                        atributo.Value = receptorDF.Text;
                        receptor.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("UsoCFDI");
                        atributo.Value = ((SAT_Catalogos.Catalogos)receptorusocfdi.SelectedItem).clave;
                        receptor.Attributes.Append(atributo);

                        rootNode.AppendChild(receptor);

                        XmlNode conceptos = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Conceptos", "http://www.sat.gob.mx/cfd/4");


                        // The totals start at zero for each invoice, and only this one concept
                        // adds to them. The SubTotal therefore always equals this item's Importe.
                        decimal subtotal = decimal.Parse("0.0");
                        decimal totaltrasladado = decimal.Parse("0.0");
                        decimal totalretenido = decimal.Parse("0.0");

                        XmlNode Concepto = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Concepto", "http://www.sat.gob.mx/cfd/4");

                        atributo = xmldocraiz.CreateAttribute("ClaveProdServ");
                        // Unidad must hold at least three comma-separated parts. For "A,B,C -
                        // text", ClaveProdServ is "A", ClaveUnidad is "B", and Unidad is "C",
                        // which is the third part cut at the first dash and trimmed of spaces.
                        // Fewer than three parts throws IndexOutOfRangeException.
                        atributo.Value = conceptosFacts.Unidad.Split(',')[0];
                        Concepto.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("NoIdentificacion");
                        atributo.Value = conceptosFacts.nIdentificacion;
                        Concepto.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Cantidad");
                        // Cantidad, ValorUnitario and Importe are copied as the strings the item
                        // already holds. Nothing here checks that Importe equals Cantidad times
                        // ValorUnitario.
                        atributo.Value = conceptosFacts.Cantidad;
                        Concepto.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("ClaveUnidad");
                        atributo.Value = conceptosFacts.Unidad.Split(',')[1];
                        Concepto.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Unidad");
                        atributo.Value = conceptosFacts.Unidad.Split(',')[2].Split('-')[0].Trim(' ');
                        Concepto.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Descripcion");
                        atributo.Value = conceptosFacts.Descripcion;
                        Concepto.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("ValorUnitario");
                        atributo.Value = conceptosFacts.PrecioUnitario;
                        Concepto.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Importe");
                        atributo.Value = conceptosFacts.Importe;
                        Concepto.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("ObjetoImp");
                        // Only the first space-separated word of ObjetoImp is kept, so "02 text"
                        // becomes "02". The retention block below depends on this exact value.
                        atributo.Value = conceptosFacts.ObjetoImp.Split(' ')[0].Trim(' ');
                        Concepto.Attributes.Append(atributo);

                        // Each concept gets its own Impuestos node holding one Traslado. Its Base
                        // is the concept's Importe and its rate comes from the configuration
                        // table.
                        XmlNode impuestos = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Impuestos", "http://www.sat.gob.mx/cfd/4");
                        XmlNode traslados = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Traslados", "http://www.sat.gob.mx/cfd/4");
                        XmlNode traslado = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Traslado", "http://www.sat.gob.mx/cfd/4");

                        atributo = xmldocraiz.CreateAttribute("Base");
                        atributo.Value = conceptosFacts.Importe;
                        traslado.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Impuesto");
                        atributo.Value = ((SAT_Catalogos.Catalogos)impuestotraslado.SelectedItem).clave;
                        traslado.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("TipoFactor");
                        atributo.Value = "Tasa";
                        traslado.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("TasaOCuota");
                        // The sisiva value in the first configuration row is parsed and written
                        // with six decimals. A configured 0.16 becomes "0.160000".
                        atributo.Value = decimal.Parse(DataAplication.GetInstance().dtConfig.Rows[0]["sisiva"].ToString()).ToString("0.000000");
                        traslado.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Importe");
                        // The tax amount is recomputed from the attribute strings just written and
                        // rounded to two decimals. For Base "1000.00" and a rate of "0.160000" it
                        // gives "160.00". Both values are parsed with the current culture, so
                        // Importe must use that culture's decimal separator.
                        atributo.Value = (decimal.Parse(traslado.Attributes["Base"].Value) * decimal.Parse(traslado.Attributes["TasaOCuota"].Value)).ToString("0.00");
                        traslado.Attributes.Append(atributo);

                        traslados.AppendChild(traslado);
                        impuestos.AppendChild(traslados);

                        // The totals are accumulated by re-parsing the attribute strings. The
                        // rounded two-decimal values are therefore the ones summed, not the
                        // unrounded products.
                        subtotal += decimal.Parse(traslado.Attributes["Base"].Value);
                        totaltrasladado += decimal.Parse(traslado.Attributes["Importe"].Value);

                        // A Retencion is added only when ObjetoImp is exactly "02". It uses the
                        // same impuestotraslado clave as the transfer and the sisret rate from
                        // configuration.
                        if (Concepto.Attributes["ObjetoImp"].Value == "02")
                        {
                              XmlNode retenciones = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Retenciones", "http://www.sat.gob.mx/cfd/4");
                              XmlNode retencion = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Retencion", "http://www.sat.gob.mx/cfd/4");
                              atributo = xmldocraiz.CreateAttribute("Base");
                              atributo.Value = conceptosFacts.Importe;
                              retencion.Attributes.Append(atributo);
                              atributo = xmldocraiz.CreateAttribute("Impuesto");
                              atributo.Value = ((SAT_Catalogos.Catalogos)impuestotraslado.SelectedItem).clave;
                              retencion.Attributes.Append(atributo);
                              atributo = xmldocraiz.CreateAttribute("TipoFactor");
                              atributo.Value = "Tasa";
                              retencion.Attributes.Append(atributo);
                              atributo = xmldocraiz.CreateAttribute("TasaOCuota");
                              // With a sisret of 0.04 and a Base of 1000.00, the retained amount
                              // is 1000.00 × 0.040000 = 40.00, which is added to totalretenido.
                              atributo.Value = decimal.Parse(DataAplication.GetInstance().dtConfig.Rows[0]["sisret"].ToString()).ToString("0.000000");
                              retencion.Attributes.Append(atributo);
                              atributo = xmldocraiz.CreateAttribute("Importe");
                              atributo.Value = (decimal.Parse(retencion.Attributes["Base"].Value) * decimal.Parse(retencion.Attributes["TasaOCuota"].Value)).ToString("0.00");
                              retencion.Attributes.Append(atributo);
                              retenciones.AppendChild(retencion);
                              impuestos.AppendChild(retenciones);
                              totalretenido += decimal.Parse(retencion.Attributes["Importe"].Value);
                        }

                        Concepto.AppendChild(impuestos);


                        conceptos.AppendChild(Concepto);

                        // SubTotal and Total are appended to the root after its other attributes,
                        // so they appear last on the Comprobante element.
                        atributo = xmldocraiz.CreateAttribute("SubTotal");
                        atributo.Value = subtotal.ToString("0.00");
                        rootNode.Attributes.Append(atributo);

                        // Total is the subtotal plus transferred tax minus retained tax. With the
                        // numbers above it is 1000.00 + 160.00 − 40.00 = 1120.00.
                        atributo = xmldocraiz.CreateAttribute("Total");
                        atributo.Value = (subtotal + totaltrasladado - totalretenido).ToString("0.00");
                        rootNode.Attributes.Append(atributo);

                        rootNode.AppendChild(conceptos);
                        // This is the document-level Impuestos summary, separate from the
                        // per-concept node. TotalImpuestosRetenidos is created every time but is
                        // attached only when something was retained.
                        XmlNode impuestosFC = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Impuestos", "http://www.sat.gob.mx/cfd/4");
                        atributo = xmldocraiz.CreateAttribute("TotalImpuestosRetenidos");
                        atributo.Value = totalretenido.ToString("0.00");
                        if (totalretenido > decimal.Zero)
                              impuestosFC.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("TotalImpuestosTrasladados");
                        atributo.Value = totaltrasladado.ToString("0.00");
                        impuestosFC.Attributes.Append(atributo);
                        // The summary Traslado repeats the concept totals: its Base is the
                        // subtotal, its rate is sisiva again, and its Importe is totaltrasladado.
                        XmlNode trasladosFC = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Traslados", "http://www.sat.gob.mx/cfd/4");
                        XmlNode trasladoFC = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Traslado", "http://www.sat.gob.mx/cfd/4");
                        atributo = xmldocraiz.CreateAttribute("Base");
                        atributo.Value = subtotal.ToString("0.00");
                        trasladoFC.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Impuesto");
                        atributo.Value = ((SAT_Catalogos.Catalogos)impuestotraslado.SelectedItem).clave;
                        trasladoFC.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("TipoFactor");
                        atributo.Value = "Tasa";
                        trasladoFC.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("TasaOCuota");
                        atributo.Value = decimal.Parse(DataAplication.GetInstance().dtConfig.Rows[0]["sisiva"].ToString()).ToString("0.000000");
                        trasladoFC.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Importe");
                        atributo.Value = totaltrasladado.ToString("0.00");
                        trasladoFC.Attributes.Append(atributo);
                        trasladosFC.AppendChild(trasladoFC);

                        impuestosFC.AppendChild(trasladosFC);

                        // The summary Retencion is always built, but it is attached only when
                        // totalretenido is above zero, which mirrors the check on
                        // TotalImpuestosRetenidos.
                        XmlNode retencionesFC = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Retenciones", "http://www.sat.gob.mx/cfd/4");
                        XmlNode retencionFC = xmldocraiz.CreateNode(XmlNodeType.Element, "cfdi", "Retencion", "http://www.sat.gob.mx/cfd/4");
                        atributo = xmldocraiz.CreateAttribute("Impuesto");
                        atributo.Value = ((SAT_Catalogos.Catalogos)impuestotraslado.SelectedItem).clave;
                        retencionFC.Attributes.Append(atributo);
                        atributo = xmldocraiz.CreateAttribute("Importe");
                        atributo.Value = totalretenido.ToString("0.00");
                        retencionFC.Attributes.Append(atributo);
                        retencionesFC.AppendChild(retencionFC);

                        if (totalretenido > decimal.Zero)
                              impuestosFC.AppendChild(retencionesFC);

                        rootNode.AppendChild(impuestosFC);

                        // The root is attached to the document only after it is complete; no
                        // XmlDeclaration node is created on the document.
                        xmldocraiz.AppendChild(rootNode);

                        using (MemoryStream msCfdi = new MemoryStream())
                        {
                              // The document is serialized into memory, and the buffer is then
                              // decoded as UTF-8 to produce the string sent to the stamping
                              // service.
                              xmldocraiz.Save(msCfdi);

                              try
                              {
                                    // The Test setting chooses between FacturarTest and Facturar.
                                    // The two branches differ only in the call and in the response
                                    // type, and every step after the call is the same.
                                    if (SettingsClase.GetInstance().Test)
                                    {
                                          wsTestTimbrado.XmlYPdfResponse timbrado = await FacturarTest(Encoding.UTF8.GetString(msCfdi.ToArray()));
                                          // Files go to a Downloads folder under the user profile
                                          // path, built with Path.Combine. FileMode.Create below
                                          // replaces any existing file of the same name.
                                          string pathDownload = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

                                          XmlDocument xml = new XmlDocument();
                                          xml.LoadXml(timbrado.xml);
                                          // The UUID is read by walking the returned XML: the
                                          // document's last node, its last child, and that child's
                                          // first child, which must carry a UUID attribute. A
                                          // stamped XML with a different shape throws here and
                                          // ends up in the catch.
                                          var uuid = xml.LastChild.LastChild.FirstChild.Attributes["UUID"].Value;
                                          // The file name joins the UUID, the receiver name and
                                          // the issue date. Invalid file-name characters in the
                                          // name are replaced with "_", then spaces become "_".
                                          // For "Foo Bar" the middle part is "Foo_Bar", and a
                                          // Fecha of yyyy-MM-ddTHH:mm:ss becomes
                                          // yyyy_MM_dd_HH_mm_ss.
                                          string filename = $"{uuid}_{string.Join("_", receptor.Attributes["Nombre"].Value.Split(Path.GetInvalidFileNameChars())).Replace(" ", "_")}_{rootNode.Attributes["Fecha"].Value.Replace("-", "_").Replace("T", "_").Replace(":", "_")}";

                                          using (FileStream fs = new FileStream(pathDownload + Path.DirectorySeparatorChar + filename + ".xml", FileMode.Create, FileAccess.ReadWrite))
                                          {
                                                // UTF8Encoding(true) only changes what GetPreamble
                                                // returns. GetBytes writes no byte order mark, so
                                                // the file holds the bare UTF-8 bytes of the
                                                // returned XML.
                                                byte[] content = new UTF8Encoding(true).GetBytes(timbrado.xml);
                                                fs.Write(content, 0, content.Length);
                                          }
                                          using (FileStream fs = new FileStream(pathDownload + Path.DirectorySeparatorChar + filename + ".pdf", FileMode.Create, FileAccess.ReadWrite))
                                          {
                                                // The service returns the PDF as Base64. It is
                                                // decoded here for the file and decoded again for
                                                // the database call below.
                                                byte[] content = Convert.FromBase64String(timbrado.pdf);
                                                fs.Write(content, 0, content.Length);
                                          }

                                          // The second CrearFacCompgmt call passes the fac_id
                                          // obtained earlier as iId. It stores the Factura label,
                                          // the UUID as FolioFiscal, both documents as bytes and
                                          // the subtotal as Costo, while keeping the same client,
                                          // description and user.
                                          negocios.commandText = "CrearFacCompgmt";
                                          negocios.dataCommand = new Dictionary<string, object>{
                              {"iId",dt.Rows[0]["fac_id"].ToString()},
                              {"iClient",((Cliente)cntfacts.SelectedItem).Id},
                              {"Factura","DORBENO"+ dt.Rows[0]["fac_id"].ToString()},
                              {"FolioFiscal",uuid},
                              {"DocFact",Encoding.UTF8.GetBytes(timbrado.xml) },
                              {"DocFactPdf", Convert.FromBase64String(timbrado.pdf) },
                              {"FactComp", new byte[]{ } },
                              {"Costo",subtotal.ToString("0.00") },{"Descripcion", comentario.Text},
                              {"stFact", "1"},
                              {"iUi",DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString()}
                              };
                                          negocios.ProcesarSolicitudes();

                                          // This loop calls FactsEntries only for the position
                                          // that matches the current item's IndexOf. In practice
                                          // that is one call per invoice, linking the item's Id to
                                          // fac_id with its unit price as Costo.
                                          foreach (ConceptosFactura conceptosFactsdone in list)
                                          {
                                                if (list.IndexOf(conceptosFactsdone) == list.IndexOf(conceptosFacts))
                                                {
                                                      negocios.commandText = "FactsEntries";
                                                      // An item with an empty or null Id is sent as entry
                                                      // "0".
                                                      negocios.dataCommand = new Dictionary<string, object>{
                              {"iId",dt.Rows[0]["fac_id"].ToString()},
                              {"iEntryid",string.IsNullOrEmpty(conceptosFacts.Id) ?"0":conceptosFacts.Id},
                             
                              {"Costo",conceptosFacts.PrecioUnitario },
                              {"iUi",DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString()}
                              };
                                                      negocios.ProcesarSolicitudes();
                                                }
                                          }

                                    }
                                    else
                                    {
                                          // Production path: the steps are the same as in the test
                                          // branch, but it calls Facturar and reads the wsTimbrado
                                          // response type.
                                          wsTimbrado.XmlYPdfResponse timbrado = await Facturar(Encoding.UTF8.GetString(msCfdi.ToArray()));
                                          string pathDownload = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

                                          XmlDocument xml = new XmlDocument();
                                          xml.LoadXml(timbrado.xml);
                                          // The UUID is read from the same path in the stamped XML
                                          // as in the test branch, so both services must return
                                          // the timbre in the same place.
                                          var uuid = xml.LastChild.LastChild.FirstChild.Attributes["UUID"].Value;
                                          string filename = $"{uuid}_{string.Join("_", receptor.Attributes["Nombre"].Value.Split(Path.GetInvalidFileNameChars())).Replace(" ", "_")}_{rootNode.Attributes["Fecha"].Value.Replace("-", "_").Replace("T", "_").Replace(":", "_")}";

                                          using (FileStream fs = new FileStream(pathDownload + Path.DirectorySeparatorChar + filename + ".xml", FileMode.Create, FileAccess.ReadWrite))
                                          {
                                                byte[] content = new UTF8Encoding(true).GetBytes(timbrado.xml);
                                                fs.Write(content, 0, content.Length);
                                          }
                                          using (FileStream fs = new FileStream(pathDownload + Path.DirectorySeparatorChar + filename + ".pdf", FileMode.Create, FileAccess.ReadWrite))
                                          {
                                                byte[] content = Convert.FromBase64String(timbrado.pdf);
                                                fs.Write(content, 0, content.Length);
                                          }

                                          // The stamped documents are stored against the same
                                          // fac_id that was used as the Folio in the XML.
                                          negocios.commandText = "CrearFacCompgmt";
                                          negocios.dataCommand = new Dictionary<string, object>{
                              {"iId",dt.Rows[0]["fac_id"].ToString()},
                              {"iClient",((Cliente)cntfacts.SelectedItem).Id},
                              {"Factura","DORBENO"+ dt.Rows[0]["fac_id"].ToString()},
                              {"FolioFiscal",uuid},
                              {"DocFact",Encoding.UTF8.GetBytes(timbrado.xml) },
                              {"DocFactPdf", Convert.FromBase64String(timbrado.pdf) },
                              {"FactComp", new byte[]{ } },
                              {"Costo",subtotal.ToString("0.00") },{"Descripcion", comentario.Text},
                              {"stFact", "1"},
                              {"iUi",DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString()}
                              };
                                          negocios.ProcesarSolicitudes();

                                          // This links only the current item to the invoice,
                                          // exactly as in the test branch.
                                          foreach (ConceptosFactura conceptosFactsdone in list)
                                          {
                                                if (list.IndexOf(conceptosFactsdone) == list.IndexOf(conceptosFacts))
                                                {
                                                      negocios.commandText = "FactsEntries";
                                                      negocios.dataCommand = new Dictionary<string, object>{
                              {"iId",dt.Rows[0]["fac_id"].ToString()},
                              {"iEntryid",string.IsNullOrEmpty(conceptosFacts.Id) ?"0":conceptosFacts.Id},

                              {"Costo",conceptosFacts.PrecioUnitario },
                              {"iUi",DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString()}
                              };
                                                      negocios.ProcesarSolicitudes();
                                                }
                                          }
                                    }

                              }
                              catch (Exception exp)
                              {

                                    // Any exception from stamping, saving files or the database
                                    // calls inside the try is shown by its message only. The loop
                                    // then continues with the next item, and the fac_id already
                                    // obtained for this item is left without stamped documents.
                                    await App.Current.MainPage.DisplayAlert("FACTURAS DORBENO", exp.Message, "OK");
                              }
                        }


                  }
            }
            // The indicator is hidden only after every item has been processed, including items
            // whose stamping failed and was reported through the alert.
            timbrando.IsVisible = false;
            timbrando.IsRunning = false;
      }
}
