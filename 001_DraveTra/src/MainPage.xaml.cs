/*
 * Runs the login screen. When the user field loses focus, the page asks the business layer
 * ("allowLogin") which optional switches that user may see. On submit it asks "allowLogin2" for
 * the user and extension, decrypts each returned stored password and compares it with the typed
 * one. A match saves the encrypted password for auto-login, copies the matching row into the
 * DataAplication singleton, records the user and extension through ClavesDeRegistroClase and
 * replaces the application's main page with Ds_Inicio. On load the page restores the background,
 * version text and last user and extension, and it logs in by itself when auto-login is on and a
 * saved password exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml;
using CapaDeNegocio;
using DraveTra.Usuarios;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraveTra
{
    public partial class MainPage : ContentPage
    {
        public bool autologin = false;
        public MainPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The flag is cleared after the first message alert and is not set back anywhere in this
        /// page, so that message appears at most once per page instance.
        /// </summary>
        private bool showAlert = true; // Variable para controlar la reactivación del evento Unfocused

        /// <summary>
        /// Shows or hides the test and remote switches for the typed user. A hidden switch is also
        /// turned off, so a value toggled for a previous user cannot carry over into the settings
        /// IngresarSystema stores.
        /// </summary>
        private async void ususariotxt_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(ususariotxt.Text))
            {
                CapaDeNegocio.CapaDeNegocio cn = new()
                {
                    dataCommand = new Dictionary<string, object>
                    {
                        ["usr"] = ususariotxt.Text
                    },
                    commandText = "allowLogin"
                };

                DataTable dt = cn.ProcesarSolicitudes();
                // Exactly one row is either a user record or a single message row. The presence of
                // the usr_can_test column tells them apart; a message row shows its first cell as
                // the alert text.
                if (dt.Rows.Count == 1)
                {
                    if (dt.Columns.Contains("usr_can_test"))
                    {
                        if (dt.Rows[0]["usr_can_test"].ToString() == "1")
                        {
                            testlbl.IsVisible = true;
                            testsw.IsVisible = true;
                        }
                        else
                        {
                            testlbl.IsVisible = false;
                            testsw.IsVisible = false;
                            testsw.IsToggled = false;
                        }

                        // This branch expects usr_allow_from_outisde to be present whenever
                        // usr_can_test is; without it the row indexer throws.
                        if (dt.Rows[0]["usr_allow_from_outisde"].ToString() == "1")
                        {
                            remotolbl.IsVisible = true;
                            remotosw.IsVisible = true;
                        }
                        else
                        {
                            remotolbl.IsVisible = false;
                            remotosw.IsVisible = false;
                            remotosw.IsToggled = false;
                        }
                    }
                    else
                    {
                        if (showAlert)
                        {

                            _ = DisplayAlert("SERVICIOS DELTA", dt.Rows[0][0].ToString(), "ok");

                            showAlert = false;



                        }
                    }

                }
                else if (!string.IsNullOrEmpty(passwordtxt.Text))
                {
                    // Several rows mean several accounts share the name, and the typed password
                    // chooses which one's flags apply. Every row whose decrypted usr_pwd equals it
                    // sets the switches, so with two matches the later row wins. With zero rows
                    // the loop does nothing and the switches keep their state.
                    string key = "ENCRYPTION_KEY_PLACEHOLDER";
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (Seguridad.Decrypt(dr["usr_pwd"].ToString(), key) == passwordtxt.Text)
                        {


                            if (dr["usr_can_test"].ToString() == "1")
                            {
                                testlbl.IsVisible = true;
                                testsw.IsVisible = true;
                            }
                            else
                            {
                                testlbl.IsVisible = false;
                                testsw.IsVisible = false;
                                testsw.IsToggled = false;
                            }

                            if (dr["usr_allow_from_outisde"].ToString() == "1")
                            {
                                remotolbl.IsVisible = true;
                                remotosw.IsVisible = true;
                            }
                            else
                            {
                                remotolbl.IsVisible = false;
                                remotosw.IsVisible = false;
                                remotosw.IsToggled = false;
                            }
                        }
                    }
                }
                else
                {
                    // Reached with zero or several rows while the password is empty, because no
                    // account can be chosen yet.
                    testlbl.IsVisible = false;
                    testsw.IsVisible = false;
                    testsw.IsToggled = false;
                    remotolbl.IsVisible = false;
                    remotosw.IsVisible = false;
                    remotosw.IsToggled = false;
                }
            }
        }

        /// <summary>
        /// Both this handler and ususariotxt_Completed repeat the field check, so a submit with an
        /// empty field does nothing here rather than moving focus.
        /// </summary>
        private void ingresarbtn_Clicked(object sender, EventArgs e)
        {
            if (ususariotxt.Text != "" && passwordtxt.Text != "" && extensiontxt.Text != "")
            {
                IngresarSystema();
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it, and an exception thrown after the first await
        /// is not returned to the caller.
        /// </summary>
        private async void IngresarSystema()
        {
            if (ususariotxt.Text != "" && passwordtxt.Text != "" && extensiontxt.Text != "")
            {
                // The switch values go into the settings singleton before the query runs, so they
                // stay set even when the login then fails.
                var settings = SettingsClase.GetInstance();
                settings.Test = testsw.IsToggled;
                settings.Remote = remotosw.IsToggled;
                CapaDeNegocio.CapaDeNegocio cn = new()
                {
                    dataCommand = new Dictionary<string, object>()
                };
                cn.dataCommand.Add("usr", ususariotxt.Text);
                cn.dataCommand.Add("ext", extensiontxt.Text);
                cn.commandText = "allowLogin2";
                var dt = cn.ProcesarSolicitudes();

                if (dt.Rows.Count > 0)
                {

                    if (dt.Columns.Contains("usr_pwd"))
                    {

                        string key = "ENCRYPTION_KEY_PLACEHOLDER";

                        bool usrFound = false;
                        // Only the first row whose decrypted password matches the typed one is
                        // used, because of the break below.
                        foreach (DataRow dtr in dt.Rows)
                        {


                            if (Seguridad.Decrypt(dtr["usr_pwd"].ToString(), key) == passwordtxt.Text)
                            {
                                // The encrypted value from the row is saved, not the typed text;
                                // ContentPage_Loaded decrypts it again for auto-login.
                                await SecureStorage.SetAsync("passWD", dtr["usr_pwd"].ToString());
                                Ds_Inicio ds = new()
                                {
                                    Monitorsw = monitorsw.IsToggled
                                };
                                var dataApllication = DataAplication.GetInstance();
                                // Builds a one-row table holding only the matched row, with every
                                // column created as a string column, so a numeric value such as 1
                                // is kept as the text "1".
                                dataApllication.dt = new DataTable();
                                foreach (DataColumn dtc in dt.Columns)
                                {
                                    dataApllication.dt.Columns.Add(dtc.ColumnName);
                                }
                                dataApllication.dt.Rows.Add();
                                foreach (DataColumn dtc in dt.Columns)
                                {
                                    dataApllication.dt.Rows[0][dtc.ColumnName] = dtr[dtc.ColumnName].ToString();

                                }
                                var cr = new ClavesDeRegistroClase();
                                cr.GetRegKeys("Login", "LastUserConnected", usuario: ususariotxt.Text);
                                cr.GetRegKeys("Login", "LastExtConnected", usuario: extensiontxt.Text);
                                // Runs after the copy so the typed extension replaces the stored
                                // default. The result must contain a usr_default_ext column or the
                                // indexer throws.
                                dataApllication.dt.Rows[0]["usr_default_ext"] = extensiontxt.Text;
                                // Swapping Application.Current.MainPage leaves this login page, so
                                // nothing after a successful match updates this page's controls.
                                Application.Current.MainPage = ds;
                                usrFound = true;
                                break;
                            }


                        }
                        if (!usrFound)
                        {
                            // Guarda el color actual del Content
                            var colorActual = this.Content.BackgroundColor;

                            // Fifteen steps of 100 ms each alternate black on even i and red on
                            // odd i, about 1.5 seconds in all. The last step, i = 14, is black,
                            // and then the saved color is restored.
                            for (int i = 0; i < 15; i++)
                            {
                                if (i % 2 == 0)
                                {
                                    this.Content.BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgba(0, 0, 0, 127); // Negro
                                }
                                else
                                {
                                    this.Content.BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgba(255, 0, 0, 127); // Rojo
                                }

                                await Task.Delay(100); // Espera 100ms antes de cambiar de color
                            }

                            // Restaura el color original
                            this.Content.BackgroundColor = colorActual;

                            await DisplayAlert("SERVICIOS DELTA - INGRESAR", "CONTRASEÑA INCORRECTA, VUELVE A INTENTARLO", "OK");
                            passwordtxt.Text = "";
                            passwordtxt.Focus();
                        }

                    }
                    else if (dt.Columns.Contains("result"))
                    {
                        // A table without usr_pwd but with a result column carries a message from
                        // the data layer instead of accounts.
                        await DisplayAlert("SERVICIOS DELTA - INGRESAR", dt.Rows[0]["result"].ToString(), "OK");
                    }
                }
                else
                {
                    // Zero rows means no account matched the user and extension pair.
                    await DisplayAlert("SERVICIOS DELTA - INGRESAR", "USUARIO NO ENCONTRADO, VUELVE A INTENTARLO", "OK");
                    ususariotxt.Focus();
                }
            }
            else if (ususariotxt.Text == "")
            {
                // These branches compare only against the empty string, and the first empty field
                // in the order user, password, extension receives focus.
                ususariotxt.Focus();
            }
            else if (passwordtxt.Text == "")
            {
                passwordtxt.Focus();
            }
            else if (extensiontxt.Text == "")
            {
                extensiontxt.Focus();
            }
        }

        private void ususariotxt_Completed(object sender, EventArgs e)
        {
            if (ususariotxt.Text != "" && passwordtxt.Text != "" && extensiontxt.Text != "")
            {
                IngresarSystema();
            }
        }

        private async void ContentPage_Loaded(object sender, EventArgs e)
        {
            try
            {
                // BACKCOLOR holds JSON for ColoresFondo. When present, it replaces the background
                // image with its color. Any failure while reading or parsing it is ignored.
                if (Preferences.Get("BACKCOLOR", "") != "")
                {
                    this.BackgroundImageSource = null;
                    this.BackgroundColor =
Newtonsoft.Json.JsonConvert.DeserializeObject<DraveTra.Usuarios.ColoresFondo>(Preferences.Get("BACKCOLOR", ""))._color;

                }
            }
            catch
            {

            }
            // Sets the footer text before the remembered credentials are loaded.
            await InfoApp();
            this.Window.Title = "SERVICIOS DELTA - INGRESAR";
            ClavesDeRegistroClase cr = new();
            string usuario = cr.GetRegKeys("Login", "LastUserConnected");
            ususariotxt.Text = usuario;
            extensiontxt.Text = cr.GetRegKeys("Login", "LastExtConnected");
            if (usuario != "")
            {
                // Calls the focus handler directly so the switches match the remembered user.
                // Because the handler is async void, this call is not awaited and loading
                // continues at once.
                ususariotxt_Unfocused(ususariotxt, new FocusEventArgs(passwordtxt, false));
            }
            autologinsw.IsToggled = Preferences.Get("autologinsw", false);
            // Holds the encrypted password that IngresarSystema saved on the last successful
            // login.
            var ps = await SecureStorage.GetAsync("passWD");
            if (!string.IsNullOrEmpty(ps) && !string.IsNullOrEmpty(usuario) && autologinsw.IsToggled)
            {
                try
                {

                    string key = "ENCRYPTION_KEY_PLACEHOLDER";
                    passwordtxt.Text = Seguridad.Decrypt(ps, key);

                    // The 1.8 second pause lets the user turn auto-login off first. The switch is
                    // then checked again, and turning it off also removes the saved password.
                    await Task.Delay(1800);
                    if (autologinsw.IsToggled)
                    {
                        IngresarSystema();
                    }
                }
                catch (Exception rr)
                {

                }
            }
        }
        async Task InfoApp()
        {

            try
            {
                HttpClient httpClient = new();
                // A failed request or a failed manifest read both end in the catch, which leaves
                // the footer without a version.
                var response = await httpClient.GetAsync("https://updates.example/dravetra-version");
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                }

                // Obtén el directorio base de la aplicación
                string baseDirectory = AppContext.BaseDirectory;

                // Especifica la ruta completa del archivo XML
                string filePath = Path.Combine(baseDirectory, "AppxManifest.xml");


                // Cargar el archivo XML
                XmlDocument xmlDoc = new();
                // The version is read from the Version attribute of the second child node of the
                // manifest root, so it depends on that node order in AppxManifest.xml.
                xmlDoc.Load(filePath);

                // Extraer el atributo específico
                string version = xmlDoc.DocumentElement.ChildNodes[1].Attributes["Version"].Value;

                footerlbl.Text = "SISTEMA DIGITAL: "+ "V" + version;
            }
            catch (Exception ex)
            {
                footerlbl.Text = "SISTEMA DIGITAL";
            }

        }

        private void Webc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Expects DraveTra.msix in the Downloads folder under the user profile.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");

            // The "runas" verb asks Windows for elevation and only applies with UseShellExecute
            // set to true. PowerShell then installs the package, forcing the running app to close.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "Add-AppxPackage -ForceApplicationShutdown -Path \"" + path + "\\DraveTra.msix\"",
                Verb = "runas",
                UseShellExecute = true
            });
        }

        private void passwordtxt_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void passwordtxt_Focused(object sender, FocusEventArgs e)
        {
        }

        private void autologinsw_Toggled(object sender, ToggledEventArgs e)
        {
            // The preference is read back in ContentPage_Loaded. Turning the switch off deletes
            // the saved password, so the next load cannot log in by itself even if the switch is
            // turned on again.
            Preferences.Set("autologinsw", autologinsw.IsToggled);
            if (!autologinsw.IsToggled)
            {
                SecureStorage.Remove("passWD");
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
        {
            // Opens Explorer in the executing assembly's folder by removing the file name
            // "DraveTra.dll" from its path.
            System.Diagnostics.Process.Start("explorer.exe", Assembly.GetExecutingAssembly().Location.Replace("DraveTra.dll", ""));
        }
    }

}
