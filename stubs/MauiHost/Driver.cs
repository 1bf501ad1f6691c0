// Stand-in for the Windows platform: the user's side. Typed commands act on the named controls of the
// page shown (x:Name / field names) the way a mouse and keyboard would, and print what the page shows.
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MauiHost;

public partial class Host
{
    public const string Commands = "show | set NAME TEXT | click NAME | toggle NAME [on|off] | pick NAME INDEX|TEXT | tap NAME [INDEX|TEXT] | "
        + "select NAME INDEX|TEXT | focus NAME | unfocus NAME | complete NAME | pointer NAME entered|exited|moved|pressed|released | "
        + "windows | window N | close | answer TEXT | cancel | file PATH | js RESULT | wait MS | quit";
    public Page CurrentPage;                                 // the page the commands drive
    List<Page> views = new();
    Page shownPage;
    Dictionary<string, string> shownLines = new();
    readonly ConditionalWeakTable<ItemsView, Tuple<List<object>, List<View>>> itemViews = new();

    // Runs one command line and returns what it printed: events, dialogs, then the page (all of it when it
    // is a new page or on `show`, else the controls that changed).
    public string Run(string line)
    {
        output.Clear();
        if (line.TrimStart().StartsWith('#')) return "";
        var cmd = line.Trim().Split(' ', 2);
        var arg = cmd.Length > 1 ? cmd[1] : "";
        var words = arg.Split(' ', 2);
        string name = words[0], rest = words.Length > 1 ? words[1] : "";
        try
        {
            switch (cmd[0])
            {
                case "" or "show" or "windows": break;
                case "set": Set(Find(name), rest); break;
                case "click": Click(Find(name)); break;
                case "toggle": Toggle(Find(name), rest); break;
                case "pick" or "select": Select(Find(name), rest); break;
                case "tap": Tap(Find(name), rest); break;
                case "pointer": Pointer(Find(name), rest); break;
                case "focus": SetFocus((VisualElement)Find(name)); break;
                case "unfocus": if (focused == Find(name)) SetFocus(null); break;
                case "complete": Complete(Find(name)); break;
                case "window": CurrentPage = Views()[int.Parse(arg)]; break;
                case "close": App.CloseWindow(CurrentPage.Window); break;
                case "answer": Answer(arg); break;
                case "cancel": Answer(null); break;
                case "file": Files.Enqueue(arg); break;
                case "js": Scripts.Enqueue(arg); break;
                case "wait": Pump(true, TimeSpan.FromMilliseconds(int.Parse(arg))); break;
                case "quit": Quit(); break;
                default: Print("commands: " + Commands); break;
            }
        }
        catch (Exception ex) { Error("ERROR", ex); }
        Pump(false, Patience);
        Report(cmd[0] == "show");
        if (cmd[0] == "windows") Views().ForEach(p => Print($"  [{views.IndexOf(p)}]{(p == CurrentPage ? "*" : "")} {Header(p)}"));
        return output.ToString();
    }

    // Every page of every window, with its modals; a new one becomes the page driven.
    public List<Page> Views() => App.Windows.SelectMany(w => w.Navigation.ModalStack.Prepend(w.Page)).Where(p => p != null).Select(Top).ToList();

    static Page Top(Page p) => p switch
    {
        NavigationPage n => Top(n.CurrentPage), FlyoutPage f => Top(f.Detail), TabbedPage t => Top(t.CurrentPage), Shell s => Top(s.CurrentPage), _ => p,
    };

    string Header(Page p) => $"window \"{p.Window?.Title}\" {p.GetType().Name} \"{p.Title}\"{(p.Navigation.ModalStack.Contains(p) ? " (modal)" : "")}";

    void Report(bool full)
    {
        var now = Views();
        foreach (var v in now) if (!views.Contains(v)) CurrentPage = v;
        if (!now.Contains(CurrentPage)) CurrentPage = now.LastOrDefault();
        views = now;
        if (CurrentPage == null) { Print("(no window)"); return; }
        var lines = Names(CurrentPage).ToDictionary(n => n.Key, n => $"  {n.Key}: {n.Value.GetType().Name}{Value(n.Value)}{Flags(n.Value)}{Listing(n.Value)}");
        if (full || CurrentPage != shownPage) Print($"== [{views.IndexOf(CurrentPage)}] {Header(CurrentPage)}");
        foreach (var l in lines) if (full || CurrentPage != shownPage || shownLines.GetValueOrDefault(l.Key) != l.Value) Print(l.Value);
        shownPage = CurrentPage;
        shownLines = lines;
    }

