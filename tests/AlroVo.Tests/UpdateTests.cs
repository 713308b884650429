/*
 * Checks the update path. Showing the main window posts to a LocalUpdateServer, and the window
 * fetches versiondata.xml and opens an UpdateForm only for a newer version that was not skipped.
 * Two further tests check that XmlHelper reads the version list from App_Data beside the test
 * binaries, and that UpdateHelper.IsNewerVersion compares four-part versions. TempAppData,
 * SettingsSnapshot and DialogAnswerer keep the log, the settings and any dialogs to each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlroVo.Helpers;
using AlroVo.Models;
using AlroVo.Properties;
using Xunit;

namespace AlroVo.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// The main window checks the server once it shows (the program is 1.0.0.0) and offers only a
        /// newer version that was not skipped.
        /// </summary>
        [Theory]
        [InlineData("1.1.0.0", "", true)]
        [InlineData("1.0.0.0", "", false)]
        [InlineData("1.1.0.0", "1.1.0.0", false)]
        public void TheStartOffersANewerVersionUnlessSkipped(string offered, string skipped, bool offeredToUser)
        {
            using (TempAppData appData = new TempAppData())
            using (LocalUpdateServer server = new LocalUpdateServer(offered))
            using (SettingsSnapshot settings = new SettingsSnapshot("UpdateUrl", "SkipThisVersion", "ShowTipAtStartup", "WindowLocation", "WindowSize"))
            using (DialogAnswerer dialogs = new DialogAnswerer())
            {
                Settings.Default["UpdateUrl"] = server.Url;
                Settings.Default.SkipThisVersion = skipped;
                Settings.Default.ShowTipAtStartup = false;
                string shown = null;
                // Rebuilds the dotted version from the same four fields the server filled from the
                // offered string, so it can be compared with offered.
                dialogs.Seen = form =>
                {
                    UpdateForm update = form as UpdateForm;
                    if (update != null)
                        shown = update.versionHistory.Version.Major + "." + update.versionHistory.Version.Minor + "."
                            + update.versionHistory.Revision.Major + "." + update.versionHistory.Revision.Minor;
                };

                MainForm main = new MainForm(null);
                try
                {
                    main.Show();
                    // The POST must arrive at all; without it the later assertions would only
                    // measure a timeout.
                    Assert.True(DialogAnswerer.PumpUntil(() => server.Requests.Any(), 20000));
                    // When no offer is expected, the shorter 1.5 s wait still leaves time for a
                    // wrongly shown UpdateForm to be caught; the result is checked after the
                    // window closes.
                    DialogAnswerer.PumpUntil(() => shown != null, offeredToUser ? 20000 : 1500);
                }
                finally
                {
                    // Restored first, since closing the window saves the settings.
                    settings.Dispose();
                    main.Close();
                    main.Dispose();
                }

                Assert.StartsWith("POST Update ", server.Requests.First());
                // The version list is fetched exactly once when an offer is made, and never when
                // the version is equal or skipped.
                Assert.Equal(offeredToUser ? 1 : 0, server.Requests.Count(r => r.StartsWith("GET versiondata.xml")));
                Assert.Equal(offeredToUser ? offered : null, shown);
                // Catches a check that failed quietly while the right dialogs still happened to
                // appear.
                Assert.DoesNotContain("Update check failed", appData.Log);
            }
        }

        [Fact]
        public void TheVersionListIsReadFromTheProgramsAppDataFolder()
        {
            // This folder sits next to the test binaries and is the one Deserialize reads without
            // a path.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            Directory.CreateDirectory(folder);
            try
            {
                XmlHelper.WriteXML(new List<VersionHistory> { new VersionHistory { Version = new Models.Version { Major = 1, Minor = 1 }, Revision = new Revision(), IsActive = true } },
                    Path.Combine(folder, "versiondata.xml"));

                Assert.Equal(1, XmlHelper.Deserialize().Single().Version.Minor);
            }
            finally
            {
                // Removed even if the assertion fails, so later runs do not read a stale list.
                Directory.Delete(folder, true);
            }
        }

        [Theory]
        [InlineData("1.0.0.1", true)]
        [InlineData("1.0.1.0", true)]
        [InlineData("1.1.0.0", true)]
        [InlineData("2.0.0.0", true)]
        [InlineData("1.0.0.0", false)]
        [InlineData("0.9.9.9", false)]
        public void IsNewerVersionComparesWithTheProgramsVersion(string version, bool newer)
        {
            Assert.Equal(newer, UpdateHelper.IsNewerVersion(version));
        }
    }
}
