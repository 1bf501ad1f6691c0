/*
 * Defines the code-and-text catalog lists offered by the invoicing form, plus the Catalogos item
 * shape with a code, a text and a combined text. Every list is a public static List<string>, so
 * any code can change it at run time and the change is seen process-wide. Entries follow "code -
 * text", except clavesProducto, whose code part holds three comma-separated fields. Facturacion
 * finds defaults by substrings such as "CP01 - Pagos" and "SERVICIO DE FACTURACION", so rewording
 * an entry can stop a default from being found.
 */
namespace SAT_Catalogos;

// Catalogos del SAT (CFDI 4.0) en el formato que lee Facturacion: "clave - descripcion".
public class Catalogos
{
    /// <summary>
    /// Code part of an entry; Facturacion searches it with Contains when choosing the tax-object
    /// and payment-form defaults.
    /// </summary>
    public string clave { get; set; }
    public string descripcion { get; set; }
    /// <summary>
    /// Combined text that Facturacion compares when restoring saved selections, when testing for a
    /// payment receipt and when picking most payment defaults.
    /// </summary>
    public string fdescripcion { get; set; }
}

// c_RegimenFiscal
public static class RegimenFiscalSAT
{
    /// <summary>
    /// Codes are three digits and not consecutive, for example 601, 603, 605, so a prefix search on
    /// "60" would hit several entries.
    /// </summary>
    public static List<string> RegimenFiscales = new List<string>
    {
        "601 - General de Ley Personas Morales",
        "603 - Personas Morales con Fines no Lucrativos",
        "605 - Sueldos y Salarios e Ingresos Asimilados a Salarios",
        "606 - Arrendamiento",
        "607 - Régimen de Enajenación o Adquisición de Bienes",
        "608 - Demás ingresos",
        "610 - Residentes en el Extranjero sin Establecimiento Permanente en México",
        "611 - Ingresos por Dividendos (socios y accionistas)",
        "612 - Personas Físicas con Actividades Empresariales y Profesionales",
        "614 - Ingresos por intereses",
        "615 - Régimen de los ingresos por obtención de premios",
        "616 - Sin obligaciones fiscales",
        "620 - Sociedades Cooperativas de Producción que optan por diferir sus ingresos",
        "621 - Incorporación Fiscal",
        "622 - Actividades Agrícolas, Ganaderas, Silvícolas y Pesqueras",
        "623 - Opcional para Grupos de Sociedades",
        "624 - Coordinados",
        "625 - Régimen de las Actividades Empresariales con ingresos a través de Plataformas Tecnológicas",
        "626 - Régimen Simplificado de Confianza",
    };
}

// c_UsoCFDI
public static class UsoCFDISAT
{
    /// <summary>
    /// Codes mix letters and digits and differ in length, three characters for G01 and four for
    /// CP01; "CP01 - Pagos" is the exact text Facturacion looks for on a payment receipt.
    /// </summary>
    public static List<string> c_usoscfd = new List<string>
    {
        "G01 - Adquisición de mercancías",
        "G02 - Devoluciones, descuentos o bonificaciones",
        "G03 - Gastos en general",
        "I01 - Construcciones",
        "I02 - Mobiliario y equipo de oficina por inversiones",
        "I03 - Equipo de transporte",
        "I04 - Equipo de computo y accesorios",
        "I05 - Dados, troqueles, moldes, matrices y herramental",
        "I06 - Comunicaciones telefónicas",
        "I07 - Comunicaciones satelitales",
        "I08 - Otra maquinaria y equipo",
        "D01 - Honorarios médicos, dentales y gastos hospitalarios",
        "D02 - Gastos médicos por incapacidad o discapacidad",
        "D03 - Gastos funerales",
        "D04 - Donativos",
        "D05 - Intereses reales efectivamente pagados por créditos hipotecarios (casa habitación)",
        "D06 - Aportaciones voluntarias al SAR",
        "D07 - Primas por seguros de gastos médicos",
        "D08 - Gastos de transportación escolar obligatoria",
        "D09 - Depósitos en cuentas para el ahorro, primas que tengan como base planes de pensiones",
        "D10 - Pagos por servicios educativos (colegiaturas)",
        "S01 - Sin efectos fiscales",
        "CP01 - Pagos",
        "CN01 - Nómina",
    };
}

