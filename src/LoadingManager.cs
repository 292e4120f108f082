/*
 * Boots the game: PanelManager.Init calls OnFirstLoaded, which opens the loading panel and starts
 * the managers. OnLoaded then counts two completions, one from CfgManager's callback and one
 * direct, filling the bar to 1/2 and then 2/2 before opening login.
 */
using UnityEngine;
using login;

public class LoadingManager {
    public static LoadingPanel panel;
    /// <summary>
    /// Number of OnLoaded calls needed before login opens.
    /// </summary>
    private static int LOAD_COUNT = 2;
    private static int count = 0;

	public static void Open()
	{
        PanelManager.Init(OnFirstLoaded);
	}
    private static void OnFirstLoaded(int result)
    {
        panel = PanelManager.Open<LoadingPanel>();

        CfgManager.Init(OnLoaded);
        EventManager.Init();
        NetManager.Init();

        InputManager.Init();

        SoundManager.Init();
        SoundManager.PlayBgMusic(Global.bgMusic);

        LoginManager.Init();
        HomeManager.Init();
        StrengthenManager.Init();
        MatchManager.Init();
        BattleManager.Init();

        TankManager.Init();
        SyncManager.Init();

        OnLoaded(1);
    }
    private static void OnLoaded(int result)
    {
        count++;
        panel.SetProgress(((float)count) / LOAD_COUNT);
        if (count < LOAD_COUNT)
        {
            return;
        }

        LoginManager.Open();

    }
}
