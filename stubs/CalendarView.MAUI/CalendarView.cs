// Stand-in for the CalendarView.MAUI package (not served here): a date picker view with the
// members DraveTra calls (SelectedDate, SelectionChanged). It draws no month: the user picks a day
// in its DatePicker `dia` (host: `set dia DATE`). As in the package, SelectionChanged is raised
// when the user picks a day, not when the code sets SelectedDate.
using Microsoft.Maui.Controls;

namespace CalendarView.MAUI;

public class CalendarView : ContentView
{
    public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(
        nameof(SelectedDate), typeof(DateTime?), typeof(CalendarView), null,
        propertyChanged: (b, o, n) => ((CalendarView)b).dia.Date = ((DateTime?)n)?.Date);

    readonly DatePicker dia = new();

    public CalendarView()
    {
        Content = dia;
        dia.DateSelected += (s, e) =>
        {
            if (e.NewDate == SelectedDate?.Date) return;     // the code's SelectedDate shown
            SelectedDate = e.NewDate;
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        };
    }

    public DateTime? SelectedDate
    {
        get => (DateTime?)GetValue(SelectedDateProperty);
        set => SetValue(SelectedDateProperty, value);
    }

    public event EventHandler SelectionChanged;
}
