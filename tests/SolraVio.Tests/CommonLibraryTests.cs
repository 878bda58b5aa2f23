using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using Common.DravotoUpdateWindow;
using Common.Models;
using Common.Services;
using Common.Services.ContentProcessing;
using FmUpdater;
using WebServices;
using Xunit;

namespace SolraVio.Tests
{
    public class CommonLibraryTests
    {
        /// <summary>
        /// Resource name of the embedded default web settings. The fallback cases expect
        /// Start_Product_Update to read "true" from it.
        /// </summary>
        private const string DefaultSettingsResource = "Common.Resources.DefaultSettings.default_update_settings.json";

        [Fact]
        public void UpdateNowDownloadsTheInstallerOfTheNewerVersionFoundForAnOlderProgram()
        {
            AppUpdater.ServiceUrl = TestServices.Start().BaseUrl + "update/";
            // The test expects the service's latest version to be exactly this one, so no update
            // is reported here; the lower version below must get one.
            Assert.Equal(UpdateStatus.NoUpdateAvailable, AppUpdater.CheckForUpdate(AppType.AlsaTix, new Version(2, 4, 1, 0), new CultureInfo("en-US")));

            var status = AppUpdater.CheckForUpdate(AppType.AlsaTix, new Version(2, 3, 9, 0), new CultureInfo("de-DE"));

            Assert.Equal(UpdateStatus.UpdateAvailable, status);
            Assert.Equal("2.4.1.0", AppUpdater.UpdateInformation.AppVersion);
            // The test expects the runner to save the installer under the temp folder with its
            // served name. Deleting it first keeps an older copy from passing the check.
            string installer = Path.Combine(Path.GetTempPath(), "AlsaTixSetup.cmd");
            File.Delete(installer);
            // The runner the update window's "Update now" starts; the downloaded Windows script
            // cannot be started here, and only the download is checked.
            try
            {
                new OnlineInstallerRunner("de").Run(AppUpdater.UpdateInformation.DownloadURL);
            }
            catch (Win32Exception)
            {
            }
            // The download must match, byte for byte, the script that the update service serves
            // from its data folder under /files/.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Server.DataFolder, "AlsaTixSetup.cmd")), File.ReadAllBytes(installer));
        }

        [Fact]
        public void UpdateCheckReportsAnErrorWhenTheServiceCannotBeReached()
        {
            // Port 1 on the loopback address, where no service is expected to answer, so the
            // request fails.
            AppUpdater.ServiceUrl = "http://127.0.0.1:1/update/";

            var status = AppUpdater.CheckForUpdate(AppType.AlsaTix, new Version(1, 0, 0, 0), new CultureInfo("en-US"));

            Assert.Equal(UpdateStatus.Error, status);
        }

        [Theory]
        [InlineData("files/web-settings.json", "false")]
        [InlineData("update/latest?app=AlsaTix", "true")]
        [InlineData(null, "true")]
        public void WebSettingsTakeValidRemoteContentElseTheEmbeddedDefault(string path, string expected)
        {
            // Written before each case so that the /files/ path serves settings whose value
            // differs from the embedded default.
            File.WriteAllText(Path.Combine(Server.DataFolder, "web-settings.json"), "{ \"Start_Product_Update\": \"false\" }");
            // The second case serves valid JSON without the setting, and the third reaches no
            // server. Both are expected to fall back to the embedded default.
            string url = path == null ? "http://127.0.0.1:1/settings" : TestServices.Start().BaseUrl + path;
            var determinator = new ContentDeterminator(new RemoteContentRetriever(url),
                                                       new LocalContentRetriever(DefaultSettingsResource),
                                                       new WebSettingsValidator());

            var settings = new WebSettings(determinator.GetContent());

            Assert.Equal(expected, settings.Settings["Start_Product_Update"]);
        }

        [Fact]
        public void SavedApplicationSettingsAreReadBack()
        {
            // A fresh folder under temp on each run keeps an earlier settings file from being read
            // back; the whole folder is removed at the end.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.xml");
            ApplicationSettings.FilePath = file;
            var settings = ApplicationSettings.Load();
            settings.IsMaximized = true;
            settings.MainViewSize = new Size(800, 600);
            settings.MainViewPosition = new Point(10, 20);

            settings.Save();
            var loaded = ApplicationSettings.Load();

            Assert.True(loaded.IsMaximized);
            Assert.Equal(new Size(800, 600), loaded.MainViewSize);
            Assert.Equal(new Point(10, 20), loaded.MainViewPosition);
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
