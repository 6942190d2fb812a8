#pragma warning disable 1591

namespace BRIVITRO {
    
    
    /// <summary>
    /// CusLivePlayer
    /// </summary>
    public partial class CusLivePlayer : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Grid WaitBox;
        
        internal System.Windows.Controls.TextBlock WaitBoxText;
        
        internal BRIVITRO.UserWP7Control.ErrorBar LiveErrorBar;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/CusLivePlayer.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.WaitBox = ((System.Windows.Controls.Grid)(this.FindName("WaitBox")));
            this.WaitBoxText = ((System.Windows.Controls.TextBlock)(this.FindName("WaitBoxText")));
            this.LiveErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("LiveErrorBar")));
        }
    }
}

#pragma warning restore 1591
