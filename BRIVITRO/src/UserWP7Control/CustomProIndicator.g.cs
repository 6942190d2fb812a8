#pragma warning disable 1591

namespace BRIVITRO.UserWP7Control {
    
    
    /// <summary>
    /// CustomProIndicator
    /// </summary>
    public partial class CustomProIndicator : System.Windows.Controls.UserControl {
        
        internal System.Windows.Media.Animation.Storyboard ShowBarStoryboard;
        
        internal System.Windows.Media.Animation.Storyboard HideBarStoryboard;
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas canvas;
        
        internal System.Windows.Controls.Grid ControlBar;
        
        internal System.Windows.Controls.ProgressBar ProcessBar;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/UserWP7Control/CustomProIndicator.xaml", System.UriKind.Relative));
            this.ShowBarStoryboard = ((System.Windows.Media.Animation.Storyboard)(this.FindName("ShowBarStoryboard")));
            this.HideBarStoryboard = ((System.Windows.Media.Animation.Storyboard)(this.FindName("HideBarStoryboard")));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.canvas = ((System.Windows.Controls.Canvas)(this.FindName("canvas")));
            this.ControlBar = ((System.Windows.Controls.Grid)(this.FindName("ControlBar")));
            this.ProcessBar = ((System.Windows.Controls.ProgressBar)(this.FindName("ProcessBar")));
        }
    }
}

#pragma warning restore 1591
