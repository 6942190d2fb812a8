#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// ColumnPage
    /// </summary>
    public partial class ColumnPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.StackPanel TitlePanel;
        
        internal System.Windows.Controls.TextBlock ApplicationTitle;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/ColumnPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TitlePanel = ((System.Windows.Controls.StackPanel)(this.FindName("TitlePanel")));
            this.ApplicationTitle = ((System.Windows.Controls.TextBlock)(this.FindName("ApplicationTitle")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.ColumnErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("ColumnErrorBar")));
            this.listbox_Column = ((System.Windows.Controls.ListBox)(this.FindName("listbox_Column")));
        }
    }
}

#pragma warning restore 1591
