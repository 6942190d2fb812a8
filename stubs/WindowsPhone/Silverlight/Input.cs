// Stand-in of Silverlight's System.Windows.Input event arguments and keys.
namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 30, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Unknown = 255
    }

    public enum InputScopeNameValue { Default = 0, Url = 1, Number = 29, Text = 49, Chat = 50, Search = 51, TelephoneNumber = 32, EmailNameOrAddress = 45 }

    public class InputScopeName
    {
        public InputScopeName() { }
        public InputScopeName(InputScopeNameValue nameValue) { NameValue = nameValue; }
        public InputScopeNameValue NameValue { get; set; }
    }

    public class InputScope
    {
        public InputScope() { Names = new System.Collections.Generic.List<InputScopeName>(); }
        public System.Collections.Generic.List<InputScopeName> Names { get; private set; }
    }

    public sealed class Cursor { }

    public class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Always (0,0) in this stub, while Silverlight gives the pointer position relative to the
        /// element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return new Point(); }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
        /// <summary>
        /// Fixed at 1 here, unlike Silverlight, which counts rapid clicks.
        /// </summary>
        public int ClickCount { get { return 1; } }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs() { }
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
        /// <summary>
        /// Here the platform code is just the Key value, while Silverlight reports the operating
        /// system's own key code.
        /// </summary>
        public int PlatformKeyCode { get { return (int)Key; } }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class TextCompositionEventArgs : RoutedEventArgs
    {
        public string Text { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void TextCompositionEventHandler(object sender, TextCompositionEventArgs e);

    public sealed class ManipulationDelta
    {
        public Point Translation { get; set; }
        public Point Scale { get; set; }
    }

    public sealed class ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public Point ManipulationOrigin { get; set; }
        public UIElement ManipulationContainer { get; set; }
        /// <summary>
        /// Does nothing here; in Silverlight Complete ends the manipulation.
        /// </summary>
        public void Complete() { }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDeltaEventArgs() { DeltaManipulation = new ManipulationDelta(); CumulativeManipulation = new ManipulationDelta(); }
        public bool Handled { get; set; }
        public ManipulationDelta DeltaManipulation { get; private set; }
        public ManipulationDelta CumulativeManipulation { get; private set; }
        public UIElement ManipulationContainer { get; set; }
        public void Complete() { }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public ManipulationCompletedEventArgs() { TotalManipulation = new ManipulationDelta(); FinalVelocities = new ManipulationVelocities(); }
        public bool Handled { get; set; }
        public ManipulationDelta TotalManipulation { get; private set; }
        public ManipulationVelocities FinalVelocities { get; private set; }
        public bool IsInertial { get; set; }
        public UIElement ManipulationContainer { get; set; }
    }

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
        public Point GetPosition(UIElement relativeTo) { return new Point(); }
    }
}
