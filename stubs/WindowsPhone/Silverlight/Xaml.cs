// Stand-in of Silverlight's XAML reader: builds the elements of an embedded .xaml file onto its component.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Creates each element from its xmlns and name, registers x:Name, wires event attributes to the component's
    /// methods, sets attributes that convert plainly, adds children and property elements. Templates and styles
    /// are kept as text; storyboards are created without their animations; {Binding} is ignored and
    /// {StaticResource} is looked up (and ignored when missing, as the phone theme's resources are).
    /// </summary>
    public static class XamlReader
    {
        internal const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] presentationNamespaces =
        {
            "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Documents",
            "System.Windows.Data", "System.Windows.Input"
        };
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        public static object Load(string xaml)
        {
            // The loader gets a null component, so event attributes are silently skipped and
            // x:Class is ignored with the other x: attributes. Silverlight's XamlReader.Load
            // rejects XAML that declares event handlers or x:Class with a parse error.
            return new Loader(null, "(string)").Build(XElement.Parse(xaml, LoadOptions.SetLineInfo));
        }

        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            string s = resourceLocator.OriginalString.TrimStart('/');
            Assembly asm = component.GetType().Assembly;
            int c = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (c >= 0)
            {
                string name = s.Substring(0, c);
                s = s.Substring(c + ";component/".Length);
                Assembly named = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
                if (named != null) asm = named;
            }
            XElement root = ReadResource(asm, s);
            new Loader(component, s).ApplyRoot(component, root);
        }

        internal static DependencyObject LoadTemplate(string xaml, object component)
        {
            XElement t = XElement.Parse(xaml, LoadOptions.SetLineInfo);
            XElement child = t.Elements().FirstOrDefault();
            if (child == null) return null;
            Loader l = new Loader(component, "template");
            object o = l.Build(child);
            FrameworkElement fe = o as FrameworkElement;
            if (fe != null) fe.NameScope = l.Names;
            return o as DependencyObject;
        }

        /// <summary>The class named by x:Class of the embedded XAML at this path ("Views/ColumnPage.xaml").</summary>
        internal static Type FindClass(Assembly asm, string path)
        {
            if (asm == null)
            {
                asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && FindResourceName(a, path) != null);
                if (asm == null) throw new XamlParseException("No loaded assembly embeds '" + path + "'.");
            }
            XElement root = ReadResource(asm, path);
            XAttribute cls = root.Attribute(XName.Get("Class", XamlNs));
            if (cls == null) throw new XamlParseException(path + " has no x:Class.");
            Type t = asm.GetType(cls.Value, false) ?? FindType(cls.Value);
            if (t == null) throw new XamlParseException(path + ": class " + cls.Value + " does not exist.");
            return t;
        }

        static string FindResourceName(Assembly asm, string path)
        {
            string want = path.Replace('\\', '/').TrimStart('/');
            string[] names = asm.GetManifestResourceNames();
            return names.FirstOrDefault(n => n == want) ?? names.FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), want, StringComparison.OrdinalIgnoreCase));
        }

        static XElement ReadResource(Assembly asm, string path)
        {
            string name = FindResourceName(asm, path);
            if (name == null) throw new XamlParseException("No embedded XAML '" + path + "' in assembly " + asm.GetName().Name + ".");
            using (Stream st = asm.GetManifestResourceStream(name))
            {
                return XElement.Load(st, LoadOptions.SetLineInfo);
            }
        }

        internal static Type FindType(string fullName)
        {
            lock (typeCache)
            {
                Type t;
                if (typeCache.TryGetValue(fullName, out t)) return t;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.IsDynamic) continue;
                    t = a.GetType(fullName, false);
                    if (t != null) break;
                }
                if (t != null) typeCache[fullName] = t;
                return t;
            }
        }

        internal static Type ResolveType(XNamespace ns, string name)
        {
            string n = ns.NamespaceName;
            if (n == Presentation)
            {
                foreach (string p in presentationNamespaces)
                {
                    Type t = FindType(p + "." + name);
                    if (t != null) return t;
                }
                return null;
            }
            if (n.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string clr = n.Substring("clr-namespace:".Length);
                int semi = clr.IndexOf(';');
                if (semi >= 0) clr = clr.Substring(0, semi);
                return FindType(clr + "." + name);
            }
            // Any other xmlns resolves to no type, so the element fails as unknown. Silverlight
            // also maps namespace URIs that assemblies declare through XmlnsDefinitionAttribute,
            // so toolkit URIs like that load there but not here.
            return null;
        }

        class Loader
        {
            readonly object component;
            readonly string source;
            readonly List<object> building = new List<object>();
            internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

            internal Loader(object component, string source)
            {
                this.component = component;
                this.source = source;
            }

            Exception Fail(XObject at, string what)
            {
                System.Xml.IXmlLineInfo li = at;
                string where = li != null && li.HasLineInfo() ? ":" + li.LineNumber : "";
                return new XamlParseException(source + where + ": " + what);
            }

            internal void ApplyRoot(object obj, XElement el)
            {
                FrameworkElement fe = obj as FrameworkElement;
                if (fe != null) fe.NameScope = Names;
                Fill(obj, el);
            }

            internal object Build(XElement el)
            {
                Type type = ResolveType(el.Name.Namespace, el.Name.LocalName);
                if (type == null) throw Fail(el, "unknown element type " + el.Name.LocalName + " (xmlns " + el.Name.NamespaceName + ")");
                if (type == typeof(string)) return el.Value;
                if (type.IsPrimitive) return Convert(el.Value, type, el);
                object obj;
                try
                {
                    obj = Activator.CreateInstance(type, true);
                }
                catch (TargetInvocationException e)
                {
                    throw Fail(el, "creating " + type.FullName + " failed: " + e.InnerException.Message);
                }
                FrameworkTemplate template = obj as FrameworkTemplate;
                Style style = obj as Style;
                if (template != null || style != null)
                {
                    if (template != null)
                    {
                        template.Xaml = el.ToString();
                        template.Component = component;
                    }
                    else style.Xaml = el.ToString();
                    Name(obj, el);
                    return obj;
                }
                if (obj is Storyboard)
                {
                    Name(obj, el);
                    foreach (XAttribute a in el.Attributes()) if (!IsIgnored(a) && a.Name.Namespace != XamlNs) SetAttribute(obj, a, el);
                    return obj;
                }
                Fill(obj, el);
                return obj;
            }

            void Name(object obj, XElement el)
            {
                XAttribute a = el.Attribute(XName.Get("Name", XamlNs)) ?? el.Attribute("Name");
                if (a == null) return;
                if (Names.ContainsKey(a.Value)) throw Fail(a, "the name " + a.Value + " is used twice");
                Names[a.Value] = obj;
                FrameworkElement fe = obj as FrameworkElement;
                if (fe != null) fe.Name = a.Value;
                else
                {
                    PropertyInfo pi = obj.GetType().GetProperty("Name", BindingFlags.Public | BindingFlags.Instance);
                    if (pi != null && pi.CanWrite && pi.PropertyType == typeof(string)) pi.SetValue(obj, a.Value, null);
                }
            }

            static bool IsIgnored(XAttribute a)
            {
                if (a.IsNamespaceDeclaration) return true;
                string ns = a.Name.NamespaceName;
                return ns == "http://schemas.openxmlformats.org/markup-compatibility/2006" || ns == "http://schemas.microsoft.com/expression/blend/2008";
            }

            void Fill(object obj, XElement el)
            {
                building.Add(obj);
                try
                {
                    Name(obj, el);
                    foreach (XAttribute a in el.Attributes())
                    {
                        if (IsIgnored(a) || a.Name.Namespace == XamlNs || (a.Name.LocalName == "Name" && a.Name.Namespace == XNamespace.None)) continue;
                        SetAttribute(obj, a, el);
                    }
                    foreach (XNode node in el.Nodes())
                    {
                        XElement child = node as XElement;
                        if (child != null)
                        {
                            if (child.Name.LocalName.Contains('.')) PropertyElement(obj, child);
                            else AddContent(obj, Build(child), child);
                        }
                        else
                        {
                            XText text = node as XText;
                            if (text != null && text.Value.Trim().Length > 0) AddContent(obj, text.Value.Trim(), el);
                        }
                    }
                }
                finally
                {
                    building.RemoveAt(building.Count - 1);
                }
            }

            void SetAttribute(object obj, XAttribute a, XElement el)
            {
                string local = a.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    XNamespace ns = a.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : a.Name.Namespace;
                    SetAttached(obj, ResolveType(ns, local.Substring(0, dot)), local.Substring(0, dot), local.Substring(dot + 1), a.Value, a);
                    return;
                }
                Type type = obj.GetType();
                EventInfo ev = type.GetEvent(local, BindingFlags.Public | BindingFlags.Instance);
                if (ev != null)
                {
                    Wire(obj, ev, a.Value, a);
                    return;
                }
                if (a.Value.StartsWith("{Binding", StringComparison.Ordinal))
                {
                    DependencyProperty bound = obj is DependencyObject ? DependencyProperty.Find(type, local) : null;
                    if (bound != null) Data.BindingOperations.SetBinding((DependencyObject)obj, bound, ParseBinding(a.Value));
                    else if (FindProperty(type, local) == null) throw Fail(a, type.FullName + " has no property " + local);
                    return;
                }
                PropertyInfo pi = FindProperty(type, local);
                if (pi != null)
                {
                    object v;
                    if (!Value(a.Value, pi.PropertyType, a, out v)) return;
                    if (!pi.CanWrite) throw Fail(a, type.Name + "." + local + " cannot be set");
                    pi.SetValue(obj, v, null);
                    return;
                }
                DependencyProperty dp = DependencyProperty.Find(type, local);
                if (dp != null && obj is DependencyObject)
                {
                    object v;
                    if (Value(a.Value, dp.PropertyType, a, out v)) ((DependencyObject)obj).SetValue(dp, v);
                    return;
                }
                throw Fail(a, type.FullName + " has no property or event " + local);
            }

            static PropertyInfo FindProperty(Type type, string name)
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    PropertyInfo pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (pi != null && pi.GetIndexParameters().Length == 0) return pi;
                }
                return null;
            }

            void Wire(object obj, EventInfo ev, string handler, XObject at)
            {
                if (component == null) return;
                MethodInfo m = null;
                for (Type t = component.GetType(); t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == handler);
                }
                if (m == null) throw Fail(at, component.GetType().FullName + " has no method " + handler + " for event " + ev.Name);
                Delegate d = Delegate.CreateDelegate(ev.EventHandlerType, component, m, false);
                if (d == null) throw Fail(at, component.GetType().FullName + "." + handler + " does not fit event " + ev.DeclaringType.Name + "." + ev.Name + " (" + ev.EventHandlerType.Name + ")");
                ev.AddEventHandler(obj, d);
            }

            void SetAttached(object obj, Type owner, string ownerName, string prop, string text, XObject at)
            {
                MethodInfo set = owner == null ? null : owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static);
                if (set != null && set.GetParameters().Length == 2)
                {
                    object v;
                    if (Value(text, set.GetParameters()[1].ParameterType, at, out v)) set.Invoke(null, new object[] { obj, v });
                    return;
                }
                DependencyObject d = obj as DependencyObject;
                // When the owner has no two-argument static Set method, the raw text is parked
                // under "Owner.Prop" in Attached and no error is raised. Silverlight fails to
                // parse an attached property it cannot resolve.
                if (d != null) d.Attached[ownerName + "." + prop] = text;
            }

            void PropertyElement(object obj, XElement pe)
            {
                string local = pe.Name.LocalName;
                int dot = local.IndexOf('.');
                string ownerName = local.Substring(0, dot), prop = local.Substring(dot + 1);
                Type owner = ResolveType(pe.Name.Namespace, ownerName);
                List<XElement> children = pe.Elements().ToList();
                if (owner != null && !owner.IsAssignableFrom(obj.GetType()))
                {
                    MethodInfo get = owner.GetMethod("Get" + prop, BindingFlags.Public | BindingFlags.Static);
                    MethodInfo set = owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static);
                    if (set != null && children.Count == 1)
                    {
                        set.Invoke(null, new object[] { obj, Build(children[0]) });
                        return;
                    }
                    IList list = get == null ? null : get.Invoke(null, new object[] { obj }) as IList;
                    if (list != null)
                    {
                        foreach (XElement c in children) list.Add(Build(c));
                        return;
                    }
                    DependencyObject d = obj as DependencyObject;
                    // Likewise, an unresolved attached property element is stored in Attached,
                    // holding the built child when there is exactly one child and null otherwise,
                    // instead of failing as in Silverlight.
                    if (d != null) d.Attached[local] = children.Count == 1 ? Build(children[0]) : null;
                    return;
                }
                // Row and column definitions written as property elements are dropped here. In
                // Silverlight they fill the Grid's RowDefinitions and ColumnDefinitions, so
                // Grid.Row and Grid.Column values here refer to no defined rows or columns.
                if (prop == "RowDefinitions" || prop == "ColumnDefinitions") return;
                PropertyInfo pi = FindProperty(obj.GetType(), prop);
                if (pi == null) throw Fail(pe, obj.GetType().FullName + " has no property " + prop);
                object current = pi.GetValue(obj, null);
                ResourceDictionary rd = current as ResourceDictionary;
                if (rd != null)
                {
                    foreach (XElement c in children)
                    {
                        XAttribute key = c.Attribute(XName.Get("Key", XamlNs)) ?? c.Attribute(XName.Get("Name", XamlNs)) ?? c.Attribute("TargetType");
                        object v = Build(c);
                        rd[key != null ? key.Value : (object)v.GetType()] = v;
                    }
                    return;
                }
                IList l = current as IList;
                if (l != null && !(children.Count == 1 && pi.CanWrite && pi.PropertyType.IsAssignableFrom(ResolveType(children[0].Name.Namespace, children[0].Name.LocalName) ?? typeof(void))))
                {
                    foreach (XElement c in children) l.Add(Build(c));
                    return;
                }
                if (children.Count == 0)
                {
                    object v;
                    if (Value(pe.Value.Trim(), pi.PropertyType, pe, out v)) pi.SetValue(obj, v, null);
                    return;
                }
                if (children.Count != 1) throw Fail(pe, obj.GetType().Name + "." + prop + " takes one element");
                pi.SetValue(obj, Build(children[0]), null);
            }

            void AddContent(object obj, object child, XObject at)
            {
                Type t = obj.GetType();
                ContentPropertyAttribute cp = (ContentPropertyAttribute)Attribute.GetCustomAttribute(t, typeof(ContentPropertyAttribute), true);
                if (cp == null) throw Fail(at, t.FullName + " takes no child elements");
                PropertyInfo pi = FindProperty(t, cp.Name);
                object current = pi.GetValue(obj, null);
                IList l = current as IList;
                if (l != null && !(child is string && pi.CanWrite))
                {
                    l.Add(child);
                    return;
                }
                string s = child as string;
                if (s != null && pi.PropertyType != typeof(object))
                {
                    object v;
                    if (Value(s, pi.PropertyType, at, out v)) pi.SetValue(obj, v, null);
                    return;
                }
                pi.SetValue(obj, child, null);
            }

            /// <summary>Converts attribute text; false when the value is left alone (a binding, a missing resource).</summary>
            bool Value(string text, Type type, XObject at, out object value)
            {
                value = null;
                if (text.StartsWith("{}", StringComparison.Ordinal))
                {
                    value = Convert(text.Substring(2), type, at);
                    return true;
                }
                if (text.StartsWith("{", StringComparison.Ordinal))
                {
                    string inner = text.Trim('{', '}').Trim();
                    int sp = inner.IndexOf(' ');
                    string ext = sp < 0 ? inner : inner.Substring(0, sp);
                    string arg = sp < 0 ? "" : inner.Substring(sp + 1).Trim();
                    if (ext == "x:Null") return true;
                    if (ext == "StaticResource")
                    {
                        object r = FindResource(arg);
                        if (r == null) return false;
                        value = Data.BindingExpression.Coerce(r, type);
                        return type.IsInstanceOfType(value) || !type.IsValueType;
                    }
                    // Any other markup extension, such as {TemplateBinding ...}, leaves the
                    // property unset without an error. In Silverlight a TemplateBinding links the
                    // property to the templated parent.
                    return false;
                }
                value = Convert(text, type, at);
                return true;
            }

            /// <summary>{Binding Path, Mode=..., Converter={StaticResource k}, ConverterParameter=..., ElementName=..., StringFormat=..., FallbackValue=..., RelativeSource={RelativeSource Self}}</summary>
            Data.Binding ParseBinding(string text)
            {
                string inner = text.Substring("{Binding".Length, text.Length - "{Binding".Length - 1).Trim();
                Data.Binding b = new Data.Binding();
                List<string> parts = new List<string>();
                int depth = 0, start = 0;
                for (int i = 0; i < inner.Length; i++)
                {
                    if (inner[i] == '{') depth++;
                    else if (inner[i] == '}') depth--;
                    else if (inner[i] == ',' && depth == 0) { parts.Add(inner.Substring(start, i - start)); start = i + 1; }
                }
                parts.Add(inner.Substring(start));
                foreach (string raw in parts)
                {
                    string part = raw.Trim();
                    if (part.Length == 0) continue;
                    int eq = part.IndexOf('=');
                    if (eq < 0 || part.IndexOf('{') >= 0 && part.IndexOf('{') < eq)
                    {
                        b.Path = new PropertyPath(part);
                        continue;
                    }
                    string key = part.Substring(0, eq).Trim(), val = part.Substring(eq + 1).Trim();
                    string resource = val.StartsWith("{StaticResource ", StringComparison.Ordinal) ? val.Substring(16).TrimEnd('}').Trim() : null;
                    // Keys that are not listed below, such as UpdateSourceTrigger,
                    // ValidatesOnExceptions or NotifyOnValidationError, fall through the switch
                    // and are dropped. Silverlight's Binding honours them. Source is kept only
                    // when it is written as a {StaticResource} reference.
                    switch (key)
                    {
                        case "Path": b.Path = new PropertyPath(val); break;
                        case "Mode": b.Mode = (Data.BindingMode)Enum.Parse(typeof(Data.BindingMode), val); break;
                        case "Converter": b.Converter = (resource == null ? null : FindResource(resource)) as Data.IValueConverter; break;
                        case "ConverterParameter": b.ConverterParameter = resource == null ? val.Trim('\'') : FindResource(resource); break;
                        case "ElementName": b.ElementName = val; break;
                        case "StringFormat": b.StringFormat = val.Trim('\''); break;
                        case "FallbackValue": b.FallbackValue = val.Trim('\''); break;
                        case "TargetNullValue": b.TargetNullValue = val.Trim('\''); break;
                        case "Source": b.Source = resource == null ? null : FindResource(resource); break;
                        // Only Self is recognised here. {RelativeSource TemplatedParent} leaves
                        // RelativeSource unset, whereas Silverlight binds to the templated parent.
                        case "RelativeSource": if (val.Contains("Self")) b.RelativeSource = new Data.RelativeSource(Data.RelativeSourceMode.Self); break;
                    }
                }
                return b;
            }

            object FindResource(string key)
            {
                for (int i = building.Count - 1; i >= 0; i--)
                {
                    FrameworkElement fe = building[i] as FrameworkElement;
                    if (fe != null && fe.Resources.Contains(key)) return fe.Resources[key];
                    Application app = building[i] as Application;
                    if (app != null && app.Resources.Contains(key)) return app.Resources[key];
                }
                if (Application.Current != null && Application.Current.Resources.Contains(key)) return Application.Current.Resources[key];
                return null;
            }

            object Convert(string s, Type type, XObject at)
            {
                try
                {
                    return ConvertString(s, type);
                }
                catch (Exception e) when (!(e is XamlParseException))
                {
                    throw Fail(at, "cannot convert '" + s + "' to " + type.Name + ": " + e.Message);
                }
            }
        }

        internal static object ConvertString(string s, Type type)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            Type u = Nullable.GetUnderlyingType(type);
            if (u != null) type = u;
            if (type == typeof(string) || type == typeof(object)) return s;
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type == typeof(double) || type == typeof(float))
            {
                double d = s == "Auto" ? double.NaN : s == "Infinity" ? double.PositiveInfinity : double.Parse(s, inv);
                return type == typeof(float) ? (object)(float)d : d;
            }
            if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(s, type, inv);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, inv);
            // Both "Automatic" and "Forever" give new Duration(). Silverlight keeps
            // Duration.Forever distinct from Duration.Automatic.
            if (type == typeof(Duration)) return s == "Automatic" || s == "Forever" ? new Duration() : new Duration(TimeSpan.Parse(s, inv));
            double[] n = type == typeof(Thickness) || type == typeof(CornerRadius) || type == typeof(Point) || type == typeof(Size) || type == typeof(Rect)
                ? s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, inv)).ToArray() : null;
            if (type == typeof(Thickness)) return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            // Only the first number is used, so "1,2,3,4" gives a uniform radius of 1. Silverlight
            // reads four values as top-left, top-right, bottom-right and bottom-left.
            if (type == typeof(CornerRadius)) return new CornerRadius(n[0]);
            if (type == typeof(Point)) return new Point(n[0], n[1]);
            if (type == typeof(Size)) return new Size(n[0], n[1]);
            if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
            if (type == typeof(Color)) return Color.Parse(s);
            if (type.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(Color.Parse(s));
            if (type.IsAssignableFrom(typeof(BitmapImage))) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            // Prefixed names such as "local:MyControl" are not split at the colon, so they match
            // no type and give null. Silverlight resolves the prefix through the element's xmlns
            // declarations.
            if (type == typeof(Type)) return ResolveType(Presentation, s) ?? FindType(s);
            if (type == typeof(FontWeight)) return FontWeights.Parse(s);
            if (type == typeof(Input.InputScope)) return new Input.InputScope { Names = { new Input.InputScopeName((Input.InputScopeNameValue)Enum.Parse(typeof(Input.InputScopeNameValue), s, true)) } };
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(string) });
            if (ctor != null) return ctor.Invoke(new object[] { s });
            MethodInfo parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { s });
            throw new XamlParseException("no conversion from text to " + type.FullName);
        }
    }
}