    // The page's named controls: the Element fields of the page and of the app's own views on it.
    public Dictionary<string, Element> Names(Page page)
    {
        var names = new Dictionary<string, Element>();
        foreach (var owner in ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<Element>().Prepend(page).Distinct())
            for (var t = owner.GetType(); t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(owner) is Element e && e is not Page)
                    {
                        var n = f.Name.TrimStart('<').Split('>')[0];
                        if (!names.TryAdd(n, e)) names.TryAdd(owner.GetType().Name + "." + n, e);
                    }
        return names;
    }

    public Element Find(string name)
    {
        if (Dialogs.Count > 0) throw new InvalidOperationException("a dialog is open: answer or cancel it");
        var e = Names(CurrentPage).GetValueOrDefault(name) ?? CurrentPage.FindByName(name) as Element
            ?? ((IVisualTreeElement)CurrentPage).GetVisualTreeDescendants().OfType<Element>().FirstOrDefault(x => (x as IText)?.Text == name)
            ?? throw new ArgumentException("no control " + name);
        var flags = Flags(e);
        if (flags.Contains("[hidden]") || flags.Contains("[disabled]")) throw new InvalidOperationException(name + flags);
        return e;
    }

    static string Q(string s) => $" \"{s}\"";

    string Value(Element e) => e switch
    {
        Picker p => $"{Q(p.SelectedItem?.ToString())} [{string.Join("|", p.Items)}]",
        Switch s => s.IsToggled ? " on" : " off",
        CheckBox c => c.IsChecked ? " checked" : " unchecked",
        RadioButton r => (r.IsChecked ? " (x) " : " ( ) ") + r.Content,
        DatePicker d => $" {d.Date:d}",
        TimePicker t => $" {t.Time}",
        Slider s => $" {s.Value}",
        Stepper s => $" {s.Value}",
        WebView w => " " + ((w.Source as UrlWebViewSource)?.Url ?? "(html)"),
        Image i => " " + i.Source,
        ImageButton i => " " + i.Source,
        Label l => Q(l.FormattedText?.ToString() ?? l.Text),
        IText t => Q(t.Text),
        _ => "",
    };

    string Flags(Element e)
    {
        var f = "";
        var x = e;
        for (; x != null && x != CurrentPage; x = x.Parent) if (x is VisualElement { IsVisible: false }) { f += " [hidden]"; break; }
        if (x == null) f += " [detached]";
        if (e is VisualElement { IsEnabled: false }) f += " [disabled]";
        return e == focused ? f + " [focused]" : f;
    }

    // Rows of a ListView (its cells) or CollectionView (item views built from its template).
    static List<object> Items(Element e) => ((e as ListView)?.ItemsSource ?? (e as ItemsView)?.ItemsSource)?.Cast<object>().ToList() ?? [];
    static List<Cell> Cells(ListView lv) => ((ITemplatedItemsView<Cell>)lv).TemplatedItems.Cast<Cell>().ToList();
    string Listing(Element e) => e is ListView or ItemsView ? string.Concat(Rows(e).Select((r, i) => $"\n    [{i}]{(Selected(e, Items(e)[i]) ? "*" : "")} {r}")) : "";
    List<string> Rows(Element e) => e is ListView lv
        ? Cells(lv).Select(c => c is TextCell t ? $"{t.Text} {t.Detail}".Trim() : c is ViewCell v ? Text(v.View) : c.BindingContext?.ToString()).ToList()
        : ItemViews((ItemsView)e).Select(Text).ToList();

    static string Text(Element v) => string.Join(" | ", ((IVisualTreeElement)v).GetVisualTreeDescendants().OfType<Element>().Prepend(v).Distinct()
        .Select(x => x is Label l ? l.FormattedText?.ToString() ?? l.Text : (x as IText)?.Text).Where(t => !string.IsNullOrEmpty(t)));

    static bool Selected(Element e, object item) => e switch
    {
        ListView lv => Equals(lv.SelectedItem, item),
        SelectableItemsView s => s.SelectionMode == SelectionMode.Multiple ? s.SelectedItems.Contains(item) : Equals(s.SelectedItem, item),
        _ => false,
    };

