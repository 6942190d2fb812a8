#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// SearchResultPage
    /// </summary>
    public partial class SearchResultPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.StackPanel TitlePanel;
        
        internal Microsoft.Phone.Controls.PhoneTextBox SearchBar;
        
        internal System.Windows.Controls.StackPanel ResBar;
        
        internal System.Windows.Controls.TextBlock CountText;
        
        internal System.Windows.Controls.Grid ContentPanel;
        
        internal BRIVITRO.UserWP7Control.ErrorBar SearchErrorBar;
        
        internal System.Windows.Controls.ListBox listbox_SResult;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/SearchResultPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TitlePanel = ((System.Windows.Controls.StackPanel)(this.FindName("TitlePanel")));
            this.SearchBar = ((Microsoft.Phone.Controls.PhoneTextBox)(this.FindName("SearchBar")));
            this.ResBar = ((System.Windows.Controls.StackPanel)(this.FindName("ResBar")));
            this.CountText = ((System.Windows.Controls.TextBlock)(this.FindName("CountText")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.SearchErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("SearchErrorBar")));
            this.listbox_SResult = ((System.Windows.Controls.ListBox)(this.FindName("listbox_SResult")));
        }
    }
}

#pragma warning restore 1591
