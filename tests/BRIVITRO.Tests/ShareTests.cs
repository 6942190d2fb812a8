/*
 * Drives the app's sharing, sign-in and feedback screens through the hosted phone. Taps, item
 * menus and typing go through PhoneFinger, and Phone.Pump or PhoneRuntime.RunPending lets queued
 * work and replies settle. Outcomes are read from the page, from Phone.Server's recorded posts and
 * feedback, and from PhoneRuntime.Messages. Bound accounts, stored settings, the default web proxy
 * and App.IsSharePrompt are global, so each test calls TestPhone.Ensure and usually unbinds first,
 * and any test that changes a flag or the proxy restores it in a finally block. Messages are
 * counted before an action, and only later ones are read through MessagesSince.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneHost;
using Server;
using Xunit;

namespace BRIVITRO.Tests
{
    public class ShareTests
    {
        /// <summary>
        /// Account text of an unbound share; tests compare against it to tell bound from unbound.
        /// </summary>
        const string Unbound = "点击绑定帐号";

        static ListBox List(string name)
        {
            return (ListBox)PhoneFinger.Find(Phone.Page, name);
        }

        static string Source()
        {
            return Phone.Frame.CurrentSource.OriginalString;
        }

        static List<string> MessagesSince(int count)
        {
            // Copies under the list's lock, so the caller gets a fixed snapshot of the entries
            // after the first count; a count past the end gives an empty list.
            lock (PhoneRuntime.Messages) return PhoneRuntime.Messages.Skip(count).ToList();
        }

        static void UnbindAll()
        {
            // Clears every account ShareManager holds, and the pump lets the page show the change.
            foreach (ShareInterface share in ShareManager.Instance.ShareList) share.ClearUser();
            Phone.Pump();
        }

        /// <summary>Only these accounts bound (0 Sina, 1 Tencent, 2 Renren), each by a tap on share management.</summary>
        static void Bind(params int[] accounts)
        {
            // Unbinding first makes the bound set exactly the given accounts, whatever an earlier
            // test left.
            UnbindAll();
            TestPhone.Open("/Views/ShareManagerPage.xaml");
            foreach (int i in accounts)
            {
                // Each pick starts that account's sign-in, and the pump lets it finish and return
                // to share management.
                PhoneFinger.Pick(Phone.Page, "ShareListBox", i);
                Phone.Pump();
            }
        }

        static void Home()
        {
            TestPhone.Home();
        }

        /// <summary>While this runs, the one request made is answered 200 with this page instead of the server's reply (as a Wi-Fi sign-in page does).</summary>
        static void AnsweredWith(string page, Action act)
        {
            // Port 0 lets the system pick a free loopback port, which is read back from
            // LocalEndpoint for the proxy address.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                // Accepts a single connection and replies once.
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream s = client.GetStream();
                    string head = "";
                    while (!head.EndsWith("\r\n\r\n")) head += (char)s.ReadByte();
                    // A client that sent Expect: 100-continue waits for this interim reply before
                    // sending its body.
                    if (head.Contains("100-continue")) s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    // Skips exactly the announced body bytes, so the whole request is read before
                    // the reply; for example, Content-Length: 12 reads 12 bytes.
                    for (int n = int.Parse(Regex.Match(head, @"Content-Length: (\d+)", RegexOptions.IgnoreCase).Groups[1].Value); n > 0; n--) s.ReadByte();
                    byte[] body = Encoding.UTF8.GetBytes(page);
                    // Content-Length counts UTF-8 bytes rather than characters, so a non-ASCII
                    // page is framed correctly, and Connection: close stops the client from
                    // reusing the socket.
                    s.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                    s.Write(body);
                }
            });
            // From here, requests made through the default proxy reach this listener instead of
            // the server.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            try
            {
                act();
            }
            finally
            {
                // Runs even if act throws, so later tests reach the server again.
                Phone.Server.UseAsProxy();
                listener.Stop();
            }
        }

        /// <summary>
        /// Opens this account's sign-in page, lets the sign-in through and holds the profile fetch that
        /// follows while this runs: the proxy takes the connection and answers nothing; then it fails.
        /// </summary>
        static void WhileTheProfileIsHeld(int account, Action act)
        {
            UnbindAll();
            TestPhone.Open("/Views/ShareManagerPage.xaml");
            PhoneFinger.Pick(Phone.Page, "ShareListBox", account);
            // Runs the queued sign-in work.
            PhoneRuntime.RunPending();
            // The token's answer waits in the UI queue once nothing is in flight.
            Assert.True(SpinWait.SpinUntil(() => PhoneRuntime.InFlight == 0, 10000));
            // This listener never accepts, so the profile fetch's connection waits in its backlog
            // with no reply until Stop closes it.
            TcpListener hold = new TcpListener(IPAddress.Loopback, 0);
            hold.Start();
            try
            {
                // The proxy is switched only after the token step, so only the profile fetch is
                // held.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)hold.LocalEndpoint).Port + "/");
                PhoneRuntime.RunPending();
                // Pending turns true once the fetch's connection arrives, so act runs while that
                // request is open.
                Assert.True(SpinWait.SpinUntil(() => hold.Pending(), 10000));
                act();
            }
            finally
            {
                Phone.Server.UseAsProxy();
                // Stopping the listener drops the waiting connection, so the fetch fails; the pump
                // below delivers that failure to the page.
                hold.Stop();
            }
            Phone.Pump();
        }

        [Fact]
        public void BindingEachAccountStoresItsTokenAndShowsTheUserName()
        {
            TestPhone.Ensure();
            UnbindAll();
            Home();
            // Reaches share management the way a user does: panorama item 4, then the third entry
            // of listbox_My.
            PhoneFinger.Pick(Phone.Page, "MPanorama", 4);
            Phone.Pump();
            PhoneFinger.Pick(Phone.Page, "listbox_My", 2);
            Phone.Pump();
            Assert.Equal("/Views/ShareManagerPage.xaml", Source());
            Assert.Equal(3, List("ShareListBox").Items.Count);

            // Binds the three accounts in turn. Each must stay on share management and show its
            // description and user name.
            for (int i = 0; i < 3; i++)
            {
                PhoneFinger.Pick(Phone.Page, "ShareListBox", i);
                Phone.Pump();
                Assert.Equal("/Views/ShareManagerPage.xaml", Source());
                ShareInterface share = (ShareInterface)List("ShareListBox").Items[i];
                Assert.True(share.IsBind && share.IsLogin);
                Assert.NotEqual(Unbound, share.Account);
                Assert.Contains(share.Description + " | " + share.Account, Phone.DescribePage());
            }
            // Sina and Tencent tokens are persisted under these keys; Renren is checked through
            // its API's token validity instead.
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            Assert.Equal(ShareManager.Instance.SWeiBo.AccessToken, settings["SinaAccessToken"]);
            Assert.NotEqual("", ShareManager.Instance.SWeiBo.AccessToken);
            Assert.Equal(ShareManager.Instance.TenWeiBo.TAccessToken.TokenKey, settings["TencentAccessToken"]);
            Assert.True(ShareManager.Instance.RenShare.RenApi.IsAccessTokenValid());
            UnbindAll();
        }

        [Fact]
        public void ItemMenuRefreshesTheUserNameAndUnbinds()
        {
            TestPhone.Ensure();
            Bind(0);
            SinaWeiBo sina = ShareManager.Instance.SWeiBo;
            string name = sina.Account;
            // Overwrites the name, so the refresh below is seen replacing it.
            sina.Account = "旧名字";

            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "ShareListBox", 0, "获取用户信息"));
            Phone.Pump();
            Assert.Equal(name, sina.Account);

            int seen = PhoneRuntime.Messages.Count;
            // Unbinding asks for confirmation in a message box. The account, its stored token and
            // its list text are then reset.
            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "ShareListBox", 0, "删除绑定"));
            Phone.Pump();
            Assert.Contains("[MessageBox] 分享管理: 确定要删除用户绑定吗？", MessagesSince(seen));
            Assert.False(sina.IsBind);
            Assert.Equal(Unbound, sina.Account);
            Assert.False(IsolatedStorageSettings.ApplicationSettings.Contains("SinaAccessToken"));
            Assert.Contains("新浪微博 | " + Unbound, Phone.DescribePage());
        }

        [Fact]
        public void SharingAVideoShowsTheServerFormatAndPostsToEveryAccount()
        {
            TestPhone.Ensure();
            Bind(0, 1, 2);
            Home();
            VodItem item = (VodItem)List("HomeListBox").Items[0];
            // Counts taken before the action, so only new posts and messages are checked.
            int posts = Phone.Server.Posts.Count;
            int seen = PhoneRuntime.Messages.Count;

            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "HomeListBox", 0, "share"));
            Phone.Pump();
            Assert.StartsWith("/Views/ShareShowPage.xaml?ShareMsg=", Source());
            Assert.Equal(Phone.Server.Catalogue.ShareFormat, ShareMsgHelper.m_sFormat);
            // The server's format with the item's name filling {0}, which is what the share page
            // must prefill.
            string message = string.Format(Phone.Server.Catalogue.ShareFormat, item.Name);
            Assert.Equal(message, ((TextBox)PhoneFinger.Find(Phone.Page, "ShareTextBox")).Text);
            // Opening the share page posts nothing; posting waits for the send button.
            Assert.Equal(0, Phone.Server.Posts.Count - posts);
            message += " 推荐一下";
            PhoneFinger.Type(Phone.Page, "ShareTextBox", message);

            // Sending returns to the main page and posts once to each bound account, three here.
            Assert.True(PhoneFinger.Tap(Phone.Page, "发送"));
            Phone.Pump();
            Assert.Equal("/MainPage.xaml", Source());
            List<SocialPost> added = Phone.Server.Posts.Skip(posts).ToList();
            Assert.Equal(3, added.Count);
            Assert.Contains(added, p => p.Service == "sina" && p.User == ShareManager.Instance.SWeiBo.Account && p.Text == message);
            Assert.Contains(added, p => p.Service == "tencent" && p.Text == message);
            Assert.Contains(added, p => p.Service == "renren" && p.User == ShareManager.Instance.RenShare.Account && p.Text == message);
            // A single toast reports the outcome for every account.
            string toast = Assert.Single(MessagesSince(seen), m => m.StartsWith("[Toast] 分享: "));
            Assert.Contains("新浪微博发送成功。", toast);
            Assert.Contains("腾讯微博发送成功。", toast);
            Assert.Contains("人人网发送成功。", toast);
            UnbindAll();
        }

        [Fact]
        public void AShareFormatReplyWithoutItsResultKeepsTheTextAndAsksAgain()
        {
            TestPhone.Ensure();
            // as at a start before the server's format came
            typeof(ShareMsgHelper).GetField("m_bIsServer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            ShareMsgHelper.m_sFormat = "{0}";

            // The format request gets an HTML page with status 200 instead of the expected reply.
            // The format must stay "{0}", and a second request to the real server must still load
            // it, so the bad reply does not count as loaded.
            AnsweredWith("<html><body>Sign in to use this Wi-Fi</body></html>", () =>
            {
                CommCenter.Instance.ReqShareMsg();
                Phone.Pump();
            });
            Assert.Equal("{0}", ShareMsgHelper.m_sFormat);

            CommCenter.Instance.ReqShareMsg();
            Phone.Pump();
            Assert.Equal(Phone.Server.Catalogue.ShareFormat, ShareMsgHelper.m_sFormat);
        }

        [Fact]
        public void WithConfirmationOffColumnsAndChannelsAreSentAtOnce()
        {
            TestPhone.Ensure();
            Bind(0);
            // With the prompt off, a share posts at once without the share page. This is static
            // app state, so the finally block restores it.
            App.IsSharePrompt = false;
            try
            {
                Home();
                PhoneFinger.Pick(Phone.Page, "MPanorama", 1);
                Phone.Pump();
                // A new MainPage shows lists loaded before only after a refresh.
                Assert.True(PhoneFinger.Tap(Phone.Page, "refresh"));
                Phone.Pump();
                ColumnItem column = (ColumnItem)List("listbox_Column").Items[0];
                int posts = Phone.Server.Posts.Count;
                int seen = PhoneRuntime.Messages.Count;
                Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Column", 0, "share"));
                Phone.Pump();
                Assert.Equal("/MainPage.xaml", Source());
                SocialPost post = Assert.Single(Phone.Server.Posts.Skip(posts));
                Assert.Equal("sina", post.Service);
                Assert.Contains(column.Name, post.Text);
                Assert.Contains("[Toast] 分享: 新浪微博发送成功。", MessagesSince(seen));

                PhoneFinger.Pick(Phone.Page, "MPanorama", 2);
                Phone.Pump();
                // The live item has no refresh: the page shows the loaded channels once it is rebuilt.
                Phone.Tombstone();
                ChannelItem channel = (ChannelItem)List("listbox_Live").Items[0];
                posts = Phone.Server.Posts.Count;
                Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Live", 0, "share"));
                Phone.Pump();
                Assert.Equal("/MainPage.xaml", Source());
                post = Assert.Single(Phone.Server.Posts.Skip(posts));
                // The channel's text fills {0} with the channel name followed by "直播".
                Assert.Equal(string.Format(Phone.Server.Catalogue.ShareFormat, channel.Name + "直播"), post.Text);
            }
            finally
            {
                App.IsSharePrompt = true;
                UnbindAll();
            }
        }

        [Fact]
        public void WithNoAccountBoundThePromptLeadsToShareManagement()
        {
            TestPhone.Ensure();
            UnbindAll();
            Home();
            int posts = Phone.Server.Posts.Count;
            int seen = PhoneRuntime.Messages.Count;

            // With nothing bound, sharing posts nothing and shows a toast. Tapping that toast,
            // found by its "分享" title, opens share management.
            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "HomeListBox", 0, "share"));
            Phone.Pump();
            Assert.Equal("/MainPage.xaml", Source());
            Assert.Contains("[Toast] 分享: 抱歉，未发现任何绑定，点击本提示进入分享设置画面。", MessagesSince(seen));
            Assert.Equal(posts, Phone.Server.Posts.Count);

            Assert.True(PhoneFinger.Tap(Phone.Page, "分享"));
            Phone.Pump();
            Assert.Equal("/Views/ShareManagerPage.xaml", Source());
        }

        [Fact]
        public void AFailedPostIsReportedBesideTheOthersInOneToast()
        {
            TestPhone.Ensure();
            Bind(0, 1);
            // A token the server does not accept, so Sina's post fails while Tencent's goes
            // through; both outcomes share one toast.
            ShareManager.Instance.SWeiBo.AccessToken = "revoked";
            App.IsSharePrompt = false;
            try
            {
                Home();
                int posts = Phone.Server.Posts.Count;
                int seen = PhoneRuntime.Messages.Count;
                Assert.True(PhoneFinger.ItemMenu(Phone.Page, "HomeListBox", 0, "share"));
                Phone.Pump();
                Assert.Equal("tencent", Assert.Single(Phone.Server.Posts.Skip(posts)).Service);
                string toast = Assert.Single(MessagesSince(seen), m => m.StartsWith("[Toast] 分享: "));
                Assert.Contains("新浪微博发送失败。", toast);
                Assert.Contains("腾讯微博发送成功。", toast);
            }
            finally
            {
                App.IsSharePrompt = true;
                UnbindAll();
            }
        }

        [Fact]
        public void SignInWithTheServerUnreachableTellsAndGoesBack()
        {
            TestPhone.Ensure();
            UnbindAll();
            TestPhone.Open("/Views/ShareManagerPage.xaml");
            int seen = PhoneRuntime.Messages.Count;
            // With the server unreachable, the Sina sign-in shows a network failure box, stays on
            // share management and leaves the account unbound.
            TestPhone.Offline(() =>
            {
                PhoneFinger.Pick(Phone.Page, "ShareListBox", 0);
                Phone.Pump();
            });
            Assert.Contains("[MessageBox] 新浪微博: 网络连接失败，请退出本页面，重试登录。", MessagesSince(seen));
            Assert.Equal("/Views/ShareManagerPage.xaml", Source());
            Assert.False(ShareManager.Instance.SWeiBo.IsBind);
        }

        [Fact]
        public void TencentSignInWithTheServerUnreachableLeavesTheAccountUnbound()
        {
            TestPhone.Ensure();
            UnbindAll();
            TestPhone.Open("/Views/ShareManagerPage.xaml");
            int seen = PhoneRuntime.Messages.Count;
            // Tencent reports a sign-in failure with its own message text.
            TestPhone.Offline(() =>
            {
                PhoneFinger.Pick(Phone.Page, "ShareListBox", 1);
                Phone.Pump();
            });
            Assert.Contains("[MessageBox] 腾讯微博: 登录失败，请退出本页面，重试登录。", MessagesSince(seen));
            Assert.Equal("/Views/ShareManagerPage.xaml", Source());
            Assert.False(ShareManager.Instance.TenWeiBo.IsBind);
        }

        [Fact]
        public void ASignInPageLeftForwardAndBackDuringTheProfileFetchAnswersOnce()
        {
            TestPhone.Ensure();
            // Runs for Sina (0) and Renren (2). Leaving the sign-in page and coming back while the
            // profile fetch is held must end, once the fetch fails, in exactly one failure message
            // and a return to share management.
            foreach (int account in new[] { 0, 2 })
            {
                int seen = 0;
                WhileTheProfileIsHeld(account, () =>
                {
                    string login = Source();
                    Phone.Frame.Navigate(new Uri("/Views/SettingPage.xaml", UriKind.Relative));
                    PhoneRuntime.RunPending();
                    Phone.Frame.GoBack();
                    PhoneRuntime.RunPending();
                    Assert.Equal(login, Source());
                    // Taken after the round trip, so only messages from the failed fetch are
                    // counted.
                    seen = PhoneRuntime.Messages.Count;
                });
                Assert.Single(MessagesSince(seen), m => m.Contains("获取用户信息失败"));
                Assert.Equal("/Views/ShareManagerPage.xaml", Source());
            }
            UnbindAll();
        }

        [Fact]
        public void TencentSignInLeftByBackDuringTheProfileFetchStaysOnShareManagement()
        {
            TestPhone.Ensure();
            int seen = 0;
            WhileTheProfileIsHeld(1, () =>
            {
                // For Tencent, Back during the held fetch goes straight to share management, and
                // the later failure must show no message.
                Assert.True(Phone.Frame.PressBack());
                PhoneRuntime.RunPending();
                Assert.Equal("/Views/ShareManagerPage.xaml", Source());
                seen = PhoneRuntime.Messages.Count;
            });
            Assert.DoesNotContain(MessagesSince(seen), m => m.Contains("获取用户信息失败"));
            Assert.Equal("/Views/ShareManagerPage.xaml", Source());
            UnbindAll();
        }

        [Fact]
        public void FeedbackIsSentOnlyWithTextAndItsOutcomeToasted()
        {
            TestPhone.Ensure();
            // Default=FBack opens the feedback pivot (index 1), where the send button stays
            // disabled until text is typed.
            TestPhone.Open("/Views/AboutPivotPage.xaml?Default=FBack");
            PhoneApplicationPage page = Phone.Page;
            Assert.Equal(1, ((Pivot)PhoneFinger.Find(page, "AboutPivot")).SelectedIndex);
            ApplicationBarIconButton send = (ApplicationBarIconButton)page.ApplicationBar.Buttons[0];
            Assert.True(page.ApplicationBar.IsVisible);
            Assert.False(send.IsEnabled);

            // A fresh Guid makes the text unique, so Contains matches this run's entry.
            string text = "直播偶尔卡顿 " + Guid.NewGuid().ToString("N");
            PhoneFinger.Type(page, "TextBox", text);
            Assert.True(send.IsEnabled);
            int seen = PhoneRuntime.Messages.Count;
            Assert.True(PhoneFinger.Tap(page, "发送"));
            Phone.Pump();
            Assert.Contains(text, Phone.Server.Feedback);
            Assert.Contains("[Toast] 意见反馈: 提交反馈成功。", MessagesSince(seen));

            int feedback = Phone.Server.Feedback.Count;
            seen = PhoneRuntime.Messages.Count;
            // Offline, a second send stores nothing and toasts the failure.
            TestPhone.Offline(() =>
            {
                Assert.True(PhoneFinger.Tap(page, "发送"));
                Phone.Pump();
            });
            Assert.Equal(feedback, Phone.Server.Feedback.Count);
            Assert.Contains("[Toast] 意见反馈: 提交反馈失败。", MessagesSince(seen));
        }

        [Fact]
        public void AboutHidesTheSendButtonAndOffersCallAndMail()
        {
            TestPhone.Ensure();
            Home();
            // The about entry opens the About pivot (index 0) with the app bar hidden.
            Assert.True(PhoneFinger.Tap(Phone.Page, "about"));
            Phone.Pump();
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=About", Source());
            PhoneApplicationPage page = Phone.Page;
            Assert.Equal(0, ((Pivot)PhoneFinger.Find(page, "AboutPivot")).SelectedIndex);
            Assert.False(page.ApplicationBar.IsVisible);

            int seen = PhoneRuntime.Messages.Count;
            // Tapping the hotline and mail entries records call and e-mail tasks; the mail task
            // carries the text typed into the feedback box.
            Assert.True(PhoneFinger.Tap(page, "客服热线：(010)55501234"));
            PhoneFinger.Pick(page, "AboutPivot", 1);
            PhoneFinger.Type(page, "TextBox", "字幕不同步");
            Assert.True(PhoneFinger.Tap(page, "邮件：feedback@mail.example"));
            Phone.Pump();
            List<string> tasks = MessagesSince(seen);
            Assert.Contains(tasks, m => m.StartsWith("[Task] call (010)55501234"));
            Assert.Contains(tasks, m => m.StartsWith("[Task] e-mail to feedback@mail.example") && m.Contains("字幕不同步"));
        }
    }
}
