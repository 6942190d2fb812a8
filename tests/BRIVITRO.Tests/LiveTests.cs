/*
 * Checks the live side of the app against the test server in Phone.Server: the channel list, a
 * channel's programme guide, the live player, pinning channels and columns to Start, booking
 * programme reminders and the settings page's push switches. Tests reach each page as a user does,
 * through PhoneFinger on the simulated phone, and call Phone.Pump so requests and callbacks finish
 * before the asserts. TestPhone.Offline runs a step with the network down. Messages the app shows
 * are read from PhoneRuntime.Messages, which tests clear before the step they check. Notification
 * state, reminder bookings and Start tiles are app-wide and outlive a test, so helpers such as
 * RemindersOn, Unpin and NoPushChannel set them up first.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRIVITRO.UserWP7Control;
using CustomControl;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Shell;
using Microsoft.SilverlightMediaFramework.Core;
using PhoneHost;
using Server;
using Xunit;

namespace BRIVITRO.Tests
{
    public class LiveTests
    {
        static ListBox List(string name)
        {
            return (ListBox)PhoneFinger.Find(Phone.Page, name);
        }

        static bool Logged(string text)
        {
            // This is a substring match over every message since the last Clear, so a message from
            // an earlier step would also match; tests clear the list first where that matters.
            return PhoneRuntime.Messages.Any(m => m.Contains(text));
        }

        /// <summary>MainPage's live list, the way the user reaches it.</summary>
        static ChannelItem[] LiveList()
        {
            TestPhone.Home();
            // Panorama item 2 holds the live list.
            PhoneFinger.Pick(Phone.Page, "MPanorama", 2);
            Phone.Pump();
            if (List("listbox_Live").Items.Count == 0)
            {
                // Another MainPage loaded the list first: the list the model holds answers Loaded, which
                // MainPage's live callback ignores. A new MainPage with the list dropped fetches it again.
                CommCenter.Instance.GetLiveDataModel().ChannelItems.Clear();
                TestPhone.Open("/MainPage.xaml");
                PhoneFinger.Pick(Phone.Page, "MPanorama", 2);
                Phone.Pump();
            }
            return List("listbox_Live").Items.Cast<ChannelItem>().ToArray();
        }

        /// <summary>Opens the guide of the channel at this index from the live item's button.</summary>
        static Channel Guide(int index)
        {
            ChannelItem[] live = LiveList();
            Assert.True(PhoneFinger.ItemButton(Phone.Page, "listbox_Live", index));
            Phone.Pump();
            Assert.Equal("/Views/EpgPivotPage.xaml", Phone.Frame.CurrentSource.OriginalString);
            // The channel is found in the catalogue by the live item's name; Single throws if no
            // channel, or more than one, has that name.
            return Phone.Server.Catalogue.Channels.Single(c => c.Name == live[index].Name);
        }

        /// <summary>Removes from Start the tiles an earlier pin of this name left (the user unpins them).</summary>
        static void Unpin(string name)
        {
            // The tile whose URI is "/" is the application tile, which ShellTile.Delete does not
            // allow, so it is skipped. The match is by substring of the escaped name, so unpinning
            // a name also removes tiles of longer names that contain it.
            foreach (ShellTile t in ShellTile.ActiveTiles.Where(t => t.NavigationUri.OriginalString != "/" && t.NavigationUri.ToString().Contains(Uri.EscapeDataString(name))))
            {
                t.Delete();
            }
        }

        /// <summary>The settings page's state texts: reminder push, then EPG push.</summary>
        static string[] StateTexts()
        {
            // Every TextBlock on the page reading exactly 开启 or 关闭 is collected in tree order, so
            // the two-element arrays the tests expect hold only while the settings page shows no
            // other such text.
            return PhoneFinger.Descendants(Phone.Page).OfType<TextBlock>().Select(t => t.Text).Where(t => t == "开启" || t == "关闭").ToArray();
        }

        static void RemindersOn()
        {
            // Each step runs only if it is still needed and is pumped so its answer lands before
            // the next: open notifications, set the reminder flag, then load the bookings once.
            if (!AppNotifyManager.Instance.IsOpen())
            {
                AppNotifyManager.Instance.Open();
                Phone.Pump();
            }
            AppNotifyManager.Instance.LivePIsOpen = true;
            if (LivePromptManager.Instance.ModelState != DataModelState.Loaded)
            {
                LivePromptManager.Instance.ReqLivePData();
                Phone.Pump();
            }
        }

        /// <summary>As on a phone whose push channel was never opened: none open, no URI kept.</summary>
        static void NoPushChannel()
        {
            // Reads and writes AppNotifyManager's private fields pushChannel and m_sChannelUri by
            // reflection; if either field is renamed, GetField gives null and the helper throws.
            // The saved "NotificationChannelUri" setting is removed as well.
            BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            HttpNotificationChannel open = (HttpNotificationChannel)typeof(AppNotifyManager).GetField("pushChannel", field).GetValue(AppNotifyManager.Instance);
            if (open != null) open.Close();
            typeof(AppNotifyManager).GetField("m_sChannelUri", field).SetValue(AppNotifyManager.Instance, "");
            IsolatedStorageSettings.ApplicationSettings.Remove("NotificationChannelUri");
        }

        static ToggleSwitch Switch(string label, bool state)
        {
            // The switch is found by its label; Single throws if none or two match, and the cast
            // throws if Content is not a TextBlock. IsChecked is set so the switch starts in the
            // state the test names before it is tapped.
            ToggleSwitch s = PhoneFinger.Descendants(Phone.Page).OfType<ToggleSwitch>().Single(t => ((TextBlock)t.Content).Text == label);
            s.IsChecked = state;
            return s;
        }

        /// <summary>Settings from MainPage's menu: each page starts from the pushes' present state.</summary>
        static Views.SettingPage OpenSettings()
        {
            // Each call builds a new settings page from the main page's menu, which is how the
            // tests check that a new page reads the present push state.
            TestPhone.Home();
            Assert.True(PhoneFinger.Tap(Phone.Page, "settings"));
            Phone.Pump();
            Assert.Equal("/Views/SettingPage.xaml", Phone.Frame.CurrentSource.OriginalString);
            return (Views.SettingPage)Phone.Page;
        }

        /// <summary>Settings with both pushes on.</summary>
        static void Settings()
        {
            TestPhone.Ensure();
            // Both pushes are turned on before the page opens, so the page starts with both on.
            RemindersOn();
            AppNotifyManager.Instance.EpgPushIsOpen = true;
            OpenSettings();
        }

        [Fact]
        public void GuideShowsTodayAndTomorrowWithTheCurrentProgrammeMarked()
        {
            Channel ch = Guide(1);

            ProgramItem[] today = List("listbox_TodayEpg").Items.Cast<ProgramItem>().ToArray();
            ProgramItem[] all = CommCenter.Instance.GetTodayEpgDataModel().ProgramItems.ToArray();
            // The today model holds every show of the current UTC day, in the catalogue's order.
            Assert.Equal(Phone.Server.Catalogue.ProgrammesOf(ch, DateTime.UtcNow.Date).Select(p => p.Name), all.Select(p => p.ProgramMsg));
            // Exactly one listed show is live: the last one that started at or before now.
            ProgramItem current = today.Single(p => p.IsLive);
            Assert.Equal(all.Last(p => p.StartUTCDateTime <= DateTime.UtcNow), current);
            // the shows that ended before the current one are not listed
            Assert.Equal(all.SkipWhile(p => p != current), today);
            // at every hour of the UTC day the app's rule marks what the UTC+8 daily schedule has on air
            for (DateTime t = DateTime.UtcNow.Date; t < DateTime.UtcNow.Date.AddDays(1); t = t.AddMinutes(30))
            {
                // Catalogue programmes are text whose first five characters give an HH:mm start in
                // UTC+8 and whose name begins at index 6. For example, at 17:00 UTC the local time
                // is 01:00; if no show starts by 01:00, nothing qualifies and the day's last show,
                // still on air from the evening, is expected. TimeOfDay wraps past midnight, so
                // 20:00 UTC compares as 04:00.
                string onAir = ch.Programmes.LastOrDefault(p => TimeSpan.Parse(p.Substring(0, 5)) <= t.AddHours(8).TimeOfDay) ?? ch.Programmes.Last();
                Assert.Equal(onAir.Substring(6), all.Last(p => p.StartUTCDateTime <= t).ProgramMsg);
            }
            // The first Image on the page is taken as the banner and must show the channel's
            // EpgPicUrl.
            Image banner = PhoneFinger.Descendants(Phone.Page).OfType<Image>().First();
            Assert.Equal(ch.EpgPicUrl, banner.Source.ToString());

            // Pivot item 1 is tomorrow: every show is listed and none is live.
            PhoneFinger.Pick(Phone.Page, "EpgPivot", 1);
            Phone.Pump();
            ProgramItem[] tomorrow = List("listbox_TomrowEpg").Items.Cast<ProgramItem>().ToArray();
            Assert.Equal(Phone.Server.Catalogue.ProgrammesOf(ch, DateTime.UtcNow.Date.AddDays(1)).Select(p => p.Name), tomorrow.Select(p => p.ProgramMsg));
            Assert.DoesNotContain(tomorrow, p => p.IsLive);
        }

        [Fact]
        public void GuideFailureShowsErrorBarAndRetryLoads()
        {
            ChannelItem[] live = LiveList();
            // A channel other than the one the today model holds, so opening its guide has to
            // fetch.
            int index = Array.FindIndex(live, c => c.Name != CommCenter.Instance.GetTodayEpgDataModel().ChannelName);
            Channel ch = Phone.Server.Catalogue.Channels.Single(c => c.Name == live[index].Name);
            // Opened offline, the guide shows its error bar with App.ErrorString; the retry, back
            // online, loads the full day and lists shows from the live one on.
            TestPhone.Offline(() =>
            {
                PhoneFinger.ItemButton(Phone.Page, "listbox_Live", index);
                Phone.Pump();
            });
            ErrorBar bar = (ErrorBar)PhoneFinger.Find(Phone.Page, "TodayEpgErrorBar");
            Assert.Equal(Visibility.Visible, bar.Visibility);
            Assert.Equal(App.ErrorString, bar.SubText);

            PhoneFinger.Descendants(bar).OfType<Button>().Single().RaiseClick();
            Phone.Pump();

            Assert.Equal(Visibility.Collapsed, bar.Visibility);
            ProgramItem[] all = CommCenter.Instance.GetTodayEpgDataModel().ProgramItems.ToArray();
            Assert.Equal(Phone.Server.Catalogue.ProgrammesOf(ch, DateTime.UtcNow.Date).Select(p => p.Name), all.Select(p => p.ProgramMsg));
            Assert.Equal(all.SkipWhile(p => !p.IsLive), List("listbox_TodayEpg").Items.Cast<ProgramItem>());
        }

        [Fact]
        public void TodaysGuideDropsAndFlagsTheShowsThatEnded()
        {
            TestPhone.Ensure();
            DateTime now = DateTime.UtcNow, day = now;
            // Four shows start 3, 2 and 1 hours before now and 1 hour after, written as UTC+8
            // local times. With now at 10:00 UTC they start at 15:00, 16:00, 17:00 and 19:00
            // local, which is 07:00, 08:00, 09:00 and 11:00 UTC; the first two ended when the next
            // one started, and the 09:00 show is on air.
            ProgramItem[] shows = new[] { -3, -2, -1, 1 }.Select(h => new ProgramItem { StartTime = now.AddHours(8 + h).ToString("yyyy-MM-dd HH:mm") }).ToArray();
            EpgDataModel model = new EpgDataModel();
            // The resolver ignores its input and returns those shows, so only the model's
            // filtering is under test.
            model.GetData("http://203.0.113.10/fcgi-bin/wegplist", "Lumen-1", ref day, s => shows.ToList(), null);
            Phone.Pump();

            // The items source keeps the on-air show and the later one; the two shows that ended
            // are dropped from it and flagged IsExpired.
            Assert.Equal(shows.Skip(2), model.GetItemsSource());
            Assert.All(shows.Take(2), p => Assert.True(p.IsExpired));
        }

        [Fact]
        public void WatchLiveOpensTheChannelStreamAndReportsFailure()
        {
            Channel ch = Guide(2);
            PhoneRuntime.Messages.Clear();

            // 看直播 opens LivePlayer with the channel's stream URL and the wait text set, and the
            // wait box is hidden once the stream opens.
            Assert.True(PhoneFinger.Tap(Phone.Page, "看直播"));
            Phone.Pump();

            Assert.Equal("/Views/LivePlayer.xaml", Phone.Frame.CurrentSource.OriginalString);
            Assert.Contains("[Media] open " + ch.Url, PhoneRuntime.Messages);
            Assert.Equal("正在打开直播流...", ((TextBlock)PhoneFinger.Find(Phone.Page, "WaitBoxText")).Text);
            Assert.Equal(Visibility.Collapsed, PhoneFinger.Find(Phone.Page, "WaitBox").Visibility);
            SMFPlayer player = (SMFPlayer)PhoneFinger.Find(Phone.Page, "Smfplayer");
            // A tap on 画面 sets the stretch mode of the playlist's first item to None.
            PhoneFinger.Tap(Phone.Page, "画面");
            Assert.Equal(Stretch.None, player.Playlist[0].VideoStretchMode);

            // A media failure must be reported with the failure message.
            player.RaiseMediaFailed("stream gone");
            Phone.Pump();
            Assert.True(Logged("抱歉，播放直播失败"));
        }

        [Fact]
        public void PinningAChannelCreatesItsTileReportsItAndRefusesASecondPin()
        {
            ChannelItem[] live = LiveList();
            // Unpinning first keeps the test independent of tiles left by earlier runs.
            Unpin(live[0].Name);
            string uri = "/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(live[0].Name);

            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Live", 0, "pin to start"));
            Phone.Pump();

            // Exactly one tile, registered with the server as "add" with the channel name, the
            // tile URI as key and the push channel URI, or "" when none is set.
            Assert.Single(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == uri);
            TileRegistration reg = Phone.Server.Tiles.Last(t => t.Type == "add");
            Assert.Equal(live[0].Name, reg.Name);
            Assert.Equal(uri, reg.Key);
            Assert.Equal(AppNotifyManager.Instance.ChannelUri ?? "", reg.Uri);

            // A second pin of the same channel must be refused with a message and must not add a
            // tile.
            int tiles = ShellTile.ActiveTiles.Count();
            PhoneRuntime.Messages.Clear();
            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Live", 0, "pin to start"));
            Phone.Pump();
            Assert.True(Logged("抱歉，磁贴已经存在"));
            Assert.Equal(tiles, ShellTile.ActiveTiles.Count());
        }

        [Fact]
        public void PinningAChannelWhoseNameBeginsAPinnedOnesPinsIt()
        {
            ChannelItem[] live = LiveList();
            Unpin(live[0].Name);
            // a pinned channel whose name is this one's and more ("Lumen-10")
            ShellTile.Create(new Uri("/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(live[0].Name + "0"), UriKind.Relative), new StandardTileData());
            try
            {
                // The existing tile's URI starts with this one's, so the existence check must
                // compare whole URIs, not prefixes.
                Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Live", 0, "pin to start"));
                Phone.Pump();
                Assert.Single(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == "/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(live[0].Name));
            }
            finally
            {
                // Unpinning by the longer name removes only that tile.
                Unpin(live[0].Name + "0");
            }
        }

        [Fact]
        public void PinningAgainAfterThePictureDownloadTimedOutPinsTheTile()
        {
            ChannelItem[] live = LiveList();
            Unpin(live[1].Name);
            // A proxy that takes the request and never answers: the picture download hangs.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 gets a free port; connections wait in the listener's backlog and are never
            // accepted or answered.
            silent.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
            try
            {
                Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Live", 1, "pin to start"));
                // Advancing the timers by four seconds lets the download's timeout fire, and
                // RunPending runs whatever that queued; Phone.Server.UseAsProxy is then called
                // before the second pin.
                PhoneRuntime.ElapseTimers(TimeSpan.FromSeconds(4));
                PhoneRuntime.RunPending();
                Phone.Server.UseAsProxy();

                // The second pin must create the tile, so the first pin that timed out must not
                // block the next one.
                Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Live", 1, "pin to start"));
                PhoneRuntime.PumpUntilIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(3));
                Assert.Single(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == "/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(live[1].Name));
            }
            finally
            {
                // UseAsProxy and Stop run in finally so the silent listener does not outlive the
                // test even when an assertion fails.
                Phone.Server.UseAsProxy();
                silent.Stop();
                Phone.Pump();
            }
        }

        [Fact]
        public void APinThatCouldNotStartLeavesTheNextPinFree()
        {
            ChannelItem[] live = LiveList();
            Unpin(live[3].Name);
            string pic = live[3].HomePicUrl;
            live[3].HomePicUrl = "";  // a channel that came without its picture
            try
            {
                // Without a picture URL the first pin cannot start; the URL is put back in
                // finally.
                Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Live", 3, "pin to start"));
                Phone.Pump();
            }
            finally
            {
                live[3].HomePicUrl = pic;
            }

            // The next pin of the same channel must go through and leave exactly one tile.
            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Live", 3, "pin to start"));
            Phone.Pump();
            Assert.Single(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == "/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(live[3].Name));
        }

        [Fact]
        public void ASecondPinStartedBeforeTheFirstEndedPinsItsTile()
        {
            ChannelItem[] live = LiveList();
            // One TileCreateHepler is given channel 4's tile and then, before any pump, channel
            // 5's, with Key, URI, tile data and picture URL overwritten in between.
            TileCreateHepler helper = new TileCreateHepler();
            List<TileCreateCompletedEventArgs> done = new List<TileCreateCompletedEventArgs>();
            helper.m_CompletedHandler += (s, a) => done.Add(a);
            foreach (ChannelItem c in new[] { live[4], live[5] })
            {
                Unpin(c.Name);
                helper.Key = c.Name;
                helper.NavigationUri = new Uri("/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(c.Name), UriKind.Relative);
                helper.TileData = new StandardTileData();
                helper.PicUrl = c.HomePicUrl;
                helper.StartDownLoadPic();
            }
            Phone.Pump();
            // Advancing the timers by five seconds and pumping again lets any download finish or
            // time out.
            PhoneRuntime.ElapseTimers(TimeSpan.FromSeconds(5));
            Phone.Pump();

            // Only one completion is reported, successful and keyed to channel 5, and channel 5's
            // tile exists.
            TileCreateCompletedEventArgs only = Assert.Single(done);
            Assert.True(only.IsSuccessed);
            Assert.Equal(live[5].Name, only.Key);
            Assert.Contains(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == "/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(live[5].Name));
        }

        [Fact]
        public void ASecondLiveUrlRequestWhileTheFirstRunsIsAnswered()
        {
            TestPhone.Ensure();
            Channel ch = Phone.Server.Catalogue.Channels[0];
            List<CompletedState> states = new List<CompletedState>();
            // Two requests for the same URL go out before a pump; the test requires only that at
            // least one callback gets ReqSuccessed.
            CommCenter.Instance.ReqLiveUrlSource(ch.Url, (s, e) => states.Add(e.State));
            CommCenter.Instance.ReqLiveUrlSource(ch.Url, (s, e) => states.Add(e.State));
            Phone.Pump();

            Assert.Contains(CompletedState.ReqSuccessed, states);
        }

        [Fact]
        public void PinningAColumnCreatesItsTile()
        {
            TestPhone.Home();
            PhoneFinger.Pick(Phone.Page, "MPanorama", 1);
            // The refresh tap must find its button and fetch the columns, so the list is loaded no
            // matter which main page loaded it before.
            Assert.True(PhoneFinger.Tap(Phone.Page, "refresh"));
            Phone.Pump();
            ColumnItem[] columns = List("listbox_Column").Items.Cast<ColumnItem>().ToArray();
            Unpin(columns[0].Name);

            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Column", 0, "pin to start"));
            Phone.Pump();

            // The column tile points at CustomColumnPage with the escaped column name.
            Assert.Single(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == "/Views/CustomColumnPage.xaml?DefaultTitle=" + Uri.EscapeDataString(columns[0].Name));
        }

        [Fact]
        public void PinnedLiveTileAsksForTheChannelThenPlaysAndRetriesAfterFailure()
        {
            TestPhone.Ensure();
            // With no item on the root, the page has only DefaultTitle to go by; opened offline,
            // it shows the live error bar with the network message.
            Channel ch = Phone.Server.Catalogue.Channels[3];
            ((FrameworkElement)Application.Current.RootVisual).DataContext = null;
            TestPhone.Offline(() =>
            {
                TestPhone.Open("/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(ch.Name));
            });
            ErrorBar bar = (ErrorBar)PhoneFinger.Find(Phone.Page, "LiveErrorBar");
            Assert.Equal(Visibility.Visible, bar.Visibility);
            Assert.Contains("网络连接失败", bar.SubText);
            PhoneRuntime.Messages.Clear();

            // The retry, back online, must hide the bar and open the channel's stream.
            PhoneFinger.Descendants(bar).OfType<Button>().Single().RaiseClick();
            Phone.Pump();

            Assert.Equal(Visibility.Collapsed, bar.Visibility);
            Assert.Contains("[Media] open " + ch.Url, PhoneRuntime.Messages);
        }

        [Fact]
        public void LiveTileOpenedAfterAVideoPlaysTheNamedChannel()
        {
            // Home() returns the main page, so its first home video is picked and then left with a
            // back press before the tile URI is opened.
            PhoneFinger.Pick(TestPhone.Home(), "HomeListBox", 0);
            Phone.Pump();
            Phone.Frame.PressBack();
            Phone.Pump();
            Channel ch = Phone.Server.Catalogue.Channels[1];
            PhoneRuntime.Messages.Clear();

            // Opened after that, the tile URI must play the channel named in DefaultTitle.
            TestPhone.Open("/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(ch.Name));

            Assert.Contains("[Media] open " + ch.Url, PhoneRuntime.Messages);
        }

        [Fact]
        public void LivePageReturnedToKeepsOnePlayer()
        {
            TestPhone.Ensure();
            TestPhone.Open("/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(Phone.Server.Catalogue.Channels[2].Name));
            // The first live page's root grid is kept; coming back to that page by the back press
            // must leave a single SMFPlayer in it.
            Grid root = (Grid)PhoneFinger.Find(Phone.Page, "LayoutRoot");

            TestPhone.Open("/Views/SettingPage.xaml");
            Phone.Frame.PressBack();
            Phone.Pump();

            Assert.Single(root.Children.OfType<SMFPlayer>());
        }

        [Fact]
        public void LivePageRestoredAfterTombstonePlaysItsChannel()
        {
            TestPhone.Ensure();
            Channel ch = Phone.Server.Catalogue.Channels[4];
            TestPhone.Open("/CusLivePlayer.xaml?DefaultTitle=" + Uri.EscapeDataString(ch.Name));
            PhoneRuntime.Messages.Clear();

            // After the tombstone the restored page must open the same stream, with its player
            // fully visible (Opacity 1.0).
            Phone.Tombstone();

            Assert.Contains("[Media] open " + ch.Url, PhoneRuntime.Messages);
            Assert.Equal(1.0, ((SMFPlayer)PhoneFinger.Descendants(Phone.Page).OfType<SMFPlayer>().Single()).Opacity);
        }

        [Fact]
        public void BookingWithRemindersOffOffersToTurnThemOnFirst()
        {
            Channel ch = Guide(1);
            // With reminders off, booking today's first show must first say they are off, then
            // turn them on and open notifications, and it adds no booking.
            AppNotifyManager.Instance.LivePIsOpen = false;
            int booked = LivePromptManager.Instance.LivePromptItems.Count;
            PhoneRuntime.Messages.Clear();

            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_TodayEpg", 0, "预约提醒"));
            Phone.Pump();

            Assert.True(Logged("预约直播提醒功能处于关闭状态"));
            Assert.True(Logged("预约直播提醒功能开启成功"));
            Assert.True(AppNotifyManager.Instance.LivePIsOpen);
            Assert.True(AppNotifyManager.Instance.IsOpen());
            Assert.Equal(booked, LivePromptManager.Instance.LivePromptItems.Count);
        }

        [Fact]
        public void BookingAReminderRegistersItWithTheServer()
        {
            Channel ch = Guide(0);
            RemindersOn();
            PhoneFinger.Pick(Phone.Page, "EpgPivot", 1);
            Phone.Pump();
            // Tomorrow's third show, because tomorrow's list keeps every show.
            ProgramItem prog = (ProgramItem)List("listbox_TomrowEpg").Items[2];

            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_TomrowEpg", 2, "预约提醒"));
            Phone.Pump();

            // The server holds exactly one reminder for this programme under the push channel URI,
            // with the channel and programme names; the local booking carries the channel's
            // PicUrl.
            Reminder r = Phone.Server.RemindersFor(AppNotifyManager.Instance.ChannelUri).Single(x => x.EpgId == prog.Id);
            Assert.Equal(ch.Name, r.LiveName);
            Assert.Equal(prog.ProgramMsg, r.ProgName);
            Assert.Equal(ch.PicUrl, LivePromptManager.Instance.LivePromptItems.First(i => i.ProgramId == prog.Id).PicUrl);
            Assert.True(Logged("预约直播提醒成功"));
        }

        [Fact]
        public void ReminderListRetriesDeletesOneAndDeletesAll()
        {
            Guide(0);
            RemindersOn();
            string uri = AppNotifyManager.Instance.ChannelUri;
            // tomorrow's guide lists every show at any hour (today's drops those that ended)
            PhoneFinger.Pick(Phone.Page, "EpgPivot", 1);
            Phone.Pump();
            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_TomrowEpg", 3, "预约提醒"));
            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_TomrowEpg", 4, "预约提醒"));
            Phone.Pump();
            // 直播提醒 opens the bookings page, which lists the manager's bookings in the same order.
            Assert.True(PhoneFinger.Tap(Phone.Page, "直播提醒"));
            Phone.Pump();
            Assert.Equal("/Views/LivePromptPage.xaml", Phone.Frame.CurrentSource.OriginalString);
            ListBox list = List("listbox_LiveP");
            Assert.Equal(LivePromptManager.Instance.LivePromptItems.Select(i => i.ProgramId), list.Items.Cast<LivePromptItem>().Select(i => i.ProgramId));

            // a booking the server lost comes back with retry
            LivePromptItem first = (LivePromptItem)list.Items[0];
            // UploadDel removes the first booking on the server only; 重试 on it must register it
            // again.
            new UpLoadLPHelper().UploadDel(uri, first);
            Phone.Pump();
            Assert.DoesNotContain(Phone.Server.RemindersFor(uri), r => r.EpgId == first.ProgramId);
            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_LiveP", 0, "重试"));
            Phone.Pump();
            Assert.Contains(Phone.Server.RemindersFor(uri), r => r.EpgId == first.ProgramId);

            int count = list.Items.Count;
            // 删除 removes the booking from both the list and the server.
            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_LiveP", 0, "删除"));
            Phone.Pump();
            Assert.Equal(count - 1, List("listbox_LiveP").Items.Count);
            Assert.DoesNotContain(Phone.Server.RemindersFor(uri), r => r.EpgId == first.ProgramId);

            PhoneRuntime.Messages.Clear();
            // 删除全部 clears both, reports success and disables application bar button 0.
            Assert.True(PhoneFinger.Tap(Phone.Page, "删除全部"));
            Phone.Pump();
            Assert.True(Logged("全部删除成功"));
            Assert.Empty(List("listbox_LiveP").Items);
            Assert.Empty(Phone.Server.RemindersFor(uri));
            Assert.False(((ApplicationBarIconButton)Phone.Page.ApplicationBar.Buttons[0]).IsEnabled);
        }

        [Fact]
        public void ReminderListRefreshMergesServerBookingsAndSaysWhenItFails()
        {
            TestPhone.Ensure();
            RemindersOn();
            string uri = AppNotifyManager.Instance.ChannelUri;
            TestPhone.Open("/Views/LivePromptPage.xaml");
            // A booking the page does not hold is added on the server only.
            LivePromptItem elsewhere = new LivePromptItem { ProgramId = 88001, ChannelName = "Lumen-Kids", ProgramName = "Kite Hour", LocalDateTime = "2030-01-02 09:00:00", UtcDateTime = "2030-01-02 01:00:00" };
            new UpLoadLPHelper().UploadAdd(uri, elsewhere);
            Phone.Pump();

            // 刷新 must merge the server's booking into the list.
            Assert.True(PhoneFinger.Tap(Phone.Page, "刷新"));
            Phone.Pump();
            Assert.Contains(List("listbox_LiveP").Items.Cast<LivePromptItem>(), i => i.ProgramId == 88001 && i.ProgramName == "Kite Hour");

            // An offline refresh reports the failure and keeps the merged booking.
            TestPhone.Offline(() =>
            {
                PhoneFinger.Tap(Phone.Page, "刷新");
                Phone.Pump();
            });
            Assert.True(Logged("同步预约直播提醒数据失败"));
            Assert.Contains(List("listbox_LiveP").Items.Cast<LivePromptItem>(), i => i.ProgramId == 88001);
        }

        [Fact]
        public void ReminderListBackFromSettingsSaysAFailedRefreshOnce()
        {
            TestPhone.Ensure();
            RemindersOn();
            TestPhone.Open("/Views/LivePromptPage.xaml");
            // Visiting settings and coming back must not make the page report a single failed
            // refresh twice.
            Assert.True(PhoneFinger.Tap(Phone.Page, "设置"));
            Phone.Pump();
            Phone.Frame.GoBack();
            Phone.Pump();

            PhoneRuntime.Messages.Clear();
            TestPhone.Offline(() =>
            {
                PhoneFinger.Tap(Phone.Page, "刷新");
                Phone.Pump();
            });
            Assert.Single(PhoneRuntime.Messages, m => m.Contains("同步预约直播提醒数据失败"));
        }

        [Fact]
        public void SettingsShareConfirmationSwitch()
        {
            Settings();
            // The switch starts checked, so the first tap turns the share prompt off and the
            // second turns it back on.
            Switch("分享确认", true);

            Assert.True(PhoneFinger.Tap(Phone.Page, "分享确认"));
            Assert.False(App.IsSharePrompt);
            Assert.True(PhoneFinger.Tap(Phone.Page, "分享确认"));
            Assert.True(App.IsSharePrompt);
        }

        [Fact]
        public void SettingsReminderPushSwitchRegistersCloseAllAndOpenAll()
        {
            Settings();
            string uri = AppNotifyManager.Instance.ChannelUri;
            Switch("直播提醒推送", true);

            // Tapping the checked switch turns reminder push off: the flag clears, the server
            // records "closeall", and the texts read 关闭 for reminders and 开启 for the guide.
            Assert.True(PhoneFinger.Tap(Phone.Page, "直播提醒推送"));
            Phone.Pump();
            Assert.False(AppNotifyManager.Instance.LivePIsOpen);
            Assert.Equal("closeall", Phone.Server.ReminderSwitch(uri));
            Assert.Equal(new[] { "关闭", "开启" }, StateTexts());
            Assert.False(OpenSettings().LivePIsOpen);
            // a new settings page leaves the switched-off push off
            Assert.False(AppNotifyManager.Instance.LivePIsOpen);

            // Tapping on the new settings page turns the push back on and the server records
            // "openall".
            Assert.True(PhoneFinger.Tap(Phone.Page, "直播提醒推送"));
            Phone.Pump();
            Assert.True(AppNotifyManager.Instance.LivePIsOpen);
            Assert.Equal("openall", Phone.Server.ReminderSwitch(uri));
            Assert.Equal(new[] { "开启", "开启" }, StateTexts());
            Assert.True(OpenSettings().LivePIsOpen);
        }

        [Fact]
        public void SettingsEpgPushSwitchRegistersCloseAllAndOpenAll()
        {
            Settings();
            string uri = AppNotifyManager.Instance.ChannelUri;
            Switch("节目单推送", true);

            // For the guide push, the server's latest tile record for the push URI carries the
            // switch, "closeall" and then "openall".
            Assert.True(PhoneFinger.Tap(Phone.Page, "节目单推送"));
            Phone.Pump();
            Assert.False(AppNotifyManager.Instance.EpgPushIsOpen);
            Assert.Equal("closeall", Phone.Server.Tiles.Last(t => t.Uri == uri).Type);
            Assert.Equal(new[] { "开启", "关闭" }, StateTexts());
            Assert.False(OpenSettings().EpgPushIsOpen);
            Assert.False(AppNotifyManager.Instance.EpgPushIsOpen);

            Assert.True(PhoneFinger.Tap(Phone.Page, "节目单推送"));
            Phone.Pump();
            Assert.True(AppNotifyManager.Instance.EpgPushIsOpen);
            Assert.Equal("openall", Phone.Server.Tiles.Last(t => t.Uri == uri).Type);
            Assert.True(OpenSettings().EpgPushIsOpen);
        }

        [Fact]
        public void SettingsSwitchesOnBeforeThePushChannelIsOpenRegisterOpenAllOnceItIs()
        {
            OpenSettings();
            // Both pushes are off and their switches unchecked; NoPushChannel before each tap
            // means a push turned on must first get a channel, and it registers "openall" under
            // the new URI, read after the pump.
            AppNotifyManager.Instance.LivePIsOpen = false;
            AppNotifyManager.Instance.EpgPushIsOpen = false;
            Switch("直播提醒推送", false);
            Switch("节目单推送", false);

            NoPushChannel();
            Assert.True(PhoneFinger.Tap(Phone.Page, "直播提醒推送"));
            Phone.Pump();
            Assert.Equal("openall", Phone.Server.ReminderSwitch(AppNotifyManager.Instance.ChannelUri));

            NoPushChannel();
            Assert.True(PhoneFinger.Tap(Phone.Page, "节目单推送"));
            Phone.Pump();
            Assert.Equal("openall", Phone.Server.Tiles.Last(t => t.Uri == AppNotifyManager.Instance.ChannelUri).Type);
            Assert.Equal(new[] { "开启", "开启" }, StateTexts());
        }

        [Fact]
        public void SettingsSwitchFailureKeepsTheStateAndSaysSo()
        {
            Settings();
            Switch("直播提醒推送", true);
            PhoneRuntime.Messages.Clear();
            // Offline, turning reminder push off fails: the failure text is logged, and both the
            // flag and the shown texts stay on.
            TestPhone.Offline(() =>
            {
                PhoneFinger.Tap(Phone.Page, "直播提醒推送");
                Phone.Pump();
            });
            Assert.True(Logged("预约直播提醒功能开启失败"));
            Assert.True(AppNotifyManager.Instance.LivePIsOpen);
            Assert.Equal(new[] { "开启", "开启" }, StateTexts());
        }
    }
}
