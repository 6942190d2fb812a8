/*
 * A user control that only loads its XAML-defined content and adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BRIVITRO.UserWP7Control
{
    public partial class AnimatedSplashScreen : UserControl
    {
       

        public AnimatedSplashScreen()
        {
            InitializeComponent();
        }
    }
}
