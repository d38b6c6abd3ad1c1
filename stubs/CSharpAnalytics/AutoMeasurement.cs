// Stand-in for the CSharpAnalytics library, which no registry here serves: an analytics service
// is not rebuilt. It sends nothing; each call is written through DebugWriter when one is set.
using System;

namespace CSharpAnalytics
{
    public class MeasurementConfiguration
    {
        public string AccountId { get; }

        public MeasurementConfiguration(string accountId)
        {
            AccountId = accountId;
        }
    }

    public class AnalyticsClient
    {
        public void TrackEvent(string action, string category, string label, long? value = null, bool nonInteraction = false)
        {
            AutoMeasurement.Write("event: " + category + " / " + action + " / " + label + (value.HasValue ? " / " + value : ""));
        }

        public void TrackScreenView(string name)
        {
            AutoMeasurement.Write("screen view: " + name);
        }

        public void TrackException(string description, bool isFatal)
        {
            AutoMeasurement.Write((isFatal ? "fatal exception: " : "exception: ") + description);
        }
    }

    public static class AutoMeasurement
    {
        public static Action<string> DebugWriter;

        /// <summary>
        /// There before Start, so that early exception handlers can use it.
        /// </summary>
        public static AnalyticsClient Client { get; } = new AnalyticsClient();

        public static void Start(MeasurementConfiguration configuration)
        {
            Write("started for " + configuration.AccountId);
        }

        internal static void Write(string message)
        {
            DebugWriter?.Invoke("Analytics (not sent): " + message);
        }
    }
}
