/*
 * Tip-layer notice that closes itself two seconds after showing. A startTime of -1 keeps Update
 * idle until then.
 */
using UnityEngine;
using UnityEngine.UI;

public class NearTipPanel : BasePanel {

	float startTime = -1;

	public override void OnInit(params object[] args) {
		skinPath = "UIPrefab/Battle/NearTipPanel";
		layer = PanelManager.Layer.Tip;
	}

	public override void OnShow(params object[] args) {
		startTime = Time.time;
	}

	public void Update() {
		if(startTime > 0 && Time.time - startTime > 2) {
			Close();
		}
	}

}
