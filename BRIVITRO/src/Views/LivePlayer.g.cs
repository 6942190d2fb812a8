#pragma warning disable 1591

namespace BRIVITRO {
    
    
    /// <summary>
    /// LivePlayer
    /// </summary>
    public partial class LivePlayer : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal Microsoft.SilverlightMediaFramework.Core.SMFPlayer Smfplayer;
        
        internal System.Windows.Controls.Grid WaitBox;
        
        internal System.Windows.Controls.StackPanel ProgressIndicator;
        
        internal System.Windows.Controls.TextBlock WaitBoxText;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/LivePlayer.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Smfplayer = ((Microsoft.SilverlightMediaFramework.Core.SMFPlayer)(this.FindName("Smfplayer")));
            this.WaitBox = ((System.Windows.Controls.Grid)(this.FindName("WaitBox")));
            this.ProgressIndicator = ((System.Windows.Controls.StackPanel)(this.FindName("ProgressIndicator")));
            this.WaitBoxText = ((System.Windows.Controls.TextBlock)(this.FindName("WaitBoxText")));
        }
    }
}

#pragma warning restore 1591
