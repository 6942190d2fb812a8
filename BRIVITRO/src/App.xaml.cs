/*
 * Sets up the application object. The constructor hooks the unhandled-exception handler, loads
 * App.xaml and builds the root frame, and the frame's first Navigated event makes it the
 * RootVisual, which keeps the splash screen up until then. Launching starts the app-wide singleton
 * managers. Activated repeats that start only when the process was recreated, and Deactivated
 * hands the same managers their own Deactivated calls. Static properties hold app-wide values such
 * as the share-prompt flag and a device id that is built on first read.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRIVITRO.Views;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;


namespace BRIVITRO
{
    public partial class App : Application
    {
        /// <summary>
        /// 提供对根框架的轻松访问的属性
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// The constructor resets this to 0, so it starts from zero whenever the process starts,
        /// including after tombstoning.
        /// </summary>
        public static int SearchCount { get; set; }
        public static string AccessToken { get; set; }
        public static string RefleshToken { get; set; }
        public static string SinaUserId { get; set; }
        public static readonly string WaitString = "正在加载数据...";
        public static readonly string ErrorString = "非常抱歉！客户端读取数据失败，请稍后再试。";
		
		//是否弹出分享提示
		private static bool _bIsSharePrompt;
		/// <summary>
		/// The settings page switch reads and writes this flag. The constructor sets it to true and
		/// nothing shown persists it, so a new process always starts with the prompt on.
		/// </summary>
		public static bool IsSharePrompt
		{
			get { return _bIsSharePrompt; }
			set { _bIsSharePrompt = value; }
		}

        /// <summary>
        /// 构造函数
        /// </summary>
        public App()
        {
            // 全局未处理异常处理
            UnhandledException += Application_UnhandledException;

            // 标准的 Silverlight 初始化
            InitializeComponent();

            // 特定于手机的初始化
            InitializePhoneApplication();

            // 如果已连接调试器，则显示图形分析信息
            if (Debugger.IsAttached)
            {
                // 显示当前帧速率计数器
               Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // 禁用应用程序空闲检测
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            
			App.IsSharePrompt = true;  //默认显示分享提示
            App.SearchCount = 0;
        }

		/// <summary>
		/// Cache for DeviceUnId; null means the id has not been computed yet.
		/// </summary>
		private static string m_DeviceUnId;

		/// <summary>
		/// Writes each byte in decimal, padded to three digits, and joins them: bytes {7, 42, 255}
		/// give "007042255". Any exception, including the one thrown when the value is missing and
		/// id is null, sets the cache to the empty string.
		/// </summary>
		private static void DeviceUniqueId()
		{
			try
			{
				var id = DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];
				foreach (byte item in id)
				{
					string temp = item.ToString();
					if (1 == temp.Length)
					{ temp = "00" + temp; }
					else if (2 == temp.Length)
					{ temp = "0" + temp; }

					m_DeviceUnId += temp;
				}
			}
			catch (System.Exception)
			{ m_DeviceUnId = ""; }
		}

		/// <summary>
		/// Computes the id only on the first read. After a failure the cached empty string is not
		/// null, so later reads return it without trying again.
		/// </summary>
		public static string DeviceUnId
		{
			get
			{
				if (null == m_DeviceUnId)
					DeviceUniqueId();
				return m_DeviceUnId;
			}
		}

        // 在首次启动应用程序
        // 快速启动（点击启动磁贴）时，将调用
        // 重新激活应用程序时不会调用       
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            DataManager.Instance.CreateCollVodIdSet();
            AppTitlesManager temp = AppTitlesManager.Instance;
            ShareManager shareTemp = ShareManager.Instance;
            CommCenter.Instance.ReqShareMsg();
            AppNotifyManager.Instance.Load();
            LivePromptManager.Instance.ReqLivePData();
        }

        // 激活应用程序(置于前台)时执行的代码
        // 应用程序首次启动时不执行此代码
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // False means the process was recreated after tombstoning, so static state is gone and
            // the managers are reloaded as they are at launch. When the instance was kept in
            // memory, only the titles notification below runs.
            if (!e.IsApplicationInstancePreserved)
            {
                DataManager.Instance.CreateCollVodIdSet();
                CommCenter.Instance.Activated();
                LivePromptManager.Instance.Activated();
                AllEpgManager.Instance.Activated();
                AppNotifyManager.Instance.Load();
                ShareMsgHelper.Activated();
            }

            AppTitlesManager.Instance.NotifyAll();
        }

        // 停用应用程序(发送到后台)时执行的代码
        // 应用程序关闭时不执行此代码
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            CommCenter.Instance.Deactivated();
            LivePromptManager.Instance.Deactivated();
            AllEpgManager.Instance.Deactivated();
            ShareMsgHelper.Deactivated();
        }

        // 应用程序关闭(例如，用户点击“后退”)时执行的代码
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        //查找可视树某元素的子元素
        public static T FindSimpleVisualChild<T>(DependencyObject element) where T : class
        {
            // Follows only the first child at each level. It returns element itself or a T on the
            // leftmost chain below it, and returns null once it reaches a leaf without finding
            // one.
            while (element != null)
            {
                if (element is T)
                {
                    return element as T;
                }
                else if (VisualTreeHelper.GetChildrenCount(element) > 0)
                {
                    element = VisualTreeHelper.GetChild(element, 0);

                }
                else
                {
                    return null;
                }
            }
            return null;
        }


        // 导航到此应用程序中的页失败时执行的代码
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 导航至某页失败；强制进入调试器
                Debugger.Break();
            }

        }

        // 发生未处理的异常时执行的代码
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 发生未处理的异常；强制进入调试器
                Debugger.Break();
            }
        }


        /// <summary>
        /// Guards InitializePhoneApplication so that a second call does not create another frame or
        /// attach the handlers twice.
        /// </summary>
        private bool phoneApplicationInitialized = false;

        // 请勿向此方法添加任何其他代码
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // 创建 Frame，但不将其设置为 RootVisual；这使启动屏幕保
            // 持活动状态，直到准备好支持呈现为止。
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航故障
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 请确保尚未初始化我们的 RootFrame。
            phoneApplicationInitialized = true;
        }

        // 请勿向此方法添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // 将 RootVisual 设置为 Frame 可允许将应用程序呈现出来。
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 删除此处理程序，因为以后不会更改 RootVisual。
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

    }
}
