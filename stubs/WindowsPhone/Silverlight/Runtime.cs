// Stand-in of Silverlight's UI thread (Dispatcher, DispatcherTimer) plus the pump the host and the tests drive it with.
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
        internal DispatcherOperation(Delegate d, object[] args) { Method = d; Args = args; }
        internal Delegate Method;
        internal object[] Args;
    }

    /// <summary>The one UI thread's queue, shared by Deployment.Current.Dispatcher and every element: BeginInvoke posts, the host pumps.</summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher Ui = new Dispatcher();

        readonly Queue<DispatcherOperation> queue = new Queue<DispatcherOperation>();
        readonly object gate = new object();
        internal int? ThreadId;
        internal DateTime LastQueued = DateTime.UtcNow;

        Dispatcher() { }

        public bool CheckAccess() { return ThreadId == null || ThreadId == Environment.CurrentManagedThreadId; }

        public DispatcherOperation BeginInvoke(Action a) { return Enqueue(new DispatcherOperation(a, null)); }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args) { return Enqueue(new DispatcherOperation(d, args)); }

        DispatcherOperation Enqueue(DispatcherOperation op)
        {
            lock (gate)
            {
                queue.Enqueue(op);
                LastQueued = DateTime.UtcNow;
                Monitor.PulseAll(gate);
            }
            return op;
        }

        internal int Count { get { lock (gate) return queue.Count; } }

        internal DispatcherOperation TryDequeue()
        {
            lock (gate) return queue.Count == 0 ? null : queue.Dequeue();
        }

        internal void Wake() { lock (gate) Monitor.PulseAll(gate); }

        /// <summary>Waits up to the timeout for work to be queued; true if some is.</summary>
        internal bool WaitForWork(TimeSpan timeout)
        {
            if (timeout < TimeSpan.Zero) timeout = TimeSpan.Zero;
            lock (gate) { return queue.Count > 0 || Monitor.Wait(gate, timeout) && queue.Count > 0; }
        }

        internal void Clear() { lock (gate) queue.Clear(); }
    }

    /// <summary>Ticks through the UI queue while started.</summary>
    public class DispatcherTimer
    {
        internal DateTime Due;

        public DispatcherTimer() { Interval = TimeSpan.Zero; }
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            PhoneRuntime.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            PhoneRuntime.RemoveTimer(this);
        }

        internal void RaiseTick()
        {
            if (!IsEnabled) return;
            Due = DateTime.UtcNow + (Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1));
            if (Tick != null) Tick(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows
{
    /// <summary>Posts to the UI queue; counts asynchronous operations (WebClient, BackgroundWorker) started against it until they complete.</summary>
    public class UiSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            Dispatcher.Ui.BeginInvoke(new Action(() => d(state)));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Dispatcher.Ui.CheckAccess())
            {
                d(state);
                return;
            }
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Exception error = null;
                Dispatcher.Ui.BeginInvoke(new Action(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }));
                done.Wait();
                if (error != null) throw error;
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }
        public override void OperationStarted() { PhoneRuntime.WorkStarted(); }
        public override void OperationCompleted() { PhoneRuntime.WorkCompleted(); }
    }

    /// <summary>
    /// The phone's UI thread for the host and the tests: Install on the thread that acts as UI thread,
    /// then PumpUntilIdle after each user action.
    /// </summary>
    public static class PhoneRuntime
    {
        static readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        static int inFlight;
        static TextWriter output;

        /// <summary>Set when the app asked to quit (Game.Exit).</summary>
        public static bool ExitRequested { get; set; }

        /// <summary>Every line printed by MessageBox, toasts, tasks and the like ("[Kind] text"), in order.</summary>
        public static readonly List<string> Messages = new List<string>();

        /// <summary>Where those lines are written; Console.Out unless set.</summary>
        public static TextWriter Output { get { return output ?? Console.Out; } set { output = value; } }

        /// <summary>Makes the calling thread the UI thread and gives it the synchronization context posting to the UI queue.</summary>
        public static void Install()
        {
            Dispatcher.Ui.ThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext());
        }

        /// <summary>Asynchronous operations started and not yet completed (WebClient and BackgroundWorker count themselves; other stand-ins call WorkStarted/WorkCompleted).</summary>
        public static int InFlight { get { return Volatile.Read(ref inFlight); } }

        public static void WorkStarted() { Interlocked.Increment(ref inFlight); }

        public static void WorkCompleted()
        {
            Interlocked.Decrement(ref inFlight);
            Dispatcher.Ui.LastQueued = DateTime.UtcNow;
            Dispatcher.Ui.Wake();
        }

        /// <summary>
        /// Runs queued work, due timer ticks included, on the calling (UI) thread. Returns true once nothing is queued,
        /// nothing is in flight and nothing was queued for `quiet`; false when `max` passed first. An exception from the
        /// work goes to Application.UnhandledException and is thrown on if no handler marks it handled.
        /// </summary>
        public static bool PumpUntilIdle(TimeSpan quiet, TimeSpan max)
        {
            DateTime end = DateTime.UtcNow + max;
            DateTime lastWork = DateTime.UtcNow;
            while (true)
            {
                bool queuedRan;
                RunAll(out queuedRan);
                if (queuedRan) lastWork = DateTime.UtcNow;
                DateTime now = DateTime.UtcNow;
                if (Dispatcher.Ui.LastQueued > lastWork) lastWork = Dispatcher.Ui.LastQueued;
                if (Dispatcher.Ui.Count == 0 && InFlight <= 0 && now - lastWork >= quiet) return true;
                if (now >= end) return false;
                TimeSpan wait = end - now;
                TimeSpan toQuiet = quiet - (now - lastWork);
                if (toQuiet > TimeSpan.Zero && toQuiet < wait) wait = toQuiet;
                DateTime? nextTimer = NextTimerDue();
                if (nextTimer.HasValue && nextTimer.Value - now < wait) wait = nextTimer.Value - now;
                if (wait > TimeSpan.FromMilliseconds(50) && InFlight > 0) wait = TimeSpan.FromMilliseconds(50);
                Dispatcher.Ui.WaitForWork(wait);
            }
        }

        /// <summary>Runs what is queued now and what that queues, and the timers that are due; true if anything ran.</summary>
        public static bool RunPending()
        {
            bool queuedRan;
            return RunAll(out queuedRan);
        }

        /// <summary>Timer ticks alone do not count as work for the idle check (a repeating timer would never let it end).</summary>
        static bool RunAll(out bool queuedRan)
        {
            bool ran = false;
            queuedRan = false;
            while (true)
            {
                DispatcherOperation op = Dispatcher.Ui.TryDequeue();
                if (op == null)
                {
                    DispatcherTimer t = DueTimer();
                    if (t == null) return ran;
                    Run(() => t.RaiseTick());
                    ran = true;
                    continue;
                }
                queuedRan = true;
                Run(() =>
                {
                    Action a = op.Method as Action;
                    if (a != null && op.Args == null) a();
                    else op.Method.DynamicInvoke(op.Args ?? new object[0]);
                });
                ran = true;
            }
        }

        static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Exception inner = e is Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Application app = Application.Current;
                if (app == null || !app.RaiseUnhandledException(inner))
                {
                    Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(inner).Throw();
                }
            }
        }

        /// <summary>Moves every running timer's next tick `span` closer, so the next pump fires those now due.</summary>
        public static void ElapseTimers(TimeSpan span)
        {
            lock (timers) foreach (DispatcherTimer t in timers) t.Due -= span;
        }

        /// <summary>Empties the UI queue, stops all timers, forgets in-flight counts, tiles, push channels, page-less state and the printed lines.</summary>
        public static void Reset()
        {
            Dispatcher.Ui.Clear();
            lock (timers) timers.Clear();
            Interlocked.Exchange(ref inFlight, 0);
            lock (Messages) Messages.Clear();
            ExitRequested = false;
            Microsoft.Phone.Shell.ShellTile.ResetTiles();
            Microsoft.Phone.Notification.HttpNotificationChannel.ResetChannels();
            Microsoft.Phone.Shell.PhoneApplicationService.ResetState();
            IO.IsolatedStorage.IsolatedStorageSettings.ResetCache();
        }

        /// <summary>Writes "[kind] text" to Output and keeps it in Messages.</summary>
        public static void Log(string kind, string text)
        {
            string line = "[" + kind + "] " + text;
            lock (Messages) Messages.Add(line);
            Output.WriteLine(line);
        }

        internal static void AddTimer(DispatcherTimer t)
        {
            lock (timers) if (!timers.Contains(t)) timers.Add(t);
            Dispatcher.Ui.Wake();
        }

        internal static void RemoveTimer(DispatcherTimer t)
        {
            lock (timers) timers.Remove(t);
        }

        static DispatcherTimer DueTimer()
        {
            DateTime now = DateTime.UtcNow;
            lock (timers)
            {
                DispatcherTimer best = null;
                foreach (DispatcherTimer t in timers)
                {
                    if (t.Due <= now && (best == null || t.Due < best.Due)) best = t;
                }
                return best;
            }
        }

        static DateTime? NextTimerDue()
        {
            lock (timers)
            {
                DateTime? next = null;
                foreach (DispatcherTimer t in timers) if (!next.HasValue || t.Due < next.Value) next = t.Due;
                return next;
            }
        }
    }
}
