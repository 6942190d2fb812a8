// Stand-in of Silverlight's System.Windows.Media (brushes, colors, transforms, images, storyboards, visual tree, shapes): values held, nothing drawn.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public enum Stretch { None = 0, Fill = 1, Uniform = 2, UniformToFill = 3 }
    public enum MediaElementState { Closed = 0, Opening = 1, Buffering = 2, Playing = 3, Paused = 4, Stopped = 5, Individualizing = 6, AcquiringLicense = 7 }
    public enum AlignmentX { Left, Center, Right }
    public enum AlignmentY { Top, Center, Bottom }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }

        /// <summary>"#AARRGGBB", "#RRGGBB" or a color name from Colors.</summary>
        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#", StringComparison.Ordinal))
            {
                uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (s.Length == 7) v |= 0xFF000000;
                return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            PropertyInfo p = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null) throw new FormatException("unknown color " + s);
            return (Color)p.GetValue(null, null);
        }

        public override string ToString() { return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }
    }

    public static class Colors
    {
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
    }

    public class Brush : DependencyObject
    {
        /// <summary>
        /// Opacity starts at 0 in this stub, while Silverlight brushes default to 1.
        /// </summary>
        public double Opacity { get; set; }
        public Transform Transform { get; set; }
        public Transform RelativeTransform { get; set; }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() { return Color.ToString(); }
    }

    public class TileBrush : Brush
    {
        public Stretch Stretch { get; set; }
        public AlignmentX AlignmentX { get; set; }
        public AlignmentY AlignmentY { get; set; }
    }

    public sealed class ImageBrush : TileBrush
    {
        public ImageSource ImageSource { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public struct FontWeight
    {
        internal int Weight;
    }

    public static class FontWeights
    {
        /// <summary>
        /// Only four weights exist here, so Parse rejects names such as Thin, Medium or Black that
        /// Silverlight's FontWeights provides.
        /// </summary>
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
        public static FontWeight SemiBold { get { return new FontWeight { Weight = 600 }; } }
        public static FontWeight Light { get { return new FontWeight { Weight = 300 }; } }

        internal static FontWeight Parse(string s)
        {
            PropertyInfo p = typeof(FontWeights).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null) throw new FormatException("unknown font weight " + s);
            return (FontWeight)p.GetValue(null, null);
        }
    }

    public class GeneralTransform : DependencyObject
    {
        /// <summary>
        /// The point comes back unchanged in this stub, whatever the transform; Silverlight applies
        /// the transform.
        /// </summary>
        public Point Transform(Point point) { return point; }
    }

    public class Transform : GeneralTransform { }
    public sealed class MatrixTransform : Transform { }
    public sealed class TranslateTransform : Transform { public double X { get; set; } public double Y { get; set; } }
    public sealed class ScaleTransform : Transform { public double ScaleX { get; set; } public double ScaleY { get; set; } public double CenterX { get; set; } public double CenterY { get; set; } }
    public sealed class RotateTransform : Transform { public double Angle { get; set; } public double CenterX { get; set; } public double CenterY { get; set; } }

    public sealed class CompositeTransform : Transform
    {
        public CompositeTransform() { ScaleX = 1; ScaleY = 1; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
        public double Rotation { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class Projection : DependencyObject { }
    public sealed class PlaneProjection : Projection { public double RotationX { get; set; } public double RotationY { get; set; } public double RotationZ { get; set; } }
    public class Geometry : DependencyObject { }
    public sealed class RectangleGeometry : Geometry { public Rect Rect { get; set; } }
    public class CacheMode : DependencyObject { }
    public sealed class BitmapCache : CacheMode { }

    public class ImageSource : DependencyObject { }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            UIElement u = reference as UIElement;
            return u == null ? 0 : u.VisualChildren.Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            UIElement u = reference as UIElement;
            if (u == null) throw new ArgumentOutOfRangeException("childIndex");
            return u.VisualChildren[childIndex];
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            FrameworkElement fe = reference as FrameworkElement;
            return fe == null ? null : fe.Parent;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8, BackgroundCreation = 16 }

    public abstract class BitmapSource : ImageSource
    {
        internal int[] Argb;
        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        /// <summary>Decodes the picture (PNG only in this stand-in; other formats throw).</summary>
        public void SetSource(Stream streamSource)
        {
            int w, h;
            Argb = PngCodec.Decode(streamSource, out w, out h);
            PixelWidth = w;
            PixelHeight = h;
        }
    }

    /// <summary>Holds its address; pictures are not fetched (nothing is drawn). SetSource decodes.</summary>
    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }
        /// <summary>
        /// ImageOpened, ImageFailed and DownloadProgress are never raised in this stub, even after
        /// SetSource, whereas Silverlight raises ImageOpened once a picture loads.
        /// </summary>
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public override string ToString() { return UriSource == null ? "" : UriSource.OriginalString; }
    }

    public class DownloadProgressEventArgs : EventArgs
    {
        public int Progress { get; set; }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Argb = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source)
        {
            if (source == null || source.Argb == null) throw new ArgumentException("The source has no pixels.");
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            Argb = (int[])source.Argb.Clone();
        }

        /// <summary>
        /// The size comes from ActualWidth and ActualHeight, with at least one pixel per side, and
        /// every pixel stays zero, because nothing is drawn; Silverlight renders the element into
        /// the bitmap.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform) : this(Math.Max(1, (int)((element as FrameworkElement)?.ActualWidth ?? 1)), Math.Max(1, (int)((element as FrameworkElement)?.ActualHeight ?? 1))) { }

        /// <summary>Pixels as ARGB ints, row by row.</summary>
        public int[] Pixels { get { return Argb; } }
        public void Invalidate() { }
        /// <summary>
        /// Render and Invalidate do nothing here, so Pixels never shows the element.
        /// </summary>
        public void Render(UIElement element, Transform transform) { }
    }
}

