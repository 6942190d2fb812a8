// Stand-in of Silverlight's System.Windows.Controls (and .Primitives): controls hold their values, nothing is drawn or laid out.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }
    public enum ScrollBarVisibility { Disabled = 0, Auto = 1, Hidden = 2, Visible = 3 }
    public enum SelectionMode { Single = 0, Multiple = 1, Extended = 2 }
    public enum ClickMode { Release = 0, Press = 1, Hover = 2 }
    public enum ManipulationMode { System = 0, Control = 1 }

    public class ControlTemplate : FrameworkTemplate { public Type TargetType { get; set; } }
    public class ItemsPanelTemplate : FrameworkTemplate { }

    public class Control : FrameworkElement
    {
        /// <summary>
        /// IsEnabled here is kept only on this control: setting it to false does not disable the
        /// controls inside it, unlike Silverlight, where a disabled parent disables its
        /// descendants.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, (d, e) => ((Control)d).OnIsEnabledChanged(e)));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(20.0));

        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
        public ControlTemplate Template { get; set; }
        /// <summary>
        /// IsTabStop starts false in this stub, unlike Silverlight's Control, where it defaults to
        /// true.
        /// </summary>
        public bool IsTabStop { get; set; }
        public int TabIndex { get; set; }
        protected object DefaultStyleKey { get; set; }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        void OnIsEnabledChanged(DependencyPropertyChangedEventArgs e) { if (IsEnabledChanged != null) IsEnabledChanged(this, e); }

        FrameworkElement templateRoot;

        /// <summary>
        /// Focus here always raises GotFocus and returns true, even when the control is disabled or
        /// IsTabStop is false, unlike Silverlight, which returns false for a control that cannot
        /// take focus.
        /// </summary>
        public bool Focus() { RaiseGotFocus(); return true; }

        public bool ApplyTemplate()
        {
            ApplyTemplateIfAny();
            return templateRoot != null;
        }

        /// <summary>A control template given in XAML is built when the control loads; its elements become the control's visual children.</summary>
        internal override void ApplyTemplateIfAny()
        {
            if (templateRoot != null || Template == null) return;
            templateRoot = Template.LoadContent() as FrameworkElement;
            if (templateRoot == null) return;
            templateRoot.Parent = this;
            OnApplyTemplate();
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            return templateRoot == null ? null : templateRoot.FindName(childName) as DependencyObject;
        }

        internal sealed override IList<DependencyObject> VisualChildren
        {
            get { return templateRoot != null ? new DependencyObject[] { templateRoot } : OwnVisualChildren; }
        }

        /// <summary>The visual children when no XAML template is given (the default template's parts).</summary>
        internal virtual IList<DependencyObject> OwnVisualChildren { get { return new DependencyObject[0]; } }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, (d, e) => ((ContentControl)d).ContentSwapped(e.OldValue, e.NewValue)));

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get; set; }

        void ContentSwapped(object oldContent, object newContent)
        {
            Orphan(oldContent);
            Adopt(newContent);
            OnContentChanged(oldContent, newContent);
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        internal override IList<DependencyObject> OwnVisualChildren
        {
            get { UIElement u = Content as UIElement; return u == null ? new DependencyObject[0] : new DependencyObject[] { u }; }
        }
    }

    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        public object Content { get; set; }
        public DataTemplate ContentTemplate { get; set; }
    }

    public class ItemsPresenter : FrameworkElement { }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        UIElement content;
        public UIElement Content { get { return content; } set { Orphan(content); content = value; Adopt(value); } }
        internal override IList<DependencyObject> OwnVisualChildren { get { return content == null ? new DependencyObject[0] : new DependencyObject[] { content }; } }
    }

    public class Page : UserControl
    {
        public string Title { get; set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;
        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, item); owner.Adopt(item); }
        protected override void SetItem(int index, UIElement item) { owner.Orphan(this[index]); base.SetItem(index, item); owner.Adopt(item); }
        protected override void RemoveItem(int index) { owner.Orphan(this[index]); base.RemoveItem(index); }
        protected override void ClearItems() { foreach (UIElement u in this) owner.Orphan(u); base.ClearItems(); }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override IList<DependencyObject> VisualChildren { get { return new List<DependencyObject>(Children); } }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class VirtualizingStackPanel : StackPanel { }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), null);
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);
        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement child;
        public UIElement Child { get { return child; } set { Orphan(child); child = value; Adopt(value); } }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
        public CornerRadius CornerRadius { get; set; }
        internal override IList<DependencyObject> VisualChildren { get { return child == null ? new DependencyObject[0] : new DependencyObject[] { child }; } }
    }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));

        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public ManipulationMode ManipulationMode { get; set; }
        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility v) { element.SetValue(VerticalScrollBarVisibilityProperty, v); }
        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility v) { element.SetValue(HorizontalScrollBarVisibilityProperty, v); }

        public double VerticalOffset { get; private set; }
        public double HorizontalOffset { get; private set; }
        public double ExtentHeight { get; set; }
        public double ExtentWidth { get; set; }
        public double ViewportHeight { get; set; }
        public double ViewportWidth { get; set; }
        public double ScrollableHeight { get { return Math.Max(0, ExtentHeight - ViewportHeight); } }
        public double ScrollableWidth { get { return Math.Max(0, ExtentWidth - ViewportWidth); } }

        public void ScrollToVerticalOffset(double offset) { VerticalOffset = Math.Max(0, Math.Min(offset, ScrollableHeight)); }
        public void ScrollToHorizontalOffset(double offset) { HorizontalOffset = Math.Max(0, Math.Min(offset, ScrollableWidth)); }

        ScrollViewerRoot root;

        /// <summary>The default template's root: it carries the "ScrollStates" group (Scrolling, NotScrolling) and shows the content.</summary>
        internal override IList<DependencyObject> OwnVisualChildren
        {
            get
            {
                if (root == null)
                {
                    root = new ScrollViewerRoot(this);
                    VisualStateGroup g = new VisualStateGroup { Name = "ScrollStates" };
                    g.States.Add(new VisualState { Name = "Scrolling" });
                    g.States.Add(new VisualState { Name = "NotScrolling" });
                    g.CurrentState = (VisualState)g.States[1];
                    VisualStateManager.GetVisualStateGroups(root).Add(g);
                }
                return new DependencyObject[] { root };
            }
        }

        /// <summary>For the host and the tests: a flick that comes to rest at this offset (ScrollStates goes Scrolling, then NotScrolling).</summary>
        public void RaiseScroll(double offset)
        {
            ScrollToVerticalOffset(offset);
            VisualStateManager.GoToState(this, "Scrolling", true);
            VisualStateManager.GoToState(this, "NotScrolling", true);
        }
    }

    internal sealed class ScrollViewerRoot : Border
    {
        readonly ScrollViewer owner;
        internal ScrollViewerRoot(ScrollViewer owner) { this.owner = owner; Parent = owner; }
        internal override IList<DependencyObject> VisualChildren { get { UIElement u = owner.Content as UIElement; return u == null ? new DependencyObject[0] : new DependencyObject[] { u }; } }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(""));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value ?? ""); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public Thickness Padding { get; set; }
        public double LineHeight { get; set; }
        public override string ToString() { return Text; }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", (d, e) => ((TextBox)d).OnTextSet()));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value ?? ""); } }
        public int MaxLength { get; set; }
        public bool AcceptsReturn { get; set; }
        public bool IsReadOnly { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public InputScope InputScope { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        /// <summary>
        /// SelectedText is always the empty string in this stub, whatever SelectionStart and
        /// SelectionLength hold, unlike Silverlight, which returns the selected part of Text.
        /// </summary>
        public string SelectedText { get { return ""; } }

        public event TextChangedEventHandler TextChanged;
        public event RoutedEventHandler SelectionChanged;

        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }
        public void SelectAll() { SelectionStart = 0; SelectionLength = Text.Length; }

        void OnTextSet()
        {
            if (TextChanged != null) TextChanged(this, new TextChangedEventArgs { OriginalSource = this });
        }
    }

    public sealed class PasswordBox : Control
    {
        string password = "";
        public string Password { get { return password; } set { password = value ?? ""; if (PasswordChanged != null) PasswordChanged(this, new RoutedEventArgs { OriginalSource = this }); } }
        public int MaxLength { get; set; }
        public event RoutedEventHandler PasswordChanged;
    }

    /// <summary>Nothing is fetched: a new Source reports ImageOpened on the next pass of the UI queue.</summary>
    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(null, (d, e) => ((Image)d).SourceSwapped()));

        void SourceSwapped()
        {
            if (Source == null) return;
            Dispatcher.BeginInvoke(() => { if (Source != null && ImageOpened != null) ImageOpened(this, new RoutedEventArgs { OriginalSource = this }); });
        }

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get; set; }
        public event EventHandler<RoutedEventArgs> ImageOpened;
        /// <summary>
        /// ImageFailed is never raised by this stub, because no source is ever fetched or decoded,
        /// unlike Silverlight, which raises it when a source cannot be loaded.
        /// </summary>
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri == null) return;
            for (DependencyObject d = this; d != null; d = (d as FrameworkElement)?.Parent)
            {
                Microsoft.Phone.Controls.PhoneApplicationPage page = d as Microsoft.Phone.Controls.PhoneApplicationPage;
                if (page != null && page.NavigationService != null)
                {
                    page.NavigationService.Navigate(NavigateUri);
                    return;
                }
            }
        }
    }

    public class CheckBox : ToggleButton { }

    /// <summary>
    /// GroupName is only stored: checking one RadioButton does not uncheck the others in its group,
    /// and a click on a checked one unchecks it through ToggleButton.OnClick. In Silverlight,
    /// checking a RadioButton clears the rest of its group, and clicking it again leaves it
    /// checked.
    /// </summary>
    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), null);
        public bool IsIndeterminate { get { return (bool)GetValue(IsIndeterminateProperty); } set { SetValue(IsIndeterminateProperty, value); } }
    }

    public class Slider : RangeBase
    {
        public Orientation Orientation { get; set; }
        public bool IsDirectionReversed { get; set; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>The items of an ItemsControl: its own list, or a read-only view of ItemsSource when that is set.</summary>
    public sealed class ItemCollection : IList, INotifyCollectionChanged
    {
        readonly ItemsControl owner;
        readonly List<object> own = new List<object>();

        internal ItemCollection(ItemsControl owner) { this.owner = owner; }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        IList View
        {
            get
            {
                IEnumerable src = owner.ItemsSource;
                if (src == null) return own;
                IList l = src as IList;
                if (l != null) return l;
                List<object> copy = new List<object>();
                foreach (object o in src) copy.Add(o);
                return copy;
            }
        }

        void Own()
        {
            if (owner.ItemsSource != null) throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
        }

        internal void Raise(NotifyCollectionChangedEventArgs e) { if (CollectionChanged != null) CollectionChanged(this, e); }

        public object this[int index] { get { return View[index]; } set { Own(); own[index] = value; Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); owner.ItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); } }
        public int Count { get { return View.Count; } }
        public bool IsReadOnly { get { return owner.ItemsSource != null; } }
        public bool IsFixedSize { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }

        public int Add(object value)
        {
            Own();
            own.Add(value);
            owner.Adopt(value);
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, own.Count - 1);
            Raise(e);
            owner.ItemsChanged(e);
            return own.Count - 1;
        }

        public void Insert(int index, object value)
        {
            Own();
            own.Insert(index, value);
            owner.Adopt(value);
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, index);
            Raise(e);
            owner.ItemsChanged(e);
        }

        public void Remove(object value) { int i = own.IndexOf(value); if (i >= 0) RemoveAt(i); }

        public void RemoveAt(int index)
        {
            Own();
            object v = own[index];
            own.RemoveAt(index);
            owner.Orphan(v);
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, v, index);
            Raise(e);
            owner.ItemsChanged(e);
        }

        public void Clear()
        {
            Own();
            foreach (object o in own) owner.Orphan(o);
            own.Clear();
            NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            Raise(e);
            owner.ItemsChanged(e);
        }

        public bool Contains(object value) { return IndexOf(value) >= 0; }
        public int IndexOf(object value) { IList v = View; for (int i = 0; i < v.Count; i++) if (Equals(v[i], value)) return i; return -1; }
        public void CopyTo(Array array, int index) { View.CopyTo(array, index); }
        public IEnumerator GetEnumerator() { return View.GetEnumerator(); }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, (d, e) => ((ItemsControl)d).SourceSwapped((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

        public ItemsControl() { Items = new ItemCollection(this); }

        public ItemCollection Items { get; private set; }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get; set; }
        public ItemsPanelTemplate ItemsPanel { get; set; }
        public string DisplayMemberPath { get; set; }
        public Style ItemContainerStyle { get; set; }

        void SourceSwapped(IEnumerable oldSource, IEnumerable newSource)
        {
            INotifyCollectionChanged o = oldSource as INotifyCollectionChanged;
            if (o != null) o.CollectionChanged -= SourceChanged;
            INotifyCollectionChanged n = newSource as INotifyCollectionChanged;
            if (n != null) n.CollectionChanged += SourceChanged;
            SourceChanged(newSource, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Items.Raise(e);
            ItemsChanged(e);
        }

        internal virtual void ItemsChanged(NotifyCollectionChangedEventArgs e) { OnItemsChanged(e); }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        internal override IList<DependencyObject> OwnVisualChildren
        {
            get
            {
                List<DependencyObject> l = new List<DependencyObject>();
                foreach (object o in Items) if (o is UIElement) l.Add((UIElement)o);
                return l;
            }
        }

        /// <summary>For the host and the tests: builds the item template for the item at this index (DataContext = the item), events wired to the page that loaded the template.</summary>
        public FrameworkElement RealizeItem(int index)
        {
            object item = Items[index];
            if (item is FrameworkElement) return (FrameworkElement)item;
            if (ItemTemplate == null) return null;
            FrameworkElement fe = ItemTemplate.LoadContent() as FrameworkElement;
            if (fe != null) fe.DataContext = item;
            return fe;
        }
    }

    public class ListBoxItem : ContentControl
    {
        /// <summary>
        /// IsSelected is a plain value here, not tied to the owning list's SelectedItem either way,
        /// unlike Silverlight, where setting it selects the item and a change of selection updates
        /// it.
        /// </summary>
        public bool IsSelected { get; set; }
    }

    public class ListBox : Selector
    {
        ScrollViewer host;

        public SelectionMode SelectionMode { get; set; }
        /// <summary>
        /// SelectedItems is a new list built on each read and holds at most SelectedItem, whatever
        /// SelectionMode is. Changes made to it therefore select nothing. In Silverlight it is the
        /// live list of all selected items in Multiple and Extended modes.
        /// </summary>
        public IList SelectedItems { get { return SelectedItem == null ? new List<object>() : new List<object> { SelectedItem }; } }

        /// <summary>
        /// ScrollIntoView does nothing in this stub, unlike Silverlight, which scrolls the list
        /// until the item is in view.
        /// </summary>
        public void ScrollIntoView(object item) { }

        /// <summary>The scroll viewer of the list's default template, shown as its one visual child.</summary>
        internal override IList<DependencyObject> OwnVisualChildren
        {
            get
            {
                if (host == null)
                {
                    host = new ScrollViewer();
                    Adopt(host);
                }
                return new DependencyObject[] { host };
            }
        }
    }


    /// <summary>Plays nothing: a new Source goes Opening, then reports MediaOpened and (AutoPlay) Playing through the UI queue. Position runs with the clock while Playing.</summary>
    public sealed class MediaElement : FrameworkElement
    {
        Uri source;
        TimeSpan position;
        DateTime playingSince;

        public MediaElement() { AutoPlay = true; Volume = 0.5; }

        public bool AutoPlay { get; set; }
        public double Volume { get; set; }
        public bool IsMuted { get; set; }
        public Stretch Stretch { get; set; }
        public MediaElementState CurrentState { get; private set; }
        public Duration NaturalDuration { get; private set; }
        public bool CanSeek { get; private set; }
        public bool CanPause { get; private set; }
        public double DownloadProgress { get; private set; }
        public double BufferingProgress { get; private set; }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        public event RoutedEventHandler CurrentStateChanged;
        public event RoutedEventHandler DownloadProgressChanged;
        public event RoutedEventHandler BufferingProgressChanged;

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                position = TimeSpan.Zero;
                CanSeek = CanPause = false;
                DownloadProgress = 0;
                if (value == null)
                {
                    SetState(MediaElementState.Closed);
                    return;
                }
                PhoneRuntime.Log("Media", "open " + value.OriginalString);
                SetState(MediaElementState.Opening);
                Uri opening = value;
                Dispatcher.BeginInvoke(() =>
                {
                    if (source != opening) return;
                    NaturalDuration = new Duration(TimeSpan.Zero);
                    CanSeek = CanPause = true;
                    DownloadProgress = BufferingProgress = 1;
                    if (DownloadProgressChanged != null) DownloadProgressChanged(this, new RoutedEventArgs { OriginalSource = this });
                    if (MediaOpened != null) MediaOpened(this, new RoutedEventArgs { OriginalSource = this });
                    SetState(AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped);
                });
            }
        }

        public TimeSpan Position
        {
            get { return CurrentState == MediaElementState.Playing ? position + (DateTime.UtcNow - playingSince) : position; }
            set { position = value; playingSince = DateTime.UtcNow; }
        }

        public void Play() { if (source != null) SetState(MediaElementState.Playing); }
        public void Pause() { if (source != null) SetState(MediaElementState.Paused); }
        public void Stop() { if (source != null) { SetState(MediaElementState.Stopped); position = TimeSpan.Zero; } }

        void SetState(MediaElementState state)
        {
            if (state == CurrentState) return;
            position = Position;
            playingSince = DateTime.UtcNow;
            CurrentState = state;
            Dispatcher.BeginInvoke(() => { if (CurrentStateChanged != null) CurrentStateChanged(this, new RoutedEventArgs { OriginalSource = this }); });
        }

        /// <summary>For the host and the tests: the media plays to its end.</summary>
        public void RaiseMediaEnded()
        {
            SetState(MediaElementState.Stopped);
            if (MediaEnded != null) MediaEnded(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>For the host and the tests: the media cannot be played.</summary>
        public void RaiseMediaFailed(string message)
        {
            SetState(MediaElementState.Closed);
            if (MediaFailed != null) MediaFailed(this, new ExceptionRoutedEventArgs(new Exception(message)) { OriginalSource = this });
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public ClickMode ClickMode { get; set; }
        public bool IsPressed { get; private set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event RoutedEventHandler Click;

        /// <summary>For the host: a tap on the button (nothing happens while it is disabled).</summary>
        public void RaiseClick()
        {
            if (!IsEnabled) return;
            OnClick();
        }

        protected virtual void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, (d, e) => ((ToggleButton)d).CheckedSwapped()));

        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
        public bool IsThreeState { get; set; }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        void CheckedSwapped()
        {
            RoutedEventArgs e = new RoutedEventArgs { OriginalSource = this };
            if (IsChecked == true) { if (Checked != null) Checked(this, e); }
            else if (IsChecked == false) { if (Unchecked != null) Unchecked(this, e); }
            else if (Indeterminate != null) Indeterminate(this, e);
        }

        protected override void OnClick()
        {
            // IsThreeState is ignored here: a click always yields true or false, so null goes to
            // true and never comes back. In Silverlight, a three-state button cycles from false to
            // true to null.
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public abstract class RangeBase : Control
    {
        /// <summary>
        /// Value is stored as given: it is not coerced into the range from Minimum to Maximum, and
        /// changing Minimum or Maximum does not move it. In Silverlight, RangeBase clamps Value to
        /// that range.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).ValueSwapped((double)e.OldValue, (double)e.NewValue)));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0));

        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double SmallChange { get; set; }
        public double LargeChange { get; set; }
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        void ValueSwapped(double oldValue, double newValue)
        {
            OnValueChanged(oldValue, newValue);
        }

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            if (ValueChanged != null) ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue) { OriginalSource = this });
        }
    }

    /// <summary>SelectedIndex and SelectedItem follow each other; each change raises SelectionChanged.</summary>
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, (d, e) => ((Selector)d).IndexSwapped((int)e.OldValue, (int)e.NewValue)));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, (d, e) => ((Selector)d).ItemSwapped(e.OldValue, e.NewValue)));

        bool syncing;
        object selected;

        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public event SelectionChangedEventHandler SelectionChanged;

        void IndexSwapped(int oldIndex, int newIndex)
        {
            if (syncing) return;
            if (newIndex < -1 || newIndex >= Items.Count) throw new ArgumentOutOfRangeException("SelectedIndex", newIndex, "No item at this index.");
            Apply(newIndex == -1 ? null : Items[newIndex], newIndex);
        }

        void ItemSwapped(object oldItem, object newItem)
        {
            if (syncing) return;
            int i = newItem == null ? -1 : Items.IndexOf(newItem);
            if (i < 0 && newItem != null)
            {
                Sync(SelectedIndex, oldItem);
                return;
            }
            Apply(newItem, i);
        }

        void Sync(int index, object item)
        {
            syncing = true;
            try
            {
                SelectedIndex = index;
                SelectedItem = item;
            }
            finally
            {
                syncing = false;
            }
        }

        /// <summary>Selects the first item without raising SelectionChanged (a panorama or pivot getting its items).</summary>
        internal void SelectFirstQuietly()
        {
            Sync(0, Items[0]);
            selected = Items[0];
        }

        void Apply(object item, int index)
        {
            object old = selected;
            Sync(index, item);
            selected = item;
            IList removed = old == null ? new List<object>() : new List<object> { old };
            IList added = item == null ? new List<object>() : new List<object> { item };
            OnSelectionChanged(new SelectionChangedEventArgs(removed, added) { OriginalSource = this });
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, e);
        }

        internal override void ItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.ItemsChanged(e);
            if (selected == null) return;
            int i = Items.IndexOf(selected);
            if (i < 0) Apply(null, -1);
            else if (i != SelectedIndex) Sync(i, selected);
        }
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        UIElement child;
        bool isOpen;
        public UIElement Child { get { return child; } set { Orphan(child); child = value; Adopt(value); } }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public event EventHandler Opened;
        public event EventHandler Closed;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value) return;
                isOpen = value;
                FrameworkElement fe = child as FrameworkElement;
                if (value)
                {
                    if (fe != null && !fe.IsLoaded) Dispatcher.BeginInvoke(() => { if (isOpen && !fe.IsLoaded) fe.RaiseLoadedTree(); });
                    if (Opened != null) Opened(this, EventArgs.Empty);
                }
                else
                {
                    if (fe != null && fe.IsLoaded) fe.RaiseUnloadedTree();
                    if (Closed != null) Closed(this, EventArgs.Empty);
                }
            }
        }

        internal override IList<DependencyObject> VisualChildren { get { return child == null ? new DependencyObject[0] : new DependencyObject[] { child }; } }
    }
}
