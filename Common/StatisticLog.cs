using NLog;

namespace Common
{
    /// <summary>
    /// Writes usage values (a key followed by its value) to the statistics log.
    /// </summary>
    public static class StatisticLog
    {
        private static readonly Logger _logger = LogManager.GetLogger("Statistics");

        public static void LogValues(params object[] values)
        {
            _logger.Info(string.Join(" ", values));
        }
    }
}
