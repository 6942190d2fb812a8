#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// EpgPivotPage
    /// </summary>
    public partial class EpgPivotPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal Microsoft.Phone.Controls.Pivot EpgPivot;
        
        internal System.Windows.Controls.ListBox listbox_TodayEpg;
        
        internal BRIVITRO.UserWP7Control.ErrorBar TodayEpgErrorBar;
        
        internal System.Windows.Controls.ListBox listbox_TomrowEpg;
        
        internal BRIVITRO.UserWP7Control.ErrorBar TomrowEpgErrorBar;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/EpgPivotPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.EpgPivot = ((Microsoft.Phone.Controls.Pivot)(this.FindName("EpgPivot")));
            this.listbox_TodayEpg = ((System.Windows.Controls.ListBox)(this.FindName("listbox_TodayEpg")));
            this.TodayEpgErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("TodayEpgErrorBar")));
            this.listbox_TomrowEpg = ((System.Windows.Controls.ListBox)(this.FindName("listbox_TomrowEpg")));
            this.TomrowEpgErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("TomrowEpgErrorBar")));
        }
    }
}

#pragma warning restore 1591
