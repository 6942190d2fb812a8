// Stand-in helper of the phone's touch input: what a finger does on a page, for the host and the tests.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public static class PhoneFinger
    {
        /// <summary>The element and everything below it in the visual tree, parent first.</summary>
        public static IEnumerable<DependencyObject> Descendants(DependencyObject root)
        {
            yield return root;
            UIElement u = root as UIElement;
            if (u == null) yield break;
            foreach (DependencyObject c in u.VisualChildren.ToList())
                foreach (DependencyObject d in Descendants(c)) yield return d;
        }

        /// <summary>The element with this x:Name on the page (its name scope first, then the whole visual tree).</summary>
        public static FrameworkElement Find(FrameworkElement page, string name)
        {
            return page.FindName(name) as FrameworkElement ?? Descendants(page).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
        }

        /// <summary>Taps what is named or labelled so: an element by x:Name (a phone text box: its action icon; a canvas holding only a button: that button), an app-bar button or menu item by Text, a button by its text, a text block by its text, the toast on screen by its title or message. False if nothing matches.</summary>
        public static bool Tap(PhoneApplicationPage page, string nameOrText)
        {
            FrameworkElement e = Find(page, nameOrText);
            if (e != null)
            {
                TapElement(e);
                return true;
            }
            IApplicationBar bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                foreach (ApplicationBarMenuItem i in bar.Buttons.OfType<ApplicationBarMenuItem>().Concat(bar.MenuItems.OfType<ApplicationBarMenuItem>()))
                {
                    if (i.Text == nameOrText)
                    {
                        i.RaiseClick();
                        return true;
                    }
                }
            }
            foreach (DependencyObject d in Descendants(page))
            {
                ContentControl cc = d as ContentControl;
                TextBlock tb = d as TextBlock;
                if (cc is ButtonBase && ContentText(cc.Content) == nameOrText || tb != null && tb.Text == nameOrText)
                {
                    TapElement((FrameworkElement)d);
                    return true;
                }
            }
            ToastPrompt toast = ToastPrompt.Current;
            if (toast != null && toast.IsOpen && (toast.Title == nameOrText || toast.Message == nameOrText))
            {
                toast.RaiseTap();
                toast.Hide();
                return true;
            }
            return false;
        }

        static string ContentText(object content)
        {
            TextBlock tb = content as TextBlock;
            return tb != null ? tb.Text : content as string;
        }

        static void TapElement(FrameworkElement e)
        {
            Canvas c = e as Canvas;
            ButtonBase b = e as ButtonBase ?? (c != null && c.Children.Count == 1 ? c.Children[0] as ButtonBase : null);
            MenuItem m = e as MenuItem;
            PhoneTextBox t = e as PhoneTextBox;
            if (b != null) b.RaiseClick();
            else if (m != null) m.RaiseClick();
            else if (t != null) t.RaiseActionIconTapped();
            else e.RaiseTap();
        }

        /// <summary>Picks the item at this index in a list, panorama or pivot named so (raises SelectionChanged).</summary>
        public static void Pick(PhoneApplicationPage page, string name, int index)
        {
            Selector s = Find(page, name) as Selector;
            if (s == null) throw new ArgumentException("No list, panorama or pivot named " + name);
            s.SelectedIndex = index;
        }

        /// <summary>Flicks the named list to the end of its content (its scroll viewer comes to rest there).</summary>
        public static void Scroll(PhoneApplicationPage page, string name)
        {
            FrameworkElement list = Find(page, name);
            if (list == null) throw new ArgumentException("No list named " + name);
            ScrollViewer viewer = Descendants(list).OfType<ScrollViewer>().First();
            viewer.RaiseScroll(viewer.ScrollableHeight);
        }

        /// <summary>Taps the button inside the item at this index in the named list (a live channel's guide button). False if the item has none.</summary>
        public static bool ItemButton(PhoneApplicationPage page, string listName, int index)
        {
            ItemsControl list = Find(page, listName) as ItemsControl;
            if (list == null) throw new ArgumentException("No list named " + listName);
            FrameworkElement item = list.RealizeItem(index);
            ButtonBase b = item == null ? null : Descendants(item).OfType<ButtonBase>().FirstOrDefault();
            if (b == null) return false;
            b.RaiseClick();
            return true;
        }

        /// <summary>Opens the context menu of the item at this index in the named list and taps its entry with this header. False if the item has no such entry.</summary>
        public static bool ItemMenu(PhoneApplicationPage page, string listName, int index, string header)
        {
            ItemsControl list = Find(page, listName) as ItemsControl;
            if (list == null) throw new ArgumentException("No list named " + listName);
            FrameworkElement item = list.RealizeItem(index);
            if (item == null) return false;
            foreach (DependencyObject d in Descendants(item))
            {
                ContextMenu menu = ContextMenuService.GetContextMenu(d);
                if (menu == null) continue;
                MenuItem entry = menu.Items.OfType<MenuItem>().FirstOrDefault(mi => Convert.ToString(mi.Header) == header);
                if (entry == null) continue;
                menu.IsOpen = true;
                entry.RaiseClick();
                return true;
            }
            return false;
        }

        /// <summary>Types text into the named text box or password box (replacing what is there).</summary>
        public static void Type(PhoneApplicationPage page, string name, string text)
        {
            FrameworkElement e = Find(page, name);
            TextBox t = e as TextBox;
            PasswordBox p = e as PasswordBox;
            if (t != null) t.Text = text;
            else if (p != null) p.Password = text;
            else throw new ArgumentException("No text box named " + name);
        }
    }
}
