// Local work shared by the stand-ins of the PAC web-service proxies (see the other files here).
// No PAC is called: the token comes from the credentials, the UUID is computed from the XML,
// a TimbreFiscalDigital is added where Facturacion reads it, and a PDF of the CFDI is made (PDFsharp).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace ServiciosPAC
{
    internal static class PacLocal
    {
        const string nsCfdi = "http://www.sat.gob.mx/cfd/4";
        const string nsTfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        const string nsXsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Any credentials give a token, the Base64 SHA-256 of usuario:password, whereas the real
        /// authentication service rejects unknown users.
        /// </summary>
        public static string Token(string usuario, string password)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(usuario + ":" + password)));
        }

        /// <summary>
        /// The folio fiscal is the XML's SHA-256 hex cut into 8-4-4-4-12 groups, so the same XML
        /// always gets the same UUID, unlike the newly issued one from a PAC.
        /// </summary>
        public static string Uuid(string xml)
        {
            string h = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(xml)));
            return h.Substring(0, 8) + "-" + h.Substring(8, 4) + "-" + h.Substring(12, 4) + "-" + h.Substring(16, 4) + "-" + h.Substring(20, 12);
        }

        public static string Timbrar(string xml, string token)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            if (root.GetElementsByTagName("TimbreFiscalDigital", nsTfd).Count > 0)
                return xml;
            // validation: a CFDI 4.0 whose SubTotal is the sum of its concepts, and a token
            decimal suma = 0;
            foreach (XmlElement c in root.GetElementsByTagName("Concepto", nsCfdi))
                suma += decimal.Parse(c.GetAttribute("Importe"), CultureInfo.InvariantCulture);
            // No seal, certificate, RFC or catalog is checked, as a PAC would: concepts of 1500,
            // 2300.50 and 800 pass only with SubTotal 4600.50, and a missing Importe or SubTotal
            // throws FormatException from decimal.Parse.
            if (string.IsNullOrEmpty(token) || root.LocalName != "Comprobante" || root.NamespaceURI != nsCfdi || root.GetAttribute("Version") != "4.0"
                || suma != decimal.Parse(root.GetAttribute("SubTotal"), CultureInfo.InvariantCulture))
                throw new InvalidOperationException("CFDI no valido");

            XmlElement tfd = doc.CreateElement("tfd", "TimbreFiscalDigital", nsTfd);
            XmlAttribute schema = doc.CreateAttribute("xsi", "schemaLocation", nsXsi);
            schema.Value = nsTfd + " http://www.sat.gob.mx/sitio_internet/cfd/TimbreFiscalDigital/TimbreFiscalDigitalv11.xsd";
            tfd.Attributes.Append(schema);
            tfd.SetAttribute("Version", "1.1");
            tfd.SetAttribute("UUID", Uuid(xml));
            tfd.SetAttribute("FechaTimbrado", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"));
            tfd.SetAttribute("RfcProvCertif", "AAA010101AAA");
            tfd.SetAttribute("SelloCFD", root.GetAttribute("Sello"));
            tfd.SetAttribute("NoCertificadoSAT", "00000000000000000000");
            tfd.SetAttribute("SelloSAT", "");

            XmlNode complemento = null;
            foreach (XmlNode n in root.ChildNodes)
            {
                if (n.LocalName == "Complemento" && n.NamespaceURI == nsCfdi)
                    complemento = n;
            }
            if (complemento != null)
            {
                complemento.PrependChild(tfd);
            }
            else
            {
                complemento = doc.CreateElement(root.Prefix, "Complemento", nsCfdi);
                complemento.AppendChild(tfd);
                root.AppendChild(complemento);
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// A plain 8-point text listing of the XML's fields, cut at 110 characters a line, with a
        /// new page once a line would pass 40 points above the bottom, rather than a PAC's
        /// formatted invoice.
        /// </summary>
        public static string Pdf(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            List<string> lineas = new List<string>();
            lineas.Add("CFDI " + root.GetAttribute("Version") + "  " + root.GetAttribute("TipoDeComprobante") + "  Serie " + root.GetAttribute("Serie") + "  Folio " + root.GetAttribute("Folio"));
            lineas.Add("Fecha: " + root.GetAttribute("Fecha") + "  Lugar de expedicion: " + root.GetAttribute("LugarExpedicion"));
            lineas.Add("Forma de pago: " + root.GetAttribute("FormaPago") + "  Metodo de pago: " + root.GetAttribute("MetodoPago") + "  Moneda: " + root.GetAttribute("Moneda"));
            foreach (XmlNode n in root.ChildNodes)
            {
                if (n.LocalName == "Emisor")
                    lineas.Add("Emisor: " + n.Attributes["Rfc"]?.Value + "  " + n.Attributes["Nombre"]?.Value + "  Regimen " + n.Attributes["RegimenFiscal"]?.Value);
                if (n.LocalName == "Receptor")
                    lineas.Add("Receptor: " + n.Attributes["Rfc"]?.Value + "  " + n.Attributes["Nombre"]?.Value + "  CP " + n.Attributes["DomicilioFiscalReceptor"]?.Value + "  Uso " + n.Attributes["UsoCFDI"]?.Value);
            }
            lineas.Add("");
            lineas.Add("Conceptos (clave, no. ident., cantidad, unidad, descripcion, valor unitario, importe, objeto imp.):");
            foreach (XmlElement c in root.GetElementsByTagName("Concepto", nsCfdi))
                lineas.Add("  " + c.GetAttribute("ClaveProdServ") + "  " + c.GetAttribute("NoIdentificacion") + "  " + c.GetAttribute("Cantidad") + "  " + c.GetAttribute("ClaveUnidad") + " " + c.GetAttribute("Unidad")
                    + "  " + c.GetAttribute("Descripcion") + "  " + c.GetAttribute("ValorUnitario") + "  " + c.GetAttribute("Importe") + "  " + c.GetAttribute("ObjetoImp"));
            foreach (XmlNode n in root.ChildNodes)
            {
                if (n.LocalName == "Impuestos")
                    lineas.Add("Impuestos trasladados: " + n.Attributes["TotalImpuestosTrasladados"]?.Value + "  retenidos: " + n.Attributes["TotalImpuestosRetenidos"]?.Value);
            }
            foreach (XmlElement d in root.GetElementsByTagName("DoctoRelacionado", "http://www.sat.gob.mx/Pagos20"))
                lineas.Add("  Documento pagado: " + d.GetAttribute("IdDocumento") + "  " + d.GetAttribute("Serie") + " " + d.GetAttribute("Folio") + "  Pagado " + d.GetAttribute("ImpPagado"));
            lineas.Add("SubTotal: " + root.GetAttribute("SubTotal") + "    Total: " + root.GetAttribute("Total"));
            lineas.Add("");
            foreach (XmlElement t in root.GetElementsByTagName("TimbreFiscalDigital", nsTfd))
            {
                lineas.Add("Folio fiscal (UUID): " + t.GetAttribute("UUID"));
                lineas.Add("Fecha de timbrado: " + t.GetAttribute("FechaTimbrado") + "  RFC proveedor: " + t.GetAttribute("RfcProvCertif") + "  No. certificado SAT: " + t.GetAttribute("NoCertificadoSAT"));
                lineas.Add("Sello CFDI: " + t.GetAttribute("SelloCFD"));
                lineas.Add("Sello SAT: " + t.GetAttribute("SelloSAT"));
                lineas.Add("Cadena original del timbre: ||" + t.GetAttribute("Version") + "|" + t.GetAttribute("UUID") + "|" + t.GetAttribute("FechaTimbrado") + "|" + t.GetAttribute("RfcProvCertif") + "|" + t.GetAttribute("SelloCFD") + "|" + t.GetAttribute("NoCertificadoSAT") + "||");
            }

            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new Fuentes();
            PdfDocument pdf = new PdfDocument();
            pdf.Info.Title = "CFDI " + root.GetAttribute("Serie") + " " + root.GetAttribute("Folio");
            XFont fuente = new XFont("DejaVu Sans", 8);
            PdfPage pagina = null;
            XGraphics g = null;
            double y = 0;
            foreach (string linea in lineas)
            {
                // long lines (seals, cadena) are cut to the page width
                for (int i = 0; i == 0 || i < linea.Length; i += 110)
                {
                    if (pagina == null || y > pagina.Height.Point - 40)
                    {
                        g?.Dispose();
                        pagina = pdf.AddPage();
                        g = XGraphics.FromPdfPage(pagina);
                        y = 40;
                    }
                    g.DrawString(linea.Substring(i, Math.Min(110, linea.Length - i)), fuente, XBrushes.Black, new XPoint(40, y));
                    y += 12;
                }
            }
            g?.Dispose();
            using MemoryStream ms = new MemoryStream();
            pdf.Save(ms);
            return Convert.ToBase64String(ms.ToArray());
        }

        // PDFsharp has no fonts of its own off Windows: DejaVu Sans from the system's fonts.
        class Fuentes : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo("DejaVuSans");

            public byte[] GetFont(string faceName)
            {
                string ttf = Directory.EnumerateFiles("/usr/share/fonts", "DejaVuSans.ttf", SearchOption.AllDirectories).FirstOrDefault()
                    ?? Directory.EnumerateFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories).First();
                return File.ReadAllBytes(ttf);
            }
        }
    }
}
