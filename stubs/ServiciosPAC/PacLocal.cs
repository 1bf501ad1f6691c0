// Local work shared by the stand-ins of the PAC web-service proxies (see the other files here).
// No PAC is called: the token comes from the credentials, the UUID is computed from the XML,
// a TimbreFiscalDigital is added where Facturacion reads it, and a plain one-page PDF is made.
// Sealing (Sello/Certificado/SelloSAT) and a full PDF come with the invoicing issue.
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ServiciosPAC
{
    internal static class PacLocal
    {
        const string nsCfdi = "http://www.sat.gob.mx/cfd/4";
        const string nsTfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        const string nsXsi = "http://www.w3.org/2001/XMLSchema-instance";

        public static string Token(string usuario, string password)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(usuario + ":" + password)));
        }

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

        public static string Pdf(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement root = doc.DocumentElement;
            List<string> lineas = new List<string>();
            lineas.Add("CFDI " + root.GetAttribute("Serie") + " " + root.GetAttribute("Folio") + "  " + root.GetAttribute("Fecha"));
            foreach (XmlNode n in root.ChildNodes)
            {
                if (n.LocalName == "Emisor" || n.LocalName == "Receptor")
                    lineas.Add(n.LocalName + ": " + n.Attributes["Rfc"]?.Value + " " + n.Attributes["Nombre"]?.Value);
            }
            foreach (XmlElement c in root.GetElementsByTagName("Concepto", nsCfdi))
                lineas.Add(c.GetAttribute("Cantidad") + " x " + c.GetAttribute("Descripcion") + "  " + c.GetAttribute("ValorUnitario") + "  " + c.GetAttribute("Importe"));
            lineas.Add("SubTotal: " + root.GetAttribute("SubTotal") + "  Total: " + root.GetAttribute("Total"));
            foreach (XmlElement t in root.GetElementsByTagName("TimbreFiscalDigital", nsTfd))
                lineas.Add("UUID: " + t.GetAttribute("UUID") + "  " + t.GetAttribute("FechaTimbrado"));

            StringBuilder texto = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL\n");
            foreach (string l in lineas)
            {
                string s = new string(l.Select(ch => ch < 128 ? ch : '?').ToArray());
                texto.Append("(" + s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
            }
            texto.Append("ET");
            string[] objetos =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + texto.Length + " >>\nstream\n" + texto + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objetos.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objetos.Length + 1) + "\n0000000000 65535 f \n");
            foreach (int o in offsets)
                pdf.Append(o.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objetos.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(pdf.ToString()));
        }
    }
}
