/*
 * Builds a data-layer object from the shared settings singleton's Test and Remote flags plus this
 * instance's command text and parameters, and returns the DataTable it yields. ProcesarSolicitudes
 * runs the command call first and, for one command name, the query call; GetDataTableQuery goes
 * straight to the query call.
 */
using System.Data;

namespace CapaDeNegocio
{
    public class CapaDeNegocio
    {
        public string commandText { get; set; }
        public System.Collections.Generic.Dictionary<string, object> dataCommand { get; set; }

        public DataTable ProcesarSolicitudes()
        {
            var settings = SettingsClase.GetInstance();
            
            var data = new CapaDeDatos.CapaDeDatos();
            data.Test = settings.Test;
            data.Remote = settings.Remote;
            data.commandText = commandText;
            // A null dictionary is replaced on this instance itself, so later calls reuse that
            // same empty dictionary.
            if (dataCommand == null)
                dataCommand = new System.Collections.Generic.Dictionary<string, object>();
            data.dataCommand = dataCommand;

            var tabla = data.GetDataTableCommands();

            // For "DescargarHojaCalidad" the command result is dropped and the query result
            // returned instead, though the command call still runs first.
            if (commandText == "DescargarHojaCalidad")
            {
                data.commandText = commandText;
                data.dataCommand = dataCommand;
                tabla = data.GetDataTableQuery();
            }

            return tabla;
        }

        public DataTable GetDataTableQuery()
        {
            var settings = SettingsClase.GetInstance();

            var data = new CapaDeDatos.CapaDeDatos
            {
                Test = settings.Test,
                Remote = settings.Remote,
                commandText = commandText
            };
            if (dataCommand == null)
                dataCommand = new System.Collections.Generic.Dictionary<string, object>();
            data.dataCommand = dataCommand;

            return data.GetDataTableQuery();
        }
    }
}
