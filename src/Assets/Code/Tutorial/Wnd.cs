/// <summary> Window names (as in MainGUI). </summary>
public static class Wnd
{
    /// <summary>
    /// Each constant takes its value from the matching MainGUI constant when compiled, so a renamed
    /// window in MainGUI carries over here on rebuild.
    /// </summary>
    public const string StorageWindow = MainGUI.WINDOW_STORAGE;
    public const string EventWindow = MainGUI.WINDOW_EVENT;
    public const string EventInfoWindow = MainGUI.WINDOW_EVENT_INFO;
    public const string FriendPanel = MainGUI.WINDOW_FRIENDS;
    public const string DockWindow = MainGUI.WINDOW_DOCK;
    public const string CollectionPrizeInfo = MainGUI.WINDOW_COLLECTION_PRIZE;
    public const string TeaserDungeon = MainGUI.WINDOW_TEASER_DUNGEON;
    public const string Orders = MainGUI.WINDOW_ORDERS;
}
