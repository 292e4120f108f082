/*
 * Loading screen whose slider follows SceneManager.GetProgress each frame once the skin exists.
 * Its prefab stays loaded after closing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneLoadingPanel : BasePanel {

	Slider bar;

	public override void OnInit(params object[] args) {
		skinPath = "UIPrefab/Battle/SceneLoadingPanel";
		layer = PanelManager.Layer.Panel;
		unloadPrefab = false;
	}

	public override void OnShow(params object[] args) {
		// 获取
		bar = skin.transform.Find("Bar").GetComponent<Slider>();

	}

	public void Update() {
		if(skin) {
			bar.value = SceneManager.GetProgress();
		}
	}


}
