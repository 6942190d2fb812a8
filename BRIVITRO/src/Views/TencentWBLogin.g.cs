#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// TencentWBLogin
    /// </summary>
    public partial class TencentWBLogin : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.StackPanel TitlePanel;
        
        internal System.Windows.Controls.TextBlock PageTitle;
        
        internal TencentWeiboSDK.Controls.OAuthLoginBrowser oAuthLoginBrowser1;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/TencentWBLogin.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.TitlePanel = ((System.Windows.Controls.StackPanel)(this.FindName("TitlePanel")));
            this.PageTitle = ((System.Windows.Controls.TextBlock)(this.FindName("PageTitle")));
            this.oAuthLoginBrowser1 = ((TencentWeiboSDK.Controls.OAuthLoginBrowser)(this.FindName("oAuthLoginBrowser1")));
        }
    }
}

#pragma warning restore 1591
