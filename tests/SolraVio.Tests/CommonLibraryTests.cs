using System;
using System.Globalization;
using System.IO;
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
        private const string DefaultSettingsResource = "Common.Resources.DefaultSettings.default_update_settings.json";

        [Fact]
        public void UpdateCheckReportsTheNewerVersionWithItsInformationForAnOlderProgram()
        {
            AppUpdater.ServiceUrl = TestServices.Start().BaseUrl + "update/";

            var status = AppUpdater.CheckForUpdate(AppType.AlsaTix, new Version(2, 3, 9, 0), new CultureInfo("de-DE"));

            Assert.Equal(UpdateStatus.UpdateAvailable, status);
            Assert.Equal("2.4.1.0", AppUpdater.UpdateInformation.AppVersion);
            Assert.Equal("https://downloads.example/alsatix/AlsaTixSetup.exe", AppUpdater.UpdateInformation.DownloadURL);
            Assert.Equal("https://www.example/alsatix/changelog?lang=de", AppUpdater.UpdateInformation.ChangelogURL);
            Assert.Equal("05/03/14", AppUpdater.UpdateInformation.ReleaseDate);
        }

        [Fact]
        public void UpdateCheckFindsNoUpdateForTheCurrentVersion()
        {
            AppUpdater.ServiceUrl = TestServices.Start().BaseUrl + "update/";

            var status = AppUpdater.CheckForUpdate(AppType.AlsaTix, new Version(2, 4, 1, 0), new CultureInfo("en-US"));

            Assert.Equal(UpdateStatus.NoUpdateAvailable, status);
        }

        [Fact]
        public void UpdateCheckReportsAnErrorWhenTheServiceCannotBeReached()
        {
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
            File.WriteAllText(Path.Combine(Server.DataFolder, "web-settings.json"), "{ \"Start_Product_Update\": \"false\" }");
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
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.xml");
            ApplicationSettings.FilePath = file;
            var settings = ApplicationSettings.Load();
            settings.IsMaximized = true;
            settings.Culture = "de-DE";
            settings.ChangelogURL = "https://www.example/alsatix/changelog";

            settings.Save();
            var loaded = ApplicationSettings.Load();

            Assert.Equal(settings.UserID, loaded.UserID);
            Assert.True(loaded.IsMaximized);
            Assert.Equal("de-DE", loaded.Culture);
            Assert.Equal("https://www.example/alsatix/changelog", loaded.ChangelogURL);
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
