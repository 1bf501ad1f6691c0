/*
 * Process-wide singleton holding the Test and Remote flags that CapaDeNegocio copies into each
 * data-layer object, plus two settable DataTables.
 */
using System.Data;

namespace CapaDeNegocio
{
    public class SettingsClase
    {
        private static SettingsClase instance;
        public bool Test { get; set; }
        public bool Remote { get; set; }
        public DataTable settings { get; set; }
        public DataTable AllowLogin { get; set; }

        private SettingsClase()
        {
        }

        /// <summary>
        /// The instance is created on the first call and returned on every later one, so flags set
        /// once are seen by all callers.
        /// </summary>
        public static SettingsClase GetInstance()
        {
            if (instance == null)
            {
                instance = new SettingsClase();
            }
            return instance;
        }
    }
}
