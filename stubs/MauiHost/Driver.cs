// Stand-in for the Windows platform: the user's side. Commands act on the named controls of the page
// shown (x:Name / field names) as mouse and keyboard would, and print what the page shows.
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Internals;

namespace MauiHost;

public partial class Host
{
    /// <summary>
    /// Runs one text command at a time against the current page and reports what changed. Run
    /// splits the line into a command, a NAME and the rest, does the action through OnUi, and then,
    /// again through OnUi, has Report list the page. Report compares the lines it builds with those
    /// kept from the last report and prints only the ones that differ, unless the page is new or
    /// the command is `show`. Controls are found by reflection over the Element fields of the page
    /// and of the app's own views on it. Unnamed controls a user can act on are numbered #N in
    /// visual-tree order. Find refuses a control that is hidden or disabled, and refuses any
    /// control while a dialog is open.
    /// </summary>
    public const string Commands = "(NAME: a control's x:Name/field name, #N as `show` lists an unnamed one, or \"its text\"; TEXT may be quoted)  show | set NAME TEXT | click NAME | toggle NAME [on|off] | pick NAME TEXT|INDEX | tap NAME [INDEX|TEXT] | "
        + "doubletap NAME [INDEX|TEXT] | select NAME INDEX|TEXT | focus NAME | unfocus NAME | complete NAME | pointer NAME entered|exited|pressed|released | "
        + "windows | window N | close | answer TEXT | cancel | clip TEXT | file PATH | js RESULT | web SCRIPT | wait MS | quit";
    public Page CurrentPage;                           // the page the commands drive
    List<Page> views = new();
    Page shownPage;
    Dictionary<string, string> shownLines = new();
    readonly ConditionalWeakTable<ItemsView, Tuple<List<object>, List<View>, DataTemplate>> itemViews = new();
    // Element.Parent is a weak reference: a dropped item view's elements keep their parents alive, as the
    // platform's views under them do on Windows (a Label kept by the code stays in its Grid).
    readonly ConditionalWeakTable<Element, Element> parents = new();

    // Runs one command line; returns what it printed: events, dialogs, then the page (whole when it is
    // new or on `show`, else the controls that changed).
    public string Run(string line)
    {
        output.Clear();
        if (line.TrimStart().StartsWith('#')) return "";
        var cmd = line.Trim().Split(' ', 2);
        var arg = cmd.Length > 1 ? cmd[1] : "";
        var words = arg.StartsWith('"') ? arg[1..].Split('"', 2) : arg.Split(' ', 2);       // NAME, or "TEXT SHOWN"
        string name = words[0], rest = Unquote(words.Length > 1 ? words[1].Trim() : "");
        OnUi(() =>
        {
            switch (cmd[0])
            {
                case "" or "show" or "windows": break;
                case "set": Set(Find(name), rest); break;
                case "click": Click(Find(name)); break;
                case "toggle": Toggle(Find(name), rest); break;
                case "pick" or "select": Select(Find(name), rest); break;
                case "tap": Tap(Find(name), rest); break;
                // A double tap here is two separate single taps about 100 ms apart, each sent
                // through the same path as `tap`.
                case "doubletap": Tap(Find(name), rest); Pump(true, TimeSpan.FromMilliseconds(100)); Tap(Find(name), rest); break;
                case "pointer": Gesture<PointerGestureRecognizer>(Find(name), "SendPointer" + char.ToUpper(rest[0]) + rest[1..], null, ButtonsMask.Primary); break;
                case "focus": SetFocus((VisualElement)Find(name)); break;
                case "unfocus": if (focused == Find(name)) SetFocus(null); break;
                // Completed is raised directly on the focused entry or editor, with no key press
                // behind it.
                case "complete": SetFocus((VisualElement)Find(name)); if (focused is IEntry en) en.Completed(); else ((IEditor)focused).Completed(); break;
                case "window": CurrentPage = Views()[int.Parse(arg)]; break;
                case "close": App.CloseWindow(CurrentPage.Window); break;
                case "answer": Answer(Unquote(arg)); break;
                case "cancel": Answer(null); break;
                case "clip": Clipboard.SetTextAsync(Unquote(arg)); break;
                case "file": Files.Enqueue(Unquote(arg)); break;
                case "js": Scripts.Enqueue(arg); break;
                case "web": Print(Navegador.EnPagina(CurrentPage, arg)); break;
                case "wait": Pump(true, TimeSpan.FromMilliseconds(int.Parse(arg))); break;
                case "quit": Quit(); break;
                default: Print("commands: " + Commands); break;
            }
        });
        OnUi(() => Report(cmd[0]), true, TimeSpan.Zero);     // as UI work: lists build their item views
        return output.ToString();
    }

