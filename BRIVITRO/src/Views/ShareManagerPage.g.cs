#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// ShareManagerPage
    /// </summary>
    public partial class ShareManagerPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.ListBox ShareListBox;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/ShareManagerPage.xaml", System.UriKind.Relative));
            this.ShareListBox = ((System.Windows.Controls.ListBox)(this.FindName("ShareListBox")));
        }
    }
}

#pragma warning restore 1591
