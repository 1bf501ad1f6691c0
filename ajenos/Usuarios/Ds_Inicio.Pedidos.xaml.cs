/*
 * Builds a two-level menu from the modules returned for the current login and exposes it as
 * Modulos for binding. The constructor turns each module into a menu item and attaches its
 * children, which are the modules whose id_superior equals its IdModulos. It then projects these
 * into view models whose sub-items are sorted by mnu_id. Tapping a header flips IsExpanded, which
 * drives the visibility of the sub-item container, and pointer enter and exit recolor the hovered
 * element.
 */
using System.Collections.ObjectModel;
using CapaDeNegocio;
using DraveTra.Models;

namespace DraveTra.Usuarios;

public partial class Ds_Inicio : ContentPage
{
    /// <summary>
    /// Filled once in the constructor and not reloaded afterwards.
    /// </summary>
    List<ModulMaestro> lstModulUsaurio;
    
    public ObservableCollection<ModuloViewModel> Modulos { get; set; }
	public Ds_Inicio()
	{
		InitializeComponent();
        lstModulUsaurio = new usuarioAD().Consultar_menus_Usaurio(Ds_Usuario.Login);
        var rootItems = new List<MenuItem>();
        // Every module becomes a root entry, including those that also appear under a parent.
        rootItems.AddRange(lstModulUsaurio
            .Select(mod => new MenuItem
            {
                mnu_id = mod.IdModulos,
                mnu_Texto = mod.DescModuloM,
                mnu_dx = mod.screen
            }));
        foreach (var item in lstModulUsaurio)
        {
            // For example, modules 1 and 5 with module 5's id_superior equal to 1 put a copy of 5
            // under root 1.
            foreach (var subModulo in lstModulUsaurio.Where(x => x.id_superior == item.IdModulos).ToList())
            {
                // The roots come from the same list, so a match is found; with repeated ids only
                // the first matching root receives the child.
                rootItems.Where(x => x.mnu_id == item.IdModulos).FirstOrDefault().SubItems.Add(new MenuItem { mnu_id = subModulo.IdModulos, mnu_Texto = subModulo.DescModuloM, mnu_dx = subModulo.screen });
            }
        }
        // The page is its own binding context, so bindings resolve against Modulos.
        this.BindingContext = this;
        var view = (from x in rootItems
                    select new ModuloViewModel
                    {
                        Nombre = x.mnu_Texto,
                        SubItems = new ObservableCollection<MenuItem>(
                            x.SubItems.OrderBy(x => x.mnu_id).Select(subItem => new MenuItem
                            {
                                mnu_id = subItem.mnu_id,
                                mnu_Texto = subItem.mnu_Texto,
                                mnu_dx = subItem.mnu_dx
                            })
                        )
                    }).ToList();
        Modulos = new ObservableCollection<ModuloViewModel>(view);
        OnPropertyChanged(nameof(Modulos));
	}

    private DataTemplate CrearPlantillaMenuItem(DataTemplate plantillaSubItems)
    {
        // The factory runs once per item rendered, so each item gets its own recognizers.
        return new DataTemplate(() =>
        {
            var contenedor = new StackLayout
            {
                Padding = new Thickness(5),
                BackgroundColor = Color.FromRgb(0x68, 0x68, 0x68)
            };

            var etiqueta = new Label
            {
                Padding = new Thickness(15, 0, 15, 0),
                TextColor = Colors.GhostWhite
            };
            // The label shows mnu_dx, not mnu_Texto.
            etiqueta.SetBinding(Label.TextProperty, new Binding("mnu_dx"));

            var tap = new TapGestureRecognizer();
            tap.Tapped += OnItemTapped;
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            etiqueta.GestureRecognizers.Add(tap);

            var pointer = new PointerGestureRecognizer();
            pointer.PointerEntered += PointerGestureRecognizer_PointerEntered;
            pointer.PointerExited += PointerGestureRecognizer_PointerExited;
            etiqueta.GestureRecognizers.Add(pointer);

            contenedor.Children.Add(etiqueta);

            var subItems = new StackLayout
            {
                Margin = new Thickness(50, 0, 0, 0),
                BackgroundColor = Color.FromRgb(0x78, 0x78, 0x78)
            };
            // Hidden until the bound item's IsExpanded is true.
            subItems.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpanded"));
            subItems.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("SubItems"));
            // Nested entries use the template passed in, not this one.
            BindableLayout.SetItemTemplate(subItems, plantillaSubItems);

            contenedor.Children.Add(subItems);
            return contenedor;
        });
    }

    private void PointerGestureRecognizer_PointerEntered(object sender, PointerEventArgs e)
    {
        ((VisualElement)sender).BackgroundColor = Colors.MediumBlue;
    }

    /// <summary>
    /// Resets to transparent, not to the container's gray.
    /// </summary>
    private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
    {
        ((VisualElement)sender).BackgroundColor = Colors.Transparent;
    }

    private void OnMenuItemClicked(object sender, TappedEventArgs e)
    {
        // Requires a Grid sender bound to a ModuloViewModel; anything else throws
        // InvalidCastException.
        ModuloViewModel modulo = (ModuloViewModel)((Grid)sender).BindingContext;
        // Toggle the visibility of sub-items
        modulo.IsExpanded = !modulo.IsExpanded;
    }

    private void OnItemTapped(object sender, TappedEventArgs e)
    {
    }

}
