#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// CustomColumnPage
    /// </summary>
    public partial class CustomColumnPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Image TestImage;
        
        internal System.Windows.Controls.Grid ContentPanel;
        
        internal BRIVITRO.UserWP7Control.ErrorBar ColumnErrorBar;
        
        internal System.Windows.Controls.ListBox listbox_Column;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/CustomColumnPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TestImage = ((System.Windows.Controls.Image)(this.FindName("TestImage")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.ColumnErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("ColumnErrorBar")));
            this.listbox_Column = ((System.Windows.Controls.ListBox)(this.FindName("listbox_Column")));
        }
    }
}

#pragma warning restore 1591
