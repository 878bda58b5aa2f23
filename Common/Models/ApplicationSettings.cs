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
        /// The file the settings are kept in when no other is named.
        /// </summary>
        public static readonly string DefaultFilePath = Path.Combine(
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
        /// The file these settings were loaded from and are saved to.
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; set; }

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
        /// Reads the settings from the file (the default one when none is named); a missing or
        /// unreadable file gives the defaults.
        /// </summary>
        public static ApplicationSettings Load(string filePath = null)
        {
            filePath = filePath ?? DefaultFilePath;
            ApplicationSettings settings;
            try
            {
                using (var stream = File.OpenRead(filePath))
                    settings = (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(stream);
            }
            catch (Exception)
            {
                settings = new ApplicationSettings();
            }
            settings.FilePath = filePath;
            return settings;
        }

        /// <summary>
        /// Writes the settings to the file they were loaded from (the default one for new settings).
        /// </summary>
        public void Save()
        {
            FilePath = FilePath ?? DefaultFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var stream = File.Create(FilePath))
                new XmlSerializer(typeof(ApplicationSettings)).Serialize(stream, this);
        }
    }
}
