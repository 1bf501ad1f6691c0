/*
 * Reads, and optionally writes, a string value under
 * HKCU\SOFTWARE\JALVELIO\DORBENO\SisAdmin\<clave>, creating each missing key on the way. Every
 * level is opened writable and created when absent, and the nested try blocks close the keys
 * innermost first. When a level fails, its catch tries to create the child key and the deeper
 * steps are skipped, so the result stays empty.
 */
using Microsoft.Win32;

namespace CapaDeNegocio
{
    public class ClavesDeRegistroClase
    {
        /// <summary>
        /// Returns the value valClave under key clave as a string, or an empty string when it is
        /// absent or a step fails. A non-empty usuario is written first, so the call returns what
        /// it just stored; with the default empty string it only reads.
        /// </summary>
        public string GetRegKeys(string clave, string valClave, string usuario = "")
        {
            string RegClave = "";
            try
            {
                // If SOFTWARE cannot be opened, softwareKey is null, the calls below throw, and
                // the outermost catch handles it.
                RegistryKey dorbenoKey, softwareKey = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
                try
                {
                    RegistryKey empresaKey = softwareKey.OpenSubKey("JALVELIO", true);
                    if (empresaKey == null)
                    {
                        empresaKey = softwareKey.CreateSubKey("JALVELIO", true);
                    }
                    try
                    {
                        dorbenoKey = empresaKey.OpenSubKey("DORBENO", true);
                        if (dorbenoKey == null)
                        {
                            dorbenoKey = empresaKey.CreateSubKey("DORBENO", true);
                        }
                        try
                        {
                            RegistryKey sisAdminKey = dorbenoKey.OpenSubKey("SisAdmin", true);
                            if (sisAdminKey == null)
                            {
                                sisAdminKey = dorbenoKey.CreateSubKey("SisAdmin", true);
                            }
                            try
                            {
                                RegistryKey claveKey = sisAdminKey.OpenSubKey(clave, true);
                                if (claveKey == null)
                                {
                                    claveKey = sisAdminKey.CreateSubKey(clave, true);
                                }
                                if (usuario != "")
                                {
                                    claveKey.SetValue(valClave, usuario);
                                }
                                // A missing value gives ""; otherwise its ToString is returned,
                                // e.g. a stored DWORD 5 becomes "5".
                                RegClave = claveKey.GetValue(valClave) == null ? "" : claveKey.GetValue(valClave).ToString();
                                claveKey.Close();
                            }
                            catch
                            {
                                sisAdminKey.CreateSubKey(clave, true);
                            }
                            sisAdminKey.Close();
                        }
                        catch
                        {
                            dorbenoKey.CreateSubKey("SisAdmin", true);
                        }
                        dorbenoKey.Close();
                    }
                    catch
                    {
                        empresaKey.CreateSubKey("DORBENO", true);
                    }
                    empresaKey.Close();
                }
                catch
                {
                    softwareKey.CreateSubKey("JALVELIO", true);
                }
                softwareKey.Close();
            }
            catch
            {
                // The create here runs only on Windows; the method still returns RegClave, which
                // is empty unless it was set before the failure.
                if (OperatingSystem.IsWindows())
                Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE");
            }
            return RegClave;
        }
    }
}
