using System;
using System.IO;
using System.Xml.Linq;

namespace SolraVio.Models
{
    /// <summary>
    /// The user's preferences file, Preferences.xml in the program's documents folder. It is read
    /// at the start and written back on closing.
    /// </summary>
    public class PreferencesStorage
    {
        private XElement _preferences = new XElement("Preferences");

        /// <summary>
        /// Reads the preferences file. A missing file leaves the preferences empty; an unreadable
        /// one throws.
        /// </summary>
        public void Load(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return;
            }

            _preferences = XDocument.Load(filePath).Root;
        }

        /// <summary>
        /// Writes the preferences to Preferences.xml in the default folder. The argument is the
        /// message argument of the caller and is not used.
        /// </summary>
        public void SaveToDefaultFolder(object arg)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Dravoto", "AlsaTix");
            Directory.CreateDirectory(folder);
            new XDocument(_preferences).Save(Path.Combine(folder, "Preferences.xml"));
        }
    }
}
