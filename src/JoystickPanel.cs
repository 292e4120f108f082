/*
 * Copies the on-screen stick and turret drag into InputManager every frame, and shows the controls
 * that fit the current mode. A tap on fire shoots. Holding fire enters aim mode, which hides the
 * move stick, zeroes its axes and scales turret drag down to 7%. Releasing then shoots, unless the
 * press passed over the cancel button first, which cancels the aim instead. A mode requested
 * before the skin exists is stored in modCache and applied by OnShow. A scroll hint appears for
 * two seconds the first time normal mode is entered.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoystickPanel : BasePanel {

	static float AIM_RATE = 0.07f;
	static float NORMAL_RATE = 1f;

	public enum MOD : int {
		PREPARE,
		NORMAL,
		AIM
	}

	private ScrollCircle moveStick;
	private ScrollTouch turretScroll;
	private Button fireBtn;
	private Button cancelBtn;

	private Image scrollTip;

	bool isCancel;

	float tipStartTime;
	bool hasShowTip;

	MOD modCache = MOD.NORMAL;
	float rate = NORMAL_RATE;

	public override void OnInit(params object[] args) {
		skinPath = "UIPrefab/Battle/JoystickPanel";
		layer = PanelManager.Layer.Panel;
	}

	public override void OnShow(params object[] args) {
		moveStick = skin.transform.Find("Joystick").GetComponent<ScrollCircle>();
		turretScroll = skin.transform.Find("TurretScroll").GetComponent<ScrollTouch>();
		fireBtn = skin.transform.Find("FireBtn").GetComponent<Button>();
		cancelBtn = skin.transform.Find("CancelBtn").GetComponent<Button>();
		scrollTip = skin.transform.Find("ScrollTip").GetComponent<Image>();

		scrollTip.gameObject.SetActive(false);

		RepeatPressEventTrigger fireTrigger = fireBtn.GetComponent<RepeatPressEventTrigger>();
		RepeatPressEventTrigger cancelTrigger = cancelBtn.GetComponent<RepeatPressEventTrigger>();

		fireTrigger.onClick.AddListener(OnFireClick);
		fireTrigger.onHold.AddListener(OnFireHold);
		fireTrigger.onRelease.AddListener(OnFireRelease);
		cancelTrigger.onEnter.AddListener(OnCancelEnter);

		ChangeMod(modCache);
	}

	void Update() {
		if(skin == null) {
			return;
		}
		InputManager.JoyMoveX = moveStick.axisX;
		InputManager.JoyMoveY = moveStick.axisY;

		// In aim mode, a turret axis of 1.0 reaches InputManager as 0.07.
		InputManager.TouchTurretX = turretScroll.axisX * rate;
		InputManager.TouchTurretY = turretScroll.axisY * rate;

		if(scrollTip.IsActive() && Time.time - tipStartTime > 2) {
			scrollTip.gameObject.SetActive(false);
		}
	}

	public void ChangeMod(MOD mod) {
		if(skin == null) {
			modCache = mod;
			return;
		}
		
		// Every control is hidden first, so each branch only turns on what its mode shows. PREPARE
		// shows the turret scroll alone.
		moveStick.gameObject.SetActive(false);
		turretScroll.gameObject.SetActive(false);
		fireBtn.gameObject.SetActive(false);
		cancelBtn.gameObject.SetActive(false);

		if(mod == MOD.PREPARE) {
			turretScroll.gameObject.SetActive(true);
		} else if(mod == MOD.NORMAL){
			moveStick.gameObject.SetActive(true);
			turretScroll.gameObject.SetActive(true);
			fireBtn.gameObject.SetActive(true);
			rate = NORMAL_RATE;

			if(!hasShowTip) {
				StartShowTip();
			}

		} else if(mod == MOD.AIM) {
			turretScroll.gameObject.SetActive(true);
			fireBtn.gameObject.SetActive(true);
			cancelBtn.gameObject.SetActive(true);
			rate = AIM_RATE;
			// Update keeps copying these axes, so zeroing them stops the last drag from being
			// forwarded while the stick is hidden.
			moveStick.axisX = 0;
			moveStick.axisY = 0;
		}
	}

	void OnFireClick() {
		InputManager.FireButtonEvent(InputManager.EVENT_FIRE);
		ChangeMod(MOD.NORMAL);
	}

	void OnFireHold() {
		InputManager.FireButtonEvent(InputManager.EVENT_AIM);
		ChangeMod(MOD.AIM);
	}

	/// <summary>
	/// OnCancelEnter sets isCancel during a hold, so the release skips firing. The flag is then
	/// cleared for the next press.
	/// </summary>
	void OnFireRelease() {
		if(!isCancel)
		{
			InputManager.FireButtonEvent(InputManager.EVENT_FIRE);
			ChangeMod(MOD.NORMAL);
		}

		isCancel = false;	
	}

	void OnCancelEnter(){

		InputManager.FireButtonEvent(InputManager.EVENT_CANCEL_AIM);
		ChangeMod(MOD.NORMAL);
		isCancel = true;
	}

	void StartShowTip() {
		tipStartTime = Time.time;
		scrollTip.gameObject.SetActive(true);
		hasShowTip = true;
	}


}
