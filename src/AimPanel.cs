/*
 * Moves a crosshair box each frame to the screen position of the player tank's forecast impact
 * point, and fills a reload gauge from the tank's fire wait time. The raycast hit behind that
 * forecast picks a warning icon: green when it lands on another tank of the same camp, red when it
 * lands on a tank of another camp, and neither otherwise. OnShow fills in the images and the tank,
 * and Update returns at once while the tank is still null.
 */
using UnityEngine;
using UnityEngine.UI;

public class AimPanel : BasePanel {

	private CtrlTank tank;

	private Transform box;
	private Image greenImage;
	private Image warnRed;
	private Image warnGreen;

	public override void OnInit(params object[] args) {
		skinPath = "UIPrefab/Battle/AimPanel";
		layer = PanelManager.Layer.Panel;
	}

	public override void OnShow(params object[] args) {
		box = skin.transform.Find("Box");
		greenImage = box.Find("GreenImage").GetComponent<Image>();
		warnRed = box.Find("WarnRed").GetComponent<Image>();
		warnGreen = box.Find("WarnGreen").GetComponent<Image>();

		tank = (CtrlTank)TankManager.GetPlayerTank();
	}

	/// <summary>
	/// Filled through the out parameter of ForecastExplodePoint on every frame, then read by the
	/// checks below.
	/// </summary>
	RaycastHit outHit;

	Transform parent;
	BaseTank bt;

	public void Update() {
		if(tank == null) {
			return;
		}


		Vector3 point = tank.ForecastExplodePoint(out outHit);
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(point);
		box.position = screenPoint;

		float waitTime = tank.GetFireWaitTime(true);
		// A wait of 0.25 leaves the image 0.75 filled, and a wait of 0 fills it completely.
		greenImage.fillAmount = 1f - waitTime;


		if(outHit.collider == null) {
			warnRed.gameObject.SetActive(false);
			warnGreen.gameObject.SetActive(false);
			return;
		}


		// A tank is found only on the direct parent of the hit collider, so a collider on the tank
		// root, or nested deeper, shows no warning.
		parent = outHit.collider.transform.parent;
		if(parent == null) {
			warnRed.gameObject.SetActive(false);
			warnGreen.gameObject.SetActive(false);
			return;
		}
		bt = parent.GetComponent<BaseTank>();
		if(bt == null) {
			warnRed.gameObject.SetActive(false);
			warnGreen.gameObject.SetActive(false);
			return;
		}

		// Aiming at the player's own tank hides both icons.
		if(bt == tank) {
			warnRed.gameObject.SetActive(false);
			warnGreen.gameObject.SetActive(false);
			return;
		}

		if(bt.camp == tank.camp) {
			warnRed.gameObject.SetActive(false);
			warnGreen.gameObject.SetActive(true);
		} else {
			warnRed.gameObject.SetActive(true);
			warnGreen.gameObject.SetActive(false);
		}

	}






}
