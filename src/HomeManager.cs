/*
 * Keeps the home screen in step with server messages. Init registers three handlers on NetManager.
 * OnMsgGetInfo stores the whole reply in msgCache and refreshes the home panel, while the coin and
 * name handlers update the open panels and patch the same cache. Tank selection reads tank data
 * back out of that cache, so GetTankCacheData returns null until an info reply has arrived.
 */
using UnityEngine;

public class HomeManager
{
    static HomePanel homePanel;
    static SetNamePanel setNamePanel;
    /// <summary>
    /// -1 means no tank has been selected yet.
    /// </summary>
    static int selectTankId = -1;
    public static home.MsgGetInfo msgCache;
    public static bool needWiatStoryPanel;

    public static void Init()
    {
        NetManager.AddMsgListener<home.MsgGetInfo>(Main.inst, OnMsgGetInfo);
        NetManager.AddMsgListener<home.MsgUpdateCoin>(Main.inst, OnMsgUpdateCoin);
        NetManager.AddMsgListener<home.MsgGenName>(Main.inst, OnMsgGenName);
    }

    public static void Open()
    {
        homePanel = PanelManager.Open<HomePanel>();
        SoundManager.PlayBgMusic(Global.bgMusic);
    }

    static void OpenSetName()
    {
        setNamePanel = PanelManager.Open<SetNamePanel>();
    }

    public static void Close()
    {
        if (homePanel != null) PanelManager.Close<HomePanel>();
    }

    public static int GetSelectTankId()
    {
        return selectTankId;
    }

    public static home.TankData GetTankCacheData(int id)
    {
        home.TankData data = null;
        if (msgCache == null || msgCache.tanks == null) return null;

        // Linear search by id; the first match wins and no match returns null.
        for(int i = 0, len = msgCache.tanks.Length; i < len; i++)
        {
            if(msgCache.tanks[i].id == id) {
                data = msgCache.tanks[i];
                break;
            }
        }

        return data;
    }

    public static void SetSelectTankId(int id)
    {
        // The id is kept even when the cache has no such tank, but the views are refreshed only
        // when data is found.
        selectTankId = id;

        home.TankData data = GetTankCacheData(id);
        if (data == null) return;

        if (homePanel) homePanel.ReflashTankBox(data);
        StrengthenManager.Reflash();
    }

    public static void OnMsgGetInfo(params object[] para)
    {
        home.MsgGetInfo msg = (home.MsgGetInfo)para[0];

        msgCache = msg;

        // The skin is assigned only after PanelManager finishes loading it, so a reply that
        // arrives early leaves the panel unrefreshed but still cached.
        if (homePanel && homePanel.skin)
        {
            homePanel.Reflash(msg);
        }

        if(msg.name == "player" + msg.playerID)
        {
            //没设置过名字，弹设置界面
            OpenSetName();
        }

        StrengthenManager.Reflash();

        int storyId = StoryManager.CheckAndOpen(msg.storyTime);
        // A negative id means no story was opened, so the scene mask is released here.
        if(storyId < 0)
        {
            PanelManager.closeSceneMask();
        }
    }

    public static void OnMsgUpdateCoin(params object[] para)
    {
        home.MsgUpdateCoin msg = (home.MsgUpdateCoin)para[0];

        if (homePanel != null)
        {
            homePanel.ReflashCoin(msg.coin);
            homePanel.ReflashTankListSelIcon();
        } 

        if (msgCache != null) msgCache.coin = msg.coin;
    }

    public static void OnMsgGenName(params object[] para)
    {
        home.MsgGenName msg = (home.MsgGenName)para[0];

        if(setNamePanel != null)
        {
            setNamePanel.Reflash(msg.name);
        }

        if(homePanel)
        {
            homePanel.ReflashName(msg.name);
        }

        if (msgCache != null)
        {
            msgCache.name = msg.name;
        }
    }

    public static void ReqMsgGetInfo()
    {
        home.MsgGetInfo msg = new home.MsgGetInfo();
        NetManager.Send(msg);
    }
}
