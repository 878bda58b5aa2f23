namespace FmUpdater
{
    /// <summary>
    /// The maker's programs known to the update service.
    /// </summary>
    public enum AppType
    {
        AlsaTix
    }
}
