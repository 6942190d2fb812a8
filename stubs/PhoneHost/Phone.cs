// Stand-in of the phone's part: starts the server stand-in, runs the app on one UI thread and acts as a user's finger.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BRIVITRO;
using BRIVITRO.UserWP7Control;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Server;

namespace PhoneHost
{
    public static class Phone
    {
        public static StandInServer Server { get; private set; }
        public static App App { get; private set; }

        public static PhoneApplicationFrame Frame { get { return App.RootFrame; } }
        public static PhoneApplicationPage Page { get { return Frame.Content as PhoneApplicationPage; } }

        /// <summary>
        /// Starts the server stand-in (keeping what it is told in the state file, if one is given), points the
        /// proxy at it and creates the app on this (UI) thread.
        /// </summary>
        public static void Start(string serverState = null)
        {
            Server = StandInServer.Start(0, serverState);
            Server.UseAsProxy();
            PhoneRuntime.Install();
            App = new App();
        }

        /// <summary>Launching, then the start page, as the phone does for a tap on the app's tile.</summary>
        public static void Launch()
        {
            PhoneApplicationService.Current.RaiseLaunching();
            Pump();
            Frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            Pump();
        }

        public static void Pump()
        {
            PhoneRuntime.PumpUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(30));
        }

        /// <summary>Deactivated, the process dropped, then Activated on a new instance and the page rebuilt.</summary>
        public static void Tombstone()
        {
            PhoneApplicationService.Current.RaiseDeactivated();
            Frame.Tombstone();
            PhoneApplicationService.Current.RaiseActivated(false);
            Frame.Reactivate();
            Pump();
        }

        /// <summary>How many arguments each step takes, its own name included.</summary>
        public static int Arity(string step)
        {
            switch (step)
            {
                case "open": case "tap": case "scroll": case "wait": return 2;
                case "pick": case "type": case "press": return 3;
                case "menu": return 4;
                default: return 1;
            }
        }

        /// <summary>Runs one step (DESIGN.md "The start"), the step's name at args[at], and pumps until it settled.</summary>
        public static void Step(string[] args, int at)
        {
            switch (args[at])
            {
                case "open": Frame.Navigate(new Uri(args[at + 1], UriKind.Relative)); break;
                case "pick": PhoneFinger.Pick(Page, args[at + 1], int.Parse(args[at + 2])); break;
                case "menu": Check(PhoneFinger.ItemMenu(Page, args[at + 1], int.Parse(args[at + 2]), args[at + 3]), args[at + 3]); break;
                case "tap": Check(PhoneFinger.Tap(Page, args[at + 1]), args[at + 1]); break;
                case "press": Check(PhoneFinger.ItemButton(Page, args[at + 1], int.Parse(args[at + 2])), args[at + 1]); break;
                case "scroll": PhoneFinger.Scroll(Page, args[at + 1]); break;
                case "type": PhoneFinger.Type(Page, args[at + 1], args[at + 2]); break;
                case "wait":
                    // The queue and the timers run as they come due until that much time has passed.
                    TimeSpan span = TimeSpan.FromSeconds(double.Parse(args[at + 1], System.Globalization.CultureInfo.InvariantCulture));
                    PhoneRuntime.PumpUntilIdle(span, span);
                    break;
                case "back":
                    if (!Frame.PressBack() || PhoneRuntime.ExitRequested) PhoneApplicationService.Current.RaiseClosing();
                    break;
                case "tombstone": Tombstone(); return;
                default: throw new ArgumentException("unknown step: " + args[at]);
            }
            Pump();
        }

        static void Check(bool found, string what)
        {
            if (!found) throw new ArgumentException("nothing to act on: " + what);
        }

