/*
 * Code-behind for a pivot page whose first item has no application bar and whose second holds a
 * feedback text box. The send button is enabled only while that box has text. Sending hands
 * SendMsg_Imp to a WebAyncCommand created on first use; SendMsg_Imp shows the system-tray busy
 * indicator and passes the text to CommCenter, and UpLoadDataCompleted hides the indicator and
 * shows a toast. Leaving forward saves the pivot index, command and text in page State, and a
 * recreated page restores them. Leaving backward cancels the upload and unhooks the handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Input;
using CustomControl;


namespace BRIVITRO.Views
{
    public partial class AboutPivotPage : PhoneApplicationPage
    {
        //这里定义变量
        public static readonly DependencyProperty ProgressIndicatorIsVisibleProperty = DependencyProperty.Register("ProgressIndicatorIsVisible", typeof(bool), typeof(AboutPivotPage), new PropertyMetadata(false));
        /// <summary>
        /// initProgressIndicator binds this to both IsVisible and IsIndeterminate of the tray
        /// indicator, so true shows a busy indicator and false hides it.
        /// </summary>
        public bool ProgressIndicatorIsVisible
        {
            get { return (bool)GetValue(ProgressIndicatorIsVisibleProperty); }
            set { SetValue(ProgressIndicatorIsVisibleProperty, value); }
        }

        //保存tombstone数据的Key
        static private readonly string m_sPivotSelIndexkey = "PivotAboutSelIndex";
        static private readonly string m_sTextBoxTextKey = "FeedBackMsg";
        /// <summary>
        /// Key under which the in-flight send command object itself is kept, so that a restored
        /// page can attach UpLoadDataCompleted to it again.
        /// </summary>
        static private readonly string m_sSendCommandKey = "SendMsgCommand";

        //判断是否为全新的页面
        private bool isNewInstance = true;
        //标识当前程序是否处于被Tombstone状态
        private bool m_bIsTombstone;

        /// <summary>
        /// Created on the first send and reused after that. UpLoadDataCompleted is attached once,
        /// on creation or restore, and removed when the page is left backward.
        /// </summary>
        private CommandInterface m_SendCommand;

        public AboutPivotPage()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(AboutPivotPage_Loaded);
        }
        #region NavigateTo Ondle
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // A New navigation with Default=FBack in the query opens the feedback item, Items[1].
            // Any other value, or no value, keeps the pivot's default selection.
            if (isNewInstance && e.NavigationMode == NavigationMode.New) //如果是全新的页面
            {
                m_bIsTombstone = false;
                IDictionary<string, string> qsNavDirections = NavigationContext.QueryString;
                string sDefault; 
                if (qsNavDirections.TryGetValue("Default", out sDefault))
                {
                    if (sDefault == "FBack")
                    {
                        AboutPivot.SelectedItem = AboutPivot.Items[1];
                    }
                    
                }

            }
            else if(isNewInstance && e.NavigationMode == NavigationMode.Back ) //页面来源
            {
                // A Back arrival while isNewInstance is still true means this page object was just
                // recreated, for example after tombstoning, so the saved State is applied.
                m_bIsTombstone = true;
                
               
                // SaveTempData always writes the index key, so its presence shows that a save
                // happened. The text and command are restored before the saved index is applied.
                if (State.ContainsKey(m_sPivotSelIndexkey))
                {
                    ResumeTempData();

                    // The index was saved as a string, such as "1", and is parsed back before that
                    // item is selected.
                    int index = int.Parse(State[m_sPivotSelIndexkey].ToString());
                    State.Remove(m_sPivotSelIndexkey);

                    AboutPivot.SelectedItem = AboutPivot.Items[index];
                }

            }
            else
            {
                m_bIsTombstone = false;
            }
            isNewInstance = false;
            base.OnNavigatedTo(e);
        }
        #endregion

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Back means this page is being left for the previous one, so the upload is cancelled
            // and the handler removed. Any other navigation saves state in case the app is
            // tombstoned.
            if (e.NavigationMode == NavigationMode.Back) //页面去向
            {
                CommCenter.Instance.GetFeedbackHelper().CancelWorking();
                if (null != m_SendCommand)
                {
                    m_SendCommand.CompletedHandler -= UpLoadDataCompleted;
                }
            }
            else
            {
                SaveTempData();
                
            }
        }
        #region Event

        private void AboutPivotPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.initProgressIndicator();
        }
        #endregion

        /// <summary>
        /// Runs on every Loaded event. It puts a new indicator with the sending text into the
        /// system tray and binds it to this page's ProgressIndicatorIsVisible.
        /// </summary>
        private void initProgressIndicator()
        {

            SystemTray.ProgressIndicator = new ProgressIndicator();
            SystemTray.ProgressIndicator.Text = "正在发送";

            Binding binding = new Binding("ProgressIndicatorIsVisible");
            binding.Source = this;
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsVisibleProperty, binding);
            BindingOperations.SetBinding(SystemTray.ProgressIndicator, ProgressIndicator.IsIndeterminateProperty, binding);//处于忙状态
        }

        #region Method

        /*用于更新ApplicationBar*/
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Item 0 has no application bar. Any other item shows the bar, with send enabled only
            // while the text box has text.
            if (this.AboutPivot.SelectedIndex == 0)
            {
                ApplicationBar.IsVisible = false;
            }
            else
            {
                ApplicationBar.IsVisible = true;
                if (string.IsNullOrEmpty(TextBox.Text))
                {
                    AppBar_SendBtn(false);
                }
                else
                {
                    AppBar_SendBtn(true);
                }
            }
        }

        private void SaveTempData()
        {
            State[m_sPivotSelIndexkey] = AboutPivot.SelectedIndex.ToString();
            State[m_sSendCommandKey] = m_SendCommand;
            // Empty text removes the key, so a message from an earlier save is not restored later.
            if (!string.IsNullOrEmpty(TextBox.Text))
            {
                State[m_sTextBoxTextKey] = TextBox.Text;
            }
            else
            {
                State.Remove(m_sTextBoxTextKey);
            }
        }

        private void ResumeTempData()
        {
            if (State.ContainsKey(m_sSendCommandKey))
            {
                // The cast gives null if the stored object is not a WebAyncCommand. In that case
                // no handler is attached, and the next send creates a new command.
                m_SendCommand = State[m_sSendCommandKey] as WebAyncCommand;
                if (null != m_SendCommand)
                {
                    m_SendCommand.CompletedHandler += UpLoadDataCompleted;
                }
                State.Remove(m_sSendCommandKey);
            }

            if (State.ContainsKey(m_sTextBoxTextKey))
            {
                this.TextBox.Text = State[m_sTextBoxTextKey] as string;
                State.Remove(m_sTextBoxTextKey);
            }
            

        }

        private void AppBar_SendBtn(bool bIsEnabled)
        {
            // Assumes the send button is the first button on the application bar.
            ApplicationBarIconButton appBarBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            appBarBtn.IsEnabled = bIsEnabled;
        }

        #endregion

        private void Send_Click(object sender, EventArgs e)
        {
            SendMsg();
        }

        #region UpLoad Data
        private void SendMsg()
        {
            if (null == m_SendCommand)
            {
                m_SendCommand = new WebAyncCommand();
                m_SendCommand.CompletedHandler += UpLoadDataCompleted;
            }
            // SendMsg_Imp is handed to the command as the work to run. Its parameter is the
            // completion handler that it forwards to CommCenter.
            m_SendCommand.DoWork(SendMsg_Imp);

        }

        private void SendMsg_Imp(DownLoadDataCompletedNotify CompletedHandler)
        {
            // Disables send and shows the busy indicator while the request runs;
            // UpLoadDataCompleted reverses both.
            AppBar_SendBtn(false);
            this.ProgressIndicatorIsVisible = true;
            CommCenter.Instance.FeedBackMsg(TextBox.Text, CompletedHandler);

        }

        private void UpLoadDataCompleted(object sender, CustomCompletedEventArgs e)
        {
            this.ProgressIndicatorIsVisible = false;
            AppBar_SendBtn(true);
            // Only success and failure show a toast; ReqCancelled and any other state end without
            // one.
            if (e.State == CompletedState.ReqSuccessed)
            {
                ShowFeedbackPrompt("提交反馈成功。");
            }
            else if (e.State == CompletedState.ReqFailed)
            {
                ShowFeedbackPrompt("提交反馈失败。");
            }
        }
        
        public virtual void ShowFeedbackPrompt(string text)
        {
            ToastPrompt toast = new ToastPrompt 
            {
                FontSize = 28,
                Opacity = 1,
                Title = "意见反馈",
                Message = text,
                TextWrapping = TextWrapping.Wrap
            };
            toast.Show();
        }

        #endregion

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps send enabled only while there is text to send.
            if (string.IsNullOrEmpty(TextBox.Text))
            { 
                AppBar_SendBtn(false);
            }
            else
            {
                AppBar_SendBtn(true);
            }
        }
        #region Set PhoneNum Or Mail
        private void Call_Click(object sender, MouseButtonEventArgs e)
        {
            // Starts the system phone-call task with a fixed support number and display name.
            PhoneCallTask phoneCallTask = new PhoneCallTask();
            phoneCallTask.PhoneNumber = "(010)55501234";
            phoneCallTask.DisplayName = "JALNOREN24小时客服热线";
            phoneCallTask.Show();
        }

        private void Mail_Click(object sender, MouseButtonEventArgs e)
        {
            EmailComposeTask task = new EmailComposeTask();
            task.Subject = "意见反馈";
            task.To = "feedback@mail.example";
            // Prefills the mail body with whatever is in the feedback box.
            task.Body = TextBox.Text;
            task.Show();
        }
        #endregion
    }
}