    static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : s;

    void Report(string cmd)
    {
        Follow();
        if (CurrentPage == null) { Print("(no window)"); return; }
        var names = Names(CurrentPage);
        var lines = names.Concat(Unnamed(names).Select((e, i) => KeyValuePair.Create("#" + i, e)))
            .ToDictionary(n => n.Key, n => $"  {n.Key}: {n.Value.GetType().Name}{Value(n.Value)}{Flags(n.Value)}{Place(n)}{Listing(n.Value)}");
        var all = cmd == "show" || CurrentPage != shownPage;
        if (all) Print($"== [{views.IndexOf(CurrentPage)}] {Header(CurrentPage)}");
        foreach (var l in lines) if (all || shownLines.GetValueOrDefault(l.Key) != l.Value) Print(l.Value);
        (shownPage, shownLines) = (CurrentPage, lines);
        if (cmd == "windows") views.ForEach(p => Print($"  [{views.IndexOf(p)}]{(p == CurrentPage ? "*" : "")} {Header(p)}"));
    }

    // Every window's page and modal pages; a new one becomes the page driven.
    public List<Page> Views() => App.Windows.SelectMany(w => w.Navigation.ModalStack.Prepend(w.Page)).Where(p => p != null).ToList();

    void Follow()
    {
        var now = Views();
        foreach (var v in now) if (!views.Contains(v)) CurrentPage = v;
        if (!now.Contains(CurrentPage)) CurrentPage = now.LastOrDefault();
        views = now;
    }

    string Header(Page p) => $"window \"{p.Window?.Title}\" {p.GetType().Name} \"{p.Title}\"{(p.Navigation.ModalStack.Contains(p) ? " (modal)" : "")}";

    // The page's named controls: the Element fields of the page and of the app's own views on it.
    public Dictionary<string, Element> Names(Page page)
    {
        var names = new Dictionary<string, Element>();
        foreach (var owner in Tree(page))
            for (var t = owner.GetType(); t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(owner) is Element e && e is not Microsoft.Maui.Controls.Page)
                    {
                        var n = f.Name.TrimStart('<').Split('>')[0];
                        if (!names.TryAdd(n, e)) names.TryAdd(owner.GetType().Name + "." + n, e);
                    }
        return names;
    }

    // The unnamed controls a user sees and can act on (a list's rows are reached through the list), in page order.
    List<Element> Unnamed(Dictionary<string, Element> names)
    {
        var named = names.Values.ToHashSet();
        return Tree(CurrentPage).Where(e => !named.Contains(e) && e is not Page && Flags(e) is var f && !f.Contains("[hidden]") && !f.Contains("[detached]") && !InList(e.Parent)
            && (e is InputView or Picker or DatePicker or TimePicker or CheckBox or Switch or RadioButton or IButtonController or ListView or ItemsView
                || e is View v && v.GestureRecognizers.Any(g => g is TapGestureRecognizer or PointerGestureRecognizer))).ToList();
    }

    static bool InList(Element e) => e != null && (e is ListView or ItemsView || InList(e.Parent));

    // Where an unnamed control stands: the texts of its row in a grid with rows, else of its container.
    static string Place(KeyValuePair<string, Element> n) => n.Key[0] == '#' && Around(n.Value) is { Length: > 0 } t && t != Text(n.Value) ? $" in \"{(t.Length > 60 ? t[..60] + "..." : t)}\"" : "";

