/*
 * Modal page whose CloseModal pops the top modal page without awaiting it.
 */
namespace DraveTra;

public partial class Global_modal : ContentPage
{
    public Global_modal()
    {
        InitializeComponent();
    }
    public void CloseModal()
    {
        Navigation.PopModalAsync();
    }
}
