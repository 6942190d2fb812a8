/*
 * Exercises the ranking pivot, the hot-keyword search page and the search results through the test
 * phone host. Step runs an action and pumps the queue, HandedOver stops a navigation and returns
 * its target, and Offline and Retry drive the error bars. Ranking computes the expected order from
 * the server catalogue so the lists can be compared name by name. TombstoneInFlight deactivates
 * the app while a request is pending, to check that requests cut off this way are sent again when
 * the page returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using BRIVITRO.UserWP7Control;
using Microsoft.Phone.Controls;
using PhoneHost;
using Server;
using Xunit;

namespace BRIVITRO.Tests
{
    public class RankingSearchTests
    {
        /// <summary>
        /// The cast throws if the named element is not a ListBox.
        /// </summary>
        static ListBox List(string name)
        {
            return (ListBox)PhoneFinger.Find(Phone.Page, name);
        }

        static void Home()
        {
            TestPhone.Ensure();
            TestPhone.Home();
        }

        /// <summary>
        /// Pumps after every action so its queued work finishes before the next line asserts.
        /// </summary>
        static void Step(Action act)
        {
            act();
            Phone.Pump();
        }

        /// <summary>Where the page hands over: the URI it navigates to (the navigation is stopped there).</summary>
        static string HandedOver(Action act)
        {
            string uri = null;
            // Cancelling keeps the current page, so later asserts can still look at it.
            NavigatingCancelEventHandler stop = (s, e) => { uri = e.Uri.OriginalString; e.Cancel = true; };
            Phone.Frame.Navigating += stop;
            try
            {
                Step(act);
            }
            finally
            {
                // The handler is removed in finally so a failing action cannot leave navigation
                // blocked for later tests.
                Phone.Frame.Navigating -= stop;
                ((FrameworkElement)Application.Current.RootVisual).DataContext = null;
            }
            return uri;
        }

        static void Offline(Action act)
        {
            TestPhone.Offline(() => Step(act));
        }

        /// <summary>
        /// Single throws unless the bar holds exactly one button, its retry.
        /// </summary>
        static void Retry(ErrorBar bar)
        {
            Step(() => PhoneFinger.Descendants(bar).OfType<Button>().Single().RaiseClick());
        }

        /// <summary>
        /// Sorts by the count, highest first, with ties in ascending id; for example two videos
        /// with PlayCount 9 and ids 4 and 2 list id 2 first.
        /// </summary>
        static string[] Ranking(Func<Video, ulong> key, int count)
        {
            return Phone.Server.Catalogue.Videos.OrderByDescending(key).ThenBy(v => v.Id).Take(count).Select(v => v.Name).ToArray();
        }

        static string[] Names(ListBox list)
        {
            // The cast throws if a list holds items other than VodItem.
            return list.Items.Cast<VodItem>().Select(v => v.Name).ToArray();
        }

        /// <summary>
        /// IndexOf returns -1 for a word that is not a hot keyword, and Pick then gets -1.
        /// </summary>
        static void Search(string word)
        {
            Home();
            Step(() => PhoneFinger.Tap(Phone.Page, "search"));
            Step(() => PhoneFinger.Pick(Phone.Page, "ListBox_KeyWord", Phone.Server.Catalogue.HotWords.IndexOf(word)));
        }

        [Fact]
        public void RankingsOpenOnThePivotItemTheDefaultKeyNames()
        {
            Home();
            // Panorama item 3 holds the ranking entries.
            Step(() => PhoneFinger.Pick(Phone.Page, "MPanorama", 3));
            Step(() => PhoneFinger.Tap(Phone.Page, "favourite ranking"));

            // The Default query names the ranking: FavTop opens pivot item 1, PlayTop item 0.
            Assert.Equal("/Views/TopPivotPage.xaml?Default=FavTop", Phone.Frame.CurrentSource.OriginalString);
            Assert.Equal(1, ((Pivot)PhoneFinger.Find(Phone.Page, "TopPivot")).SelectedIndex);
            // Same, not Equal: the list is bound to the model's own collection instance.
            Assert.Same(CommCenter.Instance.GetFavTopDataModel().VodItems, List("listbox_FavTop").ItemsSource);
            Assert.Equal("savecount", CommCenter.Instance.GetFavTopDataModel().TopType);
            Assert.Equal(Visibility.Visible, List("listbox_FavTop").Visibility);

            Home();
            Step(() => PhoneFinger.Pick(Phone.Page, "MPanorama", 3));
            Step(() => PhoneFinger.Tap(Phone.Page, "play ranking"));

            Assert.Equal(0, ((Pivot)PhoneFinger.Find(Phone.Page, "TopPivot")).SelectedIndex);
            Assert.Same(CommCenter.Instance.GetPlayTopDataModel().VodItems, List("listbox_PlayTop").ItemsSource);
            Assert.Equal("playcount", CommCenter.Instance.GetPlayTopDataModel().TopType);
            Assert.Equal(15, List("listbox_PlayTop").Items.Count);
        }

        [Fact]
        public void RefreshFetchesTheRankingAgain()
        {
            TestPhone.Ensure();
            TestPhone.Open("/Views/TopPivotPage.xaml?Default=PlayTop");
            // The least-played video is raised 100 plays above the maximum, so only a real refetch
            // can put it first.
            Video climber = Phone.Server.Catalogue.Videos.OrderBy(v => v.PlayCount).First();
            climber.PlayCount = Phone.Server.Catalogue.Videos.Max(v => v.PlayCount) + 100;

            Step(() => PhoneFinger.Tap(Phone.Page, "刷新"));

            Assert.Equal(climber.Name, Names(List("listbox_PlayTop"))[0]);
            Assert.Equal(Ranking(v => v.PlayCount, 15), Names(List("listbox_PlayTop")));
            // The refresh button is enabled again once the answer has arrived.
            Assert.True(((Microsoft.Phone.Shell.ApplicationBarIconButton)Phone.Page.ApplicationBar.Buttons[0]).IsEnabled);
        }

        /// <summary>Tombstoning with a request in flight: its answer reaches only the page that is gone.</summary>
        static void TombstoneInFlight()
        {
            // The pump runs while the frame is tombstoned, so the pending answer arrives with the
            // page gone; RaiseActivated(false) then reports that the app instance was not
            // preserved.
            Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseDeactivated();
            Phone.Frame.Tombstone();
            Phone.Pump();
            Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseActivated(false);
            Phone.Frame.Reactivate();
            Phone.Pump();
        }

        [Fact]
        public void RankingRefreshedWhileLoadingKeepsTheNewAnswer()
        {
            TestPhone.Ensure();
            System.Collections.Generic.List<CompletedState> states = new System.Collections.Generic.List<CompletedState>();
            // Two refreshes back to back report exactly one completion, ReqSuccessed, and the
            // model holds the fifteen highest play counts.
            CommCenter.Instance.UpdatePlayTopData((s, e) => states.Add(e.State));
            CommCenter.Instance.UpdatePlayTopData((s, e) => states.Add(e.State));
            Phone.Pump();

            Assert.Equal(new[] { CompletedState.ReqSuccessed }, states);
            Assert.Equal(Ranking(v => v.PlayCount, 15), CommCenter.Instance.GetPlayTopDataModel().VodItems.Select(v => v.Name));
        }

        [Fact]
        public void RankingLoadsCutOffByTombstoneAreSentAgain()
        {
            TestPhone.Ensure();
            // For each ranking a refresh is cut off by tombstoning; on return the list is reloaded
            // to fifteen items and refresh is enabled again.
            foreach (string top in new[] { "PlayTop", "FavTop" })
            {
                // a refresh cut off
                TestPhone.Open("/Views/TopPivotPage.xaml?Default=" + top);
                Assert.True(PhoneFinger.Tap(Phone.Page, "刷新"));
                TombstoneInFlight();
                Assert.True(((Microsoft.Phone.Shell.ApplicationBarIconButton)Phone.Page.ApplicationBar.Buttons[0]).IsEnabled);
                Assert.Equal(15, List("listbox_" + top).Items.Count);
                Home();
            }

            // the favourited list's first load cut off, its model emptied by a failed refresh
            TestPhone.Open("/Views/TopPivotPage.xaml?Default=FavTop");
            // The offline refresh fails, which empties the model before the next load.
            Offline(() => PhoneFinger.Tap(Phone.Page, "刷新"));
            Home();
            Phone.Frame.Navigate(new Uri("/Views/TopPivotPage.xaml?Default=FavTop", UriKind.Relative));
            // RunPending runs the navigation's queued work without pumping, so its request is
            // still pending when the app is tombstoned.
            PhoneRuntime.RunPending();
            TombstoneInFlight();
            Assert.Equal(Ranking(v => v.SaveCount, 15), Names(List("listbox_FavTop")));
        }

        [Fact]
        public void MoreLoadsTheNextPagesOfTheRanking()
        {
            TestPhone.Ensure();
            TestPhone.Open("/Views/TopPivotPage.xaml?Default=FavTop");
            Step(() => PhoneFinger.Tap(Phone.Page, "刷新"));
            Assert.Equal(15, List("listbox_FavTop").Items.Count);

            // Each scroll to the end loads the next fifteen: fifteen become thirty.
            Step(() => PhoneFinger.Scroll(Phone.Page, "listbox_FavTop"));
            Assert.Equal(30, List("listbox_FavTop").Items.Count);
            Step(() => PhoneFinger.Scroll(Phone.Page, "listbox_FavTop"));
            Step(() => PhoneFinger.Scroll(Phone.Page, "listbox_FavTop"));

            // After two more scrolls the list holds exactly the top forty in ranking order, with
            // no gaps or repeats between pages.
            Assert.Equal(Ranking(v => v.SaveCount, 40), Names(List("listbox_FavTop")));
        }

        [Fact]
        public void RankingItemsPlayFavouriteAndShare()
        {
            TestPhone.Ensure();
            TestPhone.Open("/Views/TopPivotPage.xaml?Default=PlayTop");
            ListBox list = List("listbox_PlayTop");
            VodItem first = (VodItem)list.Items[0];
            ulong counted = Phone.Server.Catalogue.Video(first.Id).PlayCount;
            // The count shown on the item, kept apart from the server's count.
            ulong shown = first.PlayCounts;

            // Playing from the menu raises both the count shown on the item and the server's count
            // by one.
            Assert.Equal("/Views/VodPlayer.xaml", HandedOver(() => PhoneFinger.ItemMenu(Phone.Page, "listbox_PlayTop", 0, "播放")));
            Assert.Equal(shown + 1, first.PlayCounts);
            Assert.Equal(counted + 1, Phone.Server.Catalogue.Video(first.Id).PlayCount);
            Assert.Equal("/Views/VodPlayer.xaml", HandedOver(() => PhoneFinger.Pick(Phone.Page, "listbox_PlayTop", 1)));
            // A pick also hands over to the player and leaves no item selected.
            Assert.Equal(-1, list.SelectedIndex);

            // The first item not yet favourited; FindIndex gives -1 if every item is already
            // stored.
            int at = list.Items.Cast<VodItem>().ToList().FindIndex(v => !DataManager.Instance.HasCollection(v.Id));
            VodItem fav = (VodItem)list.Items[at];
            ulong saved = Phone.Server.Catalogue.Video(fav.Id).SaveCount;
            ulong favShown = fav.FavCounts;
            Step(() => PhoneFinger.ItemMenu(Phone.Page, "listbox_PlayTop", at, "收藏"));
            Assert.True(DataManager.Instance.HasCollection(fav.Id));
            Assert.True(fav.IsFav);
            Assert.Equal(favShown + 1, fav.FavCounts);
            Assert.Equal(saved + 1, Phone.Server.Catalogue.Video(fav.Id).SaveCount);

            Step(() => PhoneFinger.ItemMenu(Phone.Page, "listbox_PlayTop", 0, "分享"));
            // Expects the toast shown when no share binding exists.
            Assert.Equal("[Toast] 分享: 抱歉，未发现任何绑定，点击本提示进入分享设置画面。", PhoneRuntime.Messages.Last());
        }

        [Fact]
        public void SearchShowsHotKeywordsAndAKeywordOpensItsResults()
        {
            Home();
            Step(() => PhoneFinger.Tap(Phone.Page, "search"));
            // The keyword list shows the catalogue's hot words in the same order.
            Assert.Equal(Phone.Server.Catalogue.HotWords, List("ListBox_KeyWord").Items.Cast<KeyWordItem>().Select(k => k.KeyWord));

            Step(() => PhoneFinger.Pick(Phone.Page, "ListBox_KeyWord", Phone.Server.Catalogue.HotWords.IndexOf("Harbor")));

            Assert.Equal("/Views/SearchResultPage.xaml", Phone.Frame.CurrentSource.OriginalString);
            Assert.Equal("Harbor", ((TextBox)PhoneFinger.Find(Phone.Page, "SearchBar")).Text);
            // CountText shows the total number of matches as text.
            Assert.Equal("10", ((TextBlock)PhoneFinger.Find(Phone.Page, "CountText")).Text);
            Assert.Equal(10, List("listbox_SResult").Items.Count);
            Assert.All(Names(List("listbox_SResult")), n => Assert.Contains("Harbor", n));
        }

        [Fact]
        public void HotKeywordsStayWhenARefetchDoesNotParse()
        {
            TestPhone.Ensure();
            CommCenter.Instance.ReqKeyWordsData(null);
            Phone.Pump();
            KeyWordsModel model = CommCenter.Instance.GetKeyWordsModel();

            // the answer comes cut short
            model.GetData("http://203.0.113.10/fcgi-bin/wkwlist", s => KeyWordResolve.ResolveData(s.Substring(0, s.Length / 2)), null);
            Phone.Pump();

            // The keywords from the earlier good answer stay in place.
            Assert.Equal(Phone.Server.Catalogue.HotWords, model.KeyWordItems.Select(k => k.KeyWord));
        }

        [Fact]
        public void ATypedWordSearchesWithEnterOrTheActionIcon()
        {
            Home();
            Step(() => PhoneFinger.Tap(Phone.Page, "search"));
            PhoneFinger.Type(Phone.Page, "SearchBar", "Episode");
            // Enter in the search box starts a search for the typed word.
            Step(() => PhoneFinger.Find(Phone.Page, "SearchBar").RaiseKey(Key.Enter));
            Assert.Equal("/Views/SearchResultPage.xaml", Phone.Frame.CurrentSource.OriginalString);
            Assert.Equal(8, List("listbox_SResult").Items.Count);

            Step(() => Phone.Frame.PressBack());
            PhoneFinger.Type(Phone.Page, "SearchBar", "");
            // Tapping the action icon with an empty box stays on the search page.
            Step(() => PhoneFinger.Tap(Phone.Page, "SearchBar"));
            Assert.Equal("/Views/SearchPage.xaml", Phone.Frame.CurrentSource.OriginalString);

            PhoneFinger.Type(Phone.Page, "SearchBar", "Round");
            Step(() => PhoneFinger.Tap(Phone.Page, "SearchBar"));
            // A word typed on the search page and sent with the action icon reports eight matches.
            Assert.Equal("8", ((TextBlock)PhoneFinger.Find(Phone.Page, "CountText")).Text);
            Assert.All(Names(List("listbox_SResult")), n => Assert.Contains("Round", n));
        }

        [Fact]
        public void MoreLoadsResultsUntilTheTotal()
        {
            Search("Lumen");
            // The first page shows fifteen of forty matches.
            Assert.Equal("40", ((TextBlock)PhoneFinger.Find(Phone.Page, "CountText")).Text);
            Assert.Equal(15, List("listbox_SResult").Items.Count);

            // Both the more button and scrolling to the end load the next page: fifteen, thirty,
            // then the last ten.
            Step(() => PhoneFinger.Tap(Phone.Page, "更多"));
            Assert.Equal(30, List("listbox_SResult").Items.Count);
            Step(() => PhoneFinger.Scroll(Phone.Page, "listbox_SResult"));
            Assert.Equal(40, List("listbox_SResult").Items.Count);
            // At the total, asking for more adds nothing, and all forty ids stay distinct.
            Step(() => PhoneFinger.Tap(Phone.Page, "更多"));

            Assert.Equal(40, List("listbox_SResult").Items.Count);
            Assert.Equal(40, List("listbox_SResult").Items.Cast<VodItem>().Select(v => v.Id).Distinct().Count());
        }

        [Fact]
        public void ANewSearchFromTheResultsAndNothingFound()
        {
            Search("Harbor");
            ErrorBar bar = (ErrorBar)PhoneFinger.Find(Phone.Page, "SearchErrorBar");

            // A word with no matches shows the error bar with the word in its text and hides the
            // list and the result bar.
            PhoneFinger.Type(Phone.Page, "SearchBar", "zzz");
            Step(() => PhoneFinger.Tap(Phone.Page, "SearchBar"));
            Assert.Equal(Visibility.Visible, bar.Visibility);
            Assert.Equal("抱歉，没有搜索到与 zzz 相关的数据。", bar.SubText);
            Assert.Equal(Visibility.Collapsed, List("listbox_SResult").Visibility);
            Assert.Equal(Visibility.Collapsed, PhoneFinger.Find(Phone.Page, "ResBar").Visibility);

            // A later search that finds results hides the bar again and shows the list.
            PhoneFinger.Type(Phone.Page, "SearchBar", "Far Roads");
            Step(() => PhoneFinger.Find(Phone.Page, "SearchBar").RaiseKey(Key.Enter));
            Assert.Equal(Visibility.Collapsed, bar.Visibility);
            Assert.Equal(Visibility.Visible, List("listbox_SResult").Visibility);
            Assert.Equal("8", ((TextBlock)PhoneFinger.Find(Phone.Page, "CountText")).Text);
        }

        [Fact]
        public void SearchResultItemsPlayFavouriteAndShare()
        {
            Search("Open Field");
            ListBox list = List("listbox_SResult");
            Assert.Equal("/Views/VodPlayer.xaml", HandedOver(() => PhoneFinger.ItemMenu(Phone.Page, "listbox_SResult", 0, "播放")));
            Assert.Equal("/Views/VodPlayer.xaml", HandedOver(() => PhoneFinger.Pick(Phone.Page, "listbox_SResult", 1)));
            Assert.Equal(-1, list.SelectedIndex);

            int at = list.Items.Cast<VodItem>().ToList().FindIndex(v => !DataManager.Instance.HasCollection(v.Id));
            VodItem fav = (VodItem)list.Items[at];
            Step(() => PhoneFinger.ItemMenu(Phone.Page, "listbox_SResult", at, "收藏"));
            Assert.True(fav.IsFav);
            Assert.True(DataManager.Instance.HasCollection(fav.Id));

            Step(() => PhoneFinger.ItemMenu(Phone.Page, "listbox_SResult", 0, "分享"));
            // Only the prefix is checked, since the toast's text depends on whether a share
            // binding exists.
            Assert.StartsWith("[Toast] 分享: ", PhoneRuntime.Messages.Last());
        }

        [Fact]
        public void MenusHandOverToSettingsAboutAndFeedback()
        {
            TestPhone.Ensure();
            TestPhone.Open("/Views/TopPivotPage.xaml?Default=PlayTop");
            // Each menu entry hands over to its page; feedback and about share one pivot and
            // differ by the Default key.
            Assert.Equal("/Views/SettingPage.xaml", HandedOver(() => PhoneFinger.Tap(Phone.Page, "设置")));
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=FBack", HandedOver(() => PhoneFinger.Tap(Phone.Page, "意见反馈")));
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=About", HandedOver(() => PhoneFinger.Tap(Phone.Page, "关于")));

            Search("Compass");
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=FBack", HandedOver(() => PhoneFinger.Tap(Phone.Page, "反馈")));
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=About", HandedOver(() => PhoneFinger.Tap(Phone.Page, "关于")));
            // The results page and, after Back, the search page both hand over to the same
            // feedback and about pivot items.
            Step(() => Phone.Frame.PressBack());
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=FBack", HandedOver(() => PhoneFinger.Tap(Phone.Page, "反馈")));
            Assert.Equal("/Views/AboutPivotPage.xaml?Default=About", HandedOver(() => PhoneFinger.Tap(Phone.Page, "关于")));
        }

        [Fact]
        public void WithoutNetworkEachListShowsItsErrorBarAndRetryLoads()
        {
            TestPhone.Ensure();
            TestPhone.Open("/Views/TopPivotPage.xaml?Default=FavTop");
            // An offline refresh shows the ranking's error bar in place of the list, and retry
            // reloads fifteen items.
            Offline(() => PhoneFinger.Tap(Phone.Page, "刷新"));
            ErrorBar favBar = (ErrorBar)PhoneFinger.Find(Phone.Page, "FavTopErrorBar");
            Assert.Equal(Visibility.Visible, favBar.Visibility);
            Assert.Equal(App.ErrorString, favBar.SubText);
            Assert.Equal(Visibility.Collapsed, List("listbox_FavTop").Visibility);
            Retry(favBar);
            Assert.Equal(Visibility.Collapsed, favBar.Visibility);
            Assert.Equal(15, List("listbox_FavTop").Items.Count);

            Home();
            Offline(() => PhoneFinger.Tap(Phone.Page, "search"));
            // The search page holds a single ErrorBar, so Single finds it.
            ErrorBar wordsBar = PhoneFinger.Descendants(Phone.Page).OfType<ErrorBar>().Single();
            Assert.Equal(Visibility.Visible, wordsBar.Visibility);
            Assert.Equal(App.ErrorString, wordsBar.SubText);
            Retry(wordsBar);
            Assert.Equal(Visibility.Collapsed, wordsBar.Visibility);
            Assert.Equal(Phone.Server.Catalogue.HotWords.Count, List("ListBox_KeyWord").Items.Count);

            // Picking a keyword offline shows the results page's error bar; retry hides it and
            // shows the list.
            Offline(() => PhoneFinger.Pick(Phone.Page, "ListBox_KeyWord", 0));
            ErrorBar resultBar = (ErrorBar)PhoneFinger.Find(Phone.Page, "SearchErrorBar");
            Assert.Equal(Visibility.Visible, resultBar.Visibility);
            Assert.Equal(App.ErrorString, resultBar.SubText);
            Retry(resultBar);
            Assert.Equal(Visibility.Collapsed, resultBar.Visibility);
            Assert.Equal(Visibility.Visible, List("listbox_SResult").Visibility);
        }
    }
}