    List<View> ItemViews(ItemsView iv)
    {
        var items = Items(iv);
        if (itemViews.TryGetValue(iv, out var built) && built.Item1.SequenceEqual(items)) return built.Item2;
        built?.Item2.ForEach(v => iv.RemoveLogicalChild(v));
        var views = items.Select(item =>
        {
            var t = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, iv) : iv.ItemTemplate;
            var v = t?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            v.BindingContext = item;
            iv.AddLogicalChild(v);
            return v;
        }).ToList();
        itemViews.AddOrUpdate(iv, Tuple.Create(items, views));
        return views;
    }

    static int Index(List<string> texts, string arg) => int.TryParse(arg, out var i) ? i
        : texts.IndexOf(arg) is >= 0 and var j ? j : throw new ArgumentException($"no item {arg}");

    // The user's actions. Controls that take focus on Windows get it first (the field left gets Unfocused).
    void Set(Element e, string text)
    {
        SetFocus((VisualElement)e);
        switch (e)
        {
            case InputView i: i.Text = text; break;
            case DatePicker d: d.Date = DateTime.Parse(text); break;
            case TimePicker t: t.Time = TimeSpan.Parse(text); break;
            case Slider s: s.Value = double.Parse(text); break;
            case Stepper s: s.Value = double.Parse(text); break;
            default: throw new ArgumentException("cannot type into " + e.GetType().Name);
        }
    }

    void Click(Element e)
    {
        if (e is not (Button or ImageButton)) { if (e is Switch or CheckBox or RadioButton) Toggle(e, ""); else Tap(e, ""); return; }
        if (focused != e)
        {
            SetFocus((VisualElement)e);
            Pump(false, Patience);                   // the field left handles Unfocused before the click
            if (Dialogs.Count > 0) { Print("(click not delivered: a dialog opened)"); return; }
        }
        var b = (IButtonController)e;
        b.SendPressed();
        b.SendReleased();
        b.SendClicked();
    }

    void Toggle(Element e, string arg)
    {
        SetFocus((VisualElement)e);
        switch (e)
        {
            case Switch s: s.IsToggled = arg == "on" || arg != "off" && !s.IsToggled; break;
            case CheckBox c: c.IsChecked = arg == "on" || arg != "off" && !c.IsChecked; break;
            case RadioButton r: r.IsChecked = true; break;
            default: throw new ArgumentException("cannot toggle " + e.GetType().Name);
        }
    }

    void Select(Element e, string arg)
    {
        SetFocus((VisualElement)e);
        if (e is Picker p) { p.SelectedIndex = Index(p.Items.ToList(), arg); return; }
        var item = Items(e)[Index(Rows(e), arg)];
        if (e is ListView lv) lv.SelectedItem = item;
        else if (e is SelectableItemsView { SelectionMode: SelectionMode.Multiple } m) m.SelectedItems.Add(item);
        else ((SelectableItemsView)e).SelectedItem = item;
    }

    void Tap(Element e, string arg)
    {
        if (e is Cell c && c.Parent is ListView list) { list.NotifyRowTapped(Cells(list).IndexOf(c), c); return; }
        if (arg != "" && e is ListView lv) { var i = Index(Rows(lv), arg); lv.NotifyRowTapped(i, Cells(lv)[i]); return; }
        if (arg != "")
        {
            var v = ItemViews((ItemsView)e)[Index(Rows(e), arg)];
            var x = ((IVisualTreeElement)v).GetVisualTreeDescendants().OfType<View>().Prepend(v).FirstOrDefault(d => d.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            if (x == null) Select(e, arg); else Tap(x, "");
            return;
        }
        var (g, view) = Gesture<TapGestureRecognizer>(e);
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, [view, null]);
    }

    void Pointer(Element e, string what)
    {
        var (g, view) = Gesture<PointerGestureRecognizer>(e);
        typeof(PointerGestureRecognizer).GetMethod("SendPointer" + char.ToUpper(what[0]) + what[1..], BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(g, [view, null, null, ButtonsMask.Primary]);
    }

    // A click lands on the control or, when it has no such gesture, on the nearest container that has one.
    static (T, View) Gesture<T>(Element e)
    {
        for (var x = e; x != null; x = x.Parent)
            if (x is View v && v.GestureRecognizers.OfType<T>().FirstOrDefault() is { } g) return (g, v);
        throw new ArgumentException($"no {typeof(T).Name} on {e.GetType().Name}");
    }

    void Complete(Element e)
    {
        SetFocus((VisualElement)e);
        switch (e)
        {
            case Entry en: en.SendCompleted(); break;
            case Editor ed: ed.SendCompleted(); break;
            case SearchBar sb: sb.OnSearchButtonPressed(); break;
            default: throw new ArgumentException("cannot complete " + e.GetType().Name);
        }
    }
}
