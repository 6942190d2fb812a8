/*
 * Drives the app's pages through the test phone host to check the video player, the play history
 * and the favourites list. Small helpers find named controls on whatever page is current, read
 * item ids out of lists, scroll a list to its end and press Back. Each test checks both what the
 * page shows and what the server catalogue and the DataManager stores record. Every interaction is
 * followed by Phone.Pump so queued work runs before the asserts, and tests end with Back so the
 * next one starts from a known page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using BRIVITRO.UserWP7Control;
using CustomControl;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneHost;
using Server;
using Xunit;

namespace BRIVITRO.Tests
{
    public class PlayHistoryFavouritesTests
    {
        /// <summary>
        /// Looks the name up on the page that is current at the moment of the call; the `as` cast
        /// yields null when the element found is not a T.
        /// </summary>
        static T Named<T>(string name) where T : class
        {
            return PhoneFinger.Find(Phone.Page, name) as T;
        }

        /// <summary>
        /// Ensure comes before Home so the host is set up; the page returned is the one Home leaves
        /// current.
        /// </summary>
        static PhoneApplicationPage Home()
        {
            TestPhone.Ensure();
            TestPhone.Home();
            return Phone.Page;
        }

        static VodItem HomeItem(int index)
        {
            // The direct cast throws InvalidCastException if the home list ever holds something
            // other than a VodItem.
            return (VodItem)Named<ListBox>("HomeListBox").Items[index];
        }

        /// <summary>
        /// Builds the media address the player is expected to open, for example id 7 and n 2 give
        /// Catalogue.Host + "/vod/7_2.mp4".
        /// </summary>
        static string Chapter(ulong id, int n)
        {
            return Catalogue.Host + "/vod/" + id + "_" + n + ".mp4";
        }

        /// <summary>
        /// Reads the server-side record, so play and save counts can be compared before and after
        /// an action.
        /// </summary>
        static Video Video(ulong id)
        {
            return Phone.Server.Catalogue.Video(id);
        }

        /// <summary>
        /// Copies only Id, Name and VodUrl, which is all the history and favourite helpers are
        /// given here.
        /// </summary>
        static VodItem Item(Video v)
        {
            return new VodItem { Id = v.Id, Name = v.Name, VodUrl = v.VodUrl };
        }

        static ulong[] Ids(ListBox list)
        {
            // History and home lists hold VodItem while the favourites list holds FavVodItem; any
            // other item type makes the cast throw.
            return list.Items.Cast<object>().Select(o => o is VodItem ? ((VodItem)o).Id : ((FavVodItem)o).Id).ToArray();
        }

        /// <summary>The list comes to rest at its end (the page asks for more).</summary>
        static void ScrollToEnd(ListBox list)
        {
            // Uses the first ScrollViewer inside the list's visual tree; First throws if the
            // template has none.
            ScrollViewer viewer = PhoneFinger.Descendants(list).OfType<ScrollViewer>().First();
            // Scrolling to ScrollableHeight is the offset the page treats as the end and answers
            // by loading the next page.
            viewer.RaiseScroll(viewer.ScrollableHeight);
            Phone.Pump();
        }

        static void Back()
        {
            Phone.Frame.PressBack();
            Phone.Pump();
        }

        /// <summary>
        /// Assumes the button's content is an Image whose source is a BitmapImage; callers compare
        /// only the file name at the end of the URI.
        /// </summary>
        static string Icon(Button button)
        {
            return ((BitmapImage)((Image)button.Content).Source).UriSource.OriginalString;
        }

        [Fact]
        public void PlayingFromAListOpensTheFirstChapterAndRecordsThePlay()
        {
            PhoneApplicationPage home = Home();
            VodItem item = HomeItem(1);
            // Captured before the pick so the server-side count can be checked for an increase of
            // exactly one.
            ulong plays = Video(item.Id).PlayCount;

            PhoneFinger.Pick(home, "HomeListBox", 1);
            Phone.Pump();

            Assert.Equal("/Views/VodPlayer.xaml", Phone.Frame.CurrentSource.OriginalString);
            Assert.Equal(Chapter(item.Id, 1), Named<MediaElement>("vodplayer").Source.OriginalString);
            Assert.Equal(item.Name, Named<TextBlock>("MedieTitle").Text);
            Assert.Equal(Visibility.Collapsed, Named<ErrorBar>("VodUrlErrorBar").Visibility);
            Assert.Equal(plays + 1, Video(item.Id).PlayCount);
            // GetHistoryRecords(0, 1) returns the newest record, so the played item must now head
            // the history.
            Assert.Equal(item.Id, DataManager.Instance.GetHistoryRecords(0, 1)[0].Id);
            Back();
        }

        [Fact]
        public void PlayerStepsThroughChaptersAndFollowsTheMediaElement()
        {
            PhoneApplicationPage home = Home();
            // FindIndex gives -1 when no odd id is listed, and HomeItem(-1) would then throw; the
            // asserts below treat chapter 3 as this video's last chapter.
            int index = Named<ListBox>("HomeListBox").Items.Cast<VodItem>().ToList().FindIndex(v => v.Id % 2 == 1);
            ulong id = HomeItem(index).Id;
            PhoneFinger.Pick(home, "HomeListBox", index);
            Phone.Pump();
            MediaElement player = Named<MediaElement>("vodplayer");
            ImageButton prev = Named<ImageButton>("PrevVod"), next = Named<ImageButton>("NextVod");

            // On chapter 1 the previous-chapter button starts disabled.
            Assert.False(prev.IsEnabled);
            PhoneFinger.Tap(Phone.Page, "NextVod");
            Phone.Pump();
            PhoneFinger.Tap(Phone.Page, "NextVod");
            Phone.Pump();
            Assert.Equal(Chapter(id, 3), player.Source.OriginalString);
            // Two NextVod taps reach chapter 3, and NextVod is disabled there because no later
            // chapter exists.
            Assert.False(next.IsEnabled);
            PhoneFinger.Tap(Phone.Page, "PrevVod");
            Phone.Pump();
            Assert.Equal(Chapter(id, 2), player.Source.OriginalString);
            Assert.True(prev.IsEnabled && next.IsEnabled);
            // A finished chapter moves the player on just as NextVod does: from chapter 2 to
            // chapter 3.
            player.RaiseMediaEnded();
            Phone.Pump();
            Assert.Equal(Chapter(id, 3), player.Source.OriginalString);

            // The control bar's two plain buttons: play/pause, then full screen.
            Button[] buttons = PhoneFinger.Descendants(Named<Grid>("ControlBar")).OfType<Button>().Where(b => !(b is ImageButton)).ToArray();
            Assert.Equal(MediaElementState.Playing, player.CurrentState);
            // The play/pause icon shows the action available, so after pausing it shows play.png.
            buttons[0].RaiseClick();
            Phone.Pump();
            Assert.Equal(MediaElementState.Paused, player.CurrentState);
            Assert.EndsWith("play.png", Icon(buttons[0]));
            buttons[0].RaiseClick();
            // The resume is only seen after one second of timers has elapsed and the queue has
            // been pumped.
            PhoneRuntime.ElapseTimers(TimeSpan.FromSeconds(1));
            Phone.Pump();
            Assert.Equal(MediaElementState.Playing, player.CurrentState);
            Assert.EndsWith("pause.png", Icon(buttons[0]));
            // The full-screen toggle changes its icon without a Pump, first to normal.png and back
            // to full.png.
            buttons[1].RaiseClick();
            Assert.EndsWith("normal.png", Icon(buttons[1]));
            buttons[1].RaiseClick();
            Assert.EndsWith("full.png", Icon(buttons[1]));

            // Setting the slider to 42 and pressing play seeks to 42 seconds, which TimeText shows
            // as hh:mm:ss before the slash.
            Named<CustomSlider>("SliderBar").Value = 42;
            buttons[0].RaiseClick();
            PhoneRuntime.ElapseTimers(TimeSpan.FromSeconds(1));
            Phone.Pump();
            Assert.Equal(42, (int)player.Position.TotalSeconds);
            Assert.StartsWith("00:00:42/", Named<TextBlock>("TimeText").Text);
            Back();
        }

        [Fact]
        public void FailedMediaWaitsForPlayToOpenItAgain()
        {
            PhoneApplicationPage home = Home();
            ulong id = HomeItem(0).Id;
            PhoneFinger.Pick(home, "HomeListBox", 0);
            Phone.Pump();
            MediaElement player = Named<MediaElement>("vodplayer");
            Button play = PhoneFinger.Descendants(Named<Grid>("ControlBar")).OfType<Button>().First(b => !(b is ImageButton));
            // Cleared so the checks below only see messages logged from the failure onward.
            PhoneRuntime.Messages.Clear();

            player.RaiseMediaFailed("stream gone");
            Phone.Pump();
            // A failed media open is not retried on its own; the button falls back to showing
            // play.png.
            Assert.DoesNotContain(PhoneRuntime.Messages, m => m.StartsWith("[Media] open"));
            Assert.EndsWith("play.png", Icon(play));

            play.RaiseClick();
            Phone.Pump();
            // Pressing play reopens chapter 1 and logs "[Media] open " followed by its address.
            Assert.Contains("[Media] open " + Chapter(id, 1), PhoneRuntime.Messages);
            Assert.Equal(MediaElementState.Playing, player.CurrentState);
            Back();
        }

        [Fact]
        public void LeavingThePlayerStopsItsTimers()
        {
            PhoneFinger.Pick(Home(), "HomeListBox", 0);
            Phone.Pump();
            TextBlock time = Named<TextBlock>("TimeText");
            // The TextBlock is kept after leaving, so any timer still running would overwrite its
            // text.
            Back();

            // A sentinel value: if it survives a second of timers, the player's timers stopped
            // when the page was left.
            time.Text = "left";
            PhoneRuntime.ElapseTimers(TimeSpan.FromSeconds(1));
            Phone.Pump();
            Assert.Equal("left", time.Text);
        }

        [Fact]
        public void FailedUrlRequestShowsTheErrorBarAndRetryPlays()
        {
            PhoneApplicationPage home = Home();
            VodItem item = HomeItem(2);
            // The pick runs offline so the request for the video's address fails.
            TestPhone.Offline(() =>
            {
                PhoneFinger.Pick(home, "HomeListBox", 2);
                Phone.Pump();
            });
            ErrorBar bar = Named<ErrorBar>("VodUrlErrorBar");
            Assert.Equal(Visibility.Visible, bar.Visibility);
            Assert.Equal(App.ErrorString, bar.SubText);
            // No source is set while the address request has failed.
            Assert.Null(Named<MediaElement>("vodplayer").Source);

            // The error bar's only button is its retry; Single throws if there is not exactly one.
            PhoneFinger.Descendants(bar).OfType<Button>().Single().RaiseClick();
            Phone.Pump();

            Assert.Equal(Visibility.Collapsed, bar.Visibility);
            Assert.Equal(Chapter(item.Id, 1), Named<MediaElement>("vodplayer").Source.OriginalString);
            Back();
        }

        [Fact]
        public void HistoryListsNewestFirstLoadsMoreAndPlaysAnEntry()
        {
            TestPhone.Ensure();
            // Seventeen records are more than one page of fifteen.
            List<Video> videos = Phone.Server.Catalogue.Videos.Take(17).ToList();
            foreach (Video v in videos)
            {
                // A fresh DateTime per record, passed by ref into ExpandVodItem.
                DateTime now = DateTime.Now;
                CommCenter.Instance.AddHistoryRecord(new ExpandVodItem(Item(v), ref now));
            }
            int total = DataManager.Instance.GetHisRecordsCount();
            TestPhone.Open("/Views/MyHistoryPage.xaml");
            ListBox list = Named<ListBox>("listbox_His");

            // The first page holds fifteen entries, newest first, so the last video added is on
            // top.
            Assert.Equal(15, list.Items.Count);
            Assert.Equal(videos.Last().Id, Ids(list)[0]);
            Assert.Equal(DataManager.Instance.GetHistoryRecords(0, 15).Select(h => h.Id), Ids(list));
            ScrollToEnd(list);
            // The second page brings the list up to thirty, or fewer when the store holds fewer
            // than thirty records; records left by earlier tests count toward total.
            Assert.Equal(Math.Min(30, total), list.Items.Count);

            ulong played = Ids(list)[3];
            ulong plays = Video(played).PlayCount;
            PhoneFinger.Pick(Phone.Page, "listbox_His", 3);
            Phone.Pump();
            Assert.Equal(Chapter(played, 1), Named<MediaElement>("vodplayer").Source.OriginalString);
            Assert.Equal(plays + 1, Video(played).PlayCount);
            Back();
            // Playing an entry moves it to the top of history, and the list shows this on return.
            Assert.Equal(played, Ids(list)[0]);
            Assert.Equal(played, DataManager.Instance.GetHistoryRecords(0, 1)[0].Id);
            Back();
        }

        [Fact]
        public void HistoryAskedForAgainWhileACancelledLoadRunsKeepsItsEntries()
        {
            TestPhone.Ensure();
            foreach (Video v in Phone.Server.Catalogue.Videos.Take(17))
            {
                DateTime now = DateTime.Now;
                CommCenter.Instance.AddHistoryRecord(new ExpandVodItem(Item(v), ref now));
            }
            // Clearing the shared model first makes the load below start from an empty list.
            HistoryPageModel model = CommCenter.Instance.GetHistoryDataModel();
            model.Clear();
            CommCenter.Instance.GetHistoryData(null);
            Phone.Pump();
            ulong[] held = model.ExpVodItems.Select(h => h.Id).ToArray();
            Assert.NotEmpty(held);

            // A load-more is started and cancelled, then a fresh load is asked for; the entries
            // already held must remain first and in the same order.
            CommCenter.Instance.GetMoreHistoryData(null);
            model.CancelWorking();
            CommCenter.Instance.GetHistoryData(null);
            Phone.Pump();

            Assert.Equal(held, model.ExpVodItems.Take(held.Length).Select(h => h.Id));
        }

        [Fact]
        public void HistoryDeletesOneEntryThenAll()
        {
            TestPhone.Ensure();
            foreach (Video v in Phone.Server.Catalogue.Videos.Take(2))
            {
                DateTime now = DateTime.Now;
                CommCenter.Instance.AddHistoryRecord(new ExpandVodItem(Item(v), ref now));
            }
            int count = DataManager.Instance.GetHisRecordsCount();
            TestPhone.Open("/Views/MyHistoryPage.xaml");
            ListBox list = Named<ListBox>("listbox_His");
            ulong first = Ids(list)[0];

            // ItemMenu returns whether the named entry was found in the item's context menu.
            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_His", 0, "删除"));
            Phone.Pump();
            Assert.Equal(count - 1, DataManager.Instance.GetHisRecordsCount());
            Assert.DoesNotContain(first, Ids(list));

            Assert.True(PhoneFinger.Tap(Phone.Page, "删除全部"));
            Phone.Pump();
            Assert.Equal(0, DataManager.Instance.GetHisRecordsCount());
            Assert.Empty(list.Items);
            // With history empty, the first application bar button is disabled.
            Assert.False(((ApplicationBarIconButton)Phone.Page.ApplicationBar.Buttons[0]).IsEnabled);
            Back();
        }

        [Fact]
        public void FavouriteFromAListIsStoredFlaggedAndCounted()
        {
            Home();
            // Chooses an item not yet favourited, so the flag, store and server count all have a
            // change to show.
            int index = Named<ListBox>("HomeListBox").Items.Cast<VodItem>().ToList().FindIndex(v => !v.IsFav);
            VodItem item = HomeItem(index);
            ulong saves = Video(item.Id).SaveCount;

            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "HomeListBox", index, "favorite"));
            Phone.Pump();

            Assert.True(item.IsFav);
            Assert.True(DataManager.Instance.HasCollection(item.Id));
            // The newest favourite comes first in GetCollectionRecords.
            Assert.Equal(item.Id, DataManager.Instance.GetCollectionRecords(0, 1)[0].Id);
            Assert.Equal(saves + 1, Video(item.Id).SaveCount);
        }

        [Fact]
        public void FavouritesListLoadsMorePlaysAndShares()
        {
            TestPhone.Ensure();
            // Seventeen favourites, skipping the first three videos, more than one page of
            // fifteen.
            List<Video> videos = Phone.Server.Catalogue.Videos.Skip(3).Take(17).ToList();
            foreach (Video v in videos) new CommonMethod().AddFavItem(Item(v));
            Phone.Pump();
            int total = DataManager.Instance.GetColRecordsCount();
            TestPhone.Open("/Views/MyFavoritesPage.xaml");
            ListBox list = Named<ListBox>("listbox_Fav");

            Assert.Equal(15, list.Items.Count);
            Assert.Equal(videos.Last().Id, Ids(list)[0]);
            ScrollToEnd(list);
            Assert.Equal(Math.Min(30, total), list.Items.Count);

            FavVodItem shared = (FavVodItem)list.Items[1];
            // The binding state and share prompt flag are saved; the flag is restored in the
            // finally block.
            bool bound = ShareManager.Instance.HasBind(), prompt = App.IsSharePrompt;
            Uri handedOver = null;
            // Records the target URI and cancels, so the share page is never opened.
            NavigatingCancelEventHandler stop = (s, e) => { handedOver = e.Uri; e.Cancel = true; };
            App.IsSharePrompt = true;
            Phone.Frame.Navigating += stop;
            try
            {
                Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Fav", 1, "分享"));
                Phone.Pump();
            }
            finally
            {
                Phone.Frame.Navigating -= stop;
                App.IsSharePrompt = prompt;
            }
            // With a share binding the page hands the formatted message to the share page; without
            // one it shows the toast checked below.
            if (bound)
                Assert.Equal("/Views/ShareShowPage.xaml?ShareMsg=" + Uri.EscapeDataString(string.Format(ShareMsgHelper.m_sFormat, shared.Name)), handedOver.OriginalString);
            else
                Assert.Equal("[Toast] 分享: 抱歉，未发现任何绑定，点击本提示进入分享设置画面。", PhoneRuntime.Messages.Last());

            PhoneFinger.Pick(Phone.Page, "listbox_Fav", 2);
            Phone.Pump();
            Assert.Equal(Chapter(Ids(list)[2], 1), Named<MediaElement>("vodplayer").Source.OriginalString);
            // Two Backs: out of the player, then out of the favourites page.
            Back();
            Back();
        }

        [Fact]
        public void FavouritesDeleteOneThenAllAndTellTheServerEveryId()
        {
            TestPhone.Ensure();
            foreach (Video v in Phone.Server.Catalogue.Videos.Skip(5).Take(3)) new CommonMethod().AddFavItem(Item(v));
            Phone.Pump();
            TestPhone.Open("/Views/MyFavoritesPage.xaml");
            ListBox list = Named<ListBox>("listbox_Fav");
            ulong first = Ids(list)[0];
            ulong saves = Video(first).SaveCount;

            Assert.True(PhoneFinger.ItemMenu(Phone.Page, "listbox_Fav", 0, "删除"));
            Phone.Pump();
            Assert.False(DataManager.Instance.HasCollection(first));
            Assert.DoesNotContain(first, Ids(list));
            // Deleting a favourite lowers the server's save count by one.
            Assert.Equal(saves - 1, Video(first).SaveCount);

            // Every favourite id still stored, read before everything is deleted.
            List<ulong> rest = DataManager.Instance.GetCollectionRecords(0, DataManager.Instance.GetColRecordsCount()).Select(f => f.Id).ToList();
            // Distinct keeps ToDictionary from throwing ArgumentException on a repeated id.
            Dictionary<ulong, ulong> before = rest.Distinct().ToDictionary(i => i, i => Video(i).SaveCount);
            Assert.True(PhoneFinger.Tap(Phone.Page, "删除全部"));
            Phone.Pump();
            Assert.Equal(0, DataManager.Instance.GetColRecordsCount());
            Assert.Empty(list.Items);
            // Deleting all favourites reports every id to the server, each lowered by exactly one.
            Assert.All(before, b => Assert.Equal(b.Value - 1, Video(b.Key).SaveCount));
            Back();
        }

        [Fact]
        public void ResetDataBaseEmptiesBothStoresAndClearsFavouriteFlags()
        {
            Home();
            VodItem item = HomeItem(0);
            // Favourites only when not already set; the menu result is not checked here.
            if (!item.IsFav) PhoneFinger.ItemMenu(Phone.Page, "HomeListBox", 0, "favorite");
            DateTime now = DateTime.Now;
            // A history record is added too, so both stores hold data before the reset.
            CommCenter.Instance.AddHistoryRecord(new ExpandVodItem(item, ref now));
            Phone.Pump();
            Assert.True(item.IsFav);

            TestPhone.Open("/Views/MyFavoritesPage.xaml");
            Assert.True(PhoneFinger.Tap(Phone.Page, "重置数据库"));
            Phone.Pump();

            Assert.Equal(0, DataManager.Instance.GetColRecordsCount());
            Assert.Equal(0, DataManager.Instance.GetHisRecordsCount());
            Assert.False(DataManager.Instance.HasCollection(item.Id));
            // The reset clears the IsFav flag on the same VodItem instance the home list still
            // holds.
            Assert.False(item.IsFav);
            Back();
        }
    }
}
