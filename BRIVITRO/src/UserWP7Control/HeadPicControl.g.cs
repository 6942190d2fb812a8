#pragma warning disable 1591

namespace BRIVITRO.UserWP7Control {
    
    
    /// <summary>
    /// HeadPicControl
    /// </summary>
    public partial class HeadPicControl : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Canvas canvas;
        
        internal System.Windows.Controls.ItemsControl PromptBar;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/UserWP7Control/HeadPicControl.xaml", System.UriKind.Relative));
            this.canvas = ((System.Windows.Controls.Canvas)(this.FindName("canvas")));
            this.PromptBar = ((System.Windows.Controls.ItemsControl)(this.FindName("PromptBar")));
        }
    }
}

#pragma warning restore 1591
