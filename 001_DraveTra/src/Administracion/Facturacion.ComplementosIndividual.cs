/*
 * Issues CFDI 4.0 payment-complement documents one at a time, one for each entry of the listc
 * collection after its first, using the values chosen in the form. For each entry it first asks
 * the business layer to create a record, whose returned fac_id becomes the document's Folio. It
 * then builds the Comprobante XML with a Pagos 2.0 complement for that single entry and sends it
 * to the test or production stamping service. It saves the returned XML and PDF to the user's
 * Downloads folder and sends the stamped result back to the business layer. A progress indicator
 * is shown for the whole run, and a failure while stamping or saving is shown as an alert before
 * the next entry is tried.
 */
namespace DraveTra.Administracion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Microsoft.Maui.Controls.Shapes;
using System.Data;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using SkiaSharp;
using System.Text.Json;
using Newtonsoft.Json;
using HtmlAgilityPack;
using CalendarView.MAUI;
using System.Xml;
using static DraveTra.MainPage;
using System.Net.Mail;

public partial class Facturacion : ContentView
{
/// <summary>
/// Reads only form controls, listc, factComplemento and the application singletons. It produces no
/// return value: its effects are the business-layer calls, the files written and the indicator
/// state.
/// </summary>
private async Task TimbrarComplementosIndividual()
{
    timbrando.IsVisible = true;
    timbrando.IsRunning = true;

    // Each pass of this loop is independent: it gets its own database record, XML document and
    // stamping request.
    foreach (ConceptosComplemento conceptosCompInd in listc)
        {
            // Index 0 is skipped, so a list of one entry issues nothing. IndexOf returns the first
            // matching position, so an entry equal to an earlier one is treated as sitting at that
            // earlier index.
            if (listc.IndexOf(conceptosCompInd) > 0)
            {
            // A single business-layer object is reused for every request of this iteration, with
            // commandText and dataCommand replaced before each call.
            CapaDeNegocio.CapaDeNegocio negocios = new CapaDeNegocio.CapaDeNegocio();
            negocios.commandText = "CrearFacCompgmt";
            negocios.dataCommand = new Dictionary<string, object>();
            // An iId of "0" with placeholder text and empty byte arrays asks for a new record
            // before any XML exists. The same command is sent again after stamping, with the
            // returned id and the real content.
            negocios.dataCommand.Add("iId", "0");
            negocios.dataCommand.Add("iClient", ((Cliente)cntfacts.SelectedItem).Id);
            negocios.dataCommand.Add("Factura", "prf");
            negocios.dataCommand.Add("FolioFiscal", "prf");
            negocios.dataCommand.Add("DocFact", new byte[0]);
            negocios.dataCommand.Add("DocFactPdf", new byte[0]);
            negocios.dataCommand.Add("FactComp", new byte[0]);
            negocios.dataCommand.Add("Costo", "0.00");
            negocios.dataCommand.Add("Descripcion", comentario.Text);
            negocios.dataCommand.Add("stFact", "2");
            // The current user id is taken from the first row of the logged-in user table held by
            // the application singleton.
            negocios.dataCommand.Add("iUi", DraveTra.Usuarios.DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString());

            // The first row of the returned table must carry fac_id. It is used below as the Folio
            // and as the id for the later update and link calls.
            DataTable dt = negocios.ProcesarSolicitudes();

            XmlDocument doc = new XmlDocument();


            // The root is created with the cfdi prefix in the CFDI 4.0 namespace. Every cfdi child
            // below uses the same namespace URI so the serializer declares it only once.
            XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, "cfdi", "Comprobante", "http://www.sat.gob.mx/cfd/4");
            XmlAttribute attribute;

            // Creating the attribute in the XML Schema instance namespace makes the serializer
            // emit the xsi prefix declaration on the root. The value is set afterwards through the
            // qualified name "xsi:schemaLocation".
            attribute = doc.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");

            rootNode.Attributes.Append(attribute);

            rootNode.Attributes.GetNamedItem("xsi:schemaLocation").Value = "http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd http://www.sat.gob.mx/Pagos20 http://www.sat.gob.mx/sitio_internet/cfd/Pagos/Pagos20.xsd";

            attribute = doc.CreateAttribute("Version");
            attribute.Value = "4.0";

            rootNode.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Serie");
            attribute.Value = "DORBENO";

            rootNode.Attributes.Append(attribute);

   
            attribute = doc.CreateAttribute("Folio");
            // The Folio is the id the business layer just returned, so each stamped document gets
            // a distinct folio.
            attribute.Value = dt.Rows[0]["fac_id"].ToString();


            rootNode.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Fecha");
            // DateTime.Parse uses the current culture and throws on text it cannot read. That
            // happens before the try block, so the exception leaves the method.
            attribute.Value = DateTime.Parse(fechatimbrado.Text).ToString("yyyy-MM-ddTHH:mm:ss");

            rootNode.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("NoCertificado");
            attribute.Value = "00001000000510170054";

            rootNode.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Moneda");
            // The root carries zero amounts and this fixed currency code. The amounts actually
            // paid are written inside the pago20 elements further down.
            attribute.Value = "XXX";

            rootNode.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("TipoDeComprobante");
            // Every catalog picker is cast to SAT_Catalogos.Catalogos and its clave is copied
            // as-is. A picker with no selection throws here, outside the try block.
            attribute.Value = ((SAT_Catalogos.Catalogos)tipocomprobante.SelectedItem).clave;

            rootNode.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Exportacion");
            attribute.Value = "01";

            rootNode.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("LugarExpedicion");
            // LugarExpedicion is filled from the issuer postal-code field rather than from a
            // catalog.
            attribute.Value = emisorDF.Text;

            rootNode.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("SubTotal");
            attribute.Value = "0";

            rootNode.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Total");
            attribute.Value = "0";

            rootNode.Attributes.Append(attribute);

            //Relacionados
            XmlNode Cfdi_Relacionados = doc.CreateNode(XmlNodeType.Element, "cfdi", "CfdiRelacionados", "http://www.sat.gob.mx/cfd/4");

            // The relation type comes from the tiporelacion picker and applies to every
            // CfdiRelacionado under this element.
            attribute = doc.CreateAttribute("TipoRelacion");
            attribute.Value = ((SAT_Catalogos.Catalogos)tiporelacion.SelectedItem).clave;
            Cfdi_Relacionados.Attributes.Append(attribute);

            // This inner loop selects only the entry handled by the outer loop, so exactly one
            // CfdiRelacionado holding that entry's UUID is added.
            foreach (ConceptosComplemento conc in listc)
            {
                if (listc.IndexOf(conc) == listc.IndexOf(conceptosCompInd))
                {
                    XmlNode Cfdi_Relacionado = doc.CreateNode(XmlNodeType.Element, "cfdi", "CfdiRelacionado", "http://www.sat.gob.mx/cfd/4");
                    attribute = doc.CreateAttribute("UUID");
                    attribute.Value = conc.UUID;
                    Cfdi_Relacionado.Attributes.Append(attribute);
                    Cfdi_Relacionados.AppendChild(Cfdi_Relacionado);
                }
            }
            // Children are serialized in the order they are appended: CfdiRelacionados, Emisor,
            // Receptor, Conceptos, Complemento. The UUID lookup after stamping depends on that
            // order.
            rootNode.AppendChild(Cfdi_Relacionados);

            //Emisor
            XmlNode emisor = doc.CreateNode(XmlNodeType.Element, "cfdi", "Emisor", "http://www.sat.gob.mx/cfd/4");
            attribute = doc.CreateAttribute("Rfc");
            attribute.Value = emisorRfc.Text;
            emisor.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Nombre");
            attribute.Value = emisor_nombre_comercial.Text;
            emisor.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("RegimenFiscal");
            // The issuer regime comes from the emisorRF picker. The issuer RFC and name come from
            // free-text fields.
            attribute.Value = ((SAT_Catalogos.Catalogos)emisorRF.SelectedItem).clave;
            emisor.Attributes.Append(attribute);
            rootNode.AppendChild(emisor);

            //receptor        
            XmlNode Receptor = doc.CreateNode(XmlNodeType.Element, "cfdi", "Receptor", "http://www.sat.gob.mx/cfd/4");

            attribute = doc.CreateAttribute("Rfc");
            attribute.Value = receptorRfc.Text;
            Receptor.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Nombre");
            attribute.Value = receptor_nombre_comercial.Text;
            Receptor.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("RegimenFiscalReceptor");
            attribute.Value = ((SAT_Catalogos.Catalogos)receptorRF.SelectedItem).clave;
            Receptor.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("DomicilioFiscalReceptor");
            attribute.Value = receptorDF.Text;
            Receptor.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("UsoCFDI");
            // Receptor Rfc, Nombre and DomicilioFiscalReceptor are copied from text fields without
            // checks. Nombre is reused later to build the output file name.
            attribute.Value = ((SAT_Catalogos.Catalogos)receptorusocfdi.SelectedItem).clave; ;
            Receptor.Attributes.Append(attribute);
            rootNode.AppendChild(Receptor);


            //Conceptos
            XmlNode Conceptos = doc.CreateNode(XmlNodeType.Element, "cfdi", "Conceptos", "http://www.sat.gob.mx/cfd/4");
            // Conceptos is appended to the root before it has children. Appending Concepto
            // afterwards still places it inside, because the node is held by reference.
            rootNode.AppendChild(Conceptos);
            XmlNode Concepto = doc.CreateNode(XmlNodeType.Element, "cfdi", "Concepto", "http://www.sat.gob.mx/cfd/4");

            attribute = doc.CreateAttribute("ClaveProdServ");
            // The selected product catalog item stores two codes in one clave separated by a
            // comma. Index 0 is the product/service key and index 1 the unit key. A clave without
            // a comma throws IndexOutOfRangeException.
            attribute.Value = ((SAT_Catalogos.Catalogos)claveprodserv.SelectedItem).clave.Split(',')[0];
            Concepto.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Cantidad");
            attribute.Value = "1";
            Concepto.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("ClaveUnidad");
            attribute.Value = ((SAT_Catalogos.Catalogos)claveprodserv.SelectedItem).clave.Split(',')[1];
            Concepto.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Descripcion");
            // The single concept has a fixed description, quantity 1 and zero amounts.
            attribute.Value = "Pago";
            Concepto.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("ValorUnitario");
            attribute.Value = "0";
            Concepto.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Importe");
            attribute.Value = "0";
            Concepto.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("ObjetoImp");
            attribute.Value = ((SAT_Catalogos.Catalogos)objetoimpuesto.SelectedItem).clave;
            Concepto.Attributes.Append(attribute);

            Conceptos.AppendChild(Concepto);

            //Complemento
            XmlNode Complemento = doc.CreateNode(XmlNodeType.Element, "cfdi", "Complemento", "http://www.sat.gob.mx/cfd/4");
            rootNode.AppendChild(Complemento);

            // The pago20 elements use the Pagos 2.0 namespace. The serializer declares that
            // namespace on the first pago20 element, and the string edits after serialization move
            // the declaration to the root.
            XmlNode pago20_Pagos = doc.CreateNode(XmlNodeType.Element, "pago20", "Pagos", "http://www.sat.gob.mx/Pagos20");
            attribute = doc.CreateAttribute("Version");
            attribute.Value = "2.0";
            pago20_Pagos.Attributes.Append(attribute);
            Complemento.AppendChild(pago20_Pagos);

            // Totales is appended before Pago, so it is written first. Its attributes are added
            // only after the amounts have been summed further down.
            XmlNode pago20_Totales = doc.CreateNode(XmlNodeType.Element, "pago20", "Totales", "http://www.sat.gob.mx/Pagos20");
            pago20_Pagos.AppendChild(pago20_Totales);

            XmlNode pago20_Pago = doc.CreateNode(XmlNodeType.Element, "pago20", "Pago", "http://www.sat.gob.mx/Pagos20");
            attribute = doc.CreateAttribute("FechaPago");
            // FechaPago is parsed the same way as Fecha, with the current culture, and reformatted
            // to the same pattern.
            attribute.Value = DateTime.Parse(fechapago.Text).ToString("yyyy-MM-ddTHH:mm:ss");
            pago20_Pago.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("FormaDePagoP");
            // Parentheses are stripped from the payment-form clave, so a clave stored as "(03)" is
            // written as "03".
            attribute.Value = ((SAT_Catalogos.Catalogos)formapago.SelectedItem).clave.Replace("(", "").Replace(")", "");
            pago20_Pago.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("MonedaP");
            attribute.Value = "MXN";
            pago20_Pago.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("TipoCambioP");
            attribute.Value = "1";
            pago20_Pago.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("CtaBeneficiario");
            attribute.Value = "0000000000";
            pago20_Pago.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("CtaOrdenante");
            // When the payer account field is null or empty, the attribute is still written, with
            // an empty value.
            attribute.Value = string.IsNullOrEmpty(cuentaordenante.Text) ? "" : cuentaordenante.Text;
            pago20_Pago.Attributes.Append(attribute);

            pago20_Pagos.AppendChild(pago20_Pago);

            // These three decimal accumulators collect amounts paid, transferred VAT and withheld
            // tax for the selected entry. They feed Totales, Pago/Monto, ImpuestosP and the stored
            // cost.
            decimal subtotal = decimal.Parse("0.00");
            decimal subtotaliva = decimal.Parse("0.00");
            decimal subtotalret = decimal.Parse("0.00");
            // noOperacion collects serie+folio pairs separated by commas. It is trimmed before
            // being written as NumOperacion.
            string noOperacion = "";
            // This is the same single-entry filter as above, so one DoctoRelacionado is emitted
            // for the entry being processed.
            foreach (ConceptosComplemento conc in listc)
            {
                if (listc.IndexOf(conc) == listc.IndexOf(conceptosCompInd))
                {
                    XmlNode pago20_DoctoRelacionado = doc.CreateNode(XmlNodeType.Element, "pago20", "DoctoRelacionado", "http://www.sat.gob.mx/Pagos20");

                    attribute = doc.CreateAttribute("IdDocumento");
                    attribute.Value = conc.UUID;
                    pago20_DoctoRelacionado.Attributes.Append(attribute);

                    attribute = doc.CreateAttribute("Serie");
                    attribute.Value = conc.Serie;
                    pago20_DoctoRelacionado.Attributes.Append(attribute);

                    attribute = doc.CreateAttribute("Folio");
                    attribute.Value = conc.Folio;
                    pago20_DoctoRelacionado.Attributes.Append(attribute);

                    attribute = doc.CreateAttribute("MonedaDR");
                    attribute.Value = conc.MonedaDR;
                    pago20_DoctoRelacionado.Attributes.Append(attribute);

                    attribute = doc.CreateAttribute("ImpPagado");
                    // ImpPagado, ImpSaldoAnt and ImpSaldoInsoluto are copied as strings from the
                    // entry. ImpPagado must also parse as a decimal, because it is summed below.
                    attribute.Value = conc.ImpPagado;
                    pago20_DoctoRelacionado.Attributes.Append(attribute);

                    attribute = doc.CreateAttribute("ImpSaldoAnt");
                    attribute.Value = conc.ImpSaldoAnt;
                    pago20_DoctoRelacionado.Attributes.Append(attribute);

                    attribute = doc.CreateAttribute("ImpSaldoInsoluto");
                    attribute.Value = conc.ImpSaldoInsoluto;
                    pago20_DoctoRelacionado.Attributes.Append(attribute);
                    attribute = doc.CreateAttribute("ObjetoImpDR");
                    // ObjetoImpDR, NumParcialidad and EquivalenciaDR are fixed values here,
                    // whatever the entry holds.
                    attribute.Value = "02";
                    pago20_DoctoRelacionado.Attributes.Append(attribute);

                    attribute = doc.CreateAttribute("NumParcialidad");
                    attribute.Value = "1";
                    pago20_DoctoRelacionado.Attributes.Append(attribute);

                    attribute = doc.CreateAttribute("EquivalenciaDR");
                    attribute.Value = "1";
                    pago20_DoctoRelacionado.Attributes.Append(attribute);

                    // Only entries at index 0 through 10 contribute to NumOperacion. For index 11
                    // and above the value stays empty. For Serie "A" and Folio "15" it becomes
                    // "A15,", which is trimmed to "A15".
                    if (listc.IndexOf(conc) < 11)
                    {
                        noOperacion = noOperacion + conc.Serie + conc.Folio + ",";
                    }

                    // The paid amount is read back from the attribute just written, so it is the
                    // same string conc.ImpPagado parsed with the current culture.
                    subtotal += decimal.Parse(pago20_DoctoRelacionado.Attributes["ImpPagado"].Value);

                    // ImpuestosDR is created only when the entry has a withholding or a VAT
                    // amount. An entry with neither gets no tax node, and both totals stay at
                    // zero.
                    if (!string.IsNullOrEmpty(conc.ImporteDRRet) || !string.IsNullOrEmpty(conc.ImporteDRIva))
                    {
                        XmlNode Impuestos = doc.CreateNode(XmlNodeType.Element, "pago20", "ImpuestosDR", "http://www.sat.gob.mx/Pagos20");

                        if (!string.IsNullOrEmpty(conc.ImporteDRRet))
                        {
                            XmlNode Retenciones = doc.CreateNode(XmlNodeType.Element, "pago20", "RetencionesDR", "http://www.sat.gob.mx/Pagos20");
                            XmlNode Retencion = doc.CreateNode(XmlNodeType.Element, "pago20", "RetencionDR", "http://www.sat.gob.mx/Pagos20");

                            attribute = doc.CreateAttribute("ImpuestoDR");
                            attribute.Value = conc.ImpuestoDRRet;
                            Retencion.Attributes.Append(attribute);

                            attribute = doc.CreateAttribute("TasaOCuotaDR");
                            attribute.Value = conc.TasaOCuotaDRRet;
                            Retencion.Attributes.Append(attribute);

                            attribute = doc.CreateAttribute("ImporteDR");
                            attribute.Value = conc.ImporteDRRet;
                            Retencion.Attributes.Append(attribute);

                            attribute = doc.CreateAttribute("TipoFactorDR");
                            attribute.Value = "Tasa";
                            Retencion.Attributes.Append(attribute);

                            attribute = doc.CreateAttribute("BaseDR");
                            // The base is derived from the tax amount and the rate. The factors of
                            // 100 cancel, so this is ImporteDR / TasaOCuotaDR. For example, 4.00 /
                            // 0.040000 gives 100.00. A rate of zero throws DivideByZeroException
                            // outside the try block.
                            attribute.Value = ((decimal.Parse(conc.ImporteDRRet) * 100) / (100 * decimal.Parse(conc.TasaOCuotaDRRet))).ToString("0.00");
                            Retencion.Attributes.Append(attribute);

                            Retenciones.AppendChild(Retencion);
                            Impuestos.AppendChild(Retenciones);
                            // The withholding total is summed from the attribute value, which is
                            // the entry's ImporteDRRet string.
                            subtotalret += decimal.Parse(Retencion.Attributes["ImporteDR"].Value);
                        }

                        if (!string.IsNullOrEmpty(conc.ImporteDRIva))
                        {
                            // The VAT transfer branch has the same shape as the withholding
                            // branch, using the Iva fields of the entry.
                            XmlNode Ivas = doc.CreateNode(XmlNodeType.Element, "pago20", "TrasladosDR", "http://www.sat.gob.mx/Pagos20");
                            XmlNode Trasladoiva = doc.CreateNode(XmlNodeType.Element, "pago20", "TrasladoDR", "http://www.sat.gob.mx/Pagos20");

                            attribute = doc.CreateAttribute("ImpuestoDR");
                            attribute.Value = conc.ImpuestoDRIva;
                            Trasladoiva.Attributes.Append(attribute);

                            attribute = doc.CreateAttribute("TasaOCuotaDR");
                            attribute.Value = conc.TasaOCuotaDRIva;
                            Trasladoiva.Attributes.Append(attribute);

                            attribute = doc.CreateAttribute("ImporteDR");
                            attribute.Value = conc.ImporteDRIva;
                            Trasladoiva.Attributes.Append(attribute);

                            attribute = doc.CreateAttribute("TipoFactorDR");
                            attribute.Value = "Tasa";
                            Trasladoiva.Attributes.Append(attribute);

                            attribute = doc.CreateAttribute("BaseDR");
                            // This is the same derivation as the withholding base: 16.00 of VAT at
                            // 0.160000 gives a base of 100.00.
                            attribute.Value = ((decimal.Parse(conc.ImporteDRIva) * 100) / (100 * decimal.Parse(conc.TasaOCuotaDRIva))).ToString("0.00");
                            Trasladoiva.Attributes.Append(attribute);

                            Ivas.AppendChild(Trasladoiva);
                            Impuestos.AppendChild(Ivas);
                            subtotaliva += decimal.Parse(Trasladoiva.Attributes["ImporteDR"].Value);
                        }

                        // When both amounts are present, Impuestos holds RetencionesDR first and
                        // TrasladosDR second, because that is the order in which they were
                        // appended.
                        pago20_DoctoRelacionado.AppendChild(Impuestos);
                    }

                    pago20_Pago.AppendChild(pago20_DoctoRelacionado);
                }
            }

            attribute = doc.CreateAttribute("TotalRetencionesIVA");
            attribute.Value = subtotalret.ToString("0.00");
            pago20_Totales.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("TotalTrasladosImpuestoIVA16");
            attribute.Value = subtotaliva.ToString("0.00");
            pago20_Totales.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("TotalTrasladosBaseIVA16");
            // The VAT base is taken as the amount paid minus VAT plus withholding. With 112.00
            // paid, 16.00 VAT and 4.00 withheld this gives 100.00. The same expression is stored
            // as Costo after stamping.
            attribute.Value = (subtotal - subtotaliva + subtotalret).ToString("0.00");
            pago20_Totales.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("MontoTotalPagos");
            // MontoTotalPagos and Pago/Monto both carry the single summed amount, because each
            // document holds one payment for one entry.
            attribute.Value = subtotal.ToString("0.00");
            pago20_Totales.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("Monto");
            attribute.Value = subtotal.ToString("0.00");
            pago20_Pago.Attributes.Append(attribute);

            attribute = doc.CreateAttribute("NumOperacion");
            // Trim removes the trailing comma left by the concatenation above. An empty string
            // stays empty.
            attribute.Value = noOperacion.Trim(',');
            pago20_Pago.Attributes.Append(attribute);

            // ImpuestosP is always appended. Its RetencionesP and TrasladosP children exist only
            // when the matching total is above zero.
            XmlNode pago20_ImpuestosP = doc.CreateNode(XmlNodeType.Element, "pago20", "ImpuestosP", "http://www.sat.gob.mx/Pagos20");
            pago20_Pago.AppendChild(pago20_ImpuestosP);
            if (subtotalret > decimal.Zero)
            {
                XmlNode pago20_RetencionesP = doc.CreateNode(XmlNodeType.Element, "pago20", "RetencionesP", "http://www.sat.gob.mx/Pagos20");
                pago20_ImpuestosP.AppendChild(pago20_RetencionesP);
                XmlNode pago20_RetencionP = doc.CreateNode(XmlNodeType.Element, "pago20", "RetencionP", "http://www.sat.gob.mx/Pagos20");
                pago20_RetencionesP.AppendChild(pago20_RetencionP);

                attribute = doc.CreateAttribute("ImpuestoP");
                // The withholding ImpuestoP takes its clave from the impuestotraslado picker, the
                // same picker used for the transfer below.
                attribute.Value = ((SAT_Catalogos.Catalogos)impuestotraslado.SelectedItem).clave;
                pago20_RetencionP.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("ImporteP");
                attribute.Value = subtotalret.ToString("0.00");
                pago20_RetencionP.Attributes.Append(attribute);
            }

            if (subtotaliva > decimal.Zero)
            {
                XmlNode pago20_TrasladosP = doc.CreateNode(XmlNodeType.Element, "pago20", "TrasladosP", "http://www.sat.gob.mx/Pagos20");
                pago20_ImpuestosP.AppendChild(pago20_TrasladosP);
                XmlNode pago20_TrasladoP = doc.CreateNode(XmlNodeType.Element, "pago20", "TrasladoP", "http://www.sat.gob.mx/Pagos20");
                pago20_TrasladosP.AppendChild(pago20_TrasladoP);

                attribute = doc.CreateAttribute("ImpuestoP");
                attribute.Value = ((SAT_Catalogos.Catalogos)impuestotraslado.SelectedItem).clave;
                pago20_TrasladoP.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("ImporteP");
                attribute.Value = subtotaliva.ToString("0.00");
                pago20_TrasladoP.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TipoFactorP");
                attribute.Value = "Tasa";
                pago20_TrasladoP.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("TasaOCuotaP");
                // The VAT rate comes from the sisiva column of the first configuration row,
                // formatted with six decimals, for example 0.160000.
                attribute.Value = decimal.Parse(DraveTra.Usuarios.DataAplication.GetInstance().dtConfig.Rows[0]["sisiva"].ToString()).ToString("0.000000");
                pago20_TrasladoP.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("BaseP");
                // BaseP is computed from the two attributes just written: ImporteP 16.00 divided
                // by TasaOCuotaP 0.160000 gives 100.00. A configured rate of zero throws here,
                // outside the try block.
                attribute.Value = (decimal.Parse(pago20_TrasladoP.Attributes["ImporteP"].Value) / decimal.Parse(pago20_TrasladoP.Attributes["TasaOCuotaP"].Value)).ToString("0.00");
                pago20_TrasladoP.Attributes.Append(attribute);
            }

            // The root is attached to the document only after the whole tree is built, so Save
            // writes everything in one pass.
            doc.AppendChild(rootNode);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The document is saved to memory and decoded as UTF-8, so the namespace
                // declarations can be edited as text before sending.
                doc.Save(memoryStream);
                string xmlString = Encoding.UTF8.GetString(memoryStream.ToArray());

                xmlString = xmlString.Replace(" xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\"", " xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.sat.gob.mx/TimbreFiscalDigital http://www.sat.gob.mx/sitio_internet/cfd/TimbreFiscalDigital/TimbreFiscalDigitalv11.xsd\"");
                // Every xmlns:pago20 declaration the serializer placed on the pago20 elements is
                // removed. The next line declares the prefix once on the root, so the pago20
                // prefix stays bound.
                xmlString = xmlString.Replace(" xmlns:pago20=\"http://www.sat.gob.mx/Pagos20\"", "");
                // The replacement inserts the declaration right after the root element name, ahead
                // of the attributes the serializer already wrote.
                xmlString = xmlString.Replace("<cfdi:Comprobante", "<cfdi:Comprobante xmlns:pago20=\"http://www.sat.gob.mx/Pagos20\"");

                try
                {
                    // The Test setting of the settings singleton chooses the test or production
                    // stamping call. The two branches do the same work after that call.
                    if (CapaDeNegocio.SettingsClase.GetInstance().Test)
                    {
                        wsTestTimbrado.XmlYPdfResponse result;
                        // The result carries the stamped XML as text and the PDF as a Base64
                        // string.
                        result = await FacturarTest(xmlString);

                        // Files are written to a Downloads folder under the user profile.
                        // FileMode.Create overwrites files with the same name.
                        string downloadsFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                        XmlDocument doc2 = new XmlDocument();
                        doc2.LoadXml(result.xml);
                        // The UUID is read by position: the last node of the returned document,
                        // its fifth child, and that child's first child. This depends on the
                        // returned XML keeping the element order built above, where the fifth
                        // child is cfdi:Complemento.
                        string FolioFiscalOriginal = doc2.LastChild.ChildNodes[4].FirstChild.Attributes["UUID"].Value;
                        // The file name is UUID, then the receptor name with invalid file-name
                        // characters and spaces turned into underscores, then Fecha with '-', 'T'
                        // and ':' also replaced by underscores.
                        string nombreFiscal = $"{FolioFiscalOriginal}_{string.Join("_", Receptor.Attributes["Nombre"].Value.Split(System.IO.Path.GetInvalidFileNameChars())).Replace(" ", "_")}_{rootNode.Attributes["Fecha"].Value.Replace("-", "_").Replace("T", "_").Replace(":", "_")}";

                        using (FileStream archivo = new FileStream(downloadsFolder + System.IO.Path.DirectorySeparatorChar + nombreFiscal + ".xml", FileMode.Create, FileAccess.ReadWrite))
                        {
                            byte[] file = Encoding.UTF8.GetBytes(result.xml);
                            archivo.Write(file, 0, file.Length);
                        }
                        using (FileStream archivo = new FileStream(downloadsFolder + System.IO.Path.DirectorySeparatorChar + nombreFiscal + ".pdf", FileMode.Create, FileAccess.ReadWrite))
                        {
                            // The PDF is Base64-decoded before writing. An invalid string throws
                            // FormatException, which the catch below shows as an alert.
                            byte[] file = Convert.FromBase64String(result.pdf);
                            archivo.Write(file, 0, file.Length);
                        }

                        // The same command is sent with the id returned by the first call, now
                        // carrying the Factura label, the UUID, the stamped XML bytes, the PDF
                        // bytes and factComplemento.
                        negocios.commandText = "CrearFacCompgmt";
                        negocios.dataCommand = new Dictionary<string, object>();
                        negocios.dataCommand.Add("iId", dt.Rows[0]["fac_id"].ToString());
                        negocios.dataCommand.Add("iClient", ((Cliente)cntfacts.SelectedItem).Id);
                        negocios.dataCommand.Add("Factura", $"DORBENO{dt.Rows[0]["fac_id"]}");
                        negocios.dataCommand.Add("FolioFiscal", FolioFiscalOriginal);
                        negocios.dataCommand.Add("DocFact", Encoding.UTF8.GetBytes(result.xml));
                        negocios.dataCommand.Add("DocFactPdf", Convert.FromBase64String(result.pdf));
                        negocios.dataCommand.Add("FactComp", factComplemento);
                        // Costo is the same base value written as TotalTrasladosBaseIVA16.
                        negocios.dataCommand.Add("Costo", (subtotal - subtotaliva + subtotalret).ToString("0.00"));
                        negocios.dataCommand.Add("Descripcion", comentario.Text);
                        negocios.dataCommand.Add("stFact", "2");
                        negocios.dataCommand.Add("iUi", DraveTra.Usuarios.DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString());
                        negocios.ProcesarSolicitudes();

                        // The stamped record is linked to the entry it pays. An empty Folio is
                        // sent as "0".
                        foreach (ConceptosComplemento conc in listc)
                        {
                            if (listc.IndexOf(conc) == listc.IndexOf(conceptosCompInd))
                            {
                                negocios.commandText = "FactsComplementos";
                                negocios.dataCommand = new Dictionary<string, object>();
                                negocios.dataCommand.Add("iId", dt.Rows[0]["fac_id"].ToString());
                                negocios.dataCommand.Add("iFactid", string.IsNullOrEmpty(conc.Folio) ? "0" : conc.Folio);
                                negocios.ProcesarSolicitudes();
                            }
                        }
                    }
                    else
                    {
                        wsTimbrado.XmlYPdfResponse result;
                        // The production branch calls Facturar and then repeats the saving and
                        // recording steps of the test branch.
                        result = await Facturar(xmlString);

                        string downloadsFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                        XmlDocument doc2 = new XmlDocument();
                        doc2.LoadXml(result.xml);
                        // The UUID is read by the same positional lookup as in the test branch,
                        // with the same dependence on child order.
                        string FolioFiscalOriginal = doc2.LastChild.ChildNodes[4].FirstChild.Attributes["UUID"].Value;
                        string nombreFiscal = $"{FolioFiscalOriginal}_{string.Join("_", Receptor.Attributes["Nombre"].Value.Split(System.IO.Path.GetInvalidFileNameChars())).Replace(" ", "_")}_{rootNode.Attributes["Fecha"].Value.Replace("-", "_").Replace("T", "_").Replace(":", "_")}";
                        using (FileStream archivo = new FileStream(downloadsFolder + System.IO.Path.DirectorySeparatorChar + nombreFiscal + ".xml", FileMode.Create, FileAccess.ReadWrite))
                        {
                            byte[] file = Encoding.UTF8.GetBytes(result.xml);
                            archivo.Write(file, 0, file.Length);
                        }
                        using (FileStream archivo = new FileStream(downloadsFolder + System.IO.Path.DirectorySeparatorChar + nombreFiscal + ".pdf", FileMode.Create, FileAccess.ReadWrite))
                        {
                            byte[] file = Convert.FromBase64String(result.pdf);
                            archivo.Write(file, 0, file.Length);
                        }

                        // The record is updated with the stamped content, as in the test branch.
                        negocios.commandText = "CrearFacCompgmt";
                        negocios.dataCommand = new Dictionary<string, object>();
                        negocios.dataCommand.Add("iId", dt.Rows[0]["fac_id"].ToString());
                        negocios.dataCommand.Add("iClient", ((Cliente)cntfacts.SelectedItem).Id);
                        negocios.dataCommand.Add("Factura", $"DORBENO{dt.Rows[0]["fac_id"]}");
                        negocios.dataCommand.Add("FolioFiscal", FolioFiscalOriginal);
                        negocios.dataCommand.Add("DocFact", Encoding.UTF8.GetBytes(result.xml));
                        negocios.dataCommand.Add("DocFactPdf", Convert.FromBase64String(result.pdf));
                        negocios.dataCommand.Add("FactComp", factComplemento);
                        negocios.dataCommand.Add("Costo", (subtotal - subtotaliva + subtotalret).ToString("0.00"));
                        negocios.dataCommand.Add("Descripcion", comentario.Text);
                        negocios.dataCommand.Add("stFact", "2");
                        negocios.dataCommand.Add("iUi", DraveTra.Usuarios.DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString());
                        negocios.ProcesarSolicitudes();

                        // The link to the paid entry is made as in the test branch, with "0" for
                        // an empty Folio.
                        foreach (ConceptosComplemento conc in listc)
                        {
                            if (listc.IndexOf(conc) == listc.IndexOf(conceptosCompInd))
                            {
                                negocios.commandText = "FactsComplementos";
                                negocios.dataCommand = new Dictionary<string, object>();
                                negocios.dataCommand.Add("iId", dt.Rows[0]["fac_id"].ToString());
                                negocios.dataCommand.Add("iFactid", string.IsNullOrEmpty(conc.Folio) ? "0" : conc.Folio);
                                negocios.ProcesarSolicitudes();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is shown. The loop then moves on to the next
                    // entry, and the record created at the start of this iteration keeps the
                    // values it was created with.
                    await App.Current.MainPage.DisplayAlert("FACTURAS DORBENO", ex.Message, "OK");
                }
            }
        }
    }

    // The indicator is hidden only after the loop completes. An exception raised outside the try
    // block leaves the method before these lines run.
    timbrando.IsVisible = false;
    timbrando.IsRunning = false;
}
}
