using CapaDeNegocio;


namespace DraveTra.Servicios;

public partial class ServociosDorbeno : ContentPage
{
	public ServociosDorbeno()
	{
		InitializeComponent();
      

    } 
}
