/*
 * Builds in code the view for one menu item, bound to that item's data. It shows a caption with
 * tap and hover handlers, followed by a nested list of sub-items that is visible only while the
 * item's IsExpanded is true.
 */
namespace DraveTra.Usuarios;

public partial class Ds_Inicio : ContentPage
{
    /// <summary>
    /// It returns object so it can serve as the factory passed to a DataTemplate, which builds new
    /// views for each item.
    /// </summary>
    private object CreateMenuItemTemplate()
    {
        var menuItemLayout = new StackLayout
        {
            Padding = new Thickness(5),
            BackgroundColor = new Color(0.28235295f, 0.28235295f, 0.28235295f, 1f)
        };

        var itemLabel = new Label
        {
            Padding = new Thickness(15, 0, 15, 0),
            TextColor = Colors.GhostWhite
        };
        itemLabel.SetBinding(Label.TextProperty, new Binding("mnu_dx"));

        var tapGesture = new TapGestureRecognizer();
        tapGesture.Tapped += OnItemTapped;
        // Binding "." passes the whole bound item, so the tap handler can tell which entry was
        // tapped.
        tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        itemLabel.GestureRecognizers.Add(tapGesture);

        var pointerGesture = new PointerGestureRecognizer();
        pointerGesture.PointerEntered += PointerGestureRecognizer_PointerEntered;
        pointerGesture.PointerExited += PointerGestureRecognizer_PointerExited;
        itemLabel.GestureRecognizers.Add(pointerGesture);

        menuItemLayout.Children.Add(itemLabel);

        var subItemsLayout = new StackLayout
        {
            Margin = new Thickness(50, 0, 0, 0)
        };
        // Hiding keeps the nested list in the layout instead of removing it.
        subItemsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
        subItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("SubItems"));
        subItemsLayout.BackgroundColor = new Color(0.34509805f, 0.34509805f, 0.34509805f, 1f);
        // BindableLayout uses this factory to build one child view for each entry in SubItems.
        BindableLayout.SetItemTemplate(subItemsLayout, new DataTemplate(CreateSubMenuItemTemplate));

        menuItemLayout.Children.Add(subItemsLayout);
        return menuItemLayout;
    }
}
