// Stand-in of Silverlight's System.Windows.Data: one-way bindings from a source's property path to a dependency property.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    public enum UpdateSourceTrigger { Default = 0, Explicit = 3 }
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        public string StringFormat { get; set; }
    }

    public class Binding : BindingBase
    {
        public Binding() { Mode = BindingMode.OneWay; }
        public Binding(string path) : this() { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
        /// <summary>
        /// These four validation flags are stored but never read in this stub, so a setter that
        /// throws during WriteBack is not turned into a validation error as Silverlight does when
        /// ValidatesOnExceptions is set.
        /// </summary>
        public bool NotifyOnValidationError { get; set; }
        public bool ValidatesOnExceptions { get; set; }
        public bool ValidatesOnDataErrors { get; set; }
        public bool ValidatesOnNotifyDataErrors { get; set; }
    }

    public class BindingExpressionBase { }

    /// <summary>Watches every object along the path (INotifyPropertyChanged or dependency property changes) and writes the result to the target.</summary>
    public class BindingExpression : BindingExpressionBase
    {
        readonly DependencyObject target;
        readonly DependencyProperty dp;
        readonly Binding binding;
        readonly List<Action> unhooks = new List<Action>();
        Action dcUnhook;
        internal bool Applying;

        internal BindingExpression(DependencyObject target, DependencyProperty dp, Binding binding)
        {
            this.target = target;
            this.dp = dp;
            this.binding = binding;
        }

        public object DataItem { get { return Root(); } }
        public Binding ParentBinding { get { return binding; } }

        object Root()
        {
            if (binding.Source != null) return binding.Source;
            FrameworkElement fe = target as FrameworkElement;
            if (binding.ElementName != null) return fe != null ? fe.FindName(binding.ElementName) : null;
            // A TemplatedParent source falls through to the DataContext here, and Attach then sets
            // no DataContext watch because RelativeSource is not null; Silverlight binds such a
            // path to the templated parent instead.
            if (binding.RelativeSource != null && binding.RelativeSource.Mode == RelativeSourceMode.Self) return target;
            return fe != null ? fe.DataContext : null;
        }

        internal void Attach()
        {
            if (binding.Source == null && binding.ElementName == null && binding.RelativeSource == null && target is FrameworkElement)
            {
                Action<DependencyObject, DependencyProperty> onDc = (o, p) => { if (p == FrameworkElement.DataContextProperty) Refresh(); };
                target.ValueChanged += onDc;
                dcUnhook = () => target.ValueChanged -= onDc;
            }
            Refresh();
        }

        internal void Detach()
        {
            Unwatch();
            if (dcUnhook != null) dcUnhook();
            dcUnhook = null;
        }

        void Unwatch()
        {
            foreach (Action a in unhooks) a();
            unhooks.Clear();
        }

        object leaf;
        string leafName;

        /// <summary>Errors in a binding (a path that does not resolve, a converter that throws) leave the target alone, as in Silverlight.</summary>
        void Refresh()
        {
            try
            {
                Evaluate();
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("Binding " + dp + ": " + e.Message);
            }
        }

        void Evaluate()
        {
            Unwatch();
            leaf = null;
            object value = Root();
            bool ok = value != null;
            string path = binding.Path == null ? "" : binding.Path.Path;
            if (ok && path != "" && path != ".")
            {
                foreach (string step in path.Split('.'))
                {
                    if (value == null) { ok = false; break; }
                    Watch(value, step);
                    leaf = value;
                    leafName = step.Trim('(', ')');
                    value = ReadMember(value, leafName, out ok);
                    if (!ok) break;
                }
            }
            if (binding.Mode == BindingMode.OneTime) Detach();
            if (!ok)
            {
                if (binding.FallbackValue != null) Apply(binding.FallbackValue);
                return;
            }
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, dp.PropertyType, binding.ConverterParameter, binding.ConverterCulture ?? CultureInfo.CurrentCulture);
            if (value == null && binding.TargetNullValue != null) value = binding.TargetNullValue;
            if (binding.StringFormat != null) value = string.Format(binding.StringFormat.Contains("{") ? binding.StringFormat : "{0:" + binding.StringFormat + "}", value);
            Apply(Coerce(value, dp.PropertyType));
        }

        /// <summary>Two-way: a value set on the target goes back to the source's last property on the path.</summary>
        internal void WriteBack()
        {
            if (leaf == null) return;
            PropertyInfo pi = leaf.GetType().GetProperty(leafName, BindingFlags.Public | BindingFlags.Instance);
            if (pi == null || !pi.CanWrite) return;
            object v = target.GetValue(dp);
            if (binding.Converter != null) v = binding.Converter.ConvertBack(v, pi.PropertyType, binding.ConverterParameter, binding.ConverterCulture ?? CultureInfo.CurrentCulture);
            pi.SetValue(leaf, Coerce(v, pi.PropertyType), null);
        }

        void Apply(object value)
        {
            Applying = true;
            try { target.SetValue(dp, value); }
            finally { Applying = false; }
        }

        void OnSourceChanged()
        {
            if (target.Dispatcher.CheckAccess()) Refresh();
            else target.Dispatcher.BeginInvoke(Refresh);
        }

        void Watch(object source, string name)
        {
            INotifyPropertyChanged npc = source as INotifyPropertyChanged;
            if (npc != null)
            {
                PropertyChangedEventHandler h = (s, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) OnSourceChanged(); };
                npc.PropertyChanged += h;
                unhooks.Add(() => npc.PropertyChanged -= h);
            }
            DependencyObject d = source as DependencyObject;
            if (d != null)
            {
                Action<DependencyObject, DependencyProperty> h = (o, p) => { if (p.Name == name) Refresh(); };
                d.ValueChanged += h;
                unhooks.Add(() => d.ValueChanged -= h);
            }
        }

        internal static object ReadMember(object source, string name, out bool ok)
        {
            ok = true;
            DependencyObject d = source as DependencyObject;
            if (d != null)
            {
                DependencyProperty p = DependencyProperty.Find(source.GetType(), name);
                PropertyInfo clr = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (p != null && clr == null) return d.GetValue(p);
            }
            PropertyInfo pi = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            // An indexed step such as Items[0] finds no property by that name and fails the
            // binding here, whereas Silverlight resolves indexers in a path.
            if (pi == null || pi.GetIndexParameters().Length > 0)
            {
                ok = false;
                return null;
            }
            return pi.GetValue(source, null);
        }

        /// <summary>Makes a value fit a property type: bool to Visibility, anything to string, numbers between kinds.</summary>
        internal static object Coerce(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type == typeof(Visibility) && value is bool) return (bool)value ? Visibility.Visible : Visibility.Collapsed;
            if (type == typeof(bool) && value is Visibility) return (Visibility)value == Visibility.Visible;
            if (type == typeof(string)) return value.ToString();
            Type u = Nullable.GetUnderlyingType(type) ?? type;
            if (u.IsEnum && value is string) return Enum.Parse(u, (string)value, true);
            if (value is IConvertible && (u.IsPrimitive || u == typeof(decimal))) return System.Convert.ChangeType(value, u, CultureInfo.InvariantCulture);
            if (u == typeof(Media.ImageSource) && (value is string || value is Uri)) return new Media.Imaging.BitmapImage(value as Uri ?? new Uri((string)value, UriKind.RelativeOrAbsolute));
            return value;
        }
    }

    public static class BindingOperations
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, BindingExpression>> table =
            new System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, BindingExpression>>();

        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
        {
            Dictionary<DependencyProperty, BindingExpression> map = table.GetOrCreateValue(target);
            BindingExpression old;
            if (map.TryGetValue(dp, out old)) old.Detach();
            BindingExpression e = new BindingExpression(target, dp, (Binding)binding);
            map[dp] = e;
            e.Attach();
            return e;
        }

        internal static BindingExpression GetExpression(DependencyObject target, DependencyProperty dp)
        {
            Dictionary<DependencyProperty, BindingExpression> map;
            BindingExpression e;
            return table.TryGetValue(target, out map) && map.TryGetValue(dp, out e) ? e : null;
        }

        /// <summary>A local value set on a bound property replaces a one-way binding, and goes back to the source of a two-way one, as in Silverlight.</summary>
        internal static void OnLocalValueSet(DependencyObject target, DependencyProperty dp)
        {
            Dictionary<DependencyProperty, BindingExpression> map;
            BindingExpression e;
            if (table.TryGetValue(target, out map) && map.TryGetValue(dp, out e) && !e.Applying)
            {
                if (e.ParentBinding.Mode == BindingMode.TwoWay)
                {
                    // The write-back runs on every local value here, whatever UpdateSourceTrigger
                    // says; in Silverlight an Explicit trigger leaves the source alone until
                    // UpdateSource is called.
                    e.WriteBack();
                    return;
                }
                e.Detach();
                map.Remove(dp);
            }
        }
    }

    public class CollectionViewSource : DependencyObject
    {
        /// <summary>
        /// Only Source is kept in this stub; Silverlight's class also offers a View over the source
        /// collection.
        /// </summary>
        public object Source { get; set; }
    }
}
