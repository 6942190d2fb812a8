#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// TopPivotPage
    /// </summary>
    public partial class TopPivotPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal Microsoft.Phone.Controls.Pivot TopPivot;
        
        internal System.Windows.Controls.ListBox listbox_PlayTop;
        
        internal BRIVITRO.UserWP7Control.ErrorBar PlayTopErrorBar;
        
        internal System.Windows.Controls.ListBox listbox_FavTop;
        
        internal BRIVITRO.UserWP7Control.ErrorBar FavTopErrorBar;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/TopPivotPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TopPivot = ((Microsoft.Phone.Controls.Pivot)(this.FindName("TopPivot")));
            this.listbox_PlayTop = ((System.Windows.Controls.ListBox)(this.FindName("listbox_PlayTop")));
            this.PlayTopErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("PlayTopErrorBar")));
            this.listbox_FavTop = ((System.Windows.Controls.ListBox)(this.FindName("listbox_FavTop")));
            this.FavTopErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("FavTopErrorBar")));
        }
    }
}

#pragma warning restore 1591
