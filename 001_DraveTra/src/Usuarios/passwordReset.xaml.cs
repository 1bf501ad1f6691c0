/*
 * Changes the signed-in user's password. The old password is encrypted and compared with usr_pwd
 * in the first row of the shared user table. The new password must then differ from the old one,
 * have at least 8 characters, contain ".", "@" or "/", and mix upper and lower case. The first
 * rule that fails shows its own alert, and only a password that passes every rule is encrypted and
 * sent through changePassword. On load the window is sized to 400 by 400.
 */
using CapaDeNegocio;
using Microsoft.Maui.Controls;
using System.Collections;


namespace DraveTra.Usuarios;

public partial class passwordReset : ContentPage
{
	public passwordReset()
	{
		InitializeComponent();
	}

	async void Button_Clicked(object sender, EventArgs e)
	{
        DataAplication data = DataAplication.GetInstance();
        string pwd = "";
        CapaDeNegocio.CapaDeNegocio cn = new CapaDeNegocio.CapaDeNegocio();
        string key = "ENCRYPTION_KEY_PLACEHOLDER";

        // Both sides are encrypted with the same key, so the stored value is compared as
        // ciphertext.
        if (Seguridad.Encrypt(oldpsw.Text, key) == data.dt.Rows[0]["usr_pwd"].ToString())
		{
			if (newpsw.Text != oldpsw.Text)
			{
				if (newpsw.Text.Length >= 8)
				{

					ArrayList caracteres = new ArrayList();
					caracteres.Add(".");
					caracteres.Add("@");
					caracteres.Add("/");

					bool contiene = false;

					foreach (string c in caracteres)
					{
						if (newpsw.Text.Contains(c))
						{
							contiene = true;

						}
					}

					if (contiene == true)
					{
                        // Mixed case means both lowering and raising change the text: "abc.defgh"
                        // fails, "Abc.defgh" passes.
                        if (newpsw.Text.ToLower() != newpsw.Text && newpsw.Text.ToUpper() != newpsw.Text)
                        {
                            pwd = Seguridad.Encrypt(newpsw.Text, key);

                            cn.dataCommand = new Dictionary<string, object>();
                            cn.dataCommand.Add("UiD", data.dt.Rows[0]["usr_id"].ToString());
                            cn.dataCommand.Add("UPwd", pwd);
                            cn.commandText = "changePassword";
                            // The result is not read, and no alert is shown on success.
                            var dtd = cn.ProcesarSolicitudes();
                        }
						else 
						{
                            await DisplayAlert("GRUAS DORBENO", "LA CONTRASEÑA DEBE TENER AL MENOS UNA LETRA MAYUSCULA Y UNA MINUSCULA", "OK");
                        }
						
					}
					else
					{
						await DisplayAlert("GRUAS DORBENO", "DEBES AGREGAR AL MENOS 1 CARACTER ESPECIAL", "OK");



                    }

				}
				else 
				{
					await DisplayAlert("GRUAS DORBENO", "LA CONTRASEÑA DEBE TENER MINIMO 8 LETRAS", "OK");

                }
							
		   }
			else
			{
				await DisplayAlert("GRUAS DORBENO", "LAS CONTRASEÑAS DEBEN SER DISTINTAS", "OK");

			}		
		}
		else 
		{
			await DisplayAlert("GRUAS DORBENO", "LA CONTRASEÑA ANTERIOR ES INCORRECTA", "OK");

		}
	}

    private void ContentPage_Loaded(object sender, EventArgs e)
    {
		this.Window.Width = 400;
		this.Window.Height = 400;
		this.Window.Title = "CAMBIO DE CONTRASEÑA";
    }
}
