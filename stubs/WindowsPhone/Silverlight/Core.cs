// Stand-in of Silverlight's System.Windows core (dependency objects, elements, application): only the members the program uses.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Imitates Silverlight's core element layer for Windows Phone code that runs without a
    /// renderer. Property values live in each object's own dictionary, with defaults taken from the
    /// registration metadata; a change runs the metadata callback and then the ValueChanged event
    /// that bindings listen to. Elements keep a Parent link, which DataContext inheritance and name
    /// lookup walk. Loaded, Unloaded and LayoutUpdated are raised down the tree by host calls and
    /// the dispatcher, not by a layout engine. Dialogs, the screen size and the theme accent are
    /// fixed values.
    /// </summary>
    public enum Visibility { Visible = 0, Collapsed = 1 }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap = 1, Wrap = 2 }
    public enum TextAlignment { Center = 0, Left = 1, Right = 2, Justify = 3 }
    public enum TextTrimming { None = 0, WordEllipsis = 4 }
    public enum FlowDirection { LeftToRight, RightToLeft }
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() { return Left + "," + Top + "," + Right + "," + Bottom; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() { return X + "," + Y; }
    }

    public struct Size
    {
        /// <summary>
        /// A negative width or height is stored as given in this stub, unlike Silverlight, which
        /// throws ArgumentException.
        /// </summary>
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is stored as given in this stub, unlike Silverlight, which
        /// throws ArgumentException.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; HasTimeSpan = true; }
        public TimeSpan TimeSpan { get; private set; }
        public bool HasTimeSpan { get; private set; }
        public static Duration Automatic { get { return new Duration(); } }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) { DefaultValue = defaultValue; PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; set; }
        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue) { Property = property; OldValue = oldValue; NewValue = newValue; }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    /// <summary>A named value slot; the value lives in each DependencyObject's store.</summary>
    public class DependencyProperty
    {
        static readonly List<DependencyProperty> all = new List<DependencyProperty>();
        public static readonly object UnsetValue = new object();

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
            if (Metadata.DefaultValue == null && propertyType.IsValueType) Metadata.DefaultValue = Activator.CreateInstance(propertyType);
            IsAttached = attached;
            lock (all) all.Add(this);
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        public bool IsAttached { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        public PropertyMetadata GetMetadata(Type forType) { return Metadata; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata, false);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true);
        }

        /// <summary>The property registered under this name by the type or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType) Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            lock (all)
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (DependencyProperty p in all)
                    {
                        if (p.OwnerType == t && p.Name == name) return p;
                    }
                }
            }
            return null;
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        Dictionary<string, object> attached;

        /// <summary>Raised after a dependency property's value changed (bindings listen to it).</summary>
        internal event Action<DependencyObject, DependencyProperty> ValueChanged;

        public Dispatcher Dispatcher { get { return Dispatcher.Ui; } }

        public bool CheckAccess() { return Dispatcher.CheckAccess(); }

        public object GetValue(DependencyProperty dp)
        {
            object v;
            if (values.TryGetValue(dp, out v)) return v;
            return GetDefaultValue(dp);
        }

        internal virtual object GetDefaultValue(DependencyProperty dp)
        {
            return dp.Metadata.DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object v;
            return values.TryGetValue(dp, out v) ? v : DependencyProperty.UnsetValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            values[dp] = value;
            BindingOperations.OnLocalValueSet(this, dp);
            if (!Equals(old, value)) OnValueChanged(dp, old, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            object old = GetValue(dp);
            values.Remove(dp);
            object now = GetValue(dp);
            if (!Equals(old, now)) OnValueChanged(dp, old, now);
        }

        internal virtual void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, oldValue, newValue));
            NotifyValueChanged(dp);
        }

        internal void NotifyValueChanged(DependencyProperty dp)
        {
            Action<DependencyObject, DependencyProperty> h = ValueChanged;
            if (h != null) h(this, dp);
        }

        /// <summary>Attached values that have no registered property (e.g. Grid.Row from XAML), keyed "Owner.Name".</summary>
        internal Dictionary<string, object> Attached
        {
            get { if (attached == null) attached = new Dictionary<string, object>(); return attached; }
        }
    }

    public class ResourceDictionary : DependencyObject, IEnumerable
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        public object this[object key]
        {
            get { object v; return items.TryGetValue(key, out v) ? v : null; }
            set { items[key] = value; }
        }
        public void Add(object key, object value) { items.Add(key, value); }
        public bool Contains(object key) { return items.ContainsKey(key); }
        public void Remove(object key) { items.Remove(key); }
        public int Count { get { return items.Count; } }
        public ICollection<object> Keys { get { return items.Keys; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException) { ErrorException = errorException; }
        public Exception ErrorException { get; private set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        public Size NewSize { get; set; }
        public Size PreviousSize { get; set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public Projection Projection { get; set; }
        public Geometry Clip { get; set; }
        public Brush OpacityMask { get; set; }
        public CacheMode CacheMode { get; set; }
        public bool UseLayoutRounding { get; set; }
        public Size DesiredSize { get; set; }
        public Size RenderSize { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event TextCompositionEventHandler TextInput;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;

        /// <summary>
        /// Layout calls here have empty bodies, so they never change DesiredSize, RenderSize or
        /// ActualWidth, while in Silverlight they run measure and arrange passes.
        /// </summary>
        public void UpdateLayout() { }
        public void InvalidateArrange() { }
        public void InvalidateMeasure() { }
        public void Measure(Size availableSize) { }
        public void Arrange(Rect finalRect) { }
        /// <summary>
        /// Capture always reports success and nothing is captured, unlike Silverlight, which can
        /// refuse the capture.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }
        /// <summary>
        /// Returns a new MatrixTransform whatever the two elements' positions are, where
        /// Silverlight computes the transform between them from layout.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual) { return new MatrixTransform(); }

        /// <summary>For the host: a finger lifted on this element (raises MouseLeftButtonDown, MouseLeftButtonUp and Tap).</summary>
        public void RaiseTap()
        {
            MouseButtonEventArgs m = new MouseButtonEventArgs { OriginalSource = this };
            if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, m);
            if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, m);
            if (Tap != null) Tap(this, new GestureEventArgs { OriginalSource = this });
        }

        /// <summary>For the host: a key typed while this element has focus (raises KeyDown and KeyUp).</summary>
        public void RaiseKey(Key key)
        {
            KeyEventArgs k = new KeyEventArgs(key) { OriginalSource = this };
            if (KeyDown != null) KeyDown(this, k);
            if (KeyUp != null) KeyUp(this, k);
        }

        /// <summary>For the host: the end of a drag on this element.</summary>
        public void RaiseManipulationCompleted()
        {
            if (ManipulationCompleted != null) ManipulationCompleted(this, new ManipulationCompletedEventArgs { OriginalSource = this });
        }

        internal void RaiseGotFocus() { if (GotFocus != null) GotFocus(this, new RoutedEventArgs { OriginalSource = this }); }
        internal void RaiseLostFocus() { if (LostFocus != null) LostFocus(this, new RoutedEventArgs { OriginalSource = this }); }

        /// <summary>The children the visual tree shows (content, panel children, an items control's scroll viewer).</summary>
        internal virtual IList<DependencyObject> VisualChildren { get { return new DependencyObject[0]; } }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), null);

        ResourceDictionary resources;
        internal Dictionary<string, object> NameScope;
        internal bool IsLoaded;

        public object DataContext
        {
            get
            {
                object v = ReadLocalValue(DataContextProperty);
                if (v != DependencyProperty.UnsetValue) return v;
                FrameworkElement p = Parent as FrameworkElement;
                return p != null ? p.DataContext : null;
            }
            set { SetValue(DataContextProperty, value); }
        }

        public string Name { get; set; }
        public DependencyObject Parent { get; internal set; }
        public ResourceDictionary Resources { get { if (resources == null) resources = new ResourceDictionary(); return resources; } set { resources = value; } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get; set; }
        public double MinHeight { get; set; }
        public double MaxWidth { get; set; }
        public double MaxHeight { get; set; }
        /// <summary>
        /// Width is used directly, and 0 replaces an unset (NaN) Width, where Silverlight reports
        /// the size that layout gave the element. For example, an element with no Width inside a
        /// stretched panel reads 0 here.
        /// </summary>
        public double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public string Language { get; set; }
        public Cursor Cursor { get; set; }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;
        public event SizeChangedEventHandler SizeChanged;

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent as FrameworkElement)
            {
                object found;
                if (e.NameScope != null) return e.NameScope.TryGetValue(name, out found) ? found : null;
            }
            return FindByName(this, name);
        }

        static object FindByName(DependencyObject d, string name)
        {
            FrameworkElement fe = d as FrameworkElement;
            if (fe != null && fe.Name == name) return fe;
            UIElement u = d as UIElement;
            if (u == null) return null;
            foreach (DependencyObject c in u.VisualChildren)
            {
                object r = FindByName(c, name);
                if (r != null) return r;
            }
            return null;
        }

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding)
        {
            return BindingOperations.SetBinding(this, dp, binding);
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp) { return BindingOperations.GetExpression(this, dp); }

        public virtual void OnApplyTemplate() { }

        internal virtual void ApplyTemplateIfAny() { }

        internal override void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnValueChanged(dp, oldValue, newValue);
            if (dp == DataContextProperty) foreach (DependencyObject c in VisualChildren) if (c is FrameworkElement) ((FrameworkElement)c).InheritedDataContextChanged();
        }

        /// <summary>Tells bindings below that the DataContext they inherit changed.</summary>
        internal void InheritedDataContextChanged()
        {
            if (ReadLocalValue(DataContextProperty) != DependencyProperty.UnsetValue) return;
            NotifyValueChanged(DataContextProperty);
            foreach (DependencyObject c in VisualChildren) if (c is FrameworkElement) ((FrameworkElement)c).InheritedDataContextChanged();
        }

        /// <summary>Sets the parent of an element added as content or child.</summary>
        internal void Adopt(object child)
        {
            FrameworkElement fe = child as FrameworkElement;
            if (fe == null) return;
            fe.Parent = this;
            fe.InheritedDataContextChanged();
            if (IsLoaded) Dispatcher.BeginInvoke(() => fe.RaiseLoadedTree());
        }

        internal void Orphan(object child)
        {
            FrameworkElement fe = child as FrameworkElement;
            if (fe != null && fe.Parent == this) fe.Parent = null;
        }

        /// <summary>Raises Loaded on this element and everything below it, parent first.</summary>
        internal void RaiseLoadedTree()
        {
            IsLoaded = true;
            ApplyTemplateIfAny();
            if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this });
            foreach (DependencyObject c in new List<DependencyObject>(VisualChildren))
            {
                FrameworkElement fe = c as FrameworkElement;
                if (fe != null && !fe.IsLoaded) fe.RaiseLoadedTree();
            }
            if (LayoutUpdated != null) LayoutUpdated(this, EventArgs.Empty);
        }

        internal void RaiseUnloadedTree()
        {
            IsLoaded = false;
            foreach (DependencyObject c in new List<DependencyObject>(VisualChildren))
            {
                FrameworkElement fe = c as FrameworkElement;
                if (fe != null && fe.IsLoaded) fe.RaiseUnloadedTree();
            }
            if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>For the host: a layout pass (raises LayoutUpdated on this element and below).</summary>
        public void RaiseLayoutUpdated()
        {
            if (LayoutUpdated != null) LayoutUpdated(this, EventArgs.Empty);
            foreach (DependencyObject c in new List<DependencyObject>(VisualChildren))
            {
                FrameworkElement fe = c as FrameworkElement;
                if (fe != null) fe.RaiseLayoutUpdated();
            }
        }
    }

    public sealed class Setter
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Kept, not applied (nothing is drawn).</summary>
    public class Style : DependencyObject
    {
        public Style() { Setters = new List<Setter>(); }
        public Style(Type targetType) : this() { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public List<Setter> Setters { get; private set; }
        internal string Xaml { get; set; }
    }

    /// <summary>A template kept as its XAML text; LoadContent builds it on demand.</summary>
    public class FrameworkTemplate : DependencyObject
    {
        internal string Xaml { get; set; }
        internal object Component { get; set; }

        /// <summary>Builds the template's element tree, event attributes wired to the component that loaded the template.</summary>
        public DependencyObject LoadContent()
        {
            return Xaml == null ? null : XamlReader.LoadTemplate(Xaml, Component);
        }
    }

    public class DataTemplate : FrameworkTemplate { }

    public class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Media.Animation.Storyboard Storyboard { get; set; }
    }

    public class VisualStateChangedEventArgs : EventArgs
    {
        public VisualState OldState { get; set; }
        public VisualState NewState { get; set; }
        public Controls.Control Control { get; set; }
    }

    public class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup() { States = new List<VisualState>(); }
        public string Name { get; set; }
        public IList States { get; private set; }
        public VisualState CurrentState { get; internal set; }
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanging;
        public event EventHandler<VisualStateChangedEventArgs> CurrentStateChanged;

        internal void Raise(VisualState from, VisualState to, Controls.Control control)
        {
            VisualStateChangedEventArgs e = new VisualStateChangedEventArgs { OldState = from, NewState = to, Control = control };
            if (CurrentStateChanging != null) CurrentStateChanging(this, e);
            CurrentState = to;
            if (CurrentStateChanged != null) CurrentStateChanged(this, e);
        }
    }

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            IList l = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (l == null)
            {
                l = new ObservableCollection<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, l);
            }
            return l;
        }

        /// <summary>Switches the named state of the control's groups (found on the control or its first visual child) and raises the group events.</summary>
        public static bool GoToState(Controls.Control control, string stateName, bool useTransitions)
        {
            // The state's Storyboard is never started and useTransitions is ignored; only
            // CurrentState and the two group events change, while Silverlight runs the state's
            // animations. Groups are searched on the control and on every direct visual child, and
            // the first state with a matching name wins.
            List<FrameworkElement> holders = new List<FrameworkElement> { control };
            foreach (DependencyObject c in control.VisualChildren) if (c is FrameworkElement) holders.Add((FrameworkElement)c);
            foreach (FrameworkElement h in holders)
            {
                foreach (VisualStateGroup g in GetVisualStateGroups(h))
                {
                    foreach (VisualState s in g.States)
                    {
                        if (s.Name == stateName)
                        {
                            if (g.CurrentState != s) g.Raise(g.CurrentState, s, control);
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }

    public class Application
    {
        static Application current;
        UIElement rootVisual;

        public Application()
        {
            current = this;
            // The theme resources here hold only the accent brush, and its colour is fixed,
            // whereas on a phone it follows the accent the user picked.
            Resources = new ResourceDictionary();
            // the phone theme's accent colour (blue)
            Resources["PhoneAccentBrush"] = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2));
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
        }

        public static Application Current { get { return current; } }
        public ResourceDictionary Resources { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public SilverlightHost Host { get; private set; }

        public UIElement RootVisual
        {
            get { return rootVisual; }
            set { rootVisual = value; FrameworkElement fe = value as FrameworkElement; if (fe != null && !fe.IsLoaded) fe.Dispatcher.BeginInvoke(() => { if (!fe.IsLoaded) fe.RaiseLoadedTree(); }); }
        }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Reads the embedded XAML named by the uri ("/Assembly;component/Path.xaml") and applies it to the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlReader.LoadComponent(component, resourceLocator);
        }

        /// <summary>Raises UnhandledException; true if a handler marked it handled.</summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null) UnhandledException(this, e);
            return e.Handled;
        }

        internal static void ClearCurrent() { current = null; }
    }

    public class Deployment : DependencyObject
    {
        static readonly Deployment current = new Deployment();
        public static Deployment Current { get { return current; } }
    }

    /// <summary>Prints the message and answers OK.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            PhoneRuntime.Log("MessageBox", (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class PropertyPath
    {
        /// <summary>
        /// The path parameters are dropped, so a path that uses indexed placeholders such as "(0)"
        /// keeps only its text, unlike Silverlight, which resolves them against these parameters.
        /// </summary>
        public PropertyPath(string path, params object[] pathParameters) { Path = path; }
        public PropertyPath(object parameter) { Path = parameter is DependencyProperty ? ((DependencyProperty)parameter).Name : Convert.ToString(parameter); }
        public string Path { get; private set; }
    }

}

namespace System.Windows.Markup
{
    /// <summary>Names the property the XAML reader fills with an element's child elements.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}

namespace System.Windows.Interop
{
    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
        public bool EnableRedrawRegions { get; set; }
        public bool EnableCacheVisualization { get; set; }
    }

    public class Content
    {
        /// <summary>
        /// The screen size is fixed at 480 by 800, where Silverlight reports the actual size and
        /// orientation of the content area.
        /// </summary>
        public double ActualWidth { get { return 480; } }
        public double ActualHeight { get { return 800; } }
    }

    public class SilverlightHost
    {
        public SilverlightHost() { Settings = new Settings(); Content = new Content(); }
        public Settings Settings { get; private set; }
        public Content Content { get; private set; }
    }
}

namespace System.Windows.Ink { internal class NamespaceHolder { } }
namespace System.Windows.Browser { internal class NamespaceHolder { } }
namespace System.Windows.Messaging { internal class NamespaceHolder { } }
namespace System.Windows.Resources { internal class NamespaceHolder { } }
namespace System.Windows.Documents { internal class NamespaceHolder { } }

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlDecode(string s) { return s == null ? null : WebUtility.UrlDecode(s); }
    }
}
