#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// HomeShowPage
    /// </summary>
    public partial class HomeShowPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.StackPanel TitlePanel;
        
        internal System.Windows.Controls.TextBlock PageTitle;
        
        internal System.Windows.Controls.Grid ContentPanel;
        
        internal BRIVITRO.UserWP7Control.ErrorBar HMoreErrorBar;
        
        internal System.Windows.Controls.ListBox listbox_HMore;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/HomeShowPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TitlePanel = ((System.Windows.Controls.StackPanel)(this.FindName("TitlePanel")));
            this.PageTitle = ((System.Windows.Controls.TextBlock)(this.FindName("PageTitle")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.HMoreErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("HMoreErrorBar")));
            this.listbox_HMore = ((System.Windows.Controls.ListBox)(this.FindName("listbox_HMore")));
        }
    }
}

#pragma warning restore 1591
