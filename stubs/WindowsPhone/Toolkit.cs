// Stand-in of the phone toolkit (Microsoft.Phone.Controls.Toolkit): context menus and the phone text box, holding values.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    public class ContextMenu : ItemsControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu), new PropertyMetadata(false, (d, e) => ((ContextMenu)d).OpenSwapped((bool)e.NewValue)));

        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        /// <summary>
        /// IsZoomEnabled is only stored in this stub, whereas in the toolkit's ContextMenu it makes
        /// the page behind an open menu zoom out.
        /// </summary>
        public bool IsZoomEnabled { get; set; }
        public DependencyObject Owner { get; internal set; }
        public event RoutedEventHandler Opened;
        public event RoutedEventHandler Closed;

        void OpenSwapped(bool open)
        {
            RoutedEventHandler h = open ? Opened : Closed;
            if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    /// <summary>A menu attached to an element reads the element's DataContext.</summary>
    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), null);

        public static ContextMenu GetContextMenu(DependencyObject element) { return (ContextMenu)element.GetValue(ContextMenuProperty); }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
            if (value == null) return;
            value.Owner = element;
            value.Parent = element;
        }
    }

    public class MenuItem : ItemsControl
    {
        public object Header { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event RoutedEventHandler Click;

        /// <summary>For the host: a tap on the item (nothing happens while disabled); the menu closes.</summary>
        public void RaiseClick()
        {
            if (!IsEnabled) return;
            ContextMenu menu = Parent as ContextMenu;
            if (menu != null) menu.IsOpen = false;
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class PhoneTextBox : TextBox
    {
        public string Hint { get; set; }
        public ImageSource ActionIcon { get; set; }
        public bool HidesActionItemWhenEmpty { get; set; }
        public bool LengthIndicatorVisible { get; set; }
        public int DisplayedMaxLength { get; set; }
        public event EventHandler ActionIconTapped;

        /// <summary>For the host: a tap on the action icon.</summary>
        public void RaiseActionIconTapped()
        {
            if (ActionIconTapped != null) ActionIconTapped(this, EventArgs.Empty);
        }
    }
}
