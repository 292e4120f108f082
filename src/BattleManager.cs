using UnityEngine;

/// <summary>
/// Runs the client side of a battle through static state and network message handlers registered in
/// Init. Entering a battle loads the map scene and sets status to PREPARE. Once the scene is loaded
/// the tanks are built, and when every tank skin plus three shared prefabs has reported loading,
/// the client sends MsgReady and opens the battle panels. MsgStartBattle moves status to BATTLE,
/// host info decides which robots this client drives, and a battle result sets END.
/// </summary>
public class BattleManager {
    public enum Status {
        PREPARE,
        BATTLE,
        END,
    }
    /// <summary>
    /// Starts at END; the AI, bullet and debug code check it for BATTLE before acting.
    /// </summary>
    static public Status status = Status.END;
    static private battle.MsgEnterBattle enterMsgCache;
    static private int resLoadedCount;
    static private JoystickPanel joystickPanel;

    /// <summary>
    /// The number of robots hosted by this client, taken from the latest host info that has a robot
    /// list.
    /// </summary>
    static public int myHostCount;

    public static void Init() {
        NetManager.AddMsgListener<battle.MsgEnterBattle>(Main.inst, OnMsgEnterBattle);
        NetManager.AddMsgListener<battle.MsgStartBattle>(Main.inst, OnMsgStartBattle);
        NetManager.AddMsgListener<battle.MsgHostInfo>(Main.inst, OnMsgHostInfo);
        NetManager.AddMsgListener<battle.MsgBattleResult>(Main.inst, OnMsgBattleResult);
        NetManager.AddMsgListener<battle.MsgLeave>(Main.inst, OnMsgLeave);
    }

    private static void CloseBattlePanel() {
        PanelManager.Close<SceneLoadingPanel>();
        PanelManager.Close<JoystickPanel>();
        PanelManager.Close<AimPanel>();
        PanelManager.Close<KillPanel>();
        PanelManager.Close<ResultPanel>();
        PanelManager.Close<BattlePanel>();
        PanelManager.Close<DiePanel>();
    }

    public static void OnMsgEnterBattle(params object[] para) {
        battle.MsgEnterBattle msg = (battle.MsgEnterBattle)para[0];

        // close win panel
        CloseBattlePanel();
        // open loading and load scene
        PanelManager.Open<SceneLoadingPanel>();
        // For example, mapId 1 loads the scene BattleScene1.
        string sceneName = "BattleScene"+msg.mapId.ToString();
        SceneManager.LoadSceneAsync(sceneName);
        // clear basetank skin loaded event
        EventManager.RemoveAll("basetank_event_skin_loaded");
        // filter res loaded
        BattleManager.enterMsgCache = msg;
        // The count is reset, and skin-loaded listeners from an earlier battle were removed above,
        // so only this battle's loads count toward the total in OnResLoaded.
        BattleManager.resLoadedCount = 0;
        BattleManager.status = Status.PREPARE;
        EventManager.AddListener(SceneManager.EVENT_LOADED, Main.inst, OnSceneLoaded, true);

        SoundManager.PlayBgMusic(Global.fightMusic);
        // reset tanks
        TankManager.Reset();
    }

    public static void OnSceneLoaded(params object[] para) {
        battle.MsgEnterBattle msg = enterMsgCache;
        // The tank list comes from the message cached in OnMsgEnterBattle.
        for (int i = 0; i < msg.tanks.Length; i++) {
            TankManager.GenerateTank(msg.tanks[i]);
        }
        // onResLoaded listener
        EventManager.AddListener("basetank_event_skin_loaded", Main.inst, OnResLoaded, false);
        // prefab: bullet, firework, boom
        ResManager.LoadPrefab(Global.bulletPrefab, Main.inst, OnResLoaded);
        ResManager.LoadPrefab(Global.FireEffectPrefab, Main.inst, OnResLoaded);
        ResManager.LoadPrefab(Global.ExplosionEffectPrefab, Main.inst, OnResLoaded);
    }

    /// <summary>
    /// This overload fits the ResManager callback, so each of the three prefab loads counts once,
    /// like a skin-loaded event.
    /// </summary>
    public static void OnResLoaded(GameObject g, string path) {
        OnResLoaded();
    }

