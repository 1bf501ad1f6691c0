/*
 * Builds the template for each top-level menu entry: a dark panel with a bold white title wired to
 * tap and hover handlers, above an indented list of sub-entries whose visibility and contents come
 * from the bound item.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace DraveTra.Usuarios;

public partial class Ds_Inicio
{
	private DataTemplate CreateMenuItemTemplate()
	{
		// The factory runs once per rendered entry, so each entry gets its own label and
		// recognizers while sharing the page's handlers.
		return new DataTemplate(() =>
		{
			var menuLayout = new StackLayout
			{
				BackgroundColor = new Color(0.21960784f, 0.21960784f, 0.21960784f, 1f),
				Padding = new Thickness(5)
			};

			var titleLabel = new Label
			{
				Padding = new Thickness(15, 0, 15, 0)
			};
			titleLabel.SetBinding(Label.TextProperty, "mnu_dx");
			titleLabel.TextColor = Colors.White;
			titleLabel.FontFamily = "ArialBlack";
			titleLabel.FontAttributes = FontAttributes.Bold;

			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += OnItemTapped;
			// Binding "." puts the whole bound menu item in CommandParameter for the tap handler.
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			titleLabel.GestureRecognizers.Add(tapGesture);

			var pointerGesture = new PointerGestureRecognizer();
			pointerGesture.PointerEntered += PointerGestureRecognizer_PointerEntered;
			pointerGesture.PointerExited += PointerGestureRecognizer_PointerExited;
			titleLabel.GestureRecognizers.Add(pointerGesture);

			menuLayout.Children.Add(titleLabel);

			var subItemsLayout = new StackLayout();
			// The sub-list stays hidden whenever the item's IsExpanded is false.
			subItemsLayout.SetBinding(VisualElement.IsVisibleProperty, "IsExpanded");
			subItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "SubItems");
			subItemsLayout.Margin = new Thickness(50, 0, 0, 0);
			subItemsLayout.BackgroundColor = new Color(0.28235295f, 0.28235295f, 0.28235295f, 1f);
			BindableLayout.SetItemTemplate(subItemsLayout, PlantillaOpcionMenu());

			menuLayout.Children.Add(subItemsLayout);
			return menuLayout;
		});
	}
}
