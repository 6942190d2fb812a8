/*
 * Checks the app's video browsing against the catalogue of the test server in Phone.Server: the
 * home page's "more" list, a headline's video page, the column pages, and the menus and buttons on
 * them. Each test reaches its page the way a user would, through PhoneFinger taps, picks and
 * scrolls on the simulated phone. It calls Phone.Pump after every step so that queued navigation,
 * requests and callbacks finish before the asserts. Expected lists are computed from the catalogue
 * with Newest rather than written out. CommCenter's models, favourites, share settings and Start
 * tiles outlive a test, so helpers such as NotHeld and WithOldVideos, and the try/finally blocks,
 * choose or restore the state that later tests rely on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using BRIVITRO.UserWP7Control;
using Microsoft.Phone.Shell;
using PhoneHost;
using Server;
using Xunit;

namespace BRIVITRO.Tests
{
    /// <summary>More home videos, a headline's videos and a column's videos, as the main page opens them.</summary>
    public class BrowseVideosTests
    {
        static ListBox List(string name)
        {
            // The name is looked up on whichever page is current at the time of the call, so after
            // a navigation the same name finds the new page's list; the cast throws if the element
            // found is not a ListBox.
            return (ListBox)PhoneFinger.Find(Phone.Page, name);
        }

        static string[] Names(ListBox list)
        {
            // Cast throws if an item is not a VodItem, so this works only on the video lists, not
            // on the column list (ColumnItem) or the live list.
            return list.Items.Cast<VodItem>().Select(v => v.Name).ToArray();
        }

        /// <summary>The first text the item template shows for the item at this index.</summary>
        static string Shown(string list, int index)
        {
            // RealizeItem builds the item's container so its template exists; the tests compare
            // the first TextBlock in tree order with the item's Name, so that TextBlock is
            // expected to show the name.
            return PhoneFinger.Descendants(List(list).RealizeItem(index)).OfType<TextBlock>().First().Text;
        }

        static IEnumerable<Video> Newest(Func<Video, bool> which)
        {
            // The query is lazy, so each enumeration reads Catalogue.Videos as it is at that
            // moment and videos added inside WithOldVideos are counted; ordering by AddTimeMs with
            // the newest first is the order the pages are expected to list.
            return Phone.Server.Catalogue.Videos.Where(which).OrderByDescending(v => v.AddTimeMs);
        }

        static void Back()
        {
            Phone.Frame.PressBack();
            // Pumping after the back press lets the returning page's navigation handlers run
            // before the next step reads Phone.Page.
            Phone.Pump();
        }

        /// <summary>The start page's column list. A main page made anew (some tests make one) does not show the list its model already holds: it is refreshed then.</summary>
        static ColumnItem[] Columns()
        {
            TestPhone.Home();
            // Home makes the main page current, and panorama item 1 holds the column list.
            PhoneFinger.Pick(Phone.Page, "MPanorama", 1);
            Phone.Pump();
            if (List("listbox_Column").Items.Count == 0)
            {
                PhoneFinger.Tap(Phone.Page, "refresh");
                Phone.Pump();
            }
            // The items come back in list order, which is the order OpenColumn's index picks from.
            return List("listbox_Column").Items.Cast<ColumnItem>().ToArray();
        }

        /// <summary>Opens the column at this index from the main page's column list.</summary>
        static ColumnItem OpenColumn(int index)
        {
            // Columns leaves the main page current with the column list shown, which the pick on
            // listbox_Column needs; the pick then navigates to the column's page, so the item has
            // to be read first.
            ColumnItem column = Columns()[index];
            PhoneFinger.Pick(Phone.Page, "listbox_Column", index);
            Phone.Pump();
            return column;
        }

        /// <summary>Among these column indexes, the first whose videos the column model does not hold (else the page shows what it holds).</summary>
        static int NotHeld(params int[] indexes)
        {
            // For example, with the model holding column 1's videos, NotHeld(1, 2) gives 2; First
            // throws InvalidOperationException if every given index names the held column.
            return indexes.First(i => Phone.Server.Catalogue.Columns[i].Name != CommCenter.Instance.GetColumnDataModel().Column);
        }

        /// <summary>Opens a page with an item handed over in the root's DataContext, as the app does.</summary>
        static void OpenWith(string uri, object item)
        {
            // The item is placed after Navigate and before Pump, so it is already on the root when
            // the queued navigation runs and the new page reads it.
            Phone.Frame.Navigate(new Uri(uri, UriKind.Relative));
            ((FrameworkElement)Application.Current.RootVisual).DataContext = item;
            Phone.Pump();
        }

        /// <summary>Runs the action and gives the URI the app then navigates to; the navigation is stopped there (the target pages come with other issues).</summary>
        static string HandOver(Action act)
        {
            string to = null;
            // Cancelling keeps the current page and back stack, so the test can go on from the
            // same page. If several navigations start, the last URI wins; if none starts, the
            // result is null, which the share test checks.
            NavigatingCancelEventHandler stop = (s, e) => { to = e.Uri.OriginalString; e.Cancel = true; };
            Phone.Frame.Navigating += stop;
            try
            {
                act();
                Phone.Pump();
            }
            finally
            {
                // Unhooked in finally so that an action which throws does not leave later
                // navigations cancelled.
                Phone.Frame.Navigating -= stop;
            }
            return to;
        }

        /// <summary>Gives the column old videos beyond its first page for the duration of the action.</summary>
        static void WithOldVideos(string column, int count, Action act)
        {
            // Builds count videos with ids 990001 upward and names "Archive 1" upward, spaced one
            // day apart, so that sorted newest first they come after the column's first page.
            // Added is formatted with the invariant culture so the device culture cannot change
            // the text.
            List<Video> old = Enumerable.Range(1, count).Select(i => new Video
            {
                Id = (ulong)(990000 + i), Name = "Archive " + i, Column = column, Channel = "", Duration = 60,
                Added = new DateTime(2001, 1, 1).AddDays(i).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            }).ToList();
            Phone.Server.Catalogue.Videos.AddRange(old);
            try
            {
                act();
            }
            finally
            {
                // Removing them in finally restores the catalogue even when an assertion inside
                // act fails.
                Phone.Server.Catalogue.Videos.RemoveAll(old.Contains);
            }
        }

        [Fact]
        public void HomeMoreShowsTheNextVideosAndMoreAtTheEnd()
        {
            TestPhone.Home();
            Assert.True(PhoneFinger.Tap(Phone.Page, "more"));
            Phone.Pump();

            // The list must hold the 16th to 30th newest videos (Skip(15).Take(15)), the page
            // after the 15 on the home page.
            Assert.StartsWith("/Views/HomeShowPage.xaml?StartCount=15&BTime=", Phone.Frame.CurrentSource.OriginalString);
            Assert.Equal(Newest(v => true).Skip(15).Take(15).Select(v => v.Name), Names(List("listbox_HMore")));

            // Scrolling to the end fetches the next page: the list grows to the 16th to 45th
            // newest, 30 items.
            PhoneFinger.Scroll(Phone.Page, "listbox_HMore");
            Phone.Pump();
            Assert.Equal(Newest(v => true).Skip(15).Take(30).Select(v => v.Name), Names(List("listbox_HMore")));

            Back();
            // Going back must empty the shared home-more model.
            Assert.Empty(CommCenter.Instance.GetHomeMoreDataModel().VodItems);
        }

        [Fact]
        public void HomeRefreshedWhileLoadingKeepsTheNewAnswer()
        {
            TestPhone.Ensure();
            List<CompletedState> states = new List<CompletedState>();
            // Both requests are sent before any pump; only one completion, ReqSuccessed, reaches
            // the callbacks, and the model ends up with the newest 15.
            CommCenter.Instance.UpdateHomeData((s, e) => states.Add(e.State));
            CommCenter.Instance.UpdateHomeData((s, e) => states.Add(e.State));
            Phone.Pump();

            Assert.Equal(new[] { CompletedState.ReqSuccessed }, states);
            Assert.Equal(Newest(v => true).Take(15).Select(v => v.Id), CommCenter.Instance.GetHomeDataModel().VodItems.Select(v => v.Id));
        }

        [Fact]
        public void HomeGroupsAskedBeforeTheFetchFollowTheVideos()
        {
            TestPhone.Ensure();
            HomeDataModel model = new HomeDataModel();
            // A fresh model asked for groups before it has data gives none.
            Assert.Empty(model.GetVodGroupItems());
            model.GetData("http://203.0.113.10/fcgi-bin/wvodlist", HomeDataResolve.ResolveData, null);
            Phone.Pump();

            Assert.NotEmpty(model.VodItems);
            // Group keys must be the videos' columns in the order each first appears, since
            // Distinct keeps first-appearance order and Assert.Equal compares in order.
            Assert.Equal(model.VodItems.Select(v => v.Column).Distinct(), model.GetVodGroupItems().Select(g => g.Key));
        }

        [Fact]
        public void HeadlineOpensItsVideosUnderItsDescription()
        {
            TestPhone.Home();
            FrameworkElement canvas = PhoneFinger.Find(Phone.Page, "canvas");
            // At most five taps on ">"; the loop stops at the first headline whose Type is not
            // Pic, the kind expected to open a video list.
            for (int i = 0; i < 5 && ((HeadPicItem)canvas.DataContext).Type == HeadPicItemType.Pic; i++)
            {
                PhoneFinger.Tap(Phone.Page, ">");
            }
            HeadPicItem head = (HeadPicItem)canvas.DataContext;
            Assert.True(PhoneFinger.Tap(Phone.Page, "canvas"));
            Phone.Pump();

            Assert.Equal("/Views/HeadPicVodPage.xaml", Phone.Frame.CurrentSource.OriginalString);
            // The title shows the headline's Description, and the list holds the picture's videos
            // in the picture's own order, not newest first.
            Assert.Equal(head.Description, ((TextBlock)PhoneFinger.Find(Phone.Page, "PageTitle")).Text);
            HeadPicture picture = Phone.Server.Catalogue.HeadPictures.Single(p => p.Id == head.Id);
            Assert.Equal(picture.Videos.Select(id => Phone.Server.Catalogue.Video(id).Name), Names(List("listbox_Vod")));
            Assert.Equal(Names(List("listbox_Vod"))[0], Shown("listbox_Vod", 0));
            Back();
        }

        [Fact]
        public void ColumnListRefetchedWhileLoadingKeepsTheNewAnswer()
        {
            // Columns() loads the list first, so the count comes from a loaded model before the
            // two overlapping requests.
            int count = Columns().Length;
            List<CompletedState> states = new List<CompletedState>();
            CommCenter.Instance.UpdateColumnsListData((s, e) => states.Add(e.State));
            CommCenter.Instance.UpdateColumnsListData((s, e) => states.Add(e.State));
            Phone.Pump();

            Assert.Equal(new[] { CompletedState.ReqSuccessed }, states);
            // The list keeps its size after the overlapping requests instead of gaining a second
            // copy.
            Assert.Equal(count, CommCenter.Instance.GetColumnsListModel().ColumnItems.Count);
        }

        [Fact]
        public void ColumnShowsItsVideosBackgroundRefreshAndMore()
        {
            TestPhone.Ensure();
            // NotHeld forces the page to fetch instead of showing what the model already holds.
            int at = NotHeld(1, 2);
            Column column = Phone.Server.Catalogue.Columns[at];
            string name = column.Name;
            WithOldVideos(name, 10, () =>
            {
                OpenColumn(at);
                // Ten old videos were added, but the first page still shows only the newest 15.
                Assert.Equal(Newest(v => v.Column == name).Take(15).Select(v => v.Name), Names(List("listbox_Column")));
                Assert.Equal(Names(List("listbox_Column"))[0], Shown("listbox_Column", 0));
                ImageBrush bg = (ImageBrush)((Grid)PhoneFinger.Find(Phone.Page, "LayoutRoot")).Background;
                Assert.Equal(column.BgPic, ((BitmapImage)bg.ImageSource).UriSource.OriginalString);

                VodItem first = (VodItem)List("listbox_Column").Items[0];
                // UpLoad reports one play of the first video to the server; after the 刷新 tap the
                // refreshed first item must show one more play than before, which proves the data
                // was fetched again.
                UploadPlayCounts.UpLoad("http://203.0.113.10/fcgi-bin/wplaylog", first.Id);
                Phone.Pump();
                Assert.True(PhoneFinger.Tap(Phone.Page, "刷新"));
                Phone.Pump();
                Assert.Equal(first.PlayCounts + 1, ((VodItem)List("listbox_Column").Items[0]).PlayCounts);

                // A single scroll must bring in everything else, the ten old videos included, so
                // the list then equals the whole column, newest first.
                PhoneFinger.Scroll(Phone.Page, "listbox_Column");
                Phone.Pump();
                Assert.Equal(Newest(v => v.Column == name).Select(v => v.Name), Names(List("listbox_Column")));
                Back();
            });
        }

        [Fact]
        public void ColumnVideosRefreshedWhileLoadingKeepTheNewAnswer()
        {
            TestPhone.Ensure();
            string name = Phone.Server.Catalogue.Columns[1].Name;
            List<CompletedState> states = new List<CompletedState>();
            CommCenter.Instance.UpdateColumnData(name, (s, e) => states.Add(e.State));
            CommCenter.Instance.UpdateColumnData(name, (s, e) => states.Add(e.State));
            Phone.Pump();

            Assert.Equal(new[] { CompletedState.ReqSuccessed }, states);
            Assert.Equal(Newest(v => v.Column == name).Take(15).Select(v => v.Id), CommCenter.Instance.GetColumnDataModel().VodItems.Select(v => v.Id));
        }

        [Fact]
        public void ColumnPagingCutOffByTombstoneIsSentAgain()
        {
            TestPhone.Ensure();
            int at = NotHeld(1, 2);
            string name = Phone.Server.Catalogue.Columns[at].Name;
            WithOldVideos(name, 10, () =>
            {
                OpenColumn(at);
                // The scroll is not pumped, so the paging request is still in flight when the
                // process is tombstoned.
                PhoneFinger.Scroll(Phone.Page, "listbox_Column");
                // the process is dropped with the request in flight, whose answer never comes
                PhoneApplicationService.Current.RaiseDeactivated();
                Phone.Frame.Tombstone();
                // CancelWorking drops that request so its answer never arrives; the reactivated
                // page must send the paging request again for the pump to show the full column.
                CommCenter.Instance.GetColumnDataModel().CancelWorking();
                PhoneApplicationService.Current.RaiseActivated(false);
                Phone.Frame.Reactivate();
                Phone.Pump();
                Assert.Equal(Newest(v => v.Column == name).Select(v => v.Name), Names(List("listbox_Column")));
                Back();
            });
        }

        [Fact]
        public void PinnedColumnOpensByItsTitle()
        {
            ColumnItem column = OpenColumn(3);
            // Application bar button 1 is the pin button, and it is expected to be disabled once a
            // tile for this column exists.
            ApplicationBarIconButton pin = (ApplicationBarIconButton)Phone.Page.ApplicationBar.Buttons[1];
            string uri = "/Views/CustomColumnPage.xaml?DefaultTitle=" + Uri.EscapeDataString(column.Name);
            // A tile may be left from an earlier run or test, so the pin is tapped only when none
            // exists; either way the tile with the escaped column name must exist afterwards.
            if (!ShellTile.ActiveTiles.Any(t => t.NavigationUri.OriginalString == uri))
            {
                Assert.True(pin.IsEnabled);
                Assert.True(PhoneFinger.Tap(Phone.Page, "固定"));
                Phone.Pump();
            }
            Assert.Contains(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == uri);
            Assert.False(pin.IsEnabled);
            Back();
            // Opening column 0 makes the column model hold another column, so the tile launch
            // below cannot reuse the held data.
            OpenColumn(0);
            Back();

            // Launched from the tile, the page gets no item handed over (and the column model holds another column):
            // it asks for the column by its title.
            OpenWith(uri, null);
            Assert.Equal(Newest(v => v.Column == column.Name).Select(v => v.Name), Names(List("listbox_Column")));
            ImageBrush bg = (ImageBrush)((Grid)PhoneFinger.Find(Phone.Page, "LayoutRoot")).Background;
            Assert.Equal(column.BgPicUrl, ((BitmapImage)bg.ImageSource).UriSource.OriginalString);
            Assert.False(((ApplicationBarIconButton)Phone.Page.ApplicationBar.Buttons[1]).IsEnabled);
            Back();
        }

        [Fact]
        public void ColumnPageShowsMoreOnItsButtonAndPinsToStart()
        {
            TestPhone.Ensure();
            // Columns 2 and 3 are the candidates here; NotHeld keeps the page from showing data
            // the model already holds.
            int at = NotHeld(2, 3);
            string name = Phone.Server.Catalogue.Columns[at].Name;
            WithOldVideos(name, 5, () =>
            {
                ColumnItem column = Columns()[at];
                OpenWith("/Views/ColumnPage.xaml", column);
                Assert.Equal(Newest(v => v.Column == name).Take(15).Select(v => v.Name), Names(List("listbox_Column")));
                Assert.Equal(Names(List("listbox_Column"))[0], Shown("listbox_Column", 0));

                // With five old videos added, 更多 must add them after the first 15 so that the
                // whole column is shown.
                Assert.True(PhoneFinger.Tap(Phone.Page, "更多"));
                Phone.Pump();
                Assert.Equal(Newest(v => v.Column == name).Select(v => v.Name), Names(List("listbox_Column")));

                // The tile is pinned only if AppTitlesManager does not list the name yet; this
                // tile targets MainPage with the name unescaped, unlike the column tile in
                // PinnedColumnOpensByItsTitle.
                if (!AppTitlesManager.Instance.IsExist(name))
                {
                    Assert.True(PhoneFinger.Tap(Phone.Page, "磁贴"));
                    Phone.Pump();
                }
                Assert.Contains(ShellTile.ActiveTiles, t => t.NavigationUri.OriginalString == "/MainPage.xaml?DefaultTitle=" + name);
                Back();
            });
        }

        [Fact]
        public void ColumnPageAfterPagingTombstoneAndRetry()
        {
            TestPhone.Ensure();
            int at = NotHeld(2, 3);
            string name = Phone.Server.Catalogue.Columns[at].Name;
            WithOldVideos(name, 5, () =>
            {
                OpenWith("/Views/ColumnPage.xaml", Columns()[at]);
                Assert.True(PhoneFinger.Tap(Phone.Page, "更多"));
                Phone.Pump();
                // Once paging has finished, the page's more progress bar must be hidden.
                Assert.False(((Views.ColumnPage)Phone.Page).MoreProgressBarIsVisible);

                // paging cut off by tombstoning leaves the refresh working
                Assert.True(PhoneFinger.Tap(Phone.Page, "更多"));
                // The second 更多 tap is tombstoned before any pump, so its answer is lost; the 更新
                // refresh after it must still run and show the extra play.
                Phone.Tombstone();
                VodItem first = (VodItem)List("listbox_Column").Items[0];
                UploadPlayCounts.UpLoad("http://203.0.113.10/fcgi-bin/wplaylog", first.Id);
                Phone.Pump();
                Assert.True(PhoneFinger.Tap(Phone.Page, "更新"));
                Phone.Pump();
                Assert.Equal(first.PlayCounts + 1, ((VodItem)List("listbox_Column").Items[0]).PlayCounts);

                // after a retry the error bar still shows the next failure
                ErrorBar bar = (ErrorBar)PhoneFinger.Find(Phone.Page, "ColumnErrorBar");
                // Two rounds: each offline 更新 must show the error bar, and the retry button's
                // click, back online, must hide it; the second round checks that the bar still
                // appears after a retry.
                for (int i = 0; i < 2; i++)
                {
                    TestPhone.Offline(() =>
                    {
                        PhoneFinger.Tap(Phone.Page, "更新");
                        Phone.Pump();
                    });
                    Assert.Equal(Visibility.Visible, bar.Visibility);
                    PhoneFinger.Descendants(bar).OfType<Button>().Single().RaiseClick();
                    Phone.Pump();
                    Assert.Equal(Visibility.Collapsed, bar.Visibility);
                }
                Back();
            });
        }

        [Fact]
        public void PlayHandsTheVideoToThePlayerAndCountsIt()
        {
            TestPhone.Home();
            PhoneFinger.Tap(Phone.Page, "more");
            Phone.Pump();
            VodItem item = (VodItem)List("listbox_HMore").Items[2];
            ulong plays = Phone.Server.Catalogue.Video(item.Id).PlayCount;

            // The "play" item menu hands over this same VodItem through the root's DataContext,
            // and the server counts one play before the player page would open.
            Assert.Equal("/Views/VodPlayer.xaml", HandOver(() => PhoneFinger.ItemMenu(Phone.Page, "listbox_HMore", 2, "play")));
            Assert.Same(item, ((FrameworkElement)Application.Current.RootVisual).DataContext);
            Assert.Equal(plays + 1, Phone.Server.Catalogue.Video(item.Id).PlayCount);

            VodItem tapped = (VodItem)List("listbox_HMore").Items[3];
            // A plain pick also plays the video, and afterwards the list's selection is reset to
            // -1.
            Assert.Equal("/Views/VodPlayer.xaml", HandOver(() => PhoneFinger.Pick(Phone.Page, "listbox_HMore", 3)));
            Assert.Same(tapped, ((FrameworkElement)Application.Current.RootVisual).DataContext);
            Assert.Equal(-1, List("listbox_HMore").SelectedIndex);
            Back();
        }

        [Fact]
        public void FavouriteStoresTheVideoAndCountsIt()
        {
            OpenColumn(4);
            // The first item that is not yet a favourite, so 收藏 has something to store.
            int index = List("listbox_Column").Items.Cast<VodItem>().ToList().FindIndex(v => !DataManager.Instance.HasCollection(v.Id));
            VodItem item = (VodItem)List("listbox_Column").Items[index];
            ulong saves = Phone.Server.Catalogue.Video(item.Id).SaveCount;

            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Column", index, "收藏"));
            Phone.Pump();

            // The favourite is stored locally, flagged on the shown item and counted once on the
            // server.
            Assert.True(DataManager.Instance.HasCollection(item.Id));
            Assert.True(item.IsFav);
            Assert.Equal(saves + 1, Phone.Server.Catalogue.Video(item.Id).SaveCount);
            Back();
        }

        [Fact]
        public void ShareAsksForAnAccountOrOpensTheConfirmation()
        {
            ColumnItem column = OpenColumn(0);
            VodItem item = (VodItem)List("listbox_Column").Items[1];
            // The share prompt and every account binding are app-wide, so they are saved here and
            // restored in finally.
            bool prompt = App.IsSharePrompt;
            bool[] bound = ShareManager.Instance.ShareList.Select(s => s.IsBind).ToArray();
            try
            {
                foreach (ShareInterface s in ShareManager.Instance.ShareList) s.IsBind = false;
                PhoneRuntime.Messages.Clear();
                // With no account bound, share navigates nowhere (HandOver gives null) and shows
                // the toast asserted next.
                Assert.Null(HandOver(() => PhoneFinger.ItemMenu(Phone.Page, "listbox_Column", 1, "分享")));
                Assert.Contains("[Toast] 分享: 抱歉，未发现任何绑定，点击本提示进入分享设置画面。", PhoneRuntime.Messages);

                ShareManager.Instance.SWeiBo.IsBind = true;
                App.IsSharePrompt = true;
                string share = "/Views/ShareShowPage.xaml?ShareMsg=";
                // With one account bound and the prompt on, sharing the item opens ShareShowPage
                // with ShareMsgHelper.m_sFormat filled with the item name and escaped into the
                // URI; sharing the column (分享栏目) fills it with "精选名栏" followed by the column name.
                Assert.Equal(share + Uri.EscapeDataString(string.Format(ShareMsgHelper.m_sFormat, item.Name)),
                    HandOver(() => PhoneFinger.ItemMenu(Phone.Page, "listbox_Column", 1, "分享")));
                Assert.Equal(share + Uri.EscapeDataString(string.Format(ShareMsgHelper.m_sFormat, "精选名栏" + column.Name)),
                    HandOver(() => PhoneFinger.Tap(Phone.Page, "分享栏目")));
            }
            finally
            {
                for (int i = 0; i < bound.Length; i++) ShareManager.Instance.ShareList[i].IsBind = bound[i];
                App.IsSharePrompt = prompt;
            }
            Back();
        }

        [Fact]
        public void MenuOpensSettingsFeedbackAndAbout()
        {
            OpenColumn(0);
            // The column page's menu and, below, the home "more" page's English-labelled menu lead
            // to the same settings, feedback and about URIs; HandOver stops each navigation, so
            // Back leaves the page under test.
            Assert.Equal("/Views/SettingPage.xaml", HandOver(() => PhoneFinger.Tap(Phone.Page, "设置")));
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=FBack", HandOver(() => PhoneFinger.Tap(Phone.Page, "意见反馈")));
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=About", HandOver(() => PhoneFinger.Tap(Phone.Page, "关于")));
            Back();

            TestPhone.Home();
            PhoneFinger.Tap(Phone.Page, "more");
            Phone.Pump();
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=FBack", HandOver(() => PhoneFinger.Tap(Phone.Page, "feedback")));
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=About", HandOver(() => PhoneFinger.Tap(Phone.Page, "about")));
            Back();
        }

        [Fact]
        public void FailedFirstLoadShowsErrorBarAndRetryLoads()
        {
            // Only columns the model does not hold, and a headline that is not Pic, so every page
            // below has to fetch.
            ColumnItem[] columns = Columns().Where(c => c.Name != CommCenter.Instance.GetColumnDataModel().Column).ToArray();
            HeadPicItem head = CommCenter.Instance.GetHomeDataModel().HeadPicItems.First(h => h.Type != HeadPicItemType.Pic);
            var pages = new[]
            {
                new { Uri = "/Views/HomeShowPage.xaml?StartCount=15&BTime=0", Item = (object)null, Bar = "HMoreErrorBar", List = "listbox_HMore" },
                new { Uri = "/Views/HeadPicVodPage.xaml", Item = (object)head, Bar = "PicVodErrorBar", List = "listbox_Vod" },
                new { Uri = "/Views/CustomColumnPage.xaml", Item = (object)columns[0], Bar = "ColumnErrorBar", List = "listbox_Column" },
                new { Uri = "/Views/ColumnPage.xaml", Item = (object)columns[1], Bar = "ColumnErrorBar", List = "listbox_Column" },
            };
            foreach (var p in pages)
            {
                TestPhone.Offline(() =>
                {
                    // Each page is opened offline; the error bar must then show with a message
                    // while the list stays collapsed.
                    OpenWith(p.Uri, p.Item);
                });
                ErrorBar bar = (ErrorBar)PhoneFinger.Find(Phone.Page, p.Bar);
                Assert.Equal(Visibility.Visible, bar.Visibility);
                Assert.False(string.IsNullOrEmpty(bar.SubText));
                Assert.Equal(Visibility.Collapsed, List(p.List).Visibility);

                // The retry click, back online, must hide the bar and show a filled list.
                PhoneFinger.Descendants(bar).OfType<Button>().Single().RaiseClick();
                Phone.Pump();

                Assert.Equal(Visibility.Collapsed, bar.Visibility);
                Assert.Equal(Visibility.Visible, List(p.List).Visibility);
                Assert.NotEmpty(List(p.List).Items);
                Back();
            }
        }

        [Fact]
        public void ColumnRestoredInANewProcessFollowsFavourites()
        {
            TestPhone.Ensure();
            // A model fetched outside CommCenter is put in PhoneApplicationService.State under
            // "ColumnDataModel" before Activated, as a restored process would find it.
            ColumnDataModel model = new ColumnDataModel();
            model.GetData("http://203.0.113.10/fcgi-bin/wcolumnlist", Phone.Server.Catalogue.Columns[1].Name, VodDataResolve.ResolveData, null);
            Phone.Pump();
            PhoneApplicationService.Current.State["ColumnDataModel"] = model;
            CommCenter.Instance.Activated();
            VodItem item = model.VodItems.First(v => !v.IsFav);

            // AddFavItem gets a new VodItem with only the same Id, Name and VodUrl, yet the item
            // in the restored model must become IsFav, so favourites have to reach it by Id.
            Assert.True(new CommonMethod().AddFavItem(new VodItem { Id = item.Id, Name = item.Name, VodUrl = item.VodUrl }));
            Phone.Pump();

            Assert.True(item.IsFav);
        }

        [Fact]
        public void ColumnComesBackAfterTombstone()
        {
            OpenColumn(2);
            string[] shown = Names(List("listbox_Column"));

            // The tombstone must bring back the same page, CustomColumnPage (where OpenColumn
            // leads), with the same list in the same order.
            Phone.Tombstone();

            Assert.Equal("/Views/CustomColumnPage.xaml", Phone.Frame.CurrentSource.OriginalString);
            Assert.Equal(shown, Names(List("listbox_Column")));
            Back();
        }
    }
}
