namespace Common.Interfaces
{
    /// <summary>
    /// Marks the class that tells in which environment (production or a test setting) the
    /// program runs.
    /// </summary>
    public interface IEnvironmentProvider
    {
    }
}
