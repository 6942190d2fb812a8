#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// AboutPivotPage
    /// </summary>
    public partial class AboutPivotPage : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal Microsoft.Phone.Controls.Pivot AboutPivot;

        internal CustomControl.CustomTextBox TextBox;
        
        internal Microsoft.Phone.Shell.ApplicationBarIconButton sendBtn;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/AboutPivotPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.AboutPivot = ((Microsoft.Phone.Controls.Pivot)(this.FindName("AboutPivot")));
            this.TextBox = ((CustomControl.CustomTextBox)(this.FindName("TextBox")));
            this.sendBtn = ((Microsoft.Phone.Shell.ApplicationBarIconButton)(this.FindName("sendBtn")));
        }
    }
}

#pragma warning restore 1591
