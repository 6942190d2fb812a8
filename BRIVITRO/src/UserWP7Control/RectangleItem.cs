/*
 * Holds one bindable visibility flag for a rectangle and raises PropertyChanged only when the
 * value actually changes, so bound elements avoid redundant updates.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace BRIVITRO.UserWP7Control
{
    public class RectangleItem : INotifyPropertyChanged
    {
        // 矩形是否显示
        private Visibility m_Visible;
        /// <summary>
        /// Starts as Visibility.Visible, the enum's default value.
        /// </summary>
        public Visibility Visible
        {
            get { return m_Visible; }
            set
            {
                if (value != m_Visible)
                {
                    m_Visible = value;
                    NotifyPropertyChanged("Visible");
                }
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
