/*
 * Checks start-up paths. Launching must reload the share format and booked reminders from the
 * server, and tombstoning must give back the loaded models and home list without network.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;
using PhoneHost;
using Xunit;

namespace BRIVITRO.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchingLoadsShareFormatAndBookedReminders()
        {
            TestPhone.Ensure();
            string uri = AppNotifyManager.Instance.ChannelUri;
            LivePromptItem booked = new LivePromptItem() { ProgramId = 77001, ChannelName = "Lumen-News", ProgramName = "Night Desk", LocalDateTime = "2030-01-01 22:00:00", UtcDateTime = "2030-01-01 14:00:00" };
            // Uploads a reminder under the app's notification channel URI, so the launch below
            // should load it back.
            new UpLoadLPHelper().UploadAdd(uri, booked);
            Phone.Pump();

            // Replays the launch event the app handles at start.
            PhoneApplicationService.Current.RaiseLaunching();
            Phone.Pump();

            Assert.Equal(Phone.Server.Catalogue.ShareFormat, ShareMsgHelper.m_sFormat);
            LivePromptItem loaded = LivePromptManager.Instance.LivePromptItems.Single(i => i.ProgramId == 77001);
            Assert.Equal("Night Desk", loaded.ProgramName);
            Assert.Contains("Night Desk", Phone.DescribeLaunch());
        }

        [Fact]
        public void TombstoneGivesTheModelsBack()
        {
            TestPhone.Home();
            HomeDataModel home = CommCenter.Instance.GetHomeDataModel();
            Assert.Equal(DataModelState.Loaded, home.ModelState);
            // Offline, the rebuilt page can only use the kept model, so the list must match it and
            // the error bar stay collapsed.
            TestPhone.Offline(() =>
            {
                Phone.Tombstone();

                Assert.Same(home, CommCenter.Instance.GetHomeDataModel());
                ListBox list = (ListBox)PhoneFinger.Find(Phone.Page, "HomeListBox");
                Assert.Equal(home.VodItems.Count, list.Items.Count);
                Assert.Equal(Visibility.Collapsed, PhoneFinger.Find(Phone.Page, "HomeErrorBar").Visibility);
            });
        }
    }
}
