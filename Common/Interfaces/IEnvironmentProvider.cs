namespace Common.Interfaces
{
    /// <summary>
    /// Tells whether the program runs for real users (production) or in a test setting.
    /// </summary>
    public interface IEnvironmentProvider
    {
        bool IsProduction { get; }
    }
}
