using MySqlConnector;
using System.Collections.Generic;
using System.Data;

namespace CapaDeDatos

{
    #region Clase CapaDeDatos
    
    public class CapaDeDatos
    {

        //Creamos una instancia de la clase dataBaseClase
        private DataBaseClase _db { get; set; }

        /// <summary>
        /// Flujo de prueba
        /// </summary>
        public bool Test { get; set; }


        /// <summary>
        /// Conexión remota
        /// </summary>
        public bool Remote { get; set; }
        
        /// <summary>
        /// Nombre del procedimiento almacenado
        /// </summary>
        public string commandText { get; set; }

        /// <summary>
        /// Parámetros del procedimiento almacenado
        /// </summary>
        public Dictionary<string, object> dataCommand { get; set; }


        /// <summary>
        /// Obtiene una tabla de datos a través de una consulta SQL
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataTableQuery()
        {
            //Nueva tabla de datos
            DataTable dt = new DataTable();

            //Instancia de MySqlConnector
            MySqlConnection connection = new MySqlConnection();

            try
            {
                if (commandText == "CumplimientoHojaCalidad" )
                {
                    connection = new MySqlConnection(DataBaseClase.Servidor("server=203.0.113.10;userid=app_user;database=app_system;password=<PASSWORD>;port=6303;"));
                    connection.Open();
                    MySqlCommand queryCommand = new MySqlCommand("select entry_id,not ISNULL(doc_documento) documento from sisadmin_sheetquality ss WHERE entry_id REGEXP @parametros", connection);
                    queryCommand.Parameters.AddWithValue("@parametros", dataCommand["parametros"].ToString());
                    MySqlDataAdapter adapter = new MySqlDataAdapter(queryCommand);
                    adapter.Fill(dt);
                    connection.Close();
                }


                if (commandText == "DescargarHojaCalidad")
                {
                    connection = new MySqlConnection(DataBaseClase.Servidor("server=203.0.113.10;userid=app_user;database=app_system;password=<PASSWORD>;port=6303;"));
                    connection.Open();
                    MySqlCommand queryCommand = new MySqlCommand("select doc_documento from sisadmin_sheetquality ss WHERE entry_id = @iHC", connection);
                    queryCommand.Parameters.AddWithValue("@iHC", dataCommand["iHC"].ToString());
                    MySqlDataAdapter adapter = new MySqlDataAdapter(queryCommand);
                    adapter.Fill(dt);
                    connection.Close();
                }
            }
            catch(MySqlException ex)
            {
                dt.Columns.Add(new DataColumn("result"));
                dt.Rows.Add(ex.Message);
            }
            finally
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
            return dt;
        }


        /// <summary>
        /// Obtiene una tabla de datos a través de un procedimiento almacenado
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataTableCommands()
        {
            //Nueva tabla de datos
            DataTable dt = new DataTable();

            //Instancia de MySqlConnector
            MySqlConnection connection = new MySqlConnection();

            //Instancia de la clase dataBaseClase
            this._db = new DataBaseClase();

            try
            {
                if (Test && Remote)
                {
                    connection = _db.RemoteTestConn();
                }
                else if (Test && !Remote)
                {
                    connection = _db.LocalTestConn();
                }
                else if (!Test && Remote)
                {
                    connection = _db.RemoteProdConn();
                }
                else if (!Test && !Remote)
                {
                    connection = _db.LocalProdConn();
                }

                try
                {
                    //Abrimos la conexión
                    connection.Open();
                }
                catch
                {
                    if (commandText == "allowLogin")
                    {
                        connection = _db.RemoteProdConn();
                        //Abrimos la conexión
                        connection.Open();
                    }
                }

                //Creamos el comando
                MySqlCommand commandMySql = new MySqlCommand(commandText, connection);

                foreach (var i in dataCommand)
                {
                    commandMySql.Parameters.Add(new MySqlParameter(i.Key, i.Value));
                }

                //Direction Store Procedure
                commandMySql.CommandType = CommandType.StoredProcedure;

                MySqlDataAdapter adapter = new MySqlDataAdapter(commandMySql);

                //Rellenamos la tabla de datos con los datos de la consulta
                adapter.Fill(dt);

                //Cerramos la conexión
                connection.Close();
            }
            catch (MySqlException ex)
            {
                dt.Columns.Add(new DataColumn("result"));
                dt.Rows.Add(ex.Message);
                return dt;
            }
            finally
            {
                //Si la conexión está abierta, la cerramos
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
                this._db = null;
            }
            return dt;
        }
    }
    #endregion

    #region Clase DataBase para test y producción

    public class DataBaseClase
    {
        /// <summary>
        /// DRAVETRA_DB_SERVER / DRAVETRA_DB_PORT, si existen, reemplazan server y port de la cadena
        /// </summary>
        public static string Servidor(string cadena)
        {
            var cs = new MySqlConnectionStringBuilder(cadena);
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DRAVETRA_DB_SERVER"))) cs.Server = Environment.GetEnvironmentVariable("DRAVETRA_DB_SERVER");
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DRAVETRA_DB_PORT"))) cs.Port = uint.Parse(Environment.GetEnvironmentVariable("DRAVETRA_DB_PORT"));
            return cs.ConnectionString;
        }

        /// <summary>
        /// Conexión a la base de datos de producción remota en My sql
        /// </summary>
        /// <returns></returns>
        public MySqlConnection RemoteProdConn() => new MySqlConnection(Servidor("server=203.0.113.20;user=app_admin;database=app_main;password=<PASSWORD>;port=3306;"));


        /// <summary>
        /// Conexión a la base de datos de pruebas remota en My sql
        /// </summary>
        /// <returns></returns>
        public MySqlConnection RemoteTestConn() => new MySqlConnection(Servidor("server=203.0.113.20;user=app_admin;database=app_main;password=<PASSWORD>;port=6303;"));


        /// <summary>
        /// Conexión a la base de datos de producción local en My sql
        /// </summary>
        /// <returns></returns>
        public MySqlConnection LocalProdConn() => new MySqlConnection(Servidor("server=192.168.200.10;user=app_admin;database=app_main;password=<PASSWORD>;port=3306;"));


        /// <summary>
        /// Conexión a la base de datos de pruebas local en My sql
        /// </summary>
        /// <returns></returns>
        public MySqlConnection LocalTestConn() => new MySqlConnection(Servidor("server=192.168.200.15;user=app_admin;database=app_main;password=<PASSWORD>;port=6303;"));
    }  
    #endregion
}
