/*
 * Builds the page and a row template that shows each failure's fail_dx text in a padded label and
 * sends each row's tap to Falla_Tapped.
 */
using CapaDeNegocio;


namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
	public ServociosDorbeno()
	{
		InitializeComponent();
		autorizacoll.ItemTemplate = CrearPlantillaAutorizados();
		Pentry_FallaColl.ItemTemplate = CreateFallaTemplate();
		OperadorColl.ItemTemplate = CreateOperadorTemplate();
		GruaColl.ItemTemplate = CreateGruaTemplate();
		Pentry_calleColl.ItemTemplate = CreateStreetTemplate();
		Pentry_d_calleColl.ItemTemplate = CrearPlantillaCalles();
	}

	private DataTemplate CreateFallaTemplate()
	{
		// The factory runs for every row created, so each row gets its own label and its own
		// Tapped subscription.
		return new DataTemplate(() =>
		{
			var label = new Label
			{
				Padding = new Thickness(10)
			};
			label.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
			label.SetBinding(Label.TextProperty, new Binding("fail_dx"));

			var cell = new ViewCell
			{
				View = label
			};
			cell.Tapped += Falla_Tapped;
			return cell;
		});
	}
}
