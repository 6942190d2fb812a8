#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// LivePromptPage
    /// </summary>
    public partial class LivePromptPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.ListBox listbox_LiveP;
        
        internal BRIVITRO.UserWP7Control.ErrorBar LivePErrorBar;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/LivePromptPage.xaml", System.UriKind.Relative));
            this.listbox_LiveP = ((System.Windows.Controls.ListBox)(this.FindName("listbox_LiveP")));
            this.LivePErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("LivePErrorBar")));
        }
    }
}

#pragma warning restore 1591
