#pragma warning disable 1591

namespace BRIVITRO {
    
    
    /// <summary>
    /// MainPage
    /// </summary>
    public partial class MainPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal Microsoft.Phone.Controls.Panorama MPanorama;
        
        internal Microsoft.Phone.Controls.PanoramaItem HeadItem;
        
        internal System.Windows.Controls.ListBox HomeListBox;
        
        internal BRIVITRO.UserWP7Control.ErrorBar HomeErrorBar;
        
        internal Microsoft.Phone.Controls.PanoramaItem ColumnItem;
        
        internal System.Windows.Controls.ListBox listbox_Column;
        
        internal BRIVITRO.UserWP7Control.ErrorBar ColumnErrorBar;
        
        internal Microsoft.Phone.Controls.PanoramaItem LiveItem;
        
        internal System.Windows.Controls.ListBox listbox_Live;
        
        internal BRIVITRO.UserWP7Control.ErrorBar LiveErrorBar;
        
        internal System.Windows.Controls.ListBox listbox_My;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.MPanorama = ((Microsoft.Phone.Controls.Panorama)(this.FindName("MPanorama")));
            this.HeadItem = ((Microsoft.Phone.Controls.PanoramaItem)(this.FindName("HeadItem")));
            this.HomeListBox = ((System.Windows.Controls.ListBox)(this.FindName("HomeListBox")));
            this.HomeErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("HomeErrorBar")));
            this.ColumnItem = ((Microsoft.Phone.Controls.PanoramaItem)(this.FindName("ColumnItem")));
            this.listbox_Column = ((System.Windows.Controls.ListBox)(this.FindName("listbox_Column")));
            this.ColumnErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("ColumnErrorBar")));
            this.LiveItem = ((Microsoft.Phone.Controls.PanoramaItem)(this.FindName("LiveItem")));
            this.listbox_Live = ((System.Windows.Controls.ListBox)(this.FindName("listbox_Live")));
            this.LiveErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("LiveErrorBar")));
            this.listbox_My = ((System.Windows.Controls.ListBox)(this.FindName("listbox_My")));
        }
    }
}

#pragma warning restore 1591
