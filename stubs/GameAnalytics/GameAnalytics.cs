// Stand-in for the GameAnalytics SDK: no service is reached; design events are printed to
// standard error and kept in DesignEvents.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static readonly List<string> DesignEvents = new List<string>();

        public static void Initialize() { }

        public static void NewDesignEvent(string eventName)
        {
            DesignEvents.Add(eventName);
            System.Console.Error.WriteLine("GameAnalytics event: " + eventName);
        }
    }
}
