using System.Windows;
using System.Windows.Controls;
using System;

namespace BRIVITRO.UserWP7Control
{
    /// <summary>
    /// A custom animated progress indicator control.
    /// </summary>
    public partial class CustomProIndicator : UserControl
    {
        #region -------------- Constructors --------------
        /// <summary>
        /// Initializes the new instance of this control.
        /// </summary>
        public CustomProIndicator()
        {
            InitializeComponent();
        }

        #endregion

        #region ---------------- Properties ----------------

        #region IsVisible
        /// <summary>
        /// Gets or sets the visibility of the indicator.
        /// </summary>
        public bool IsVisible
        {
            get 
            {
                return (bool)GetValue(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Identifies the IsVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(
                "IsVisible",
                typeof(bool), 
                typeof(CustomProIndicator),
                new PropertyMetadata(false,OnIsVisibleChanged));

        /// <summary>
        /// Showing makes the control visible before the fade-in; hiding leaves it visible until the
        /// fade-out finishes.
        /// </summary>
        private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ind = (CustomProIndicator)d;
            if (e.NewValue is bool)
            {
                var isVisible = (bool)e.NewValue;
                if (isVisible)
                {
                    ind.Visibility = Visibility.Visible;
                    ind.ShowBarStoryboard.Begin();
                }
                else
                {
                    ind.HideBarStoryboard.Begin();
                 
                }
            }
        }
        #endregion



        #region Events of the Storyboard


        /// <summary>
        /// Happens, if the hideBar animation is finished.
        /// </summary>
        private void HideBar_Completed(object sender, EventArgs e)
        {
            // Collapsing waits for the fade-out to end, and the indeterminate animation is stopped
            // to save work while hidden.
            Visibility = Visibility.Collapsed;
            ProcessBar.IsIndeterminate = false; 
        }

        /// <summary>
        /// Happens, if the showBar animation is finished.
        /// </summary>
        private void ShowBar_Completed(object sender, EventArgs e)
        {
            // The indeterminate animation starts only after the fade-in ends.
            ProcessBar.IsIndeterminate = true; 
        }
        #endregion

        #endregion
    }
}
