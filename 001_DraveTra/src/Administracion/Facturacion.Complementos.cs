/*
 * Builds, stamps and records one CFDI 4.0 payment receipt with a Pagos 2.0 complement for the
 * invoices held in listc. TimbrarComplementos first creates a placeholder record with
 * CrearFacCompgmt to obtain fac_id, then assembles the XML from form selections and every
 * non-caption listc row, summing paid amounts and taxes into Totales, Pago and ImpuestosP. The
 * stamping service is chosen by SettingsClase.Test; it returns XML and a base64 PDF, which are
 * saved to Downloads and written into the same record, and each invoice folio is then linked
 * through FactsComplementos. timbrar_Clicked forces test mode for one run, while
 * timbrarprod_Clicked keeps the current setting.
 */
using CapaDeNegocio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;
using DraveTra.Usuarios;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics.Platform;
using static Microsoft.Maui.ApplicationModel.Permissions;
using SAT_Catalogos;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Shapes;
using wsTestTimbrado;
using System.Xml.Serialization;
using wsTimbrado;
using CalendarView.MAUI;
using static Microsoft.Maui.Controls.VisualStateManager;
using static System.Net.WebRequestMethods;

namespace DraveTra.Administracion;

public partial class Facturacion : ContentView
{
    /// <summary>
    /// Needs selections in cntfacts, tipocomprobante, tiporelacion, emisorRF, receptorRF,
    /// receptorusocfdi, claveprodserv, objetoimpuesto and formapago (plus impuestotraslado when
    /// taxes exist), and parsable dates in fechatimbrado and fechapago. Anything thrown before the
    /// service call escapes to the caller; later failures are shown in an alert.
    /// </summary>
    private async Task TimbrarComplementos()
    {
        timbrando.IsVisible = true;
        timbrando.IsRunning = true;

        // Inserts a placeholder record: iId 0 asks for a new one, with placeholder texts, empty
        // documents and cost 0.00. The fac_id of the first returned row becomes the receipt's
        // Folio and later identifies the same record for the update.
        CapaDeNegocio.CapaDeNegocio NuevaFactura = new();
        NuevaFactura.commandText = "CrearFacCompgmt";
        NuevaFactura.dataCommand = new Dictionary<string, object>();
        NuevaFactura.dataCommand.Add("iId", "0");
        NuevaFactura.dataCommand.Add("iClient", ((Cliente)cntfacts.SelectedItem).Id);
        NuevaFactura.dataCommand.Add("Factura", "prf");
        NuevaFactura.dataCommand.Add("FolioFiscal", "prf");
        NuevaFactura.dataCommand.Add("DocFact", new byte[] { });
        NuevaFactura.dataCommand.Add("DocFactPdf", new byte[] { });
        NuevaFactura.dataCommand.Add("FactComp", new byte[] { });
        NuevaFactura.dataCommand.Add("Costo", "0.00");
        NuevaFactura.dataCommand.Add("Descripcion", comentario.Text);
        NuevaFactura.dataCommand.Add("stFact", "2");
        NuevaFactura.dataCommand.Add("iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString());
        DataTable infact = NuevaFactura.ProcesarSolicitudes();

        XmlDocument xmlDocument = new XmlDocument();
        // The root is filled with attributes and children first and attached to the document only
        // at the end.
        XmlNode rootNode = xmlDocument.CreateNode(XmlNodeType.Element, "cfdi", "Comprobante", "http://www.sat.gob.mx/cfd/4");
        // The xsi-prefixed schemaLocation attribute is appended empty and then given the CFDI 4.0
        // and Pagos 2.0 schema pairs through its qualified name.
        XmlAttribute attribute = xmlDocument.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
        rootNode.Attributes.Append(attribute);
        rootNode.Attributes.GetNamedItem("xsi:schemaLocation").Value = @"http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd http://www.sat.gob.mx/Pagos20 http://www.sat.gob.mx/sitio_internet/cfd/Pagos/Pagos20.xsd";

        attribute = xmlDocument.CreateAttribute("Version");
        attribute.Value = "4.0";
        rootNode.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Serie");
        attribute.Value = "DORBENO";
        rootNode.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Folio");
        attribute.Value = infact.Rows[0]["fac_id"].ToString();
        rootNode.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Fecha");
        // Parses the stamping date with the current culture and writes it as yyyy-MM-ddTHH:mm:ss
        // without a zone.
        attribute.Value = DateTime.Parse(fechatimbrado.Text).ToString("yyyy-MM-dd'T'HH:mm:ss");
        rootNode.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("NoCertificado");
        attribute.Value = "00000000000000000000";
        rootNode.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Moneda");
        attribute.Value = "XXX";
        rootNode.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("TipoDeComprobante");
        attribute.Value = ((Catalogos)tipocomprobante.SelectedItem).clave;
        rootNode.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Exportacion");
        attribute.Value = "01";
        rootNode.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("LugarExpedicion");
        attribute.Value = emisorDF.Text;
        rootNode.Attributes.Append(attribute);

        // A payment receipt carries zero SubTotal and Total at the root; the paid amount appears
        // as Monto in the Pagos complement.
        attribute = xmlDocument.CreateAttribute("SubTotal");
        attribute.Value = "0";
        rootNode.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Total");
        attribute.Value = "0";
        rootNode.Attributes.Append(attribute);

        // One CfdiRelacionado per invoice row, all under the single relation type chosen in
        // tiporelacion; IndexOf > 0 skips the caption row at index 0.
        XmlNode CfdiRelacionados = xmlDocument.CreateNode(XmlNodeType.Element, "cfdi", "CfdiRelacionados", "http://www.sat.gob.mx/cfd/4");
        attribute = xmlDocument.CreateAttribute("TipoRelacion");
        attribute.Value = ((Catalogos)tiporelacion.SelectedItem).clave;
        CfdiRelacionados.Attributes.Append(attribute);

        foreach (var NuevoConcepto in listc)
        {
            if (listc.IndexOf(NuevoConcepto) > 0)
            {
                XmlNode CfdiRelacionado = xmlDocument.CreateNode(XmlNodeType.Element, "cfdi", "CfdiRelacionado", "http://www.sat.gob.mx/cfd/4");
                attribute = xmlDocument.CreateAttribute("UUID");
                attribute.Value = NuevoConcepto.UUID;
                CfdiRelacionado.Attributes.Append(attribute);
                CfdiRelacionados.AppendChild(CfdiRelacionado);
            }
        }

        rootNode.AppendChild(CfdiRelacionados);

        XmlNode Emisor = xmlDocument.CreateNode(XmlNodeType.Element, "cfdi", "Emisor", "http://www.sat.gob.mx/cfd/4");
        attribute = xmlDocument.CreateAttribute("Rfc");
        attribute.Value = emisorRfc.Text;
        Emisor.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Nombre");
        attribute.Value = emisor_nombre_comercial.Text;
        Emisor.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("RegimenFiscal");
        attribute.Value = ((Catalogos)emisorRF.SelectedItem).clave;
        Emisor.Attributes.Append(attribute);
        rootNode.AppendChild(Emisor);

        XmlNode Receptor = xmlDocument.CreateNode(XmlNodeType.Element, "cfdi", "Receptor", "http://www.sat.gob.mx/cfd/4");
        attribute = xmlDocument.CreateAttribute("Rfc");
        attribute.Value = receptorRfc.Text;
        Receptor.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Nombre");
        attribute.Value = receptor_nombre_comercial.Text;
        Receptor.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("RegimenFiscalReceptor");
        attribute.Value = ((Catalogos)receptorRF.SelectedItem).clave;
        Receptor.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("DomicilioFiscalReceptor");
        attribute.Value = receptorDF.Text;
        Receptor.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("UsoCFDI");
        attribute.Value = ((Catalogos)receptorusocfdi.SelectedItem).clave;
        Receptor.Attributes.Append(attribute);
        rootNode.AppendChild(Receptor);

        XmlNode Conceptos = xmlDocument.CreateNode(XmlNodeType.Element, "cfdi", "Conceptos", "http://www.sat.gob.mx/cfd/4");
        rootNode.AppendChild(Conceptos);

        XmlNode Concepto = xmlDocument.CreateNode(XmlNodeType.Element, "cfdi", "Concepto", "http://www.sat.gob.mx/cfd/4");
        attribute = xmlDocument.CreateAttribute("ClaveProdServ");
        // The product clave is a comma-separated text: part 0 becomes ClaveProdServ and part 1
        // ClaveUnidad, so "78101803,E48,..." yields 78101803 and E48. The single concept is fixed
        // at quantity 1 and zero value.
        attribute.Value = ((Catalogos)claveprodserv.SelectedItem).clave.Split(',')[0];
        Concepto.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Cantidad");
        attribute.Value = "1";
        Concepto.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("ClaveUnidad");
        attribute.Value = ((Catalogos)claveprodserv.SelectedItem).clave.Split(',')[1];
        Concepto.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Descripcion");
        attribute.Value = "Pago";
        Concepto.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("ValorUnitario");
        attribute.Value = "0";
        Concepto.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("Importe");
        attribute.Value = "0";
        Concepto.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("ObjetoImp");
        attribute.Value = ((Catalogos)objetoimpuesto.SelectedItem).clave;
        Concepto.Attributes.Append(attribute);
        Conceptos.AppendChild(Concepto);

        XmlNode Complemento = xmlDocument.CreateNode(XmlNodeType.Element, "cfdi", "Complemento", "http://www.sat.gob.mx/cfd/4");
        rootNode.AppendChild(Complemento);

        // Totales is attached before Pago to keep that element order, but its attributes are added
        // only after the loop has summed every invoice.
        XmlNode Pagos = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "Pagos", "http://www.sat.gob.mx/Pagos20");
        attribute = xmlDocument.CreateAttribute("Version");
        attribute.Value = "2.0";
        Pagos.Attributes.Append(attribute);
        Complemento.AppendChild(Pagos);

        XmlNode Totales = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "Totales", "http://www.sat.gob.mx/Pagos20");
        Pagos.AppendChild(Totales);

