/*
 * Runs a battle without a server by firing the same events NetManager uses for incoming messages.
 * After a short wait it closes all panels, sets the local player ID to 123 and fires an
 * enter-battle message for map 1 with two tanks: the player in camp 1 and a robot with ID 456 in
 * camp 2. Two seconds later it fires the start message. One second after that it fires host info
 * making player 123 host of robot 456, so that robot's AI runs on this client.
 */
using UnityEngine;
using System.Collections;

public class BattleTest : MonoBehaviour {

    void Start() {
        this.StartCoroutine(Process());
    }

    private IEnumerator Process() {
        // Waits for the loading, so the login screen it brings is closed too.
        yield return new WaitForSeconds(0.2f);
        PanelManager.CloseAll();

        // Must match tankInfo.playerID and rh1.hostID so the host check in BattleManager picks
        // this client.
        LoginManager.playerID = 123;

        battle.MsgEnterBattle msg = new battle.MsgEnterBattle();
        msg.mapId = 1;
        msg.tanks = new battle.TankInfo[2];
        battle.TankInfo tankInfo = new battle.TankInfo();
        msg.tanks[0] = tankInfo;
        tankInfo.playerID = 123;
        tankInfo.name = "王者至尊";
        tankInfo.tankCfgID = 1;
        tankInfo.maxHp = 100;
        tankInfo.hp = 100;
        tankInfo.x = 321.9f;
        tankInfo.y = 20.77f;
        tankInfo.z = 54.8f;
        tankInfo.ey = 296.261f;
        tankInfo.camp = 1;
        tankInfo.moveSpeed = 6;
        tankInfo.rotateSpeed = 20;
        tankInfo.turretSpeed = 20;
        tankInfo.reloadTime = 2000;

        battle.TankInfo tankInfo2 = new battle.TankInfo();
        msg.tanks[1] = tankInfo2;
        tankInfo2.playerID = 456;
        tankInfo2.name = "小小坦克王";
        tankInfo2.tankCfgID = 1;
        tankInfo2.maxHp = 150;
        tankInfo2.hp = 50;
        tankInfo2.x = 329.5f;
        tankInfo2.y = 20.77f;
        tankInfo2.z = 70.2f;
        tankInfo2.ey = 296.261f;
        tankInfo2.camp = 2;
        tankInfo2.moveSpeed = 6;
        tankInfo2.rotateSpeed = 20;
        tankInfo2.turretSpeed = 20;
        tankInfo2.reloadTime = 2000;

        // GetMsgEventName maps the message's _cmd to the event name, so EventManager.Fire reaches
        // the same handlers as a received message.
        string ev = NetManager.GetMsgEventName(msg._cmd);
        EventManager.Fire(ev, msg);

        // The 2 s wait gives the scene and resources time to load before the start message
        // arrives.
        yield return new WaitForSeconds(2);
        battle.MsgStartBattle msgStart = new battle.MsgStartBattle();
        ev = NetManager.GetMsgEventName(msgStart._cmd);
        EventManager.Fire(ev, msgStart);

        yield return new WaitForSeconds(1);
        battle.MsgHostInfo msgHost = new battle.MsgHostInfo();
        msgHost.robotHost = new battle.RobotHost[1];
        battle.RobotHost rh1 = new battle.RobotHost();
        msgHost.robotHost[0] = rh1;
        rh1.robotID = 456;
        rh1.hostID = 123;
        ev = NetManager.GetMsgEventName(msgHost._cmd);
        EventManager.Fire(ev, msgHost);
    }
}