    static string Around(Element e)
    {
        for (var x = e; x.Parent != null; x = x.Parent)
            if (x.Parent is Grid g && g.RowDefinitions.Count > 1)
                return string.Join(" | ", g.Children.Where(c => g.GetRow(c) == g.GetRow((IView)x)).Select(c => Text((Element)c)).Where(t => t != ""));
        return e.Parent == null ? "" : Text(e.Parent);
    }

    static IEnumerable<Element> Tree(Element e) => ((IVisualTreeElement)e).GetVisualTreeDescendants().OfType<Element>().Prepend(e).Distinct();

    public Element Find(string name)
    {
        if (Dialogs.Count > 0) throw new InvalidOperationException("a dialog is open: answer or cancel it");
        var e = Names(CurrentPage).GetValueOrDefault(name) ?? (name.StartsWith('#') && int.TryParse(name[1..], out var n) ? Unnamed(Names(CurrentPage)).ElementAtOrDefault(n) : null) ?? NameScope.GetNameScope(CurrentPage)?.FindByName(name) as Element
            ?? Tree(CurrentPage).OrderBy(x => Flags(x).Contains("[hidden]")).FirstOrDefault(x => (x as IText)?.Text == name || (x as Picker)?.Title == name
                || (x as ImageButton)?.Source is FileImageSource f && f.File == name) ?? throw new ArgumentException("no control " + name);
        var flags = Flags(e);
        return flags.Contains("[hidden]") || flags.Contains("[disabled]") ? throw new InvalidOperationException(name + flags) : e;
    }

