// Test support: the database (started with .ci/db-start, as CI and the README do) and the program,
// started through stubs/MauiHost as `dotnet run --project stubs/MauiHost` starts it.
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using DraveTra.Usuarios;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraveTra.Tests;

public static class BaseDatos
{
    public const string Llave = "ENCRYPTION_KEY_PLACEHOLDER";
    static readonly object candado = new();
    static bool iniciada;

    public static string Raiz
    {
        get
        {
            var d = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "DraveTra.sln"))) d = d.Parent;
            return d.FullName;
        }
    }

    public static void Iniciar()
    {
        lock (candado)
        {
            if (iniciada) return;
            var p = Process.Start(new ProcessStartInfo("bash", ".ci/db-start") { WorkingDirectory = Raiz, RedirectStandardOutput = true });
            string salida = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            foreach (var linea in salida.Split('\n'))
                if (linea.StartsWith("export ") && linea.Contains('='))
                {
                    var kv = linea[7..].Split('=', 2);
                    Environment.SetEnvironmentVariable(kv[0], kv[1]);
                }
            iniciada = true;
            // The capture window types into the falla field, whose suggestions need the fails catalogue (never empty in use).
            Consulta("INSERT INTO fails (fail_dx) SELECT 'MECANICA' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM fails)");
        }
    }

    static string Cadena(string bd) =>
        $"server={Environment.GetEnvironmentVariable("DRAVETRA_DB_SERVER")};port={Environment.GetEnvironmentVariable("DRAVETRA_DB_PORT") ?? "3306"};" +
        $"user=app_admin;password=<PASSWORD>;database={bd};AllowUserVariables=true";

    public static DataTable Consulta(string sql, params object[] valores) => ConsultaEn("app_main", sql, valores);

    public static DataTable ConsultaEn(string bd, string sql, params object[] valores)
    {
        Iniciar();
        using var con = new MySqlConnection(Cadena(bd));
        con.Open();
        using var cmd = new MySqlCommand(sql, con);
        for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
        var dt = new DataTable();
        using (var r = cmd.ExecuteReader()) dt.Load(r);
        return dt;
    }

    public static object Valor(string sql, params object[] valores)
    {
        var dt = Consulta(sql, valores);
        return dt.Rows.Count > 0 ? dt.Rows[0][0] : null;
    }

    static int serie;
    public static string Unico(string prefijo) => $"{prefijo}{Environment.ProcessId % 10000}{++serie}";

    /// <summary>Inserts a user whose password is stored as the login expects it, with every menu granted.</summary>
    public static string NuevoUsuario(string clave, int puedeTest = 0, int remoto = 0, string nombre = null)
    {
        nombre ??= Unico("U");
        Consulta("INSERT INTO sis_users (usr_name, usr_pwd, usr_full_name, usr_show_name, usr_can_test, usr_allow_from_outisde) VALUES (@p0, @p1, @p2, @p0, @p3, @p4)",
            nombre, Seguridad.Encrypt(clave, Llave), "NOMBRE " + nombre, puedeTest, remoto);
        Consulta("INSERT INTO sis_user_menus (usr_id, mnu_id) SELECT u.usr_id, m.id FROM sis_users u, sis_menus m WHERE u.usr_name = @p0", nombre);
        return nombre;
    }
}

/// <summary>The program, started from its start through the host, with its own preferences folder.</summary>
public sealed class Programa : IDisposable
{
    public readonly MauiHost.Host Host;
    public readonly string Datos = Path.Combine(Path.GetTempPath(), "dravetra-test-" + Guid.NewGuid().ToString("N"));

    public Programa(string datos = null)
    {
        BaseDatos.Iniciar();
        Environment.SetEnvironmentVariable("DRAVETRA_CHAT_SERVER", "127.0.0.1");   // every login looks for the chat relay on this machine
        if (datos != null) Datos = datos;
        Host = new MauiHost.Host { DataDir = Datos, Patience = TimeSpan.FromSeconds(20) };
        Host.Start();
        Host.Run("show");
    }

    /// <summary>Runs the commands in order and returns all they printed.</summary>
    public string Run(params string[] comandos) => string.Concat(comandos.Select(Host.Run));

    public string Ingresar(string usuario, string clave, string extension = "101") =>
        Run($"set ususariotxt {usuario}", $"set passwordtxt {clave}", $"set extensiontxt {extension}", "click ingresarbtn");

    public Page Pagina => Host.CurrentPage;

    /// <summary>Lets the program run until `listo` holds, for at most `segundos` (the portal capture passes come every 12 s).</summary>
    public void Esperar(Func<bool> listo, int segundos = 45)
    {
        for (var fin = DateTime.Now.AddSeconds(segundos); !listo() && DateTime.Now < fin;) Run("wait 500");
    }

    public void Dispose()
    {
        Host.Run("quit");
    }
}

/// <summary>A stand-in of stubs/ (built with the solution) on a free port, and the setting that points the program at it.</summary>
public sealed class Suplente : IDisposable
{
    readonly Process proceso;
    readonly string variable;
    public Suplente(string proyecto, string variable, string sufijo, params string[] args)
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        psi.ArgumentList.Add(Path.Combine(BaseDatos.Raiz, "stubs", proyecto, "bin", "Debug", "net10.0", proyecto + ".dll"));
        psi.ArgumentList.Add(puerto.ToString());
        foreach (var a in args) psi.ArgumentList.Add(a);
        proceso = Process.Start(psi);
        proceso.StandardOutput.ReadLine();
        Environment.SetEnvironmentVariable(this.variable = variable, $"http://127.0.0.1:{puerto}{sufijo}");
    }
    public void Dispose() { Environment.SetEnvironmentVariable(variable, null); proceso.Kill(); proceso.WaitForExit(); }
}
