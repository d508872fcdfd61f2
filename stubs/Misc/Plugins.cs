// Stand-ins for two small plugins (not available here): the ASCII image effect, a camera effect
// that only holds its settings since nothing is drawn, and the analytics helper, which sends nothing.
using UnityEngine;

namespace AsciiImageEffect
{
    public class Ascii : MonoBehaviour
    {
        public float amount;
    }
}

public class GoogleAnalyticsHelper : MonoBehaviour
{
    public static GoogleAnalyticsHelper Instance { get; private set; }

    void Awake() { Instance = this; }
    public static void Settings(string trackingId, string appName) { }
    public static void LogEvent(string category, string action, string label, string extra, int value) { }
}
