/*
 * Defines a window that ignores its XAML content and shows a code-built page with one centered
 * welcome label.
 */
using CapaDeNegocio;
using Newtonsoft.Json;

namespace DraveTra.Servicios;

public partial class ReactiveDorbeno : Window
{
    public ReactiveDorbeno()
	{
		InitializeComponent();

        // Assigning Page after InitializeComponent makes this code-built page the window's
        // content.
        Page = new ContentPage
        {
            Content = new VerticalStackLayout
            {
                Children = {
                    new Label { HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Text = "Welcome to .NET MAUI!" }
                    }
            }
        };

    }
}
