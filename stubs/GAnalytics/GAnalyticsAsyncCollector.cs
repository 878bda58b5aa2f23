// Stand-in for the analytics collector library (GAnalytics), which sent usage events to a web
// analytics service in the background. The program only creates one and hands it to the update
// window, which sends nothing through it; so this one keeps nothing and sends nothing.
using System;

namespace GAnalytics.GAnalytics
{
    /// <summary>
    /// Collects usage events for one tracking id and client; the stand-in sends nothing.
    /// </summary>
    public class GAnalyticsAsyncCollector
    {
        private GAnalyticsAsyncCollector()
        {
        }

        /// <summary>
        /// Creates a collector; isEnabled tells whether the user allows statistics.
        /// </summary>
        public static GAnalyticsAsyncCollector Create(string trackingId, string clientId, Func<bool> isEnabled)
        {
            return new GAnalyticsAsyncCollector();
        }
    }
}
