// Stand-in for the CalendarView.MAUI package (not served here): a date picker view with the
// members DraveTra calls (SelectedDate, SelectionChanged). It picks a date; it draws nothing.
using Microsoft.Maui.Controls;

namespace CalendarView.MAUI;

public class CalendarView : ContentView
{
    public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(
        nameof(SelectedDate), typeof(DateTime?), typeof(CalendarView), null,
        propertyChanged: (b, o, n) => ((CalendarView)b).SelectionChanged?.Invoke(b, EventArgs.Empty));

    public DateTime? SelectedDate
    {
        get => (DateTime?)GetValue(SelectedDateProperty);
        set => SetValue(SelectedDateProperty, value);
    }

    public event EventHandler SelectionChanged;
}
