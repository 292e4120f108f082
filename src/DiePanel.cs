/*
 * Tip-layer panel whose leave button sends a battle leave message through NetManager. The click
 * does nothing else.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiePanel : BasePanel {

	Button leaveBtn;

	public override void OnInit(params object[] args) {
		skinPath = "UIPrefab/Battle/DiePanel";
		layer = PanelManager.Layer.Tip;
	}

	public override void OnShow(params object[] args) {

		leaveBtn = skin.transform.Find("LeaveBtn").GetComponent<Button>();
		leaveBtn.onClick.AddListener(OnLeaveClick);
	}

	public void OnLeaveClick() {
		battle.MsgLeave msg = new battle.MsgLeave();
		NetManager.Send(msg);
	}

}