// c_TipoDeComprobante
public static class TiposComprobando
{
    /// <summary>
    /// "P - PAGO" must stay exactly as written because Facturacion compares it by equality, and it
    /// is the only entry here that contains PAGO.
    /// </summary>
    public static List<string> tipoComprobante = new List<string>
    {
        "I - INGRESO",
        "E - EGRESO",
        "T - TRASLADO",
        "N - NOMINA",
        "P - PAGO",
    };
}

// c_TipoRelacion
public static class TiposRelacion
{
    /// <summary>
    /// Only "04 - Sustitución de los CFDI previos" contains 04, so Facturacion's search for "04"
    /// lands on it.
    /// </summary>
    public static List<string> tipoRelacion = new List<string>
    {
        "01 - Nota de crédito de los documentos relacionados",
        "02 - Nota de débito de los documentos relacionados",
        "03 - Devolución de mercancía sobre facturas o traslados previos",
        "04 - Sustitución de los CFDI previos",
        "05 - Traslados de mercancías facturados previamente",
        "06 - Factura generada por los traslados previos",
        "07 - CFDI por aplicación de anticipo",
    };
}

// c_Impuesto
public static class ImpuestoTraslado
{
    public static List<string> impuestoTraslado = new List<string>
    {
        "001 - ISR",
        "002 - IVA",
        "003 - IEPS",
    };
}

// c_MetodoPago
public static class MetodosPago
{
    /// <summary>
    /// Codes here are three letters rather than digits.
    /// </summary>
    public static List<string> metodoPago = new List<string>
    {
        "PUE - Pago en una sola exhibición",
        "PPD - Pago en parcialidades o diferido",
    };
}

// c_ObjetoImp
public static class ObjetoImpuesto
{
    /// <summary>
    /// Of these codes only "01" contains 01, the value Facturacion searches for on a payment
    /// receipt.
    /// </summary>
    public static List<string> objetoImpuesto = new List<string>
    {
        "01 - No objeto de impuesto.",
        "02 - Sí objeto de impuesto.",
        "03 - Sí objeto del impuesto y no obligado al desglose.",
        "04 - Sí objeto del impuesto y no causa impuesto.",
        "05 - Sí objeto del impuesto, IVA crédito PODEBI.",
    };
}

// c_FormaPago
public static class FormasPago
{
    /// <summary>
    /// Codes are two-digit strings with a leading zero and gaps, for example 06 followed by 08; a
    /// Contains search for "03" matches 03 but not 30.
    /// </summary>
    public static List<string> formaPago = new List<string>
    {
        "01 - Efectivo",
        "02 - Cheque nominativo",
        "03 - Transferencia electrónica de fondos",
        "04 - Tarjeta de crédito",
        "05 - Monedero electrónico",
        "06 - Dinero electrónico",
        "08 - Vales de despensa",
        "12 - Dación en pago",
        "13 - Pago por subrogación",
        "14 - Pago por consignación",
        "15 - Condonación",
        "17 - Compensación",
        "23 - Novación",
        "24 - Confusión",
        "25 - Remisión de deuda",
        "26 - Prescripción o caducidad",
        "27 - A satisfacción del acreedor",
        "28 - Tarjeta de débito",
        "29 - Tarjeta de servicios",
        "30 - Aplicación de anticipos",
        "31 - Intermediario pagos",
        "99 - Por definir",
    };
}

// Productos facturados: "c_ClaveProdServ,c_ClaveUnidad,No. de identificacion - DESCRIPCION"
public static class ClavePtoducto
{
    /// <summary>
    /// The part before " - " holds three comma-separated fields, so "78101803,E48,1" needs a second
    /// split on commas to yield its three parts.
    /// </summary>
    public static List<string> clavesProducto = new List<string>
    {
        "78101803,E48,1 - SERVICIO DE GRUA",
        "84111506,ACT,2 - SERVICIO DE FACTURACION",
    };
}

// c_MotivoCancelacion
public static class Motivosancelacion
{
    /// <summary>
    /// Four reasons, codes 01 to 04.
    /// </summary>
    public static List<string> motivoCancelacion = new List<string>
    {
        "01 - Comprobante emitido con errores con relación",
        "02 - Comprobante emitido con errores sin relación",
        "03 - No se llevó a cabo la operación",
        "04 - Operación nominativa relacionada en una factura global",
    };
}
