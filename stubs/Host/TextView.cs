/*
 * Stand-in for the phone's screen: a text view of the page on screen and the user's touches. It
 * walks the visual tree of the current page and lists its title, toolbar items, labels, fields,
 * search bars, pickers, switches, check boxes, radio buttons, buttons, tappable views and list
 * rows, numbering what can be touched. Touching a number taps it (toggles a switch or check box,
 * checks a radio button); a number followed by text types the text into a field or chooses the
 * first picker item that contains it.
 * The console loop reads these commands from a TextReader; tests call Screen, Tap and Type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Host
{
    public class TextView
    {
        private readonly Application _app;
        private List<Item> _items = new List<Item>();
        private Page _shownPage;

        public TextView(Application app, HostDialogs dialogs)
        {
            _app = app;
            Dialogs = dialogs;
        }

        public HostDialogs Dialogs { get; }

        /// <summary>The page on screen: the top modal page, else the open menu or the detail, down
        /// through navigation stacks and tabs.</summary>
        public Page CurrentPage => HostPlatform.MainThread.Invoke(() => Leaf(true));

        /// <summary>Renders the current page; the numbers it shows are what Tap and Type take.</summary>
        public string Screen()
        {
            return HostPlatform.MainThread.Invoke(() =>
            {
                var page = Leaf(true);
                var items = new List<Item>();
                var sb = new StringBuilder();
                sb.AppendLine("=== " + (string.IsNullOrEmpty(page?.Title) ? page?.GetType().Name : page.Title) + " ===");
                if (page != null)
                {
                    foreach (var toolbarItem in page.ToolbarItems)
                    {
                        var menuItem = toolbarItem;
                        Add(items, sb, 0, "Toolbar", menuItem.Text, () => ((IMenuItemController)menuItem).Activate(), null);
                    }
                    Walk(page, 0, items, sb);
                }
                var dialogs = Dialogs.TakeScreenText();
                if (dialogs.Length > 0) sb.AppendLine(dialogs);
                _items = items;
                return sb.ToString();
            });
        }

        /// <summary>Taps the numbered item, or the first item whose text contains the given text.</summary>
        public bool Tap(string numberOrText)
        {
            var item = Find(numberOrText);
            if (item?.Tap == null) return false;
            HostPlatform.MainThread.Invoke(item.Tap);
            return true;
        }

        /// <summary>Types the text into the numbered field, or the first field whose placeholder or
        /// text contains the given text.</summary>
        public bool Type(string numberOrText, string text)
        {
            var item = Find(numberOrText, i => i.Type != null);
            if (item == null) return false;
            HostPlatform.MainThread.Invoke(() => item.Type(text));
            return true;
        }

        /// <summary>Opens the side menu.</summary>
        public void OpenMenu() => HostPlatform.MainThread.Invoke(() =>
        {
            if (_app.MainPage is MasterDetailPage md) md.IsPresented = true;
        });

        /// <summary>The back button: closes the open menu or pops the shown navigation stack.</summary>
        public void Back() => HostPlatform.MainThread.Invoke(() =>
        {
            if (_app.MainPage is MasterDetailPage md && md.IsPresented) md.IsPresented = false;
            else _app.MainPage?.SendBackButtonPressed();
        });

        /// <summary>
        /// Reads commands until the input ends or "quit": a number taps, "N text" types, "menu",
        /// "back", "answer BUTTON", an empty line shows the page again.
        /// </summary>
        public void RunConsole(TextReader input, TextWriter output)
        {
            output.WriteLine("Commands: N (tap item N), N text (type into field N or choose it in picker N), menu, back, answer BUTTON, quit. Empty line: refresh.");
            while (true)
            {
                Settle();
                output.Write(Screen());
                output.Write("> ");
                output.Flush();
                var line = input.ReadLine();
                if (line == null || line.Trim() == "quit") return;
                line = line.Trim();
                var parts = line.Split(new[] { ' ' }, 2);
                try
                {
                    if (line.Length == 0) continue;
                    else if (line == "menu") OpenMenu();
                    else if (line == "back") Back();
                    else if (parts[0] == "answer" && parts.Length == 2)
                    {
                        if (!Dialogs.Answer(parts[1])) output.WriteLine("No open question has that button.");
                    }
                    else if (int.TryParse(parts[0], out _) && parts.Length == 2)
                    {
                        if (!Type(parts[0], parts[1])) output.WriteLine("Item " + parts[0] + " is not a field.");
                    }
                    else if (!Tap(line)) output.WriteLine("Nothing to tap: " + line);
                }
                catch (Exception e)
                {
                    output.WriteLine("Error: " + e.Message);
                }
            }
        }

        /// <summary>Waits for the app to finish what the last touch started (queue quiet, no loading dialog).</summary>
        public void Settle()
        {
            var timeout = DateTime.UtcNow.AddSeconds(30);
            do
            {
                HostPlatform.MainThread.WaitIdle(TimeSpan.FromMilliseconds(400), TimeSpan.FromSeconds(10));
            } while (Dialogs.Loading != null && DateTime.UtcNow < timeout && Pause());
        }

        private static bool Pause()
        {
            System.Threading.Thread.Sleep(100);
            return true;
        }

        /// <summary>
        /// Sends Disappearing to the page that left the screen and Appearing to the one that came,
        /// as the platform's renderers do. Runs on the main thread after every action.
        /// </summary>
        public void SyncAppearing()
        {
            var page = Leaf(false);
            if (page == _shownPage) return;
            var old = _shownPage;
            _shownPage = page;
            old?.SendDisappearing();
            page?.SendAppearing();
        }

        private Page Leaf(bool showMenu)
        {
            Page page = _app.MainPage;
            if (page == null) return null;
            if (page.Navigation.ModalStack.Count > 0)
            {
                page = page.Navigation.ModalStack.Last();
            }
            while (true)
            {
                switch (page)
                {
                    case MasterDetailPage md:
                        page = showMenu && md.IsPresented ? md.Master : md.Detail;
                        break;
                    case NavigationPage nav:
                        page = nav.CurrentPage;
                        break;
                    case TabbedPage tabs when tabs.CurrentPage != null:
                        page = tabs.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        private Item Find(string numberOrText, Func<Item, bool> filter = null)
        {
            if (_items.Count == 0) Screen();
            var candidates = filter == null ? _items : _items.Where(filter).ToList();
            if (int.TryParse(numberOrText, out var number))
            {
                return candidates.FirstOrDefault(i => i.Number == number);
            }
            return candidates.FirstOrDefault(i => string.Equals(i.Text, numberOrText, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(i => i.Text != null && i.Text.IndexOf(numberOrText, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static void Add(List<Item> items, StringBuilder sb, int depth, string kind, string text, Action tap, Action<string> type, string state = null)
        {
            var item = new Item { Number = items.Count + 1, Text = text, Tap = tap, Type = type };
            items.Add(item);
            sb.Append(new string(' ', depth * 2)).Append('[').Append(item.Number).Append("] ").Append(kind)
              .Append(" \"").Append(text).Append('"');
            if (state != null) sb.Append(' ').Append(state);
            sb.AppendLine();
        }

        private static void Walk(Element element, int depth, List<Item> items, StringBuilder sb)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            var disabled = element is VisualElement v && !v.IsEnabled ? "(disabled)" : null;
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text)) sb.Append(new string(' ', depth * 2)).AppendLine(Readable(text));
                    return;
                case Button button:
                    Add(items, sb, depth, "Button", button.Text, disabled != null ? (Action)null : () =>
                    {
                        ((IButtonController)button).SendPressed();
                        ((IButtonController)button).SendReleased();
                        ((IButtonController)button).SendClicked();
                    }, null, disabled);
                    return;
                case InputView field:
                    // Entry, Editor and SearchBar.
                    Add(items, sb, depth, "Field", field.Placeholder, null, t => field.Text = t, "= \"" + field.Text + "\"");
                    return;
                case Switch toggle:
                    Add(items, sb, depth, "Switch", LastLabel(sb), () => toggle.IsToggled = !toggle.IsToggled, null, toggle.IsToggled ? "on" : "off");
                    return;
                case Picker picker:
                    // Items holds each item's display text (ItemDisplayBinding, else ToString()).
                    Add(items, sb, depth, "Picker", picker.Title, null, t =>
                    {
                        var index = picker.Items.ToList().FindIndex(i => i != null && i.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0);
                        if (index < 0) throw new ArgumentException("No item contains \"" + t + "\".");
                        picker.SelectedIndex = index;
                    }, "= \"" + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "") + "\"");
                    return;
                case CheckBox box:
                    // A box that takes no touches is shown by the tappable row that holds it.
                    if (!box.InputTransparent)
                        Add(items, sb, depth, "CheckBox", (box.Parent as Layout<View>)?.Children.OfType<Label>().FirstOrDefault()?.Text, () => box.IsChecked = !box.IsChecked, null, Checked(box.IsChecked));
                    return;
                case RadioButton radio:
                    Add(items, sb, depth, "Radio", radio.Content?.ToString(), () => radio.IsChecked = true, null, Checked(radio.IsChecked));
                    return;
                case ListView list:
                    WalkList(list, depth, items, sb);
                    return;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    var inner = new StringBuilder();
                    foreach (var child in ((IElementController)view).LogicalChildren) Walk(child, 0, new List<Item>(), inner);
                    var checkedProperty = view.GetType().GetProperty("IsChecked");
                    var heldBox = ((IElementController)view).LogicalChildren.OfType<CheckBox>().FirstOrDefault();
                    var state = checkedProperty != null ? Checked(Equals(checkedProperty.GetValue(view), true)) : heldBox != null ? Checked(heldBox.IsChecked) : disabled;
                    Add(items, sb, depth, "Tap", inner.ToString().Trim().Replace(Environment.NewLine, " "), disabled != null ? (Action)null : () =>
                    {
                        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
                    }, null, state);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, element is Page ? depth : Math.Min(depth + 1, 8), items, sb);
            }
        }

        private static void WalkList(ListView list, int depth, List<Item> items, StringBuilder sb)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var index = 0; index < cells.Count; index++)
            {
                var cell = cells[index];
                var rowIndex = index;
                var inner = new StringBuilder();
                switch (cell)
                {
                    case TextCell textCell:
                        inner.Append(textCell.Text).Append(' ').Append(textCell.Detail);
                        break;
                    case ViewCell viewCell when viewCell.View != null:
                        Walk(viewCell.View, 0, new List<Item>(), inner);
                        break;
                }
                var selected = Equals(list.SelectedItem, cell.BindingContext) ? "(selected)" : null;
                Add(items, sb, depth, "Row", inner.ToString().Trim().Replace(Environment.NewLine, " / "), () => list.NotifyRowTapped(rowIndex, cell), null, selected);
            }
        }

        private static string Checked(bool isChecked) => isChecked ? "(x)" : "( )";

        private static string LastLabel(StringBuilder sb)
        {
            var lines = sb.ToString().TrimEnd().Split('\n');
            return lines.Length == 0 ? "" : lines[lines.Length - 1].Trim();
        }

        /// <summary>Icon-font glyphs (private use area) are shown by their code, e.g. icon:f02f.</summary>
        private static string Readable(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                if (c >= '\uE000' && c <= '\uF8FF') sb.Append("icon:").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private class Item
        {
            public int Number;
            public string Text;
            public Action Tap;
            public Action<string> Type;
        }
    }
}
