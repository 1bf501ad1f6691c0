/*
 * Runs a three-panel GPS query page: a start frame with hour and database pickers, then a vehicle
 * list and an info panel that ConsultarResults reveals. Both the "Consultar GPS" button (through
 * ConsultarAPI) and the report button (through GenerarPosicionesGPS) end in ConsultarResults, but
 * only the report path checks its input first. Choosing a database resets the time range to a full
 * day. Tapping a vehicle reads its bound Resultado.Moviles and shows an alert chosen by the
 * _option value. Index 0 of the database picker is the "-Seleccionar-" placeholder, so both checks
 * treat it as no choice.
 */
using System;
using System.Collections.Generic;
using CapaDeNegocio;
using Microsoft.Maui.Controls;

namespace DraveTra.Servicios
{
    public partial class ServociosDorbeno : ContentPage
    {
        public ServociosDorbeno()
        {
            InitializeComponent();
            // Only the start frame shows until ConsultarResults swaps the panels.
            InitializeFrame.IsVisible = true;
            FrameListaVehiculos.IsVisible = false;
            FrameInformacionVehiculos.IsVisible = false;

            _centinela = 1;
        }

        /// <summary>
        /// Evento que se ejecuta cuando se toca un vehículo en la lista de vehículos.
        /// Depende de la opción seleccionada, realiza una acción específica.
        /// </summary>
        private void Vehiculo_Tapped(object sender, EventArgs e)
        {
            var viewCell = sender as ViewCell;
            if (viewCell == null || viewCell.BindingContext == null)
            {
                // The cell's BindingContext is the tapped list item, so without it there is no
                // vehicle to read.
                DisplayAlert("Error", "Error al seleccionar el vehículo", "Cerrar");
                return;
            }

            // Usamos AppValues para acceder a AddressServidor
            var addressServidorController = (AddressServidorController)AppValues.Application.Resources["AddressServidorController"];
            // The cast expects CurrentEndpoint to hold a Dictionary<string, string>; any other
            // type throws InvalidCastException.
            var currentEndpoint = (Dictionary<string, string>)addressServidorController.CurrentEndpoint;
            // The URL is only checked for presence here, and the tap stops with an alert when the
            // key is absent.
            if (!currentEndpoint.TryGetValue("api_vehicles_route", out var vehiclesUrl))
            {
                DisplayAlert("Error", "URL de la API no configurada.", "Cerrar");
                return;
            }

            // Usamos viewCell.BindingContext directamente
            var vehicle = (Resultado.Moviles)viewCell.BindingContext;

            // The telemetry branch matches only when _option names this exact vehicle, for example
            // "Telemetria_15" for car_no 15; any other value falls through to the error alert.
            if (_option == "0")
            {
                DisplayAlert("Test PosicionesGPS", $"{_option}\n{"car_no_" + vehicle.car_no}\n\nPara realizar la consulta favor de seleccionar una fecha de inicio, una fecha de fin y la base de datos que desea consultar", "Volver");
            }
            else if (_option == "1")
            {
                DisplayAlert("Ubicación del vehículo", $"{_option}\nVehículo seleccionado:\nLatitude:{vehicle.car_lat}\nLongitud:{vehicle.car_lon}", "Volver");
            }
            else if (_option == "Telemetria_" + vehicle.car_no)
            {
                DisplayAlert("Telemetria", $"{_option}\n\nPara realizar la consulta favor de seleccionar una fecha de inicio, una fecha de fin y la base de datos que desea consultar", "Volver");
            }
            else
            {
                DisplayAlert("Error en _option para vehículo tocado",
                    $"No se realizó ninguna acción en la opción del vehículo seleccionado, porque _option esta vacio. Comunicarse con el administrador", "Cerrar");
                return;
            }
        }

		/// <summary>
		/// Configuración de consultas.
		/// </summary>
		private void ConfigurarConsulta(object sender, EventArgs e)
		{
			// Picking the placeholder leaves the current times untouched.
			if (DataBasePicker.SelectedIndex == 0)
			{
                DisplayAlert("Alerta", "Seleccionar base de datos", "Cerrar");
                return;
            }
			// Any real database choice resets the range to the whole day, 00:00:00 through
			// 23:59:59.
			FechaInicio.Time = new TimeSpan(00, 00, 00);
			FechaFinal.Time = new TimeSpan(23, 59, 59);
		}

		/// <summary>
		/// Evento para consultar y generar un informe de posiciones GPS de los vehículos.
		/// </summary>
		private void GenerarPosicionesGPS(object sender, EventArgs e)
		{
            // Intenta parsear las fechas ingresadas
            if (!DateTime.TryParse(FechaInicio.Time.ToString(), out DateTime fechaInicio) ||
            !DateTime.TryParse(FechaFinal.Time.ToString(), out DateTime fechaFin))
            {
                DisplayAlert("Error de Fecha", "Verificar formato de fechas proporcionadas. Comunicarse con el administrador", "OK");
                return;
            }

            // Asigna las horas obtenidas a los selectores
            FechaInicio.Time = fechaInicio.TimeOfDay;
            // A TimeSpan printed as text such as 23:59:59 parses as that time on today's date, so
            // TimeOfDay writes the same value back to both selectors.
            FechaFinal.Time = fechaFin.TimeOfDay;

            // Verifica la selección del vehículo y la base de datos
            if (ListaVehiculos.SelectedItem == null)
            {
                DisplayAlert("Selección Requerida", "Por favor, selecciona un vehículo.", "Cerrar");
                return;
            }
            // This repeats the placeholder check because the database picker can still be at index
            // 0 when the report button is pressed.
            if (DataBasePicker.SelectedIndex == 0)
            {
                DisplayAlert("Alerta", "Seleccionar base de datos", "Cerrar");
                return;
            }

			// Reached only after the time, vehicle and database checks all pass.
			ConsultarResults();
		}

		/// <summary>
		/// Metodo que ejecuta configuraciones iniciales de la consulta.
		/// </summary>
		private void ConsultarAPI(object sender, EventArgs e)
        {
            // Unlike GenerarPosicionesGPS, this path shows the results panels with no input
            // checks.
            ConsultarResults();
        }

        /// <summary>
        /// Método que muestra los resultados de una consulta
        /// </summary>
        private void ConsultarResults()
        {
            // Hides the start frame and shows the list and info panels together.
            InitializeFrame.IsVisible = false;
            FrameListaVehiculos.IsVisible = true;
            FrameInformacionVehiculos.IsVisible = true;

            // The quoted parentheses are literal, so the text is the day name, day, month name,
            // year and 24-hour time in the current culture, wrapped in brackets.
            string datetimetext = DateTime.Now.ToString("'('dddd, dd MMMM yyyy HH:mm:ss')'");

            // The header copies the button's current text, so renaming ConsultarGPSBtn changes
            // this heading too.
            ConsultarGPSText.Text = "Consulta " + ConsultarGPSBtn.Text + "\n" + datetimetext;
        }
    }
}
