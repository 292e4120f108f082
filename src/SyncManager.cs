/*
 * Routes tank death events and network sync messages, with listeners owned by Main.inst that Init
 * registers. Position and fire messages reach only tanks whose isHost is false, and those are cast
 * to SyncTank. Hit messages apply the damage and the sent HP to any listed target. This client's
 * player gets a near-hit tip on a near hit they fired, a kill panel for their kill and a die panel
 * for their death, and both panels open when they are attacker and target at once.
 */
using UnityEngine;
using battle;
using sync;

public class SyncManager {
	
	public static void Init() {
		EventManager.AddListener("basetank_event_on_die", Main.inst, OnEventTankDie);

		NetManager.AddMsgListener<sync.MsgSyncTank>(Main.inst, OnMsgSyncTank);
		NetManager.AddMsgListener<sync.MsgFire>(Main.inst, OnMsgFire);
		NetManager.AddMsgListener<sync.MsgHit>(Main.inst, OnMsgHit);
	}

	public static void OnEventTankDie(params object[] para) {
		// BaseTank fires index 0 as the dead tank and index 1 as its attacker. The checks below compare
		// each index against this client's player.
		int targetID = (int)para[0];
		int attackerID = (int)para[1];
		if(attackerID == LoginManager.playerID) {
			PanelManager.Open<KillPanel>();
		}
		if(targetID == LoginManager.playerID) {
			PanelManager.Open<DiePanel>();
		}
	}

	public static void OnMsgSyncTank(params object[] para) {
		sync.MsgSyncTank msg = (sync.MsgSyncTank)para[0];
		BaseTank bt = TankManager.GetTank(msg.playerID);
		if(bt == null) {
			return;
		}
		// Only tanks that are not host are cast to SyncTank; such a tank of another type makes the
		// cast throw.
		if(bt.isHost) {
			return;
		}

		SyncTank st = (SyncTank)bt;
		st.SyncPos(msg);
	}

	public static void OnMsgFire(params object[] para) {
		sync.MsgFire msg = (sync.MsgFire)para[0];
		BaseTank bt = TankManager.GetTank(msg.playerID);
		if(bt == null) {
			return;
		}
		if(bt.isHost) {
			return;
		}

		SyncTank st = (SyncTank)bt;
		st.SyncFire(msg);
	}

	public static void OnMsgHit(params object[] para) {
		sync.MsgHit msg = (sync.MsgHit)para[0];
		BaseTank target = TankManager.GetTank(msg.targetID);
		if(target == null) {
			return;
		}

		// The attacker may be missing from TankManager, and the result is passed on without a
		// check.
		BaseTank owner = TankManager.GetTank(msg.playerID);
		target.Attacked(owner, msg.damage, msg.hp);

		if(msg.playerID == LoginManager.playerID && msg.isNear) {
			PanelManager.Open<NearTipPanel>();
		}

	}
}
