/*
 * Static holder for an OnlineInterface; Init creates it through CreateXboxLiveInterface, stores
 * it, then calls Start on it.
 */
using Network;

public class XboxLive
{
	public static OnlineInterface xblInterface { get; private set; }

	public static void Init()
	{
		xblInterface = CreateXboxLiveInterface();
		xblInterface.Start();
	}

    static OnlineInterface CreateXboxLiveInterface()
	{
        return null;
	}
}
