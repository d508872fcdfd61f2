using UnityEngine;

public class Stats
{
    /// <summary>
    /// Hard-wired to false, so Init and Event never reach the analytics helper.
    /// </summary>
    public static bool isEnabled { get { return false; } }

    //generally useful tests, unless we surface the game further
    public static void Init(GameObject host)
    {
        if (isEnabled)
        {
            GoogleAnalyticsHelper helper = GoogleAnalyticsHelper.Instance;
            if (helper == null)
            {   //only init once, shouldn't need to do this from Destroy()
                helper = host.AddComponent<GoogleAnalyticsHelper>();
            }
            GoogleAnalyticsHelper.Settings("YOUR_TRACKING_ID", "127.0.0.1");
        }
    }

    public static void Event(string page, string category, string action)
    {
        // Short form sends an empty label and a value of 0.
        Event(page, category, action, string.Empty, 0);
    }

    public static void Event(string page, string category, string action, string opt_label, int opt_value)
    {
        if(!isEnabled)
            return;

        //NOTE these tests don't work in the main menu b/c the analytics script isn't there
        GoogleAnalyticsHelper helper = GoogleAnalyticsHelper.Instance;
        // The event is dropped without notice when no helper instance exists.
        if (helper != null)
        {
            GoogleAnalyticsHelper.LogEvent(page, category, action, opt_label, opt_value);
        }
    }
}
