// Stand-in of Microsoft.Phone.Controls (frame, page, panorama, pivot, web browser): values held, navigation through the UI queue.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }
    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; private set; }
    }

    public class ObscuredEventArgs : EventArgs
    {
        /// <summary>
        /// Always false in this stub; on the phone it tells whether the lock screen is what
        /// obscured the app.
        /// </summary>
        public bool IsLocked { get { return false; } }
    }

    /// <summary>The app's root: navigates on the next pass of the UI queue, keeps the back stack.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly NavigationService navigation;

        public PhoneApplicationFrame() { navigation = new NavigationService(this); }

        public event NavigatedEventHandler Navigated { add { navigation.Navigated += value; } remove { navigation.Navigated -= value; } }
        public event NavigatingCancelEventHandler Navigating { add { navigation.Navigating += value; } remove { navigation.Navigating -= value; } }
        public event NavigationFailedEventHandler NavigationFailed { add { navigation.NavigationFailed += value; } remove { navigation.NavigationFailed -= value; } }
        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event EventHandler<ObscuredEventArgs> Obscured;
        public event EventHandler Unobscured;

        public NavigationService NavigationService { get { return navigation; } }
        public Uri CurrentSource { get { return navigation.CurrentSource; } }
        public Uri Source { get { return navigation.Source; } set { navigation.Source = value; } }
        public bool CanGoBack { get { return navigation.CanGoBack; } }
        public bool CanGoForward { get { return false; } }
        public IEnumerable<JournalEntry> BackStack { get { return navigation.BackStack; } }
        public PageOrientation Orientation { get; set; }

        public bool Navigate(Uri source) { return navigation.Navigate(source); }
        public void GoBack() { navigation.GoBack(); }
        public void GoForward() { navigation.GoForward(); }
        public JournalEntry RemoveBackEntry() { return navigation.RemoveBackEntry(); }

        /// <summary>For the host: the hardware Back key. Raises BackKeyPress and the page's OnBackKeyPress; unless cancelled,
        /// goes back (on the next pass of the queue). False when nothing is left to go back to (the app would close).</summary>
        public bool PressBack()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (BackKeyPress != null) BackKeyPress(this, e);
            PhoneApplicationPage page = Content as PhoneApplicationPage;
            if (!e.Cancel && page != null) page.InvokeBackKeyPress(e);
            if (e.Cancel) return true;
            if (!CanGoBack) return false;
            GoBack();
            return true;
        }

        /// <summary>For the host: the app leaves for another (the page gets OnNavigatedFrom to app://external/, page objects are dropped, their State is kept).</summary>
        public void Tombstone() { navigation.Tombstone(); }

        /// <summary>For the host: the app comes back after Tombstone; the last page is created anew and navigated to with NavigationMode.Back on the next pass of the queue.</summary>
        public void Reactivate() { navigation.Reactivate(); }
    }

    public class PhoneApplicationPage : Page
    {
        public static readonly DependencyProperty ApplicationBarProperty = DependencyProperty.Register("ApplicationBar", typeof(IApplicationBar), typeof(PhoneApplicationPage), null);
        Dictionary<string, object> state = new Dictionary<string, object>();

        public NavigationService NavigationService { get; private set; }
        public NavigationContext NavigationContext { get; private set; }
        public IDictionary<string, object> State { get { return state; } }
        public IApplicationBar ApplicationBar { get { return (IApplicationBar)GetValue(ApplicationBarProperty); } set { SetValue(ApplicationBarProperty, value); } }
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }

        public event EventHandler<CancelEventArgs> BackKeyPress;
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { if (BackKeyPress != null) BackKeyPress(this, e); }
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) { if (OrientationChanged != null) OrientationChanged(this, e); }

        internal void Attach(NavigationService service, IDictionary<string, string> query)
        {
            NavigationService = service;
            NavigationContext = new NavigationContext(query);
        }

        internal void RestoreState(IDictionary<string, object> saved) { state = new Dictionary<string, object>(saved); }
        internal void InvokeNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void InvokeNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void InvokeNavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
        internal void InvokeBackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    /// <summary>Selects its first item when items arrive (without raising SelectionChanged); a pick raises it.</summary>
    public class Panorama : Selector
    {
        public object Title { get; set; }
        public DataTemplate TitleTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public new System.Windows.Media.Brush Background { get; set; }

        object defaultItem;

        /// <summary>Setting it shows that item (it becomes the selection, SelectionChanged raised).</summary>
        public object DefaultItem
        {
            get { return defaultItem ?? (Items.Count > 0 ? Items[0] : null); }
            set { defaultItem = value; int i = Items.IndexOf(value); if (i >= 0 && i != SelectedIndex) SelectedIndex = i; }
        }

        internal override void ItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.ItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0) SelectFirstQuietly();
        }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public System.Windows.Controls.Orientation Orientation { get; set; }
    }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs(PivotItem item) { Item = item; }
        public PivotItem Item { get; private set; }
    }

    /// <summary>Selects its first item when items arrive (without raising SelectionChanged); a pick raises it. When it first loads it raises
    /// SelectionChanged for the item shown, unless a selection was already raised, as the phone's pivot does.</summary>
    public class Pivot : Selector
    {
        bool raised;

        public Pivot() { Loaded += (s, e) => { if (!raised && SelectedItem != null) OnSelectionChanged(new SelectionChangedEventArgs(new List<object>(), new List<object> { SelectedItem }) { OriginalSource = this }); }; }

        public object Title { get; set; }
        public DataTemplate TitleTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;
        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadingPivotItem;
        public event EventHandler<PivotItemEventArgs> UnloadedPivotItem;

        internal override void ItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.ItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0) SelectFirstQuietly();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            raised = true;
            foreach (object o in e.RemovedItems) if (o is PivotItem) { if (UnloadingPivotItem != null) UnloadingPivotItem(this, new PivotItemEventArgs((PivotItem)o)); if (UnloadedPivotItem != null) UnloadedPivotItem(this, new PivotItemEventArgs((PivotItem)o)); }
            foreach (object o in e.AddedItems) if (o is PivotItem && LoadingPivotItem != null) LoadingPivotItem(this, new PivotItemEventArgs((PivotItem)o));
            base.OnSelectionChanged(e);
            foreach (object o in e.AddedItems) if (o is PivotItem && LoadedPivotItem != null) LoadedPivotItem(this, new PivotItemEventArgs((PivotItem)o));
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }

    public class ScriptNotifyEventArgs : EventArgs
    {
        public string Value { get; internal set; }
    }

    /// <summary>Fetches nothing: Navigate raises Navigating, then Navigated and LoadCompleted on the next pass of the UI queue.</summary>
    public class WebBrowser : Control
    {
        public Uri Source { get { return source; } set { Navigate(value); } }
        Uri source;
        /// <summary>
        /// These flags are only held here. Nothing is loaded, so they change nothing, while the
        /// phone's control uses them to allow script and location access.
        /// </summary>
        public bool IsScriptEnabled { get; set; }
        public bool IsGeolocationEnabled { get; set; }
        public event EventHandler<NavigatingEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;
        public event NavigationFailedEventHandler NavigationFailed;
        /// <summary>
        /// Never raised in this stub, since no page runs script; on the phone it fires when a
        /// page's script calls window.external.notify.
        /// </summary>
        public event EventHandler<ScriptNotifyEventArgs> ScriptNotify;

        public void Navigate(Uri uri)
        {
            NavigatingEventArgs e = new NavigatingEventArgs(uri);
            if (Navigating != null) Navigating(this, e);
            if (e.Cancel) return;
            source = uri;
            PhoneRuntime.Log("WebBrowser", uri == null ? "" : uri.OriginalString);
            Dispatcher.BeginInvoke(() =>
            {
                NavigationEventArgs done = new NavigationEventArgs(null, uri);
                if (Navigated != null) Navigated(this, done);
                if (LoadCompleted != null) LoadCompleted(this, done);
            });
        }

        /// <summary>
        /// The given HTML is ignored and the control goes to about:blank, while the phone's control
        /// renders the string passed in.
        /// </summary>
        public void NavigateToString(string html) { Navigate(new Uri("about:blank")); }
        /// <summary>
        /// Runs nothing and always gives null, unlike the phone's control, which calls the named
        /// script function in the page and returns its result.
        /// </summary>
        public object InvokeScript(string scriptName, params string[] args) { return null; }
        /// <summary>
        /// Always an empty string in this stub; the phone's control returns the HTML of the page it
        /// shows.
        /// </summary>
        public string SaveToString() { return ""; }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
}
