/*
 * Content view carrying two settable references, a view and a Global_modal, for other code to use.
 */
namespace DraveTra;

public partial class Global_content_modal : ContentView
{
    public ContentView viewInvoke { get; set; }
    public Global_modal modal { get; set; }
    public Global_content_modal()
    {
        InitializeComponent();
    }
}
