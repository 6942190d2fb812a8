/*
 * Shows a failure message with a title and a subtitle, and passes its retry click on to whoever
 * subscribes to TryClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BRIVITRO.UserWP7Control
{
    /// <summary>
    /// 请求失败时出提示
    /// </summary>
    public partial class ErrorBar : UserControl
    {
        public event EventHandler<RoutedEventArgs> TryClick;
        //记录主标题和子说明
        public readonly static DependencyProperty TitleProperty 
            = DependencyProperty.Register("Title", typeof(string), typeof(ErrorBar), new PropertyMetadata(""));
        /// <summary>
        /// The registered default is replaced at once: the constructor sets SubText to an empty
        /// string, so a new bar shows no subtitle until one is assigned.
        /// </summary>
        public readonly static DependencyProperty SubTextProperty 
            = DependencyProperty.Register("SubText",typeof(string), typeof(ErrorBar), new PropertyMetadata("wang"));
        public ErrorBar()
        {
            InitializeComponent();
            // Setting DataContext to itself lets the control's own XAML bind to Title and SubText.
            this.DataContext = this;
            SubText = "";
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string SubText
        {
            get { return (string)GetValue(SubTextProperty); }
            set { SetValue(SubTextProperty, value); }
        }

        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            // Raised with the original sender and arguments; with no subscriber, the click does
            // nothing.
            if (TryClick != null)
            {
                TryClick(sender, e);
            }
        }
    }
}
