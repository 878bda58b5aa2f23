namespace FmUpdater
{
    /// <summary>
    /// The outcome of an update check. Error is the default, so a check that never ran counts as failed.
    /// </summary>
    public enum UpdateStatus
    {
        Error,
        UpdateAvailable,
        NoUpdateAvailable
    }
}
