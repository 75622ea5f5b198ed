// Stand-in for the device's screen and touch: the device console shows the current page as text
// and takes typed commands, one per line, so a person (or a script) can use the app here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Acr.UserDialogs;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Essentials;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Run waits for the main loop to go idle, prints Screen, then for each line that is not blank
    /// and does not start with # it echoes the line, passes it to Execute, prints any failure's
    /// inner message after "!", and waits and prints the screen again. Execute splits a line into
    /// at most three parts so typed text keeps its spaces; screen, answer and network run on the
    /// calling thread, and every other command runs inside MainLoop.Invoke. Find walks a dotted
    /// name through the page's element-valued fields, then StyleId or button text, and a number
    /// picks a layout child or an item. Screen lists the same Fields, so the names it prints are
    /// the names commands accept, and Texts leaves out those elements' own lines. Tap falls back to
    /// a row's one visible button and fails when there are none or several.
    /// </summary>
    public static class DeviceConsole
    {
        public const string Help = "commands: screen | type NAME TEXT | tap NAME | toggle NAME on|off | check NAME on|off | pick NAME INDEX | " +
            "date NAME yyyy-MM-dd | time NAME HH:mm | select NAME INDEX | refresh NAME | month NAME +1|-1 | tab INDEX | back | " +
            "answer TEXT | network on|off | quit";

        /// <summary>Runs commands until "quit", the end of input or the app closing.</summary>
        public static void Run(TextReader input, TextWriter output, Func<bool> isFinished)
        {
            MainLoop.WaitForIdle();
            output.Write(Screen());
            string line;
            while (!isFinished() && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                output.WriteLine("> " + line);
                if (line == "quit") break;
                try
                {
                    Execute(line);
                }
                catch (Exception e)
                {
                    output.WriteLine("! " + (e.InnerException ?? e).Message);
                }

                MainLoop.WaitForIdle();
                output.Write(Screen());
            }
        }

        public static void Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException(Help);
            switch (parts[0])
            {
                case "screen":
                    return;
                case "answer":
                    if (!DeviceDialogs.Answer(line.Substring(6).Trim())) throw new InvalidOperationException("no dialog is open");
                    return;
                case "network":
                    Connectivity.NetworkAccess = Arg(1) == "on" ? NetworkAccess.Internet : NetworkAccess.None;
                    return;
            }

            MainLoop.Invoke(() =>
            {
                if (parts[0] == "tab")
                {
                    var tabs = HeadlessPlatform.Shown.OfType<TabbedPage>().Last();
                    tabs.CurrentPage = tabs.Children[int.Parse(Arg(1))];
                    return;
                }

                if (parts[0] == "back")
                {
                    // As on Android, the top modal page (a popup too) hears the back button first.
                    var root = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;
                    if (!root.SendBackButtonPressed()) throw new InvalidOperationException("nothing to go back to");
                    return;
                }

                var target = Find(Arg(1));
                switch (parts[0])
                {
                    case "type": ((InputView)target).Text = parts.Length > 2 ? parts[2] : ""; break;
                    case "tap": Tap(target); break;
                    case "toggle": ((Switch)target).IsToggled = Arg(2) == "on"; break;
                    case "check": Set(target, "IsChecked", Arg(2) == "on"); break;
                    case "pick": ((Picker)target).SelectedIndex = int.Parse(Arg(2)); break;
                    case "date":
                        var date = DateTime.ParseExact(Arg(2), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        if (target is DatePicker picker) picker.Date = date; else ((SfCalendar)target).SelectedDate = date;
                        break;
                    case "time": ((TimePicker)target).Time = TimeSpan.ParseExact(Arg(2), @"hh\:mm", CultureInfo.InvariantCulture); break;
                    case "select": ((SelectableItemsView)target).SelectedItem = Items(target)[int.Parse(Arg(2))]; break;
                    case "refresh": ((RefreshView)target).IsRefreshing = true; break;
                    case "month":
                        if (Arg(2) == "+1") ((SfCalendar)target).Forward(); else ((SfCalendar)target).Backward();
                        break;
                    default: throw new ArgumentException(Help);
                }
            });
        }

        private static void Tap(object target)
        {
            switch (target)
            {
                case IButtonController button when target is VisualElement visual:
                    if (!visual.IsEnabled) throw new InvalidOperationException("it is disabled");
                    button.SendClicked();
                    break;
                case TapGestureRecognizer gesture:
                    gesture.Command?.Execute(gesture.CommandParameter);
                    break;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
                    break;
                default:
                    // A row with one button (a list row's delete, say) taps that button.
                    var buttons = (target as Element)?.Descendants().Where(e => e is IButtonController && !IsHidden(e)).ToList();
                    if (buttons?.Count != 1) throw new InvalidOperationException("it can't be tapped");
                    Tap(buttons[0]);
                    break;
            }
        }

        private static void Set(object target, string property, object value) =>
            (target.GetType().GetProperty(property) ?? throw new InvalidOperationException($"it has no {property}")).SetValue(target, value);

        /// <summary>
        /// An element of the shown page by its field name, else by its StyleId or, for a button,
        /// its text; a dotted name goes into it, and a number after a list's name is one of its
        /// rows (a layout's child view) or items.
        /// </summary>
        private static object Find(string name)
        {
            object current = HeadlessPlatform.CurrentPage;
            foreach (var part in name.Split('.'))
            {
                current = int.TryParse(part, out var index)
                    ? (current is Layout<View> layout ? layout.Children[index] : Items(current)[index])
                    : Fields(current).FirstOrDefault(f => f.Name == part).Value
                      ?? (current as Element)?.Descendants().FirstOrDefault(e => e.StyleId == part || (e as Button)?.Text == part)
                      ?? throw new ArgumentException($"no {part} here");
            }

            return current;
        }

        private static IEnumerable<(string Name, object Value)> Fields(object owner)
        {
            var assembly = owner.GetType().Assembly;
            for (var type = owner.GetType(); type != null && type.Assembly == assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(owner);
                    if (value is Element && !field.Name.Contains("<")) yield return (field.Name, value);
                }
            }
        }

        private static IList Items(object list)
        {
            var source = list is ItemsView items ? items.ItemsSource : list is BindableObject bindable ? BindableLayout.GetItemsSource(bindable) : null;
            return source?.Cast<object>().ToList() ?? new List<object>();
        }

        /// <summary>A list's lines: what each row of a layout shows, else each item's text values.</summary>
        private static IEnumerable<string> Rows(object list) =>
            list is Layout<View> layout && BindableLayout.GetItemsSource(layout) != null
                ? layout.Children.Select(row => string.Join(" | ", Texts(row, new object[0])))
                : Items(list).Cast<object>().Select(Summary);

        /// <summary>
        /// The text a person reads in the element, in order: hidden parts, the named elements' own
        /// lines and the rows of named lists are left out.
        /// </summary>
        private static IEnumerable<string> Texts(Element element, ICollection<object> named)
        {
            if (element is VisualElement visual && !visual.IsVisible) return Enumerable.Empty<string>();
            var own = named.Contains(element) ? null : Describe(element);
            var inner = named.Contains(element) && BindableLayout.GetItemsSource(element) != null ? Enumerable.Empty<string>()
                : ((IElementController)element).LogicalChildren.SelectMany(child => Texts(child, named));
            return string.IsNullOrEmpty(own) ? inner : new[] { own }.Concat(inner);
        }

        /// <summary>The shown page as text: its type, any open dialog, each named element, then its other text.</summary>
        public static string Screen() => MainLoop.Invoke(() =>
        {
            var text = new StringBuilder();
            var page = HeadlessPlatform.CurrentPage;
            text.AppendLine($"== {page?.GetType().Name} ==");
            var dialog = DeviceDialogs.Current;
            if (dialog != null) text.AppendLine($"[{dialog.Kind}] {dialog.Title}: {dialog.Message}  (answer ...)");
            if (DeviceDialogs.IsLoading) text.AppendLine("[loading]");
            var tabs = HeadlessPlatform.Shown.OfType<TabbedPage>().LastOrDefault();
            if (tabs != null) text.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select((c, i) => (c == tabs.CurrentPage ? "*" : "") + i + " " + c.Title)));
            if (page == null) return text.ToString();
            foreach (var (name, value) in Fields(page))
            {
                var element = value as VisualElement;
                var state = element == null ? "" : (IsHidden(element) ? " [hidden]" : "") + (element.IsEnabled ? "" : " [disabled]");
                text.AppendLine($"{name} ({value.GetType().Name}){state}: {Describe(value)}{Native(element)}");
                foreach (var (row, i) in Rows(value).Select((row, i) => (row, i)))
                {
                    text.AppendLine($"  [{i}] {row}");
                }
            }

            var shown = Texts(page, Fields(page).Select(f => f.Value).ToList()).ToList();
            if (shown.Any()) text.AppendLine("text: " + string.Join(" | ", shown));
            return text.ToString();
        });

        private static bool IsHidden(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible) return true;
            }

            return false;
        }

        private static string Describe(object value)
        {
            switch (value)
            {
                case Label label: return label.FormattedText?.ToString() ?? label.Text;
                case Entry entry: return entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
                case Editor editor: return editor.Text;
                case Button button: return button.Text;
                case ImageButton image: return (image.Source as FileImageSource)?.File;
                case Switch toggle: return toggle.IsToggled ? "on" : "off";
                case CheckBox check: return check.IsChecked ? "checked" : "unchecked";
                case Picker picker: return (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "(none)") +
                        "  choices: " + string.Join(", ", picker.Items.Select((item, i) => $"{i}={item}"));
                case DatePicker date: return date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case TimePicker time: return time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
                case RefreshView refresh: return refresh.IsRefreshing ? "refreshing" : "";
                case SfCalendar calendar:
                    return $"month {calendar.DisplayDate:yyyy-MM}, selected {calendar.SelectedDate:yyyy-MM-dd}, events: " +
                        string.Join(", ", (calendar.DataSource ?? new CalendarEventCollection()).Select(e => $"{e.StartTime:dd} {e.Subject}")) +
                        (calendar.LicenseNotice != null ? "  [" + calendar.LicenseNotice + "]" : "");
            }

            var isChecked = value.GetType().GetProperty("IsChecked");
            return isChecked != null ? ((bool)isChecked.GetValue(value) ? "checked" : "unchecked") : "";
        }

        /// <summary>What the element's renderer set on its native control.</summary>
        private static string Native(VisualElement element)
        {
            var native = (element == null ? null : Platform.GetRenderer(element)?.NativeView) as global::Android.Widget.TextView;
            if (native == null) return "";
            var text = new StringBuilder("  {native:");
            if (native.Background is global::Android.Graphics.Drawables.GradientDrawable drawable)
            {
                if (drawable.Colors != null) text.Append(" gradient " + string.Join("->", drawable.Colors.Select(c => new global::Android.Graphics.Color(c).ToString())));
                if (drawable.FillColor != null) text.Append($" fill {drawable.FillColor}");
                text.Append($" radius {drawable.CornerRadius}px");
                if (drawable.StrokeWidth > 0) text.Append($" stroke {drawable.StrokeWidth}px {drawable.StrokeColor}");
                if (drawable.ColorFilter != null) text.Append(" line " + new global::Android.Graphics.Color(drawable.ColorFilter.Color).ToString());
            }

            if (native.CompoundDrawables[0] != null) text.Append(" icon left");
            if (native.CompoundDrawables[2] != null) text.Append(" icon right");
            if (native.Padding.Any(p => p != 0)) text.Append(" padding " + string.Join(",", native.Padding));
            return text.Append("}").ToString();
        }

        private static string Summary(object item)
        {
            if (item is string || item is ValueType) return item.ToString();
            var values = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType == typeof(string) || p.Name == "IsChecked"))
                .Select(p => p.Name == "IsChecked" ? ((bool)p.GetValue(item) ? "[x]" : "[ ]") : p.GetValue(item) as string)
                .Where(v => !string.IsNullOrEmpty(v))
                .Take(6);
            return string.Join(" | ", values);
        }
    }
}
