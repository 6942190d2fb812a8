// Stand-in of Microsoft.Phone.Shell: lifetime events the host raises, tiles kept in memory, application bar and system tray holding values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled = 0, Disabled = 1 }
    public enum StartupMode { Launch = 0, Activate = 1 }
    public enum ApplicationBarMode { Default = 0, Minimized = 1 }

    public interface IApplicationService { }

    public sealed class LaunchingEventArgs : EventArgs { }
    public sealed class ClosingEventArgs : EventArgs { }
    public sealed class DeactivatedEventArgs : EventArgs { }

    public sealed class ActivatedEventArgs : EventArgs
    {
        internal ActivatedEventArgs(bool preserved) { IsApplicationInstancePreserved = preserved; }
        public bool IsApplicationInstancePreserved { get; private set; }
    }

    /// <summary>Created by App.xaml's ApplicationLifetimeObjects; raises the lifetime events when the host calls Raise*. State outlives the app object (as the phone keeps it while tombstoned).</summary>
    public class PhoneApplicationService : IApplicationService
    {
        static readonly Dictionary<string, object> state = new Dictionary<string, object>();

        public PhoneApplicationService()
        {
            Current = this;
            UserIdleDetectionMode = IdleDetectionMode.Enabled;
            ApplicationIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IDictionary<string, object> State { get { return state; } }
        public StartupMode StartupMode { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>For the host: a fresh start from the Start screen.</summary>
        public void RaiseLaunching()
        {
            StartupMode = StartupMode.Launch;
            if (Launching != null) Launching(this, new LaunchingEventArgs());
        }

        /// <summary>For the host: the app comes back to the foreground; false when it was tombstoned.</summary>
        public void RaiseActivated(bool isApplicationInstancePreserved)
        {
            StartupMode = StartupMode.Activate;
            if (Activated != null) Activated(this, new ActivatedEventArgs(isApplicationInstancePreserved));
        }

        /// <summary>For the host: the app goes to the background. The settings file is written, as the phone does.</summary>
        public void RaiseDeactivated()
        {
            if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs());
            System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>For the host: the app closes (Back on the first page). The settings file is written.</summary>
        public void RaiseClosing()
        {
            if (Closing != null) Closing(this, new ClosingEventArgs());
            System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Save();
        }

        internal static void ResetState() { state.Clear(); }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    /// <summary>Tiles on the Start screen, kept in memory: the app's own tile (NavigationUri "/") first, then those created.</summary>
    public sealed class ShellTile
    {
        static readonly List<ShellTile> tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative), new StandardTileData()) };

        ShellTile(Uri navigationUri, ShellTileData data)
        {
            NavigationUri = navigationUri;
            Data = data;
        }

        public static IEnumerable<ShellTile> ActiveTiles { get { lock (tiles) return tiles.ToList(); } }
        public Uri NavigationUri { get; private set; }

        /// <summary>What the tile shows now (for the host and the tests).</summary>
        public ShellTileData Data { get; private set; }

        /// <summary>Pins a tile (the phone then leaves the app; here it is printed).</summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            lock (tiles)
            {
                if (tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString)) throw new InvalidOperationException("Tiles can only be created once per navigation URI.");
                tiles.Add(new ShellTile(navigationUri, initialData));
            }
            PhoneRuntime.Log("Tile", "created " + navigationUri.OriginalString + " \"" + initialData.Title + "\"");
        }

        public void Update(ShellTileData data)
        {
            StandardTileData now = Data as StandardTileData, d = data as StandardTileData;
            if (now != null && d != null)
            {
                if (d.Title != null) now.Title = d.Title;
                if (d.BackgroundImage != null) now.BackgroundImage = d.BackgroundImage;
                if (d.Count.HasValue) now.Count = d.Count;
                if (d.BackTitle != null) now.BackTitle = d.BackTitle;
                if (d.BackContent != null) now.BackContent = d.BackContent;
                if (d.BackBackgroundImage != null) now.BackBackgroundImage = d.BackBackgroundImage;
            }
            else Data = data;
            PhoneRuntime.Log("Tile", "updated " + NavigationUri.OriginalString);
        }

        public void Delete()
        {
            if (NavigationUri.OriginalString == "/") throw new InvalidOperationException("The application tile cannot be deleted.");
            lock (tiles) tiles.Remove(this);
            PhoneRuntime.Log("Tile", "deleted " + NavigationUri.OriginalString);
        }

        internal static void ResetTiles()
        {
            lock (tiles) tiles.RemoveRange(1, tiles.Count - 1);
            tiles[0].Data = new StandardTileData();
        }
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }
        string Text { get; set; }
        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
        double Opacity { get; set; }
        ApplicationBarMode Mode { get; set; }
        Color BackgroundColor { get; set; }
        Color ForegroundColor { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
        event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    public class ApplicationBarStateChangedEventArgs : EventArgs
    {
        public bool IsMenuVisible { get; internal set; }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
            Opacity = 1;
            Buttons = new List<object>();
            MenuItems = new List<object>();
        }

        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public double Opacity { get; set; }
        public ApplicationBarMode Mode { get; set; }
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
        public double DefaultSize { get { return 72; } }
        /// <summary>
        /// Never raised in this stub; on the phone it fires when the menu opens or closes, with
        /// IsMenuVisible set.
        /// </summary>
        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { IsEnabled = true; }
        public ApplicationBarMenuItem(string text) : this() { Text = text; }
        public bool IsEnabled { get; set; }
        public string Text { get; set; }
        public event EventHandler Click;

        /// <summary>For the host: a tap (nothing happens while disabled).</summary>
        public void RaiseClick()
        {
            if (IsEnabled && Click != null) Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }

    public class ProgressIndicator : DependencyObject
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(ProgressIndicator), null);
        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressIndicator), null);
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ProgressIndicator), null);
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(ProgressIndicator), null);

        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        public bool IsIndeterminate { get { return (bool)GetValue(IsIndeterminateProperty); } set { SetValue(IsIndeterminateProperty, value); } }
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
    }

    public class SystemTray : DependencyObject
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));
        public static readonly DependencyProperty ProgressIndicatorProperty = DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);

        /// <summary>The indicator of the current page (here: the one last set).</summary>
        public static ProgressIndicator ProgressIndicator { get; set; }
        /// <summary>
        /// These statics are held apart from the attached properties. Setting IsVisible here
        /// changes no page's attached IsVisible, and it starts false while the attached one
        /// defaults to true. On the phone they act on the current page's tray.
        /// </summary>
        public static bool IsVisible { get; set; }
        public static double Opacity { get; set; }
        public static Color ForegroundColor { get; set; }
        public static Color BackgroundColor { get; set; }

        public static bool GetIsVisible(DependencyObject element) { return (bool)element.GetValue(IsVisibleProperty); }
        public static void SetIsVisible(DependencyObject element, bool isVisible) { element.SetValue(IsVisibleProperty, isVisible); }
        public static ProgressIndicator GetProgressIndicator(DependencyObject element) { return (ProgressIndicator)element.GetValue(ProgressIndicatorProperty); }
        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator) { element.SetValue(ProgressIndicatorProperty, progressIndicator); ProgressIndicator = progressIndicator; }
    }
}
