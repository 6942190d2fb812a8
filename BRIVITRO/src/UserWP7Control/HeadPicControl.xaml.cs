/*
 * Shows a rotating header picture with one indicator per picture. SetSource builds an indicator
 * list the same length as the picture list, shows the first picture and starts a 10-second timer.
 * next and Left_Click move m_index forward or back with wraparound, switching which indicator is
 * visible and which picture the canvas binds to. Manual clicks restart the timer so a full
 * interval passes before the next automatic move. Image button clicks are passed on through
 * ImageClick.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System;

namespace BRIVITRO.UserWP7Control
{
    public partial class HeadPicControl : UserControl
    {
        /// <summary>
        /// After SetSource the indicator list has one entry per picture, and m_index indexes both
        /// lists.
        /// </summary>
        private ObservableCollection<HeadPicItem> m_VodPicList;
        private ObservableCollection<RectangleItem> m_RectangleList = new ObservableCollection<RectangleItem>();
        /// <summary>
        /// Created at the first non-empty SetSource and reused afterward.
        /// </summary>
        private DispatcherTimer m_HeadPicTimer;
        private int m_index;
        private Grid m_grid;

        public HeadPicControl()
        {
            InitializeComponent(); 
        }

        public void SetSource(ObservableCollection<HeadPicItem> list)
        {
            m_VodPicList = list;
            // A null or empty list returns before the indicators, index and timer are touched, but
            // m_VodPicList already holds it, so next and Left_Click then do nothing.
            if(null == m_VodPicList || m_VodPicList.Count < 1)
            {
                return;
            }

            m_RectangleList.Clear();
            m_index = 0;
            for (int i = 0;i<m_VodPicList.Count; i++ )
            {
                m_RectangleList.Add(new RectangleItem() { Visible = Visibility.Collapsed});
            }
            PromptBar.ItemsSource = m_RectangleList;

            // Always true here after the early return above.
            if (m_VodPicList.Count > 0)
            {
                canvas.DataContext = m_VodPicList[0];
                m_RectangleList[0].Visible = Visibility.Visible;
            }

            // Later SetSource calls keep the timer that is already running.
            if (null == m_HeadPicTimer)
            {
                init_Timer();
            }
        }

        private void Left_Click(object sender, RoutedEventArgs e)
        {
            if (null == m_VodPicList || m_VodPicList.Count < 1)
            {
                return;
            }

            // Wraps backward: with 4 pictures, index 0 goes to 3.
            if (m_index == 0)
            {
                m_RectangleList[m_index].Visible = Visibility.Collapsed;
                m_index = m_VodPicList.Count-1;
                m_RectangleList[m_index].Visible = Visibility.Visible;
            }
            else
            {
                m_RectangleList[m_index].Visible = Visibility.Collapsed;
                m_index -- ;
                m_RectangleList[m_index].Visible = Visibility.Visible;
            }
            canvas.DataContext = m_VodPicList[m_index];
            if (null != m_HeadPicTimer)
            {
                // Stop then Start restarts the interval, so the next automatic move comes a full
                // 10 seconds after the click.
                m_HeadPicTimer.Stop();
                m_HeadPicTimer.Start();
            }
        }

        private void Right_Click(object sender, RoutedEventArgs e)
        {
            next();
            if (null != m_HeadPicTimer)
            {
                m_HeadPicTimer.Stop();
                m_HeadPicTimer.Start();
            }
        }

        private void init_Timer()
        {
            m_HeadPicTimer = new DispatcherTimer();
            // 10,000 ms, that is, one automatic move every 10 seconds.
            m_HeadPicTimer.Interval = TimeSpan.FromMilliseconds(10000);
            m_HeadPicTimer.Tick += (s, e) =>
            {
                next();
            };
            m_HeadPicTimer.Start();
        }

        private void next()
        {
            if (null == m_VodPicList || m_VodPicList.Count < 1)
            {
                return;
            }

            // Wraps forward: with 4 pictures, index 3 goes to 0.
            if (m_index == m_VodPicList.Count - 1)
            {
                m_RectangleList[m_index].Visible = Visibility.Collapsed;
                m_index = 0;
                m_RectangleList[m_index].Visible = Visibility.Visible;
            }
            else
            {
                m_RectangleList[m_index].Visible = Visibility.Collapsed;
                m_index++;
                m_RectangleList[m_index].Visible = Visibility.Visible;
            }
            if (m_VodPicList.Count > 0)
            {
                canvas.DataContext = m_VodPicList[m_index];
            }
        }

        /// <summary>
        /// True for any list SetSource received, even an empty one.
        /// </summary>
        public bool HasSource()
        {
            return m_VodPicList != null;
        }


        private void ghghh_Loaded(object sender, RoutedEventArgs e)
        {
            m_grid = sender as Grid;
        }

        /// <summary>
        /// Passes the button's own sender and args on to outside subscribers.
        /// </summary>
        private void ImageBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ImageClick != null)
            {
                ImageClick(sender, e);
            }
        }

        public event EventHandler<RoutedEventArgs> ImageClick;
    }
}
