/*
 * Builds one shared instance that owns the Sina, Tencent and RenRen share targets, loads each
 * target's stored state and keeps the targets in ShareList in that order. Send passes the same
 * data to every bound target and counts outstanding sends in m_nBindShareCount. SendComCallBack
 * appends each target's result text to m_sCallBackMsg. When the count returns to zero, it hands
 * the combined text to the stored callback or, if there is none, shows it in a toast. The counter,
 * message and callback are shared across calls, so sends that overlap merge into one result.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Coding4Fun.Phone.Controls;

namespace BRIVITRO
{  
    public class ShareManager
    {
        /// <summary>
        /// Created when the type is first used, so all three targets load at that point.
        /// </summary>
        public static readonly ShareManager Instance = new ShareManager();
        private SinaWeiBo m_SinaWeiBo;
        private TencentWeiBo m_TencentWeiBo;
        private RenRenShare m_RenRenShare;
        private int m_nBindShareCount=0;//绑定的分享对象个数，用于处理统一分享之后成功之后的消息提示
        private SendCallBack m_CallBackHandler;
        private string m_sCallBackMsg;
        private ObservableCollection<ShareInterface> m_ShareList = new ObservableCollection<ShareInterface>();
        #region XAML UI

        private readonly SolidColorBrush _cornWhiteSolidColorBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
        #endregion
        /// <summary>
        /// Only the Sina target gets Reflesh after Load. The order of the Add calls sets the icon
        /// order in GetGridShare and the send order in Send.
        /// </summary>
        private ShareManager()
        {
            m_SinaWeiBo = new SinaWeiBo();
            m_SinaWeiBo.Load();
            m_SinaWeiBo.Reflesh();
            ShareList.Add(m_SinaWeiBo);
            m_TencentWeiBo = new TencentWeiBo();
            m_TencentWeiBo.Load();
            ShareList.Add(m_TencentWeiBo);
            m_RenRenShare = new RenRenShare();
            m_RenRenShare.Load();
            ShareList.Add(m_RenRenShare);
        }
        public ObservableCollection<ShareInterface> ShareList
        {
            get
            {
                return m_ShareList;
            }
        }


        public SinaWeiBo SWeiBo
        {
            get
            {
                return m_SinaWeiBo;
            }
        }
        public TencentWeiBo TenWeiBo
        {
            get
            {
                return m_TencentWeiBo;
            }
        }
        public RenRenShare RenShare
        {
            get
            {
                return m_RenRenShare;
            }
        }
        /// <summary>
        /// True when at least one target is bound, and false when none is.
        /// </summary>
        public bool HasBind()
        {
            foreach (ShareInterface share in m_ShareList)
            {
                if (share.IsBind) return true;
            }
            return false;
        }

        /// <summary>
        /// Each call builds new controls: a label and then one small icon per bound target, loaded
        /// from the target's relative Image_small path.
        /// </summary>
        public StackPanel GetGridShare()
        {
            StackPanel stackpanel = new StackPanel();
            stackpanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            TextBlock textblock;
            textblock = new TextBlock
            {
                Foreground = _cornWhiteSolidColorBrush,
                FontSize = 25.0,
                Text = "分享到：",
                Margin = new System.Windows.Thickness(0, 0, 0, 12)
            };
            stackpanel.Children.Add(textblock);
            Image image;
            foreach (ShareInterface share in m_ShareList)
            {
                if (share.IsBind)
                {
                    image = new Image
                    {
                        Margin = new System.Windows.Thickness(0, 0, 12, 0),
                        Source = new BitmapImage(new Uri(share.Image_small, UriKind.Relative)),
                        Stretch = Stretch.None
                    };
                    stackpanel.Children.Add(image);
                }
            }
            return stackpanel;
        }

        /// <summary>
        /// When no target is bound, nothing is sent and callBack is never invoked.
        /// </summary>
        public void Send(ShareData data, SendCallBack callBack)
        {
            foreach (ShareInterface share in m_ShareList)
            {
                if (share.IsBind)
                {
                    // Each send adds one subscription, which SendComCallBack removes when that
                    // target reports back.
                    share.SendCompleted += new EventHandler<ShareCompletedEventArgs>(SendComCallBack);
                    share.Send(data);
                    m_nBindShareCount++;
                    if (m_CallBackHandler == null)
                    {
                        // The first caller's callBack gets the combined result; without one, the
                        // result is shown through the toast.
                        m_CallBackHandler = callBack;
                    }
                }
            }
        }

        /// <summary>
        /// Texts join in completion order, not list order. For example, with targets A and B bound,
        /// if B reports failure first and A success second, the string is B's failure text followed
        /// by A's success text. That string is delivered when the count drops from 2 to 0.
        /// </summary>
        private void SendComCallBack(object sender, ShareCompletedEventArgs args)
        {
            ShareInterface share=sender as ShareInterface;
            string sMsg=share.Description;
            if (args.IsSendSuccess)
            {
                sMsg += "发送成功。";
            }
            else
            {
                sMsg += "发送失败。";
            }
            if (string.IsNullOrEmpty(m_sCallBackMsg))
            {
                m_sCallBackMsg = sMsg;
            }
            else
            {
                m_sCallBackMsg += sMsg;
            }
            share.SendCompleted-=new EventHandler<ShareCompletedEventArgs>(SendComCallBack);
            m_nBindShareCount--;
            if (m_nBindShareCount == 0)
            {
                // After the result is delivered, the callback and the message are reset, so the
                // next Send starts fresh.
                if (m_CallBackHandler != null)
                {
                    m_CallBackHandler(this, m_sCallBackMsg);
                    m_CallBackHandler = null;
                }
                else
                {
                    ShowSendResult(m_sCallBackMsg);
                }
                m_sCallBackMsg="";
            }
        }
        /// <summary>
        /// The toast wraps the combined text and hides after 3000 ms.
        /// </summary>
        private void ShowSendResult(string sMsg)
        {

            ToastPrompt toast = new ToastPrompt
            {
                Title = "分享",
                Message = sMsg,
                TextOrientation = System.Windows.Controls.Orientation.Vertical,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                MillisecondsUntilHidden=3000
            };
            toast.Show();
        }
    }
}
