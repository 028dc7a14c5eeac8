// Stand-in for the FlurryAgent analytics SDK: sessions and events are written as lines.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlurryAgent
{
    public static FlurryAgent Instance { get; } = new FlurryAgent();
    public void setCrashReportingEnabled(bool enabled) { }
    public void onStartSession(string apiKey) { Player.Write("analytics session start"); }
    public void onEndSession() { Player.Write("analytics session end"); }
    public void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        Player.Write("analytics event " + eventName + string.Concat(parameters.Select(p => " " + p.Key + "=" + p.Value)));
    }
}
