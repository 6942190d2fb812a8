#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// MyHistoryPage
    /// </summary>
    public partial class MyHistoryPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.StackPanel HisErrorBar;
        
        internal System.Windows.Controls.ListBox listbox_His;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/MyHistoryPage.xaml", System.UriKind.Relative));
            this.HisErrorBar = ((System.Windows.Controls.StackPanel)(this.FindName("HisErrorBar")));
            this.listbox_His = ((System.Windows.Controls.ListBox)(this.FindName("listbox_His")));
        }
    }
}

#pragma warning restore 1591
