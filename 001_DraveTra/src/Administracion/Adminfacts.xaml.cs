/*
 * Shows an invoice list with filters. On the first Loaded event it registers a taskbar window and
 * fills the client picker from "getAllClients". Turning on one of three status switches turns the
 * other two off and runs the "FacturasDorbeno" query. The resulting DataTable feeds a one-row
 * header list and a body list. Their templates build one auto-width column per table column, and
 * after each row gets its data, every column is widened to match across all built grids.
 */
using System.Data;

namespace DraveTra.Administracion;

public partial class Adminfacts : ContentView
{
	public DraveTra.Usuarios.Ds_Inicio dsinicio { get; set; }

	/// <summary>
	/// Keeps the setup in Loaded to one run, so later Loaded events don't register the window or
	/// reload the clients again.
	/// </summary>
	public bool recargaPagina = true;

	/// <summary>
	/// Latest query result; the templates read its Columns each time they build a grid.
	/// </summary>
	System.Data.DataTable? dt;

	/// <summary>
	/// Every header and row grid built by the templates, emptied before each query, so widths are
	/// compared only within the current result.
	/// </summary>
	private List<Grid> sourceGrid = new();

	public Adminfacts()
	{
		InitializeComponent();		
	}

	private void adminfactsgmt_Loaded(object sender, System.EventArgs e)
	{
		if (recargaPagina)
		{
			dsinicio.CreateTaskBarWindow(this, "ADMIN FACT");
			var clientes = new CapaDeNegocio.CapaDeNegocio { commandText = "getAllClients" }.ProcesarSolicitudes().AsEnumerable()
				.Select(row => new Servicios.Clientes { Id = row["Id"].ToString(), Descripcion = row["Descripcion"].ToString() }).ToList();
			// The placeholder sits at index 0, and FacturasDORBENO sends client 0 (no filter) for
			// that index.
			clientes.Insert(0, new Servicios.Clientes { Id = "0", Descripcion = "Cliente..." });
			cliente.ItemsSource = clientes;

			recargaPagina = false;
		}
	}

	private async void FacturasDORBENO()
	{
		sourceGrid = new();

		// facSt is 2 when pagados is on, else 1 when facturados is on, else 0; e.g. only
		// facturados on gives 1.
		var negocios = new CapaDeNegocio.CapaDeNegocio
		{
			dataCommand = new Dictionary<string, object>
			{
				{ "facSt", pagados.IsToggled ? 2 : facturados.IsToggled ? 1 : 0 },
				{ "facClient", cliente.SelectedItem == null || cliente.SelectedIndex == 0 ? 0 : ((Servicios.Clientes)cliente.SelectedItem).Id },
				{ "dateIni", fechaini.Date?.ToString("yyyy-MM-dd") },
				{ "dateFin", fechafin.Date?.ToString("yyyy-MM-dd") },
				{ "criterio", string.IsNullOrEmpty(criterio.Text) ? "" : criterio.Text }
			},
			commandText = "FacturasDorbeno",
		};

		dt = negocios.ProcesarSolicitudes();

		// A single empty item makes the header list render exactly one header row.
		headerTabla.ItemsSource = new List<string> { "" };
		bodytable.ItemsSource = dt.AsEnumerable().ToList();

		// Templates are created only on the first query; later queries reuse them.
		if (headerTabla.ItemTemplate == null)
		{
			headerTabla.ItemTemplate = new DataTemplate(() =>
			{
				var border = new Border
				{
					StrokeThickness = 0.5,
				};

				var grid = new Grid 
				{ 
					ColumnSpacing = 1, 
				};

				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				foreach (System.Data.DataColumn column in dt.Columns)
				{
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
					var label = new Label 
					{ 
						Text = column.ColumnName ?? "",
						BackgroundColor = Color.FromRgb(200, 200, 200),
						Padding = new Thickness(15, 5),
						LineBreakMode = LineBreakMode.WordWrap,
					};

					grid.Add(label, grid.ColumnDefinitions.Count - 1, 0);
				}

				sourceGrid.Add(grid);

				border.Content = grid;
				return border;
			});

			bodytable.ItemTemplate = new DataTemplate(() =>
			{
				var border = new Border
				{
					StrokeThickness = 0.5,
				};

				var grid = new Grid 
				{ 
					ColumnSpacing = 1, 
				};

				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				foreach (System.Data.DataColumn column in dt.Columns)
				{
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

					var label = new Label
					{
						BackgroundColor = Color.FromRgb(240, 240, 240),
						Padding = new Thickness(15, 5),
						LineBreakMode = LineBreakMode.NoWrap,
					};

					// The "[name]" path indexes the DataRow by column name.
					label.SetBinding(Label.TextProperty, $"[{column.ColumnName}]");

					grid.Add(label, grid.ColumnDefinitions.Count - 1, 0);
				}

				grid.BindingContextChanged += Grid_BindingContextChanged;

				sourceGrid.Add(grid);

				border.Content = grid;
				return border;
			});
		}
	}

	private async void Grid_BindingContextChanged(object sender, EventArgs e)
    {
        // Esperar hasta que BindingContext se haya actualizado
        await Task.Delay(600); // Pequeña espera

        // sourceGrid[1] gives the column count and order for every grid.
        if (sourceGrid.Count > 1)
        {
			foreach (Label item in sourceGrid[1].Children)
			{
				double maxWidth = 0;

				foreach (Grid grid in sourceGrid)
				{
					// Width 0 means the label is not yet measured and is skipped; widths 80, 0,
					// 120 give 120.
					if (((Label)grid.Children[sourceGrid[1].Children.IndexOf(item)]).Width > 0 &&
						((Label)grid.Children[sourceGrid[1].Children.IndexOf(item)]).Width > maxWidth)
					{
						maxWidth = ((Label)grid.Children[sourceGrid[1].Children.IndexOf(item)]).Width;
					}
				}

				foreach (Grid grid in sourceGrid)
				{
					// If no label in this column has been measured, widths stay as they are.
					if (maxWidth > 0)
					{
						((Label)grid.Children[sourceGrid[1].Children.IndexOf(item)]).WidthRequest = maxWidth;
					}
				}
			}
        }
    }

	private async void pagados_Toggled(object sender, ToggledEventArgs e)
	{
		// Turning the other switches off fires their handlers too, but they query only when their
		// own switch turns on.
		await Task.Delay(600);

		if (e.Value)
        {
            facturados.IsToggled = !e.Value;
            pendientes.IsToggled = !e.Value;

            FacturasDORBENO();
        }
    }

	private async void facturados_Toggled(object sender, ToggledEventArgs e)
	{
		await Task.Delay(600);

		if (e.Value)
        {
            pagados.IsToggled = !e.Value;
            pendientes.IsToggled = !e.Value;

            FacturasDORBENO();
        }
    }

	private async void pendientes_Toggled(object sender, ToggledEventArgs e)
	{
		await Task.Delay(600);

		if (e.Value)
        {
            pagados.IsToggled = !e.Value;
            facturados.IsToggled = !e.Value;

            FacturasDORBENO();
        }
    }
}
