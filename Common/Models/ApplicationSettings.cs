using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using FmUpdater;

namespace Common.Models
{
    /// <summary>
    /// The user's settings of the program, kept as an XML file in the user's AppData folder.
    /// The start loads them and saves them on exit.
    /// </summary>
    public class ApplicationSettings
    {
        /// <summary>
        /// The file the settings are kept in.
        /// </summary>
        public static string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dravoto", "AlsaTix", "settings.xml");

        public ApplicationSettings()
        {
            UserID = Guid.NewGuid().ToString();
            Culture = CultureInfo.CurrentUICulture.Name;
            CurrentApplication = AppType.AlsaTix;
            MainViewSize = new Size(1000, 700);
            MainViewPosition = new Point(100, 100);
        }

        /// <summary>
        /// An id of this installation, made once and kept.
        /// </summary>
        public string UserID { get; set; }

        public bool IsMaximized { get; set; }

        public Size MainViewSize { get; set; }

        public Point MainViewPosition { get; set; }

        /// <summary>
        /// Whether the user allowed usage statistics when installing.
        /// </summary>
        public bool IsStatisticsInstalled { get; set; }

        /// <summary>
        /// The culture name of the program's language, e.g. "en-US".
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// The changelog page of the latest version, as the last update check gave it.
        /// </summary>
        public string ChangelogURL { get; set; }

        public AppType CurrentApplication { get; set; }

        /// <summary>
        /// Reads the settings from the file; a missing or unreadable file gives the defaults.
        /// </summary>
        public static ApplicationSettings Load()
        {
            try
            {
                using (var stream = File.OpenRead(FilePath))
                    return (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(stream);
            }
            catch (Exception)
            {
                return new ApplicationSettings();
            }
        }

        /// <summary>
        /// Writes the settings to the file.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var stream = File.Create(FilePath))
                new XmlSerializer(typeof(ApplicationSettings)).Serialize(stream, this);
        }
    }
}
