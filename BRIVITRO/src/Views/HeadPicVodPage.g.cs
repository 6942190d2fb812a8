#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// HeadPicVodPage
    /// </summary>
    public partial class HeadPicVodPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.StackPanel TitlePanel;
        
        internal System.Windows.Controls.TextBlock PageTitle;
        
        internal System.Windows.Controls.Grid ContentPanel;
        
        internal BRIVITRO.UserWP7Control.ErrorBar PicVodErrorBar;
        
        internal System.Windows.Controls.ListBox listbox_Vod;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/HeadPicVodPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TitlePanel = ((System.Windows.Controls.StackPanel)(this.FindName("TitlePanel")));
            this.PageTitle = ((System.Windows.Controls.TextBlock)(this.FindName("PageTitle")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.PicVodErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("PicVodErrorBar")));
            this.listbox_Vod = ((System.Windows.Controls.ListBox)(this.FindName("listbox_Vod")));
        }
    }
}

#pragma warning restore 1591
