/*
 * Declares plain data classes whose string properties hold ids and descriptions for clients,
 * sub-accounts, vehicles, places, failures, operators and tow units. It also holds a native
 * keyboard-event import and a small helper that turns an Entry red on the UI thread.
 */
using System.Runtime.CompilerServices;
using System.Timers;
using CapaDeNegocio;
using HtmlAgilityPack;
using Microsoft.Maui.Media;
using Newtonsoft.Json;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno : ContentPage
    {
    }
    public class Clientes
    {
        public string Id { get; set; }
        public string Descripcion { get; set; }

    }
    public class SubCuentas
    {
        public string cnt_id { get; set; }
        public string Descripcion { get; set; }

    }
    public class TAs
    {
        public string ta_dx { get; set; }
        public string ta_id { get; set; }
    }
    public class Brands
    {
        public string brand_dx { get; set; }
        public string brand_id { get; set; }
    }
    public class Años
    {
        public string entry_modelo { get; set; }
    }
    public class Colores
    {
        public string color_dx { get; set; }
        public string color_id { get; set; }
    }
    public class Powtypes
    {
        public string pow_type { get; set; }
        public string pow_id { get; set; }
    }
    public class Cities
    {
        public string city_dx { get; set; }
        public string city_id { get; set; }
    }
    public class Colonies
    {
        public string colony_dx { get; set; }
        public string colony_id { get; set; }
    }
    /// <summary>
    /// Items of this type supply the street_dx property that the street row templates bind their
    /// label text to.
    /// </summary>
    public class Streets
    {
        public string street_dx { get; set; }
        public string street_id { get; set; }
    }
    public class Fallas
    {
        public string fail_dx { get; set; }
        public string fail_id { get; set; }
    }

    public class Autorizacion
    {
        public string auth_fullname { get; set; }
    }
    public class Vehiculos
    {
        public string car_dx { get; set; }
        public string car_id { get; set; }
    }
    /// <summary>
    /// The operator row templates bind their label text to emp_showname, so lists of these items
    /// show that value.
    /// </summary>
    public class Operadores
    {
        public string emp_showname { get; set; }
        public string emp_id { get; set; }
    }
    /// <summary>
    /// Unlike the other id and description pairs, each tow unit also carries its power type as a
    /// third string.
    /// </summary>
    public class Gruas
    {
        public string veh_economy { get; set; }
        public string veh_id { get; set; }
        public string veh_powtype { get; set; }
    }
    public class HitorialX
    {
        public string item1 { get; set; }
    }
    public class ClipboardsPortal
    {
        public string fieldviewp { get; set; }
        public string fieldviewstr { get; set; }
    }
    public static class FuncionesExternas
    {
        /// <summary>
        /// Declares the user32.dll keybd_event function through P/Invoke; it can only resolve on
        /// Windows, and a call elsewhere fails when the library is looked up.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
    }
    public class gv
    {
        /// <summary>
        /// Must be assigned before ato is called, otherwise the posted lambda dereferences null.
        /// </summary>
        public Entry selectEntryHora { get; set; }
        public void ato()
        {
            // The colour change is posted to the main thread, so ato can be called from a
            // background thread and returns before the change is applied.
            MainThread.BeginInvokeOnMainThread(() => { selectEntryHora.BackgroundColor = Colors.Red; });
        }
    }

}
