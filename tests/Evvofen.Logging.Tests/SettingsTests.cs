/*
 * Checks the viewer's settings model in three ways: it reads its stored values when built, it
 * rejects a blank controller address, and its save round-trips through the test assembly's config
 * file. The save test copies the config file's text first and restores it in a finally block,
 * because the first test asserts fixed stored values that a leftover save would break. After
 * saving, a freshly built DataViewModel reads the saved values back. The test then refreshes every
 * list on the shared ViewModel against the LogService address.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using Evvofen.Logging.Helpers;
using Xunit;

namespace Evvofen.Logging.Tests
{
    /// <summary>
    /// The viewer's settings, kept in the test assembly's config (App.config), as the viewer keeps
    /// them in its exe config.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test reads LogService.Address once;
        /// the save test stores this value as the controller address.
        /// </summary>
        private readonly string address = LogService.Address;

        [Fact]
        public void DataViewModelReadsTheExeConfig()
        {
            // The DataViewModel is built with no arguments, so every value asserted below comes
            // from what it loads itself.
            var data = new DataViewModel().Data;

            Assert.Equal("localhost:1", data.ControllerAddress);
            Assert.Equal(ActivityPage.ArchivedFaults, data.StartingPage);
            Assert.Equal(1440, data.ArchivedLogsInitialFetchMinutes);
            Assert.Equal(5, data.ArchivedLogsPartialFetchhMinutes);
            Assert.True(data.ArchivedLogsUserCompression);
            Assert.Equal(TimeSpan.FromSeconds(30), data.ArchivedLogFetchFrequency);
            Assert.Equal(TimeSpan.FromSeconds(15), data.CurrentLogFetchFrequency);
        }

        [Fact]
        public void ControllerAddressIsRequired()
        {
            var data = new DataModel { ControllerAddress = " " };
            // The string indexer returns an error message for the named property; an address of
            // only a space counts as missing.
            Assert.Equal("Controller address is required", data["ControllerAddress"]);

            data.ControllerAddress = "localhost:8080";
            // A non-blank address gives null from the indexer, meaning no error.
            Assert.Null(data["ControllerAddress"]);
        }

        [Fact]
        public async Task SaveWritesTheAddressAndPageAndMovesEveryListToTheNewAddress()
        {
            string configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            string original = File.ReadAllText(configFile);
            try
            {
                // A fresh ViewModel replaces the shared Current instance so that lists and
                // handlers from other tests are not reused here.
                ViewModel.Current = new ViewModel();
                var view = ViewModel.Current;
                int changes = 0;
                // The counter shows Save raises DataChanged exactly once, not once per changed
                // property.
                view.DataViewModel.DataChanged += (o, e) => changes++;
                view.DataViewModel.Data.ControllerAddress = address;
                view.DataViewModel.Data.StartingPage = ActivityPage.ArchivedZoneStatus;

                Assert.True(view.DataViewModel.Save());

                Assert.Equal(1, changes);
                // A second DataViewModel reads the values back, which proves Save wrote them to
                // the config file and did not just keep them in memory.
                var saved = new DataViewModel().Data;
                Assert.Equal(address, saved.ControllerAddress);
                Assert.Equal(ActivityPage.ArchivedZoneStatus, saved.StartingPage);
                await Task.WhenAll(
                    view.ActiveFaults.RefreshFullAsync(),
                    view.ActiveLaunchableAlarms.RefreshFullAsync(),
                    view.ActiveZoneStatus.RefreshFullAsync(),
                    view.ArchivedFaults.RefreshFullAsync(),
                    view.ArchivedAlarms.RefreshFullAsync(),
                    view.ArchivedAnnouncementsViewModel.ArchivedAnnouncements.RefreshFullAsync(),
                    view.ArchivedZones.RefreshFullAsync(),
                    view.ArchivedDataChangesViewModel.ArchivedDataChanges.RefreshFullAsync(),
                    view.ArchivedUserActivity.RefreshFullAsync());
                // Two active faults and a non-empty change list can only come from the address
                // just saved, which shows the lists now query it.
                Assert.Equal(2, view.ActiveFaults.Count);
                Assert.NotEmpty(view.ArchivedDataChangesViewModel.ArchivedDataChanges);
            }
            finally
            {
                File.WriteAllText(configFile, original);
            }
        }
    }
}
