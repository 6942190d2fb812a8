// Stand-in of Silverlight's System.Windows.Navigation: page navigation through the UI queue with a back stack.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New = 0, Back = 1, Forward = 2, Refresh = 3, Reset = 4 }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; internal set; }
        public bool IsNavigationInitiator { get { return true; } }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigatingCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        /// <summary>
        /// This is always true in this stub. On the phone, a navigation that leaves the app cannot
        /// be cancelled and reports false.
        /// </summary>
        public bool IsCancelable { get { return true; } }
        public bool IsNavigationInitiator { get { return true; } }
    }

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception) { Uri = uri; Exception = exception; }
        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, PhoneApplicationPage page) { Source = source; Page = page; }
        public Uri Source { get; private set; }
        internal PhoneApplicationPage Page;
        internal IDictionary<string, object> State;
    }

    /// <summary>The frame's navigator: Navigate and GoBack take effect on the next pass of the UI queue, as on the phone.</summary>
    public sealed class NavigationService
    {
        readonly PhoneApplicationFrame frame;
        readonly List<JournalEntry> back = new List<JournalEntry>();

        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }

        public Uri CurrentSource { get; private set; }
        public Uri Source { get { return CurrentSource; } set { Navigate(value); } }
        public bool CanGoBack { get { return back.Count > 0; } }
        public bool CanGoForward { get { return false; } }

        /// <summary>Most recent first.</summary>
        public IEnumerable<JournalEntry> BackStack { get { return Enumerable.Reverse(back).ToList(); } }

        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            if (source == null) throw new ArgumentNullException("source");
            frame.Dispatcher.BeginInvoke(() => Go(source, NavigationMode.New, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back: the back stack is empty.");
            frame.Dispatcher.BeginInvoke(() =>
            {
                if (back.Count == 0) return;
                JournalEntry entry = back[back.Count - 1];
                Go(entry.Source, NavigationMode.Back, entry);
            });
        }

        public void GoForward() { throw new InvalidOperationException("No forward navigation on the phone."); }

        public void StopLoading() { }

        public JournalEntry RemoveBackEntry()
        {
            if (back.Count == 0) return null;
            JournalEntry e = back[back.Count - 1];
            back.RemoveAt(back.Count - 1);
            return e;
        }

        void Go(Uri uri, NavigationMode mode, JournalEntry entry)
        {
            PhoneApplicationPage old = frame.Content as PhoneApplicationPage;
            NavigatingCancelEventArgs ing = new NavigatingCancelEventArgs(uri, mode);
            if (old != null) old.InvokeNavigatingFrom(ing);
            if (ing.Cancel) return;
            if (Navigating != null) Navigating(frame, ing);
            if (ing.Cancel) return;

            PhoneApplicationPage page;
            try
            {
                page = entry != null && entry.Page != null ? entry.Page : CreatePage(uri);
            }
            catch (Exception ex)
            {
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                NavigationFailedEventArgs failed = new NavigationFailedEventArgs(uri, inner);
                if (NavigationFailed != null) NavigationFailed(frame, failed);
                if (failed.Handled) return;
                throw new InvalidOperationException("Navigation to " + uri + " failed: " + inner.Message, inner);
            }
            if (entry != null && entry.State != null) page.RestoreState(entry.State);

            if (mode == NavigationMode.Back) back.Remove(entry);
            else if (old != null) back.Add(new JournalEntry(CurrentSource, old));

            NavigationEventArgs e = new NavigationEventArgs(page, uri) { NavigationMode = mode };
            if (old != null)
            {
                old.InvokeNavigatedFrom(e);
                old.RaiseUnloadedTree();
            }
            CurrentSource = uri;
            page.Attach(this, ParseQuery(uri));
            frame.Content = page;
            if (Navigated != null) Navigated(frame, e);
            page.InvokeNavigatedTo(e);
            frame.Dispatcher.BeginInvoke(() => { if (!page.IsLoaded && frame.Content == page) page.RaiseLoadedTree(); });
        }

        /// <summary>Leaves the current page as for another app: OnNavigatedFrom to app://external/, pages dropped, their State kept in the journal.</summary>
        internal void Tombstone()
        {
            PhoneApplicationPage old = frame.Content as PhoneApplicationPage;
            if (old == null) return;
            NavigationEventArgs e = new NavigationEventArgs(null, new Uri("app://external/")) { NavigationMode = NavigationMode.New };
            old.InvokeNavigatedFrom(e);
            old.RaiseUnloadedTree();
            foreach (JournalEntry j in back)
            {
                if (j.Page != null) j.State = new Dictionary<string, object>(j.Page.State);
                j.Page = null;
            }
            back.Add(new JournalEntry(CurrentSource, null) { State = new Dictionary<string, object>(old.State) });
            frame.Content = null;
            CurrentSource = null;
        }

        /// <summary>Comes back after Tombstone: the last page is made anew and navigated to with NavigationMode.Back.</summary>
        internal void Reactivate()
        {
            if (back.Count == 0) return;
            JournalEntry entry = back[back.Count - 1];
            frame.Dispatcher.BeginInvoke(() => Go(entry.Source, NavigationMode.Back, entry));
        }

        static PhoneApplicationPage CreatePage(Uri uri)
        {
            string path = uri.OriginalString;
            int q = path.IndexOf('?');
            if (q >= 0) path = path.Substring(0, q);
            Assembly asm = Application.Current != null ? Application.Current.GetType().Assembly : null;
            Type type = XamlReader.FindClass(asm, path.TrimStart('/'));
            if (!typeof(PhoneApplicationPage).IsAssignableFrom(type)) throw new InvalidOperationException(type.FullName + " is not a PhoneApplicationPage.");
            return (PhoneApplicationPage)Activator.CreateInstance(type, true);
        }

        static IDictionary<string, string> ParseQuery(Uri uri)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            string s = uri.OriginalString;
            int q = s.IndexOf('?');
            if (q < 0) return d;
            foreach (string part in s.Substring(q + 1).Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string k = eq < 0 ? part : part.Substring(0, eq);
                string v = eq < 0 ? "" : part.Substring(eq + 1);
                d[Uri.UnescapeDataString(k)] = Uri.UnescapeDataString(v);
            }
            return d;
        }
    }
}