    static string Value(Element e) => e switch
    {
        Picker p => $" \"{(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")}\" [{string.Join("|", p.Items)}]",
        Switch s => s.IsToggled ? " on" : " off",
        CheckBox c => c.IsChecked ? " checked" : " unchecked",
        DatePicker d => $" {d.Date:d}",
        WebView w => " " + ((w.Source as UrlWebViewSource)?.Url ?? "(html)"),
        Image i => " " + i.Source,
        ImageButton i => " " + i.Source,
        Label l => $" \"{l.FormattedText?.ToString() ?? l.Text}\"",
        InputView { Text: null or "", Placeholder: { Length: > 0 } h } => $" \"\" ({h})",
        IText t => $" \"{t.Text}\"",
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

    // A ListView's rows are its cells; a CollectionView's are views built here from its ItemTemplate.
    string Listing(Element e) => e is ListView or ItemsView && !Flags(e).Contains("[hidden]") ? string.Concat(Rows(e).Select((r, i) => $"\n    [{i}]{(Selected(e, Items(e)[i]) ? "*" : "")} {r}")) : "";
    static List<object> Items(Element e) => ((e as ListView)?.ItemsSource ?? (e as ItemsView)?.ItemsSource)?.Cast<object>().ToList() ?? [];
    static List<Cell> Cells(ListView lv) => ((ITemplatedItemsView<Cell>)lv).TemplatedItems.Cast<Cell>().ToList();
    List<string> Rows(Element e) => e is ListView lv ? Cells(lv).Select(c => Text(c is ViewCell v ? v.View : c)).ToList() : ItemViews((ItemsView)e).Select(Text).ToList();
    static string Text(Element v) => string.Join(" | ", Tree(v).Select(x => (x as Label)?.FormattedText?.ToString() ?? (x as IText)?.Text).Where(t => !string.IsNullOrEmpty(t)));
    static bool Selected(Element e, object item) => e is ListView lv ? Equals(lv.SelectedItem, item)
        : e is SelectableItemsView s && (s.SelectionMode == SelectionMode.Multiple ? s.SelectedItems.Contains(item) : Equals(s.SelectedItem, item));

    List<View> ItemViews(ItemsView iv)
    {
        var items = Items(iv);
        // The cached views are reused only while the items are equal in order and the template is
        // the same object. Any other change builds every row again.
        if (itemViews.TryGetValue(iv, out var built) && built.Item1.SequenceEqual(items) && built.Item3 == iv.ItemTemplate) return built.Item2;
        built?.Item2.ForEach(v => { iv.RemoveLogicalChild(v); foreach (var x in Tree(v)) if (x.Parent != null) parents.AddOrUpdate(x, x.Parent); });
        // A view is built at once for every item. The Windows CollectionView realizes views only
        // for the rows that are scrolled into view.
        var views = items.Select(item =>
        {
            var t = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, iv) : iv.ItemTemplate;
            var v = t?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            v.BindingContext = item;
            iv.AddLogicalChild(v);
            return v;
        }).ToList();
        itemViews.AddOrUpdate(iv, Tuple.Create(items, views, iv.ItemTemplate));
        return views;
    }

    // A row by number, by its text, or by the first text that contains it.
    static int Index(List<string> texts, string arg) => int.TryParse(arg, out var i) ? i : texts.IndexOf(arg) is >= 0 and var j ? j
        : texts.FindIndex(t => t.Contains(arg, StringComparison.OrdinalIgnoreCase)) is >= 0 and var k ? k : throw new ArgumentException("no item " + arg);

    // The user's actions. A control that takes focus on Windows gets it first (the one left gets Unfocused).
    void Set(Element e, string text)
    {
        SetFocus((VisualElement)e);
        if (e is DatePicker d) d.Date = DateTime.Parse(text); else ((InputView)e).Text = text;
    }

    void Click(Element e)
    {
        if (e is MenuItem m) { ((IMenuItemController)m).Activate(); return; }
        if (e is Switch or CheckBox) { Toggle(e, ""); return; }
        if (e is not IButtonController b) { Tap(e, ""); return; }
        if (focused != e)
        {
            SetFocus((VisualElement)e);
            Pump(false, Patience);                   // the field left handles Unfocused before the click
            if (Dialogs.Count > 0) { Print("(click not delivered: a dialog opened)"); return; }
        }
        // The pressed, released and clicked events are raised one after another, with no pointer
        // input between them.
        b.SendPressed();
        b.SendReleased();
        b.SendClicked();
    }

    void Toggle(Element e, string arg)
    {
        SetFocus((VisualElement)e);
        if (e is CheckBox c) c.IsChecked = arg == "on" || arg != "off" && !c.IsChecked;
        else ((Switch)e).IsToggled = arg == "on" || arg != "off" && !((Switch)e).IsToggled;
    }

    void Select(Element e, string arg)
    {
        SetFocus((VisualElement)e);
        if (e is Picker p) { p.SelectedIndex = p.Items.IndexOf(arg) is >= 0 and var i ? i : Index(p.Items.ToList(), arg); return; }
        var item = Items(e)[Index(Rows(e), arg)];
        if (e is ListView lv) lv.SelectedItem = item;
        else if (e is SelectableItemsView { SelectionMode: SelectionMode.Multiple } m) m.SelectedItems.Add(item);
        else ((SelectableItemsView)e).SelectedItem = item;
    }

    // tap: the control's TapGestureRecognizer (or its container's); a ViewCell; a row of a list.
    void Tap(Element e, string arg)
    {
        if (e is Cell c && c.Parent is ListView list) list.NotifyRowTapped(Cells(list).IndexOf(c), c);
        else if (arg == "") Gesture<TapGestureRecognizer>(e, "SendTapped");
        else if (e is ListView lv) { var i = Index(Rows(lv), arg); lv.NotifyRowTapped(i, Cells(lv)[i]); }
        else if (Tree(ItemViews((ItemsView)e)[Index(Rows(e), arg)]).FirstOrDefault(x => x is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) is { } x) Tap(x, "");
        else Select(e, arg);
    }

    // Gesture recognizers are raised through their internal Send* methods.
    static void Gesture<T>(Element e, string send, params object[] more)
    {
        for (var x = e; x != null; x = x.Parent)
            if (x is View v && v.GestureRecognizers.OfType<T>().FirstOrDefault() is { } g)
            {
                // The recognizer gets the view that carries it and a null second argument,
                // followed by any extra arguments passed in.
                typeof(T).GetMethod(send, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, [v, null, .. more]);
                return;
            }
        throw new ArgumentException($"no {typeof(T).Name} on {e.GetType().Name}");
    }
}
