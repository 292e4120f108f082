/*
 * A debug panel with two buttons that push the battle toward a win or a loss by sending MsgHit
 * messages through NetManager. Both buttons act only during BATTLE. Each sends ten rounds of one
 * message per tank, with both the hit and source positions set to the player's tank position.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleGm : MonoBehaviour {

    public void OnGUI() {
        if (GUI.Button(new Rect(30, 30, 100, 100), "战斗胜利")) {
            gmWin();
        }
        if (GUI.Button(new Rect(30, 150, 100, 100), "战斗失败")) {
            gmLost();
        }
    }

    public static void gmWin() {
        if (BattleManager.status != BattleManager.Status.BATTLE) { return; }
        BaseTank myTank = TankManager.GetPlayerTank();
        // circle attack
        for (int i = 0; i < 10; i++) {
            // The tank list is read again on every round.
            Dictionary<int, BaseTank> tanks = TankManager.GetTanks();
            foreach (BaseTank tank in tanks.Values) {
                // gmWin names the player's tank as attacker against every tank outside its camp.
                if (tank.camp == myTank.camp) { continue; }
                sync.MsgHit msgHit = new sync.MsgHit();
                msgHit.playerID = myTank.playerID;
                msgHit.targetID = tank.playerID;
                msgHit.x = myTank.transform.position.x;
                msgHit.y = myTank.transform.position.y;
                msgHit.z = myTank.transform.position.z;
                msgHit.sx = myTank.transform.position.x;
                msgHit.sy = myTank.transform.position.y;
                msgHit.sz = myTank.transform.position.z;
                NetManager.Send(msgHit);
            }
        }
    }

    public static void gmLost() {
        if (BattleManager.status != BattleManager.Status.BATTLE) { return; }
        BaseTank myTank = TankManager.GetPlayerTank();
        // circle attack
        for (int i = 0; i < 10; i++) {
            Dictionary<int, BaseTank> tanks = TankManager.GetTanks();
            foreach (BaseTank tank in tanks.Values) {
                // gmLost names every tank, including the player's own and its allies, as attacker,
                // with the player's tank as target.
                sync.MsgHit msgHit = new sync.MsgHit();
                msgHit.playerID = tank.playerID;
                msgHit.targetID = myTank.playerID;
                msgHit.x = myTank.transform.position.x;
                msgHit.y = myTank.transform.position.y;
                msgHit.z = myTank.transform.position.z;
                msgHit.sx = myTank.transform.position.x;
                msgHit.sy = myTank.transform.position.y;
                msgHit.sz = myTank.transform.position.z;
                NetManager.Send(msgHit);
            }
        }
    }
}
