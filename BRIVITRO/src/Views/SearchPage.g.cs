#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// SearchPage
    /// </summary>
    public partial class SearchPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal Microsoft.Phone.Controls.PhoneTextBox SearchBar;
        
        internal System.Windows.Controls.ListBox ListBox_KeyWord;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/SearchPage.xaml", System.UriKind.Relative));
            this.SearchBar = ((Microsoft.Phone.Controls.PhoneTextBox)(this.FindName("SearchBar")));
            this.ListBox_KeyWord = ((System.Windows.Controls.ListBox)(this.FindName("ListBox_KeyWord")));
        }
    }
}

#pragma warning restore 1591
