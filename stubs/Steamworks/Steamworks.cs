// Stand-in for the Steamworks.NET plugin and its SteamManager (not available here): Steam is not running here, so it is never initialized and nothing is subscribed.
namespace Steamworks
{
    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
    }

    public static class SteamUGC
    {
        public static uint GetNumSubscribedItems()
        {
            return 0;
        }

        // Fills nothing and reports 0 items written.
        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            return 0;
        }
    }
}

public static class SteamManager
{
    public static bool Initialized
    {
        get { return false; }
    }
}
