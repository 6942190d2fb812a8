/*
 * Drives MainPage through the test phone host and checks what it shows against the server's
 * catalogue. Each test starts from Home(), then selects panorama items, taps the refresh button or
 * the error bar's retry, and calls Phone.Pump so queued work runs before anything is read.
 * Controls are looked up by their element names through PhoneFinger. The last tests tombstone the
 * app while a load is still in flight and check that the load is sent again after restore.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRIVITRO.UserWP7Control;
using Microsoft.Phone.Shell;
using PhoneHost;
using Server;
using Xunit;

namespace BRIVITRO.Tests
{
    public class MainPageTests
    {
        /// <summary>
        /// Looks the control up on whichever page is current, so it follows panorama switches; the
        /// cast throws if the name belongs to another control type.
        /// </summary>
        static ListBox List(string name)
        {
            return (ListBox)PhoneFinger.Find(Phone.Page, name);
        }

        /// <summary>
        /// Every test starts here: item 0 is selected and pumped so the home list's first load has
        /// finished before it is read.
        /// </summary>
        static MainPage Home()
        {
            MainPage page = TestPhone.Home();
            PhoneFinger.Pick(page, "MPanorama", 0);
            Phone.Pump();
            return page;
        }

        [Fact]
        public void HomeShowsNewestVideosAndHeadlines()
        {
            Home();
            Catalogue catalogue = Phone.Server.Catalogue;
            // Expected home list: the 15 videos with the largest AddTimeMs, newest first, compared
            // by name and in order.
            string[] newest = catalogue.Videos.OrderByDescending(v => v.AddTimeMs).Take(15).Select(v => v.Name).ToArray();
            Assert.Equal(newest, List("HomeListBox").Items.Cast<VodItem>().Select(v => v.Name).ToArray());
            // Headlines are counted in the data model, then the page description must contain at
            // least one headline's Des after the "[headline] " prefix.
            Assert.Equal(catalogue.HeadPictures.Count, CommCenter.Instance.GetHomeDataModel().HeadPicItems.Count);
            string shown = Phone.DescribePage();
            Assert.Contains(catalogue.HeadPictures, h => shown.Contains("[headline] " + h.Des));
        }

        [Fact]
        public void RefreshFetchesTheListAgain()
        {
            Home();
            VodItem first = (VodItem)List("HomeListBox").Items[0];
            // A play recorded on the server after the first load raises that video's count, so
            // only a real refetch can show the higher value.
            UploadPlayCounts.UpLoad("http://203.0.113.10/fcgi-bin/wplaylog", first.Id);
            Phone.Pump();

            Assert.True(PhoneFinger.Tap(Phone.Page, "refresh"));
            Phone.Pump();

            VodItem again = (VodItem)List("HomeListBox").Items[0];
            Assert.Equal(first.Id, again.Id);
            Assert.True(again.PlayCounts > first.PlayCounts);
            Assert.Equal(Phone.Server.Catalogue.Video(first.Id).PlayCount, again.PlayCounts);
        }

        [Fact]
        public void LiveListShowsEachChannelsCurrentProgramme()
        {
            Home();
            PhoneFinger.Pick(Phone.Page, "MPanorama", 2);
            Phone.Pump();
            // Timers are moved 21 seconds ahead and pumped again so timer-driven work on the live
            // tab runs before its list is read.
            PhoneRuntime.ElapseTimers(System.TimeSpan.FromSeconds(21));
            Phone.Pump();

            ChannelItem[] channels = List("listbox_Live").Items.Cast<ChannelItem>().ToArray();
            Assert.Equal(Phone.Server.Catalogue.Channels.Select(c => c.Name), channels.Select(c => c.Name));
            // each shows the programme its guide marks as on air
            Catalogue catalogue = Phone.Server.Catalogue;
            // For each channel, the prefix plus the name of the last programme in today's UTC
            // guide whose StartUTCDateTime is not after now; Last throws if nothing has started
            // yet.
            Assert.Equal(catalogue.Channels.Select(c => "正在直播：" + catalogue.ProgrammesOf(c, System.DateTime.UtcNow.Date)
                .Last(p => new ProgramItem { StartTime = p.Start }.StartUTCDateTime <= System.DateTime.UtcNow).Name), channels.Select(c => c.CurProgram));
        }

        [Fact]
        public void ColumnListShowsTheColumns()
        {
            Home();
            PhoneFinger.Pick(Phone.Page, "MPanorama", 1);
            Phone.Pump();

            Assert.Equal(Phone.Server.Catalogue.Columns.Select(c => c.Name), List("listbox_Column").Items.Cast<ColumnItem>().Select(c => c.Name));
        }

        [Fact]
        public void FailedRefreshShowsErrorBarAndRetryLoads()
        {
            Home();
            // Only the refresh runs offline, so it fails, while the retry below runs with the
            // network back.
            TestPhone.Offline(() =>
            {
                PhoneFinger.Tap(Phone.Page, "refresh");
                Phone.Pump();
            });
            ErrorBar bar = (ErrorBar)PhoneFinger.Find(Phone.Page, "HomeErrorBar");
            Assert.Equal(Visibility.Visible, bar.Visibility);
            Assert.Equal(App.ErrorString, bar.SubText);
            // While the error bar shows, the home list is hidden.
            Assert.Equal(Visibility.Collapsed, List("HomeListBox").Visibility);

            // Single throws unless the bar holds exactly one button, which is used as retry.
            PhoneFinger.Descendants(bar).OfType<Button>().Single().RaiseClick();
            Phone.Pump();

            Assert.Equal(Visibility.Collapsed, bar.Visibility);
            Assert.Equal(Visibility.Visible, List("HomeListBox").Visibility);
            Assert.Equal(15, List("HomeListBox").Items.Count);
        }

        [Fact]
        public void LoadsCutOffByTombstoneAreSentAgain()
        {
            Home();
            TestPhone.Offline(() =>
            {
                PhoneFinger.Tap(Phone.Page, "refresh");
                Phone.Pump();
            });
            // the error bar's retry starts a first load, cut off here
            PhoneFinger.Descendants(PhoneFinger.Find(Phone.Page, "HomeErrorBar")).OfType<Button>().Single().RaiseClick();
            // Tombstoning before any pump cuts the retry's load off, yet 15 items are expected, so
            // the load was sent again on restore.
            Phone.Tombstone();
            Assert.Equal(15, List("HomeListBox").Items.Count);

            // a refresh of the column list, cut off too
            PhoneFinger.Pick(Phone.Page, "MPanorama", 1);
            Phone.Pump();
            Assert.True(PhoneFinger.Tap(Phone.Page, "refresh"));
            // Same cut-off, this time for a column refresh.
            Phone.Tombstone();
            // Leaving the column tab and coming back, then pumping, lets the re-sent refresh
            // finish; the app bar's first button must be enabled again afterwards.
            PhoneFinger.Pick(Phone.Page, "MPanorama", 0);
            PhoneFinger.Pick(Phone.Page, "MPanorama", 1);
            Phone.Pump();
            Assert.True(((ApplicationBarIconButton)Phone.Page.ApplicationBar.Buttons[0]).IsEnabled);
            Assert.Equal(Phone.Server.Catalogue.Columns.Select(c => c.Name), List("listbox_Column").Items.Cast<ColumnItem>().Select(c => c.Name));
        }
    }
}