    // any tank loaded count
    public static void OnResLoaded(params object[] para) {
        resLoadedCount++;
        // With two tanks the total is 2 + 3 = 5, so the fifth load event sends MsgReady.
        int total = BattleManager.enterMsgCache.tanks.Length + 3;
        if (resLoadedCount < total) return;

        // notify server ready
        battle.MsgReady msg = new battle.MsgReady();
        NetManager.Send(msg);

        // close last
        MatchManager.Close();
        HomeManager.Close();

        // close loaidng and open battle & control
        PanelManager.Close<SceneLoadingPanel>();
        // MsgStartBattle may already have set BATTLE; in that case PreparePanel is not opened.
        if (status == Status.PREPARE) {
            PanelManager.Open<PreparePanel>();
        }
        // The joystick panel is opened once, kept in a static field and started in PREPARE mode.
        if (BattleManager.joystickPanel == null) {
            BattleManager.joystickPanel = PanelManager.Open<JoystickPanel>();
            BattleManager.joystickPanel.ChangeMod(JoystickPanel.MOD.PREPARE);
        }
        PanelManager.Open<BattlePanel>();
        PanelManager.Open<AimPanel>();
        SendPing();
    }
    

    public static void OnMsgStartBattle(params object[] para) {
        PreparePanel pnl = PanelManager.GetPanel<PreparePanel>();
        if (pnl != null) {
            pnl.ToFightState();
        }

        PanelManager.Close<SceneLoadingPanel>();

        if (BattleManager.joystickPanel == null) {
            BattleManager.joystickPanel = PanelManager.Open<JoystickPanel>();
        }
        // Switched to NORMAL even when the panel was opened just above.
        BattleManager.joystickPanel.ChangeMod(JoystickPanel.MOD.NORMAL);
        status = Status.BATTLE;
    }

    public static void OnMsgHostInfo(params object[] para) {
        battle.MsgHostInfo msg = (battle.MsgHostInfo)para[0];
        // A message without robotHost leaves the previous host flags and count unchanged.
        if (msg.robotHost == null) { return; }
        myHostCount = 0;
        for (int i = 0; i < msg.robotHost.Length; i++) {
            battle.RobotHost rh = msg.robotHost[i];
            SyncTank tank = (SyncTank)TankManager.GetTank(rh.robotID);
            if (tank == null) {
                continue;
            }
            // Each listed robot gets SetHost true only when its hostID equals this player's ID;
            // robots that are not found are skipped.
            tank.SetHost(rh.hostID == LoginManager.playerID);
            if (rh.hostID == LoginManager.playerID) {
                myHostCount++;
            }
        }
    }

    public static void OnMsgBattleResult(params object[] para) {
        // close battle panel
        battle.MsgBattleResult msg = (battle.MsgBattleResult)para[0];
        CloseBattlePanel();
        // open result panel
        PanelManager.Open<ResultPanel>(msg);
        status = Status.END;
    }

    public static void OnMsgLeave(params object[] para) {
        battle.MsgLeave msg = (battle.MsgLeave)para[0];
        // A result of 1 means the leave was accepted. Otherwise the error is shown and the battle
        // stays open.
        if (msg.result == 1) {
            BattleManager.Close();
        } else {
            AlertManager.Open(msg.err);
        }
    }

    public static void Close() {
        SceneManager.LoadScene("main");
        PanelManager.openSceneMask();
        HomeManager.Open();
        CloseBattlePanel();
    }

    public static void SendPing() {
        battle.MsgBattlePing msg = new battle.MsgBattlePing();
        msg.fps = 30;
        NetManager.Send(msg);
    }
    private static float lastSendPingTime;
    public static void Update() {
        // The 7 s timer runs in every status, but pings go out only in PREPARE or BATTLE; since
        // lastSendPingTime starts at 0, the first timed ping comes at about 7 s.
        if (Time.time - lastSendPingTime < 7) { return; }
        lastSendPingTime = Time.time;
        if (status == Status.PREPARE || status == Status.BATTLE) {
            SendPing();
        }
    }
}