namespace System.Windows.Media.Animation
{
    public enum FillBehavior { HoldEnd = 0, Stop = 1 }
    public enum EasingMode { EaseOut = 0, EaseIn = 1, EaseInOut = 2 }

    public struct RepeatBehavior
    {
        /// <summary>
        /// Forever is only the default value here and cannot be told apart from an unset
        /// RepeatBehavior; in Silverlight the default means a single run.
        /// </summary>
        public static RepeatBehavior Forever { get { return new RepeatBehavior(); } }
    }

    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public bool AutoReverse { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public FillBehavior FillBehavior { get; set; }
        public event EventHandler Completed;
        internal void RaiseCompleted() { if (Completed != null) Completed(this, EventArgs.Empty); }
    }

    public class EasingFunctionBase : DependencyObject { public EasingMode EasingMode { get; set; } }
    public sealed class ExponentialEase : EasingFunctionBase { public double Exponent { get; set; } }
    public sealed class CubicEase : EasingFunctionBase { }
    public sealed class QuadraticEase : EasingFunctionBase { }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
        public EasingFunctionBase EasingFunction { get; set; }
    }

    /// <summary>Animates nothing: Begin raises Completed on the next pass of the UI queue.</summary>
    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        int run;

        public Storyboard() { Children = new List<Timeline>(); }
        public List<Timeline> Children { get; private set; }

        public void Begin()
        {
            int mine = ++run;
            Dispatcher.BeginInvoke(() => { if (run == mine) { run++; RaiseCompleted(); } });
        }

        public void Stop() { run++; }
        /// <summary>
        /// Pause, Resume and SkipToFill do nothing here, so a paused storyboard still raises the
        /// Completed that Begin queued, unless Stop ran first.
        /// </summary>
        public void Pause() { }
        public void Resume() { }
        public void SkipToFill() { }
        /// <summary>
        /// Always Stopped in this stub, even between Begin and Completed; Silverlight reports
        /// Active while a storyboard runs.
        /// </summary>
        public ClockState GetCurrentState() { return ClockState.Stopped; }

        public static void SetTargetName(Timeline element, string name) { element.Attached["Storyboard.TargetName"] = name; }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.Attached["Storyboard.TargetProperty"] = path; }
        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.Attached["Storyboard.Target"] = target; }
    }

    public enum ClockState { Active = 0, Filling = 1, Stopped = 2 }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        /// <summary>
        /// StrokeThickness starts at 0 in this stub; Silverlight shapes default to 1.
        /// </summary>
        public double StrokeThickness { get; set; }
        public Stretch Stretch { get; set; }
    }

    public sealed class Rectangle : Shape
    {
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public sealed class Ellipse : Shape { }
}