        /// <summary>What launching loaded: the share format, the booked reminders and the share accounts.</summary>
        public static string DescribeLaunch()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("share format: " + ShareMsgHelper.m_sFormat);
            sb.AppendLine("reminders: " + LivePromptManager.Instance.LivePromptItems.Count);
            foreach (LivePromptItem item in LivePromptManager.Instance.LivePromptItems)
                sb.AppendLine("  " + item.ChannelName + " " + item.LocalDateTime + " " + item.ProgramName);
            foreach (ShareInterface share in ShareManager.Instance.ShareList)
                sb.AppendLine("account: " + share.Description + ": " + share.Account);
            return sb.ToString();
        }

        /// <summary>The page as a user reads it: visible texts, named lists with their items, error bars shown.</summary>
        public static string DescribePage()
        {
            StringBuilder sb = new StringBuilder();
            PhoneApplicationPage page = Page;
            sb.AppendLine("== " + Frame.CurrentSource);
            if (page != null) Describe(page, sb, "");
            return sb.ToString();
        }

        static void Describe(DependencyObject element, StringBuilder sb, string indent)
        {
            UIElement ui = element as UIElement;
            if (ui != null && ui.Visibility != Visibility.Visible) return;
            FrameworkElement fe = element as FrameworkElement;
            string name = fe != null && !string.IsNullOrEmpty(fe.Name) ? fe.Name : null;
            if (element is HeadPicControl)
            {
                object shown = PhoneFinger.Find((FrameworkElement)element, "canvas").DataContext;
                if (shown != null) sb.AppendLine(indent + "[headline] " + Text(shown));
                return;
            }
            if (element is ErrorBar)
            {
                ErrorBar bar = (ErrorBar)element;
                sb.AppendLine(indent + "[error " + name + "] " + bar.Title + " " + bar.SubText);
                return;
            }
            if (element is ListBox && name != null)
            {
                ListBox list = (ListBox)element;
                sb.AppendLine(indent + "[list " + name + "] " + list.Items.Count + " items");
                int i = 0;
                foreach (object item in list.Items) sb.AppendLine(indent + "  " + i++ + ". " + Text(item));
                return;
            }
            if (element is Panorama || element is Pivot)
            {
                ItemsControl items = (ItemsControl)element;
                object selected = ((System.Windows.Controls.Primitives.Selector)element).SelectedItem;
                sb.AppendLine(indent + "[" + element.GetType().Name.ToLowerInvariant() + " " + name + "] " +
                    string.Join(" | ", items.Items.Cast<object>().Select((o, i) => (o == selected ? "*" : "") + i + " " + Header(o))));
                DependencyObject sel = selected as DependencyObject;
                if (sel != null) Describe(sel, sb, indent + "  ");
                return;
            }
            TextBlock tb = element as TextBlock;
            if (tb != null && !string.IsNullOrEmpty(tb.Text)) sb.AppendLine(indent + tb.Text);
            foreach (DependencyObject child in Children(element)) Describe(child, sb, indent);
        }

        static IEnumerable<DependencyObject> Children(DependencyObject element)
        {
            int n = System.Windows.Media.VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < n; i++) yield return System.Windows.Media.VisualTreeHelper.GetChild(element, i);
        }

        static string Header(object item)
        {
            if (item is PanoramaItem) return Convert.ToString(((PanoramaItem)item).Header);
            if (item is PivotItem) return Convert.ToString(((PivotItem)item).Header);
            return Text(item);
        }

        /// <summary>An item by its first name-like property.</summary>
        public static string Text(object item)
        {
            foreach (string p in new[] { "Name", "Title", "ProgramName", "ProgramMsg", "Des", "KeyWord", "Description" })
            {
                PropertyInfo pi = item.GetType().GetProperty(p);
                if (pi != null && pi.GetIndexParameters().Length == 0)
                {
                    string text = Convert.ToString(pi.GetValue(item));
                    foreach (string q in new[] { "CurProgram", "Account", "ChannelName", "LocalDateTime", "PlayTime", "StartLTime", "IsLive" })
                    {
                        PropertyInfo qi = item.GetType().GetProperty(q);
                        if (qi != null) text += " | " + qi.GetValue(item);
                    }
                    return text;
                }
            }
            return Convert.ToString(item);
        }
    }
}
