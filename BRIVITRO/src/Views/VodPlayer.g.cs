#pragma warning disable 1591

namespace BRIVITRO.Views {
    
    
    /// <summary>
    /// VodpPlayer
    /// </summary>
    public partial class VodpPlayer : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal BRIVITRO.UserWP7Control.ErrorBar VodUrlErrorBar;
        
        internal System.Windows.Controls.Grid ContentPanel;
        
        internal System.Windows.Media.Animation.Storyboard FullScreenStoryboard;
        
        internal System.Windows.Media.Animation.Storyboard NormalScreenStoryboard;
        
        internal System.Windows.Controls.MediaElement vodplayer;
        
        internal System.Windows.Controls.Canvas canvas;
        
        internal System.Windows.Media.Animation.Storyboard ShowBarStoryboard;
        
        internal System.Windows.Media.Animation.Storyboard HideBarStoryboard;
        
        internal System.Windows.Controls.Grid ControlBar;
        
        internal System.Windows.Controls.TextBlock MedieTitle;
        
        internal CustomControl.ImageButton PrevVod;
        
        internal CustomControl.ImageButton NextVod;
        
        internal CustomControl.CustomSlider SliderBar;
        
        internal System.Windows.Controls.TextBlock TimeText;
        
        internal System.Windows.Controls.Grid WaitBox;
        
        internal System.Windows.Controls.StackPanel ProgressIndicator;
        
        internal System.Windows.Controls.TextBlock WaitBoxText;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/BRIVITRO;component/Views/VodPlayer.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.VodUrlErrorBar = ((BRIVITRO.UserWP7Control.ErrorBar)(this.FindName("VodUrlErrorBar")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.FullScreenStoryboard = ((System.Windows.Media.Animation.Storyboard)(this.FindName("FullScreenStoryboard")));
            this.NormalScreenStoryboard = ((System.Windows.Media.Animation.Storyboard)(this.FindName("NormalScreenStoryboard")));
            this.vodplayer = ((System.Windows.Controls.MediaElement)(this.FindName("vodplayer")));
            this.canvas = ((System.Windows.Controls.Canvas)(this.FindName("canvas")));
            this.ShowBarStoryboard = ((System.Windows.Media.Animation.Storyboard)(this.FindName("ShowBarStoryboard")));
            this.HideBarStoryboard = ((System.Windows.Media.Animation.Storyboard)(this.FindName("HideBarStoryboard")));
            this.ControlBar = ((System.Windows.Controls.Grid)(this.FindName("ControlBar")));
            this.MedieTitle = ((System.Windows.Controls.TextBlock)(this.FindName("MedieTitle")));
            this.PrevVod = ((CustomControl.ImageButton)(this.FindName("PrevVod")));
            this.NextVod = ((CustomControl.ImageButton)(this.FindName("NextVod")));
            this.SliderBar = ((CustomControl.CustomSlider)(this.FindName("SliderBar")));
            this.TimeText = ((System.Windows.Controls.TextBlock)(this.FindName("TimeText")));
            this.WaitBox = ((System.Windows.Controls.Grid)(this.FindName("WaitBox")));
            this.ProgressIndicator = ((System.Windows.Controls.StackPanel)(this.FindName("ProgressIndicator")));
            this.WaitBoxText = ((System.Windows.Controls.TextBlock)(this.FindName("WaitBoxText")));
        }
    }
}

#pragma warning restore 1591
