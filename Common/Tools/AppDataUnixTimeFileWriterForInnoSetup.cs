using System;
using System.Globalization;
using System.IO;
using FmUpdater;

namespace Common.Tools
{
    /// <summary>
    /// Writes the time of the user's click on an update button into a file in AppData, which the
    /// program's Inno Setup installer reads.
    /// </summary>
    public static class AppDataUnixTimeFileWriterForInnoSetup
    {
        /// <summary>
        /// Writes the current Unix time (seconds) to %APPDATA%\Dravoto\&lt;app&gt;\update_click_time.txt.
        /// </summary>
        public static void WriteUpdateBtnClickTime(AppType app)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Dravoto", app.ToString());
            Directory.CreateDirectory(folder);
            long seconds = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            File.WriteAllText(Path.Combine(folder, "update_click_time.txt"), seconds.ToString(CultureInfo.InvariantCulture));
        }
    }
}
