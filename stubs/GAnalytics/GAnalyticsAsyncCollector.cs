// Stand-in for the analytics collector library (GAnalytics), which sent usage events to a web
// analytics service in the background. This one keeps what it is created with and sends nothing.
using System;

namespace GAnalytics.GAnalytics
{
    /// <summary>
    /// Collects usage events for one tracking id and client; the stand-in sends nothing.
    /// </summary>
    public class GAnalyticsAsyncCollector
    {
        private readonly Func<bool> _isEnabled;

        private GAnalyticsAsyncCollector(string trackingId, string clientId, Func<bool> isEnabled)
        {
            TrackingId = trackingId;
            ClientId = clientId;
            _isEnabled = isEnabled;
        }

        public string TrackingId { get; private set; }

        public string ClientId { get; private set; }

        /// <summary>
        /// Whether events may be collected; asked each time, so a change of the setting counts at once.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled(); }
        }

        /// <summary>
        /// Creates a collector; isEnabled tells whether the user allows statistics.
        /// </summary>
        public static GAnalyticsAsyncCollector Create(string trackingId, string clientId, Func<bool> isEnabled)
        {
            return new GAnalyticsAsyncCollector(trackingId, clientId, isEnabled);
        }
    }
}
