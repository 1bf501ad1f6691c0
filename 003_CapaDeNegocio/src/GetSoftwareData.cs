/*
 * Lazily created singleton that reads one value from
 * HKCU\SOFTWARE\JALVELIO\DORBENO\SisAdmin\<SubKey>, opening the key read-only and creating
 * nothing.
 */
using Microsoft.Win32;

namespace CapaDeNegocio
{
    public class GetSoftwareData
    {
        private static GetSoftwareData instance;

        private GetSoftwareData()
        {
        }
        
        public static GetSoftwareData GetInstance()
        {
            if (instance == null)
            {
                instance = new GetSoftwareData();
            }
            return instance;
        }

        public string GetRegistryKeys(string SubKey, string NameKey)
        {
            string valor = "";

            // A missing key or value throws on the null reference, and the empty catch turns that
            // into the empty string returned.
            try
            {
                var registryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\JALVELIO\DORBENO\SisAdmin\" + SubKey + @"\");
                valor = registryKey.GetValue(NameKey).ToString();
                registryKey.Close();
            }
            catch
            {
            }

            return valor;
        }
    }
}
