/*
 * Drives a keyword search page: a fresh visit asks the shared CommCenter for keyword data, shows a
 * system-tray progress indicator while waiting, and fills the keyword list or an error bar from
 * the completion callback. Tapping a keyword, pressing Enter or tapping the search icon navigates
 * to the result page and hands over the chosen text through the root visual's DataContext. Page
 * State carries three values across page recreation: a request-in-flight flag, the list scroll
 * offset and the text box content. They are saved when leaving forward and read back when a new
 * instance is reached by Back navigation; the scroll offset and text wait for the list and text
 * box Loaded events.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using BRIVITRO.UserWP7Control;
using System.Windows.Data;

namespace BRIVITRO.Views
{
    public partial class SearchPage : PhoneApplicationPage
    {

        /// <summary>
        /// True only when this instance was reached by a Back navigation on its first
        /// OnNavigatedTo, meaning the page object was recreated; the Loaded handlers check it
        /// before restoring scroll position and text.
        /// </summary>
        private bool m_bIsTombstone;
        private static readonly string m_sKeyWordsReqingKey = "KeyWordsReqing";
        /// <summary>
        /// Set when a keyword request starts and cleared in its completion callback; it is saved to
        /// State so a recreated page reissues the request instead of waiting for a result that
        /// never arrives here.
        /// </summary>
        private bool m_bKeyWordsReqing;

        private static readonly string m_sTextBoxContentKey = "TextBoxContent";
        /// <summary>
        /// Captured in TextBox_Loaded and null until then, which is why Search and saveTempData
        /// test it first.
        /// </summary>
        private PhoneTextBox m_PhoneTextBox;

        private static readonly string m_sKeyWordsListBoxSPKey = "KeyWordsListBoxSPosition";

        /// <summary>
        /// Bound to both IsVisible and IsIndeterminate of the tray indicator in
        /// initProgressIndicator, so this one flag shows and animates it.
        /// </summary>
        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        public Visibility HisListBoxIsVisible
        {
            get { return (Visibility)GetValue(HisListBoxIsVisibleProperty); }
            set { SetValue(HisListBoxIsVisibleProperty, value); }
        }

        public string ErrorBarSubText
        {
            get { return (string)GetValue(ErrorBaSubTextProperty); }
            set { SetValue(ErrorBaSubTextProperty, value); }
        }

        public Visibility ErrorBarIsVisible
        {
            get { return (Visibility)GetValue(ErrorBarIsVisibleProperty); }
            set { SetValue(ErrorBarIsVisibleProperty, value); }
        }

        /// <summary>
        /// Only the first OnNavigatedTo on an object may fetch data or restore State; a page kept
        /// in memory still holds its list and fields when it is returned to.
        /// </summary>
        private bool isNewInstance = true;

        public SearchPage()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(SearchPage_Loaded);
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (isNewInstance)
            {
                if (e.NavigationMode == NavigationMode.New)
                {
                    m_bIsTombstone = false;
                    reqData();
                }
                else if (e.NavigationMode == NavigationMode.Back)
                {

                    // A Back navigation to a fresh instance means earlier values survive only in
                    // State.
                    m_bIsTombstone = true;

                    resumeTempData();
                    // Must follow resumeTempData so it sees the restored request flag.
                    Tombstone_ReqData();
                }
                else
                {
                    m_bIsTombstone = false;
                }
            }
            else
            {
                m_bIsTombstone = false;
            }

            isNewInstance = false;
            base.OnNavigatedTo(e);
        }

        private void reqData()
        {
            m_bKeyWordsReqing = true;
            ProgressIndicatorIsVisible = true;
            // The result arrives in DownLoadKWordDataCompleted, which clears the flag and hides
            // the indicator.
            CommCenter.Instance.ReqKeyWordsData(this.DownLoadKWordDataCompleted);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Leaving backwards discards the page, so pending keyword work is cancelled and
            // nothing is saved; any other departure saves State in case the page is rebuilt.
            if (e.NavigationMode == NavigationMode.Back)
            {
                CommCenter.Instance.GetKeyWordsModel().CancelWorking();
            }
            else
            {
                saveTempData();
            }
        }

        private void SearchPage_Loaded(object sender, RoutedEventArgs e)
        {
            initProgressIndicator();

            Binding bind = new Binding("HisListBoxIsVisible");
            bind.Source = this;

            // Scroll restoration runs at Loaded because the ListBox's ScrollViewer is found only
            // after its template is in the visual tree.
            if (m_bIsTombstone)
            {
                ResumeListBoxPos();
            }
        }

        private void Tombstone_ReqData()
        {
            // A request pending at save time is issued again rather than read from the model.
            if (m_bKeyWordsReqing)
            {
                reqData();
                return;
            }
            // Otherwise a model already in the Loaded state is shown directly; Error and other
            // states leave the list empty and the error bar hidden.
            switch (CommCenter.Instance.GetKeyWordsModel().ModelState)
            {
                case DataModelState.Loaded:
                    ListBox_KeyWord.ItemsSource = CommCenter.Instance.GetKeyWordsModel().KeyWordItems;

                    break;
                case DataModelState.Error:
                    break;
                default:
                    break;
            }
        }

        private void saveTempData()
        {
            // Stored as text and read back with Boolean.Parse in resumeTempData.
            State[m_sKeyWordsReqingKey] = m_bKeyWordsReqing.ToString();

            //ListBox
            ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(ListBox_KeyWord);
            if (null != scrollViewer)
            {
                // Stored as a double; ResumeListBoxPos reads it back through ToString and
                // Double.Parse.
                State[m_sKeyWordsListBoxSPKey] = scrollViewer.VerticalOffset;
            }

            //TextBox
            if (null != m_PhoneTextBox && !String.IsNullOrEmpty(m_PhoneTextBox.Text))
            {
                // Empty text is not stored, so an empty box comes back empty.
                State[m_sTextBoxContentKey] = m_PhoneTextBox.Text;
            }
        }

        private void resumeTempData()
        {
            if (State.ContainsKey(m_sKeyWordsReqingKey))
            {
                m_bKeyWordsReqing = Boolean.Parse(State[m_sKeyWordsReqingKey].ToString());
                // Keys are removed once read so a later navigation does not reuse stale values.
                State.Remove(m_sKeyWordsReqingKey);
            }
        }

        private void ResumeListBoxPos()
        {
            if (State.ContainsKey(m_sKeyWordsListBoxSPKey))
            {
                ScrollViewer scrollViewer = App.FindSimpleVisualChild<ScrollViewer>(ListBox_KeyWord);
                if (null != scrollViewer)
                {
                    double verticalOffset = Double.Parse(State[m_sKeyWordsListBoxSPKey].ToString());
                    // Forces a layout pass so the list has measured its items before the saved
                    // offset is applied.
                    scrollViewer.UpdateLayout();
                    scrollViewer.ScrollToVerticalOffset(verticalOffset);
                    // Removed only when a ScrollViewer was found, so a failed lookup leaves the
                    // offset in State.
                    State.Remove(m_sKeyWordsListBoxSPKey);
                }
            }
        }

        private void ResumeTextBox()
        {
            if (State.ContainsKey(m_sTextBoxContentKey))
            {
                if (null != this.m_PhoneTextBox)
                {
                    this.m_PhoneTextBox.Text = State[m_sTextBoxContentKey].ToString();
                }
                // Removed even when the text box is missing, dropping the saved text.
                State.Remove(m_sTextBoxContentKey);
            }
        }

        private void initProgressIndicator()
        {
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator = new Microsoft.Phone.Shell.ProgressIndicator();
            Microsoft.Phone.Shell.SystemTray.ProgressIndicator.Text = App.WaitString;
            Binding bind = new Binding("ProgressIndicatorIsVisible");
            bind.Source = this;
            BindingOperations.SetBinding(Microsoft.Phone.Shell.SystemTray.ProgressIndicator, Microsoft.Phone.Shell.ProgressIndicator.IsVisibleProperty, bind);
            BindingOperations.SetBinding(Microsoft.Phone.Shell.SystemTray.ProgressIndicator, Microsoft.Phone.Shell.ProgressIndicator.IsIndeterminateProperty, bind);
        }

        private void DownLoadKWordDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            switch (e.State)
            {
                case CompletedState.ReqSuccessed:
                    ListBox_KeyWord.ItemsSource = CommCenter.Instance.GetKeyWordsModel().KeyWordItems;

                    break;
                case CompletedState.ReqFailed:
                    showErrorBar(e.ErrorCode);

                    ErrorBarIsVisible = Visibility.Visible;
                    break;
                default:
                    break;
            }

            // Runs for every outcome, so the indicator always hides and a later recreated page
            // will not reissue the request.
            ProgressIndicatorIsVisible = false;
            m_bKeyWordsReqing = false;
        }

        private void showErrorBar(ModelErrorCode code)
        {
            ErrorBarSubText = App.ErrorString;
        }

        private void Listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Skips the event raised when SelectedIndex is reset to -1 below, which adds no items.
            if (e.AddedItems.Count > 0)
            {
                ListBox lb = sender as ListBox;
                KeyWordItem item = lb.SelectedItem as KeyWordItem;
                if (!String.IsNullOrEmpty(item.KeyWord))
                {
                    Uri uri = new Uri("/Views/SearchResultPage.xaml", UriKind.Relative);
                    NavigationService.Navigate(uri);
                    // The keyword travels to the result page in the root visual's DataContext, not
                    // in the URI.
                    FrameworkElement rootFrame = Application.Current.RootVisual as FrameworkElement;
                    rootFrame.DataContext = item.KeyWord;
                }
                // Clearing the selection lets the same keyword be tapped again.
                lb.SelectedIndex = -1;
            }

        }

        private void Search_ActionIconTapped(object sender, EventArgs e)
        {
            Search();
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.m_PhoneTextBox = sender as PhoneTextBox;

            // Text is restored here because the text box reference exists only once it has loaded.
            if (m_bIsTombstone)
            {
                ResumeTextBox();
            }
        }

        private void ErrorBar_Loaded(object sender, RoutedEventArgs e)
        {
            ErrorBar errorBar = sender as ErrorBar;

            Binding bind = new Binding("ErrorBarIsVisible");
            bind.Source = this;
            // The error bar follows the page properties, so DownLoadKWordDataCompleted and
            // ReqData_Retry control it only by setting ErrorBarIsVisible and ErrorBarSubText.
            errorBar.SetBinding(ErrorBar.VisibilityProperty, bind);


            Binding subTextBinding = new Binding("ErrorBarSubText");
            subTextBinding.Source = this;
            errorBar.SetBinding(ErrorBar.SubTextProperty, subTextBinding);
        }

        private void ReqData_Retry(object sender, RoutedEventArgs e)
        {
            // Hides the bar before retrying; a new failure shows it again from the callback.
            ErrorBarIsVisible = Visibility.Collapsed;
            reqData();
        }
        private void FeedBackMItem_Click(object sender, EventArgs e)
        {
            // Both menu items open the same page, differing only in the Default query value.
            Uri uri = new Uri("/Views/AboutPivotPage.xaml?Default=FBack", UriKind.Relative);
            NavigationService.Navigate(uri);
        }

        private void AboutMItem_Click(object sender, EventArgs e)
        {
            Uri uri = new Uri("/Views/AboutPivotPage.xaml?Default=About", UriKind.Relative);
            NavigationService.Navigate(uri);
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter) {
                Search();
            }
        }

        #region Helper Function
        private void Search()
        {
            // Does nothing while the box is empty or not yet loaded.
            if (null != m_PhoneTextBox && !String.IsNullOrEmpty(m_PhoneTextBox.Text))
            {

                Uri uri = new Uri("/Views/SearchResultPage.xaml", UriKind.Relative);
                NavigationService.Navigate(uri);
                FrameworkElement rootFrame = Application.Current.RootVisual as FrameworkElement;
                rootFrame.DataContext = this.m_PhoneTextBox.Text;
            }
        }
        #endregion

        /// <summary>
        /// Default false keeps the tray indicator hidden until reqData sets it.
        /// </summary>
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty =
            DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(SearchPage), new PropertyMetadata(false));

        public static readonly DependencyProperty HisListBoxIsVisibleProperty =
         DependencyProperty.Register("HisListBoxIsVisible", typeof(Visibility), typeof(SearchPage), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// The registered name is ErrorBarSubText, which the binding in ErrorBar_Loaded uses,
        /// though the field is named ErrorBaSubTextProperty.
        /// </summary>
        public static readonly DependencyProperty ErrorBaSubTextProperty =
            DependencyProperty.Register("ErrorBarSubText", typeof(string), typeof(SearchPage), new PropertyMetadata(""));

        public static readonly DependencyProperty ErrorBarIsVisibleProperty =
           DependencyProperty.Register("ErrorBarIsVisible", typeof(Visibility), typeof(SearchPage), new PropertyMetadata(Visibility.Collapsed));
    }
}
