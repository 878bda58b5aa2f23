using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using Common.Tools;

namespace SolraVio.UI.Settings {
  /// <summary>
  /// Registry-backed settings singleton, loaded lazily on first use of Instance.
  /// </summary>
  public class UserSettings {
    /// <summary>
    /// Section name for general registry path
    /// </summary>
    private const string GeneralRegistryKey = "GeneralRegistryPath";

    /// <summary>
    /// Key-value title for last selected playlist
    /// </summary>
    private const string LastSelectedPlaylistKey = "LastSelectedPlaylist";

    /// <summary>
    /// Key-value title for repeat flag
    /// </summary>
    private const string IsRepeatKey = "IsRepeat";

    /// <summary>
    /// Key-value title for shuffle flag
    /// </summary>
    private const string IsShuffleKey = "IsShuffle";

    /// <summary>
    /// Key-value title for primary player
    /// </summary>
    private const string PrimaryPlayerKey = "PrimaryPlayer";

    /// <summary>
    /// Key-value title for volume level
    /// </summary>
    private const string VolumeLevelKey = "VolumeLevel";

    /// <summary>
    /// Key-value title for login
    /// </summary>
    private const string UserLoginKey = "UserLogin";

    /// <summary>
    /// Key-value title for password hash
    /// </summary>
    private const string UserPasswordHashKey = "UserPasswordHash";

    /// <summary>
    /// Key-value title for last sync time
    /// </summary>
    private const string LastSyncTimeKey = "LastSyncTime";

    /// <summary>
    /// Stored in the registry by name and parsed back with Enum.TryParse, so renaming a member
    /// makes stored values fall back to Youtube.
    /// </summary>
    public enum PrimaryPlayerType { Vkontakte, Youtube }

    public string LastSelectedPlaylist { get; set; }

    public bool IsRepeat { get; set; }

    public bool IsShuffle { get; set; }

    public PrimaryPlayerType PrimaryPlayer { get; set; }

    public double VolumeLevel { get; set; }

    public string UserLogin { get; set; }

    public string UserPasswordHash { get; set; }

    /// <summary>
    /// Time of the last successful sync with server
    /// </summary>
    public DateTime LastSyncTime { get; set; }


    /// <summary>
    /// Empty User settings
    /// </summary>
    private UserSettings()
    {
    }

    /// <summary>
    /// Class singleton
    /// </summary>
    public static UserSettings Instance {
      get {
          // Null when the registry path setting is missing, so callers must check before use.
          return SingletonNested.Instance;
        }
    }

