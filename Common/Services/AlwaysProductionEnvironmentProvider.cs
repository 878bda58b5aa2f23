using Common.Interfaces;

namespace Common.Services
{
    /// <summary>
    /// The environment of a released program: always production.
    /// </summary>
    public class AlwaysProductionEnvironmentProvider : IEnvironmentProvider
    {
    }
}