        XmlNode Pago = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "Pago", "http://www.sat.gob.mx/Pagos20");
        attribute = xmlDocument.CreateAttribute("FechaPago");
        attribute.Value = DateTime.Parse(fechapago.Text).ToString("yyyy-MM-dd'T'HH:mm:ss");
        Pago.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("FormaDePagoP");
        // Parentheses are removed from the selected clave, so (x) becomes x.
        attribute.Value = ((Catalogos)formapago.SelectedItem).clave.Replace("(","").Replace(")","");
        Pago.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("MonedaP");
        attribute.Value = "MXN";
        Pago.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("TipoCambioP");
        attribute.Value = "1";
        Pago.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("CtaBeneficiario");
        attribute.Value = "0000000000";
        Pago.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("CtaOrdenante");
        // A blank ordering account still produces the attribute, with an empty value.
        attribute.Value = string.IsNullOrEmpty(cuentaordenante.Text) ? "" : cuentaordenante.Text;
        Pago.Attributes.Append(attribute);

        Pagos.AppendChild(Pago);

        // subtotal accumulates ImpPagado, RET the retained amounts and TTI the transferred
        // amounts, across all invoice rows.
        decimal subtotal = decimal.Parse("0.00");
        decimal RET = decimal.Parse("0.00");
        decimal TTI = decimal.Parse("0.00");
        string Numerosdeoperacion = "";
        foreach (var NuevoConcepto in listc)
        {
            if (listc.IndexOf(NuevoConcepto) > 0)
            {
                XmlNode DoctoRelacionado = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "DoctoRelacionado", "http://www.sat.gob.mx/Pagos20");
                attribute = xmlDocument.CreateAttribute("IdDocumento");
                attribute.Value = NuevoConcepto.UUID;
                DoctoRelacionado.Attributes.Append(attribute);

                attribute = xmlDocument.CreateAttribute("Serie");
                attribute.Value = NuevoConcepto.Serie;
                DoctoRelacionado.Attributes.Append(attribute);

                attribute = xmlDocument.CreateAttribute("Folio");
                attribute.Value = NuevoConcepto.Folio;
                DoctoRelacionado.Attributes.Append(attribute);

                attribute = xmlDocument.CreateAttribute("MonedaDR");
                attribute.Value = NuevoConcepto.MonedaDR;
                DoctoRelacionado.Attributes.Append(attribute);
                
                attribute = xmlDocument.CreateAttribute("ImpPagado");
                attribute.Value = NuevoConcepto.ImpPagado;
                DoctoRelacionado.Attributes.Append(attribute);

                attribute = xmlDocument.CreateAttribute("ImpSaldoAnt");
                attribute.Value = NuevoConcepto.ImpSaldoAnt;
                DoctoRelacionado.Attributes.Append(attribute);

                attribute = xmlDocument.CreateAttribute("ImpSaldoInsoluto");
                attribute.Value = NuevoConcepto.ImpSaldoInsoluto;
                DoctoRelacionado.Attributes.Append(attribute);

                // ObjetoImpDR, NumParcialidad and EquivalenciaDR are written as constants,
                // independent of the row's own fields.
                attribute = xmlDocument.CreateAttribute("ObjetoImpDR");
                attribute.Value = "02";
                DoctoRelacionado.Attributes.Append(attribute);

                attribute = xmlDocument.CreateAttribute("NumParcialidad");
                attribute.Value = "1";
                DoctoRelacionado.Attributes.Append(attribute);

                attribute = xmlDocument.CreateAttribute("EquivalenciaDR");
                attribute.Value = "1";
                DoctoRelacionado.Attributes.Append(attribute);
                // Only rows 1 to 10 add Serie plus Folio to NumOperacion. Rows A/100 and A/101
                // give "A100,A101,", and the trailing comma is trimmed when the attribute is
                // written.
                if(listc.IndexOf(NuevoConcepto) < 11)
                {
                    Numerosdeoperacion = Numerosdeoperacion + NuevoConcepto.Serie + NuevoConcepto.Folio + ",";
                }
                // Sums the attribute just written; the text is parsed as a decimal with the
                // current culture.
                subtotal += decimal.Parse(DoctoRelacionado.Attributes["ImpPagado"].Value);

                // ImpuestosDR is added only when the source invoice had a retention or transfer
                // total.
                if (!string.IsNullOrEmpty(NuevoConcepto.ImporteDRRet) || !string.IsNullOrEmpty(NuevoConcepto.ImporteDRIva))
                {
                    XmlNode ImpuestosDR = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "ImpuestosDR", "http://www.sat.gob.mx/Pagos20");

                    if (!string.IsNullOrEmpty(NuevoConcepto.ImporteDRRet))
                    {
                        XmlNode RetencionesDR = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "RetencionesDR", "http://www.sat.gob.mx/Pagos20");

                        XmlNode RetencionDR = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "RetencionDR", "http://www.sat.gob.mx/Pagos20");
                        attribute = xmlDocument.CreateAttribute("ImpuestoDR");
                        attribute.Value = NuevoConcepto.ImpuestoDRRet;
                        RetencionDR.Attributes.Append(attribute);

                        attribute = xmlDocument.CreateAttribute("TasaOCuotaDR");
                        attribute.Value = NuevoConcepto.TasaOCuotaDRRet;
                        RetencionDR.Attributes.Append(attribute);

                        attribute = xmlDocument.CreateAttribute("ImporteDR");
                        attribute.Value = NuevoConcepto.ImporteDRRet;
                        RetencionDR.Attributes.Append(attribute);

                        attribute = xmlDocument.CreateAttribute("TipoFactorDR");
                        attribute.Value = "Tasa";
                        RetencionDR.Attributes.Append(attribute);

                        attribute = xmlDocument.CreateAttribute("BaseDR");
                        // The expression equals ImporteDR divided by the rate, so 40.00 at
                        // 0.040000 gives a BaseDR of 1000.00; a configured rate of zero throws
                        // DivideByZeroException.
                        attribute.Value = (decimal.Parse(NuevoConcepto.ImporteDRRet) * 100 / (100 * decimal.Parse(NuevoConcepto.TasaOCuotaDRRet))).ToString("0.00");
                        RetencionDR.Attributes.Append(attribute);

                        RetencionesDR.AppendChild(RetencionDR);
                        ImpuestosDR.AppendChild(RetencionesDR);
                        RET += decimal.Parse(RetencionDR.Attributes["ImporteDR"].Value);
                    }
                    if (!string.IsNullOrEmpty(NuevoConcepto.ImporteDRIva))
                    {
                        XmlNode TrasladosDR = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "TrasladosDR", "http://www.sat.gob.mx/Pagos20");

                        XmlNode TrasladoDR = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "TrasladoDR", "http://www.sat.gob.mx/Pagos20");
                        attribute = xmlDocument.CreateAttribute("ImpuestoDR");
                        attribute.Value = NuevoConcepto.ImpuestoDRIva;
                        TrasladoDR.Attributes.Append(attribute);

                        attribute = xmlDocument.CreateAttribute("TasaOCuotaDR");
                        attribute.Value = NuevoConcepto.TasaOCuotaDRIva;
                        TrasladoDR.Attributes.Append(attribute);

                        attribute = xmlDocument.CreateAttribute("ImporteDR");
                        attribute.Value = NuevoConcepto.ImporteDRIva;
                        TrasladoDR.Attributes.Append(attribute);

                        attribute = xmlDocument.CreateAttribute("TipoFactorDR");
                        attribute.Value = "Tasa";
                        TrasladoDR.Attributes.Append(attribute);

                        attribute = xmlDocument.CreateAttribute("BaseDR");
                        // The same base derivation for transferred tax: 160.00 at 0.160000 gives
                        // 1000.00.
                        attribute.Value = (decimal.Parse(NuevoConcepto.ImporteDRIva) * 100 / (100 * decimal.Parse(NuevoConcepto.TasaOCuotaDRIva))).ToString("0.00");
                        TrasladoDR.Attributes.Append(attribute);

                        TrasladosDR.AppendChild(TrasladoDR);
                        ImpuestosDR.AppendChild(TrasladosDR);
                        TTI += decimal.Parse(TrasladoDR.Attributes["ImporteDR"].Value);
                    }
                    DoctoRelacionado.AppendChild(ImpuestosDR);
                }

                Pago.AppendChild(DoctoRelacionado);
            }
        }

        // The totals are written even when zero. With paid 1120.00, transferred 160.00 and
        // retained 40.00, the values are TotalRetencionesIVA 40.00, TotalTrasladosImpuestoIVA16
        // 160.00, TotalTrasladosBaseIVA16 1120.00 − 160.00 + 40.00 = 1000.00 and MontoTotalPagos
        // 1120.00.
        attribute = xmlDocument.CreateAttribute("TotalRetencionesIVA");
        attribute.Value = RET.ToString("0.00");
        Totales.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("TotalTrasladosImpuestoIVA16");
        attribute.Value = TTI.ToString("0.00");
        Totales.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("TotalTrasladosBaseIVA16");
        attribute.Value = (subtotal - TTI + RET).ToString("0.00");
        Totales.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("MontoTotalPagos");
        attribute.Value = subtotal.ToString("0.00");
        Totales.Attributes.Append(attribute);

        // Monto equals MontoTotalPagos because the receipt holds a single Pago.
        attribute = xmlDocument.CreateAttribute("Monto");
        attribute.Value = subtotal.ToString("0.00");
        Pago.Attributes.Append(attribute);

        attribute = xmlDocument.CreateAttribute("NumOperacion");
        attribute.Value = Numerosdeoperacion.Trim(',');
        Pago.Attributes.Append(attribute);

        // ImpuestosP is always appended; when both sums are zero it stays without children.
        XmlNode ImpuestosP = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "ImpuestosP", "http://www.sat.gob.mx/Pagos20");
        Pago.AppendChild(ImpuestosP);
        if (RET > 0)
        {
            XmlNode RetencionesP = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "RetencionesP", "http://www.sat.gob.mx/Pagos20");
            ImpuestosP.AppendChild(RetencionesP);

            XmlNode RetencionP = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "RetencionP", "http://www.sat.gob.mx/Pagos20");
            RetencionesP.AppendChild(RetencionP);
            attribute = xmlDocument.CreateAttribute("ImpuestoP");
            // Both the retention and the transfer summary take their ImpuestoP code from the
            // impuestotraslado selection.
            attribute.Value = ((Catalogos)impuestotraslado.SelectedItem).clave;
            RetencionP.Attributes.Append(attribute);

            attribute = xmlDocument.CreateAttribute("ImporteP");
            attribute.Value = RET.ToString("0.00");
            RetencionP.Attributes.Append(attribute);
        }
        if(TTI>0)
        {
            XmlNode TrasladosP = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "TrasladosP", "http://www.sat.gob.mx/Pagos20");
            ImpuestosP.AppendChild(TrasladosP);

            XmlNode TrasladoP = xmlDocument.CreateNode(XmlNodeType.Element, "pago20", "TrasladoP", "http://www.sat.gob.mx/Pagos20");
            TrasladosP.AppendChild(TrasladoP);
            attribute = xmlDocument.CreateAttribute("ImpuestoP");
            attribute.Value = ((Catalogos)impuestotraslado.SelectedItem).clave;
            TrasladoP.Attributes.Append(attribute);

            attribute = xmlDocument.CreateAttribute("ImporteP");
            attribute.Value = TTI.ToString("0.00");
            TrasladoP.Attributes.Append(attribute);

            attribute = xmlDocument.CreateAttribute("TipoFactorP");
            attribute.Value = "Tasa";
            TrasladoP.Attributes.Append(attribute);

            attribute = xmlDocument.CreateAttribute("TasaOCuotaP");
            // The rate again comes from sisiva with six decimals, and BaseP is ImporteP divided by
            // it, so 160.00 / 0.160000 gives 1000.00.
            attribute.Value = decimal.Parse(DataAplication.GetInstance().dtConfig.Rows[0]["sisiva"].ToString()).ToString("0.000000");
            TrasladoP.Attributes.Append(attribute);

            attribute = xmlDocument.CreateAttribute("BaseP");
            attribute.Value = (decimal.Parse(TrasladoP.Attributes["ImporteP"].Value) / decimal.Parse(TrasladoP.Attributes["TasaOCuotaP"].Value)).ToString("0.00");
            TrasladoP.Attributes.Append(attribute);
        }

        xmlDocument.AppendChild(rootNode);

        using (MemoryStream output = new MemoryStream())
        {
            // The XML is serialized to memory and decoded as UTF-8 so that namespace declarations
            // can be edited as text before sending.
            xmlDocument.Save(output);
            string outputString = System.Text.Encoding.UTF8.GetString(output.ToArray());
            outputString = outputString.Replace(" xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\"", " xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.sat.gob.mx/TimbreFiscalDigital http://www.sat.gob.mx/sitio_internet/cfd/TimbreFiscalDigital/TimbreFiscalDigitalv11.xsd\"");
            // XmlDocument declares pago20 on the first element that uses it, Pagos; these two
            // replacements remove that declaration and place it on the root instead.
            outputString = outputString.Replace(" xmlns:pago20=\"http://www.sat.gob.mx/Pagos20\"", "");
            outputString = outputString.Replace("<cfdi:Comprobante", "<cfdi:Comprobante xmlns:pago20=\"http://www.sat.gob.mx/Pagos20\"");
            try
            {
                // SettingsClase.Test chooses between FacturarTest and Facturar; apart from the
                // service call and its response type, the two branches follow the same steps.
                if (SettingsClase.GetInstance().Test)
                {
                    wsTestTimbrado.XmlYPdfResponse respuesta = await FacturarTest(outputString);
                    string directoryPath = System.IO.Path.Combine(
                   Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                    XmlDocument Documento = new();
                    Documento.LoadXml(respuesta.xml);
                    // Index 4 matches the order built above (CfdiRelacionados, Emisor, Receptor,
                    // Conceptos, Complemento), and the stamp carrying UUID must be the first child
                    // of Complemento.
                    string uuid = Documento.LastChild.ChildNodes[4].FirstChild.Attributes["UUID"].Value;
                    // Characters invalid in file names split the receiver name and are rejoined
                    // with underscores. For example, receiver Foo/Bar Co gives
                    // uuid_Foo_Bar_Co_yyyy_MM_dd_HH_mm_ss.
                    string filename = uuid + "_" + string.Join("_", Receptor.Attributes["Nombre"].Value.Split(System.IO.Path.GetInvalidFileNameChars())).Replace(" ", "_") + "_" + rootNode.Attributes["Fecha"].Value.Replace("-", "_").Replace("T", "_").Replace(":", "_");

                    // FileMode.Create overwrites any earlier file with the same name.
                    using (FileStream stream = new FileStream(directoryPath + System.IO.Path.DirectorySeparatorChar + filename + ".xml", FileMode.Create, FileAccess.ReadWrite))
                    {
                        byte[] buffer = Encoding.UTF8.GetBytes(respuesta.xml);
                        stream.Write(buffer, 0, buffer.Length);
                    }

                    using (FileStream stream2 = new FileStream(directoryPath + System.IO.Path.DirectorySeparatorChar + filename + ".pdf", FileMode.Create, FileAccess.ReadWrite))
                    {
                        // An invalid base64 PDF throws here, after the XML file has already been
                        // written, and ends in the alert.
                        byte[] buffer2 = Convert.FromBase64String(respuesta.pdf);
                        stream2.Write(buffer2, 0, buffer2.Length);
                    }
                    NuevaFactura.commandText = "CrearFacCompgmt";
                    NuevaFactura.dataCommand = new Dictionary<string, object>();
                    // Updates the record created at the start, using the same iId. Factura is the
                    // Serie text followed by fac_id, FolioFiscal is the stamped UUID, the
                    // documents are the XML and PDF bytes plus the factComplemento field, and
                    // Costo is the tax base (1000.00 in the totals example).
                    NuevaFactura.dataCommand.Add("iId", infact.Rows[0]["fac_id"].ToString());
                    NuevaFactura.dataCommand.Add("iClient", ((Cliente)cntfacts.SelectedItem).Id);
                    NuevaFactura.dataCommand.Add("Factura", "DORBENO" + infact.Rows[0]["fac_id"].ToString());
                    NuevaFactura.dataCommand.Add("FolioFiscal", uuid);
                    NuevaFactura.dataCommand.Add("DocFact", Encoding.UTF8.GetBytes(respuesta.xml));
                    NuevaFactura.dataCommand.Add("DocFactPdf", Convert.FromBase64String(respuesta.pdf));
                    NuevaFactura.dataCommand.Add("FactComp", factComplemento);
                    NuevaFactura.dataCommand.Add("Costo", (subtotal - TTI + RET).ToString("0.00"));
                    NuevaFactura.dataCommand.Add("Descripcion", comentario.Text);
                    NuevaFactura.dataCommand.Add("stFact", "2");
                    NuevaFactura.dataCommand.Add("iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString());
                    NuevaFactura.ProcesarSolicitudes();
                    // Each invoice row is linked to this receipt's fac_id by its Folio, or by 0
                    // when the Folio is empty.
                    foreach (var NuevoConcepto in listc.Where(x => listc.IndexOf(x) > 0))
                    {
                            NuevaFactura.commandText = "FactsComplementos";
                            NuevaFactura.dataCommand = new Dictionary<string, object>();
                            NuevaFactura.dataCommand.Add("iId", infact.Rows[0]["fac_id"].ToString());
                            NuevaFactura.dataCommand.Add("iFactid", string.IsNullOrEmpty(NuevoConcepto.Folio) ? "0" : NuevoConcepto.Folio);
                            NuevaFactura.ProcesarSolicitudes();
                    }
                }
                else
                {
                    // Production service; from here the steps match the test branch.
                    wsTimbrado.XmlYPdfResponse respuesta = await Facturar(outputString);
                    string directoryPath = System.IO.Path.Combine(
                   Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                    XmlDocument Documento = new();
                    Documento.LoadXml(respuesta.xml);
                    string uuid = Documento.LastChild.ChildNodes[4].FirstChild.Attributes["UUID"].Value;
                    string filename = uuid + "_" + string.Join("_", Receptor.Attributes["Nombre"].Value.Split(System.IO.Path.GetInvalidFileNameChars())).Replace(" ", "_") + "_" + rootNode.Attributes["Fecha"].Value.Replace("-", "_").Replace("T", "_").Replace(":", "_");

                    using (FileStream stream = new FileStream(directoryPath + System.IO.Path.DirectorySeparatorChar + filename + ".xml", FileMode.Create, FileAccess.ReadWrite))
                    {
                        byte[] buffer = Encoding.UTF8.GetBytes(respuesta.xml);
                        stream.Write(buffer, 0, buffer.Length);
                    }

                    using (FileStream stream2 = new FileStream(directoryPath + System.IO.Path.DirectorySeparatorChar + filename + ".pdf", FileMode.Create, FileAccess.ReadWrite))
                    {
                        byte[] buffer2 = Convert.FromBase64String(respuesta.pdf);
                        stream2.Write(buffer2, 0, buffer2.Length);
                    }
                    NuevaFactura.commandText = "CrearFacCompgmt";
                    NuevaFactura.dataCommand = new Dictionary<string, object>();
                    NuevaFactura.dataCommand.Add("iId", infact.Rows[0]["fac_id"].ToString());
                    NuevaFactura.dataCommand.Add("iClient", ((Cliente)cntfacts.SelectedItem).Id);
                    NuevaFactura.dataCommand.Add("Factura", "DORBENO" + infact.Rows[0]["fac_id"].ToString());
                    NuevaFactura.dataCommand.Add("FolioFiscal", uuid);
                    NuevaFactura.dataCommand.Add("DocFact", Encoding.UTF8.GetBytes(respuesta.xml));
                    NuevaFactura.dataCommand.Add("DocFactPdf", Convert.FromBase64String(respuesta.pdf));
                    NuevaFactura.dataCommand.Add("FactComp", factComplemento);
                    NuevaFactura.dataCommand.Add("Costo", (subtotal - TTI + RET).ToString("0.00"));
                    NuevaFactura.dataCommand.Add("Descripcion", comentario.Text);
                    NuevaFactura.dataCommand.Add("stFact", "2");
                    NuevaFactura.dataCommand.Add("iUi", DataAplication.GetInstance().dt.Rows[0]["usr_id"].ToString());
                    NuevaFactura.ProcesarSolicitudes();
                    foreach (var NuevoConcepto in listc.Where(x => listc.IndexOf(x) > 0))
                    {
                        NuevaFactura.commandText = "FactsComplementos";
                        NuevaFactura.dataCommand = new Dictionary<string, object>();
                        NuevaFactura.dataCommand.Add("iId", infact.Rows[0]["fac_id"].ToString());
                        NuevaFactura.dataCommand.Add("iFactid", string.IsNullOrEmpty(NuevoConcepto.Folio) ? "0" : NuevoConcepto.Folio);
                        NuevaFactura.ProcesarSolicitudes();
                    }
                    }

            }
            catch (Exception ex)
            {
                // Reports any failure from the service call onward with the exception message; the
                // record created at the start keeps whatever values it had reached.
                await App.Current.MainPage.DisplayAlert("FACTURAS DORBENO", ex.Message, "OK");
            }
        }
        timbrando.IsVisible = false;
                    timbrando.IsRunning = false;
                }
    /// <summary>
    /// Saves the Test setting, forces it on for the awaited stamping call, and restores it
    /// afterwards. A payment receipt type runs the complement methods and any other type runs the
    /// invoice methods; with tipofacturacion toggled the batch variant runs, otherwise the
    /// Individual one.
    /// </summary>
    private async void timbrar_Clicked(object sender, EventArgs e)
    {
        bool initial = SettingsClase.GetInstance().Test;
        if (!SettingsClase.GetInstance().Test )
        {
                        SettingsClase.GetInstance().Test = true;
                }
        if (((Catalogos)tipocomprobante.SelectedItem).fdescripcion != "P - PAGO")
        {
            if (tipofacturacion.IsToggled)
            {
                await TimbrarFacturas();

            }
            else
            {
                await TimbrarFacturasIndividual();
            }
        }
        else
            {
                if (tipofacturacion.IsToggled)
                {
                await TimbrarComplementos();

                }
                else
                {
                await TimbrarComplementosIndividual();
                }
            }
        SettingsClase.GetInstance().Test = initial;
    }
    /// <summary>
    /// Uses the same dispatch as timbrar_Clicked but under the current Test setting. The calls are
    /// not awaited, so the handler returns once the chosen method reaches its first await.
    /// </summary>
    private void timbrarprod_Clicked(object sender, EventArgs e)
    {
        if (((Catalogos)tipocomprobante.SelectedItem).fdescripcion != "P - PAGO")
        {
            if (tipofacturacion.IsToggled)
            {
                TimbrarFacturas();

            }
            else
            {
                TimbrarFacturasIndividual();
            }
        }
        else
        {
            if (tipofacturacion.IsToggled)
            {
                TimbrarComplementos();

            }
            else
            {
                TimbrarComplementosIndividual();
            }
        }
    }
    public async void CancelacionCfdi()
    {
    }
}
