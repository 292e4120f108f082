/*
 * Shows Box1 until ToFightState swaps in Box2, then closes 1.5 seconds later. ToFightState may
 * arrive before the skin exists; isFightStat records it so OnShow can apply it. The prefab stays
 * loaded after closing, and time stays -1 so Update is idle until then.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreparePanel : BasePanel {

	GameObject box1;
	GameObject box2;

	bool isFightStat;

	public override void OnInit(params object[] args) {
		skinPath = "UIPrefab/Battle/PreparePanel";
		layer = PanelManager.Layer.Panel;
		unloadPrefab = false;
		aniStyle = PanelManager.AniStyle.Scale;
	}

	float time = -1;

	public override void OnShow(params object[] args) {
		box1 = skin.transform.Find("Box1").gameObject;
		box2 = skin.transform.Find("Box2").gameObject;
		box2.SetActive(false);

		if(isFightStat) {
			ToFightState();
		}
	}

	public void ToFightState() {
		isFightStat = true;
		if(skin == null) {
			return;
		}
		box1.SetActive(false);
		box2.SetActive(true);
		time = Time.time;
	}

	public void Update() {
		if(time <= 0) {
			return;
		}
		if(Time.time - time > 1.5f) {
			Close();
		}
	}

}