    /// <summary>
    /// Gets path to Writable Registry from specified key
    /// </summary>
    /// <param name="key">Application registry key with a required value</param>
    /// <returns>A path to Writable Registry</returns>
    private static string GetRegistryPath(string key) {
      AppSettingsReader appSettingsReader = new AppSettingsReader();
      try {
        // Reads appSettings; a missing key throws, is traced, and yields an empty string.
        return appSettingsReader.GetValue(key, typeof(string)).ToString();
      }
      catch (Exception exception) {
        Trace.TraceError(exception.Message);
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets settings stored in registry
    /// </summary>
    /// <returns>Stored settings</returns>
    private static UserSettings GetSettingsFromRegistry() {
      UserSettings settings = new UserSettings();

      #region Get registry path
      string generalPath = GetRegistryPath(GeneralRegistryKey);

      // With no configured path, no settings object is created at all.
      if (string.IsNullOrEmpty(generalPath))
        return null;
      #endregion
      

      // ==Initialize common settings==
      InitializeCommonSettings(generalPath, settings);

      return settings;
    }

    /// <summary>
    /// Initializes settings with primary text or data.
    /// </summary>
    /// <param name="registryPath">Registry application path</param>
    /// <param name="settings">Instance of a setings object for initializing</param>
    private static void InitializeCommonSettings(string registryPath, UserSettings settings) {
      string simpleSettingsPath = registryPath + @"\UserSettings";

      // Reads from HKEY_LOCAL_MACHINE.
      var simpleSettings = new Regedit(Hive.LocalMachine, simpleSettingsPath);

      // A missing key reads as having no values, so each value takes the fallback given here. Any
      // other read failure is swallowed: values read before it are kept and the rest stay at their
      // type defaults (false, 0, null).
      try {
        using (var session = simpleSettings.OpenReadonlySession()) {
          settings.LastSelectedPlaylist = session.GetValue(LastSelectedPlaylistKey, string.Empty);
          settings.IsRepeat = session.GetValue(IsRepeatKey, false);
          settings.IsShuffle = session.GetValue(IsShuffleKey, false);
          PrimaryPlayerType primaryPlayer;
          var res = Enum.TryParse(session.GetValue(PrimaryPlayerKey, string.Empty), out primaryPlayer);
          // A missing or unknown value falls back to Youtube.
          settings.PrimaryPlayer = res ? primaryPlayer : PrimaryPlayerType.Youtube;
          // A NaN volume is replaced by 75; out-of-range numbers are kept as read.
          settings.VolumeLevel = Double.IsNaN(session.GetValue(VolumeLevelKey, 75.0)) ? 75.0 : session.GetValue(VolumeLevelKey, 75.0);
          settings.UserLogin = session.GetValue(UserLoginKey, string.Empty);
          settings.UserPasswordHash = session.GetValue(UserPasswordHashKey, string.Empty);
          DateTime lastSyncTime;
          // On parse failure lastSyncTime stays DateTime.MinValue. It is parsed with
          // InvariantCulture, as it is written.
          DateTime.TryParse(session.GetValue(LastSyncTimeKey, string.Empty), CultureInfo.InvariantCulture, DateTimeStyles.None, out lastSyncTime);
          settings.LastSyncTime = lastSyncTime;


          Trace.WriteLine("Registry opened");

        }
      }
      catch (Exception) {
        // Not successful reading
      }
    }

    /// <summary>
    /// Saves settings to appropriate place
    /// </summary>
    public void SaveToRegistry() {
      // ==Save common settings==
      bool res = SaveCommonSettings(GeneralRegistryKey);

      if (res)
        OnSettingsSaved(new EventArgs());
    }


    /// <summary>
    /// Saves common settings to registry
    /// </summary>
    /// <param name="generalPathKey">A key for common settings path</param>
    /// <returns>Whether settings were saved successfully</returns>
    private bool SaveCommonSettings(string generalPathKey) {
      // When the path setting is missing, this becomes just "\UserSettings".
      string generalPath = GetRegistryPath(generalPathKey) + @"\UserSettings";

      var simpleSettings = new Regedit(Hive.LocalMachine, generalPath);

      try
      {
        using (var session = simpleSettings.OpenSession())
        {
          session.SetValue(LastSelectedPlaylistKey, LastSelectedPlaylist);
          session.SetValue(IsRepeatKey, IsRepeat);
          session.SetValue(IsShuffleKey, IsShuffle);
          session.SetValue(PrimaryPlayerKey, PrimaryPlayer.ToString());
          session.SetValue(VolumeLevelKey, VolumeLevel);
          session.SetValue(UserLoginKey, UserLogin);
          session.SetValue(UserPasswordHashKey, UserPasswordHash);
          // Written with InvariantCulture so the format does not depend on the machine's regional
          // settings.
          session.SetValue(LastSyncTimeKey, LastSyncTime.ToString(CultureInfo.InvariantCulture));
        }
        // Any exception means failure, and then SettingsSaved is not raised.
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Fires when settings saved to appropriate destination
    /// </summary>
    public event SettingsSavedEventHandler SettingsSaved;

    /// <summary>
    /// Called when settings saved
    /// </summary>
    /// <param name="e">Event arguments</param>
    void OnSettingsSaved(EventArgs e) {
      // The handler is copied first, so an unsubscribe between the null check and the call cannot
      // cause a null invocation.
      SettingsSavedEventHandler handler = SettingsSaved;
      if (handler != null) handler(this, e);
    }

    /// <summary>
    /// The nested class delays the registry read until Instance is first used; the CLR runs a
    /// static initializer only once.
    /// </summary>
    private class SingletonNested {
      internal static readonly UserSettings Instance = GetSettingsFromRegistry();
    }
  }
}
