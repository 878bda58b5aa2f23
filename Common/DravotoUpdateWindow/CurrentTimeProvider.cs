using System;

namespace Common.DravotoUpdateWindow
{
    /// <summary>
    /// Gives the current local time.
    /// </summary>
    public class CurrentTimeProvider
    {
        public DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
