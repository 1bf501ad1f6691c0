/*
 * Builds the home page by loading its XAML layout.
 */
using CapaDeNegocio;
using System.Runtime;
using System.Xml.XPath;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using DraveTra.Session;

namespace DraveTra.Usuarios
{
    public partial class Ds_Inicio : ContentPage
    {
        public Ds_Inicio()
        {
            // Creates the XAML controls and named fields; these are null until it runs.
            InitializeComponent();
        
        }


    }
}
