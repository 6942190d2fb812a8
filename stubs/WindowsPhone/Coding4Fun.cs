// Stand-in of Coding4Fun.Phone.Controls: prompts print what they would show.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Coding4Fun.Phone.Controls
{
    /// <summary>
    /// Pop-ups track IsOpen and raise Completed on Hide; a toast only logs its text.
    /// </summary>
    public enum PopUpResult { Ok = 0, Cancelled = 1, NoResponse = 2, UserDismissed = 3 }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs
    {
        public T Result { get; set; }
        public TPopUpResult PopUpResult { get; set; }
        public Exception Error { get; set; }
    }

    public abstract class PopUp<T, TPopUpResult> : Control
    {
        public event EventHandler<PopUpEventArgs<T, TPopUpResult>> Completed;
        public bool IsOpen { get; private set; }

        public virtual void Show() { IsOpen = true; }

        public void Hide()
        {
            if (!IsOpen) return;
            IsOpen = false;
            OnCompleted(new PopUpEventArgs<T, TPopUpResult>());
        }

        protected void OnCompleted(PopUpEventArgs<T, TPopUpResult> result)
        {
            if (Completed != null) Completed(this, result);
        }
    }

    /// <summary>Show prints "[Toast] Title: Message"; the host can tap it with RaiseTap.</summary>
    public class ToastPrompt : PopUp<string, PopUpResult>
    {
        /// <summary>The toast shown last (a finger taps it while it is open).</summary>
        public static ToastPrompt Current { get; private set; }

        public string Title { get; set; }
        public string Message { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public Orientation TextOrientation { get; set; }
        public int MillisecondsUntilHidden { get; set; }

        /// <summary>
        /// MillisecondsUntilHidden is ignored here, so the toast stays open until Hide, unlike
        /// Coding4Fun's toast, which hides itself after that time.
        /// </summary>
        public override void Show()
        {
            base.Show();
            Current = this;
            PhoneRuntime.Log("Toast", (string.IsNullOrEmpty(Title) ? "" : Title + ": ") + Message);
        }
    }
}
