// Stand-in for the Google Analytics SDK for Windows Phone (not served here): each hit is a report line.
namespace GoogleAnalytics
{
    public class EasyTracker
    {
        private static readonly Tracker s_tracker = new Tracker();

        public static Tracker GetTracker() => s_tracker;
    }

    public class Tracker
    {
        public void SendView(string screenName) => Report.Line("analytics", "view", screenName);

        public void SendEvent(string category, string action, string label, long value) => Report.Line("analytics", "event", category, action, label, value);
    }
}
