// The login page (MainPage), run from the program's start through the host against MariaDB.
using DraveTra.Usuarios;
using Xunit;

namespace DraveTra.Tests;

/// <summary>
/// Each test creates its own user in the database through BaseDatos.NuevoUsuario, then drives the
/// login page through Programa commands.
/// </summary>
public class LoginTests
{
    [Fact]
    public void UsuarioMuestraLosSwitchesDeSusPermisos()
    {
        // The user gets only the test permission, so only testsw should become visible.
        string conTest = BaseDatos.NuevoUsuario("clave1", puedeTest: 1, remoto: 0);
        using var p = new Programa();
        // The switches are checked after focus moves to the password field, once the user name has
        // been entered.
        p.Run($"set ususariotxt {conTest}", "focus passwordtxt");
        var pagina = (MainPage)p.Pagina;
        Assert.True(pagina.FindByName<Switch>("testsw").IsVisible);
        Assert.False(pagina.FindByName<Switch>("remotosw").IsVisible);
    }

    [Fact]
    public void ClaveCorrectaAbreLaVentanaPrincipal()
    {
        string usuario = BaseDatos.NuevoUsuario("Secreta.1");
        using var p = new Programa();
        p.Ingresar(usuario, "Secreta.1", "205");
        var inicio = Assert.IsType<Ds_Inicio>(p.Pagina);
        Assert.Equal("GRUAS, MANIOBRAS Y TRASLADOS - " + usuario, inicio.Window.Title);
        // The extension typed at login, 205, must end up in usr_default_ext of the first row of
        // the shared DataAplication table.
        Assert.Equal("205", DataAplication.GetInstance().dt.Rows[0]["usr_default_ext"]);
    }

    [Fact]
    public void ErroresDeIngreso()
    {
        string usuario = BaseDatos.NuevoUsuario("buena");
        string inactivo = BaseDatos.NuevoUsuario("buena");
        // The second user is deactivated directly in the database before the program starts.
        BaseDatos.Consulta("UPDATE sis_users SET usr_active = 0 WHERE usr_name = @p0", inactivo);
        using var p = new Programa();
        var pagina = (MainPage)p.Pagina;

        string salida = p.Ingresar(usuario, "mala");
        Assert.Contains("CONTRASEÑA INCORRECTA, VUELVE A INTENTARLO", salida);
        // Each error opens a dialog that is answered before the next attempt. A wrong password
        // also clears the password field.
        p.Run("answer OK");
        Assert.Equal("", pagina.FindByName<Entry>("passwordtxt").Text);
        Assert.Same(pagina, p.Pagina);

        // The NADIE prefix gives a name that no created user has.
        salida = p.Ingresar("NADIE" + usuario, "buena");
        Assert.Contains("USUARIO NO ENCONTRADO, VUELVE A INTENTARLO", salida);
        p.Run("answer OK");

        salida = p.Ingresar(inactivo, "buena");
        Assert.Contains("USUARIO INACTIVO", salida);
        p.Run("answer OK");

        // Clicking with an empty password must leave the login page in place.
        p.Run("set passwordtxt ", "click ingresarbtn");
        Assert.Same(pagina, p.Pagina);
    }

    [Fact]
    public void AutoIngresoGuardaLaClave()
    {
        string usuario = BaseDatos.NuevoUsuario("auto.1");
        using var p = new Programa();
        // The switch is turned on before logging in.
        p.Run("toggle autologinsw on");
        p.Ingresar(usuario, "auto.1");
        Assert.IsType<Ds_Inicio>(p.Pagina);
        Assert.True(Preferences.Get("autologinsw", false));
        // The saved password is stored encrypted with BaseDatos.Llave, so decrypting it gives back
        // the password typed at login.
        Assert.Equal("auto.1", Seguridad.Decrypt(SecureStorage.GetAsync("passWD").Result, BaseDatos.Llave));
    }
}
