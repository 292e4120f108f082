/*
 * Orbits the main camera around the CtrlTank on the same GameObject at a fixed distance. It uses
 * two radian angles: axisY for yaw and axisX for pitch. Update eases the field of view toward its
 * target and applies turret input, keeping the yaw within 90 degrees of the tank's heading.
 * LateUpdate then places the camera from those angles and points it at a spot above the tank. Aim
 * and cancel-aim events switch the target field of view between 60 and 15.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {

	public static int NOMAL_FIELD_OF_VIEW = 60;
	public static int AIM_FIELD_OF_VIEW = 15;

	public Camera camera;

	CtrlTank tank;

	public int targetFieldOfView;

	// 角速度 = 速度/半径,  所以半径越大,同样的线速度下,角速度越小,转的就越慢
	public float speedY = 1f;				
	public float speedX = 0.5f;				 //角色旋转速度
	private float axisY = Mathf.PI;						//旋转角速度
	private float axisX = Mathf.PI;						//旋转角速度
	private float distance = 10;             // 距离
	/// <summary>
	/// With distance 10, a pitch of 160° puts the camera about 3.4 units above the centre, and 190°
	/// puts it about 1.7 units below.
	/// </summary>
	float MAX_AXISX = 190;
	float MIN_AXISX = 160;

	float LIMIT_AXISY = 90;


	public Vector3 offset = new Vector3(0, 3f, 0);

	// Use this for initialization
	void Start () {
		camera = Camera.main;
		targetFieldOfView = NOMAL_FIELD_OF_VIEW;
		camera.fieldOfView = NOMAL_FIELD_OF_VIEW;

		tank = gameObject.GetComponent<CtrlTank>();


		// Converts the tank's heading into the angle used by LateUpdate. For a heading of 0, axisY
		// becomes 90°; with axisX near 180° the offset's z is negative, so the camera starts
		// behind the tank.
		axisY = -((tank.transform.eulerAngles.y - 90) % 360 ) * Mathf.Deg2Rad;

		EventManager.AddListener(InputManager.EVENT_AIM, this, OnInputAim);
		EventManager.AddListener(InputManager.EVENT_CANCEL_AIM, this, OnInputCancelAim);
	}

	public void RotateCtrlUpdate() {
		axisY += InputManager.turretX * speedY * Time.deltaTime;

		// C# % keeps the sign of the dividend, so these angles may be negative. DeltaAngle takes
		// care of the wrap.
		float tankYAngle = -((tank.transform.eulerAngles.y - 90) % 360 );
		float camAxis = (axisY * Mathf.Rad2Deg) % 360;

		float angle = Mathf.Abs(Mathf.DeltaAngle(tankYAngle, camAxis));
		// For a heading of 0 (tankYAngle 90) and a camAxis of 200, the gap is 110. The limits are
		// 0 and 180, and 180 is nearer (20 against 160), so axisY snaps to 180°.
		if(angle > LIMIT_AXISY) {
			float minAngle = (tankYAngle - LIMIT_AXISY) % 360;
			float maxAngle = (tankYAngle + LIMIT_AXISY) % 360;

			float angle1 = Mathf.Abs(Mathf.DeltaAngle(minAngle, camAxis));
			float angle2 = Mathf.Abs(Mathf.DeltaAngle(maxAngle, camAxis));

			if(angle1 < angle2) {
				axisY = minAngle * Mathf.Deg2Rad;
			} else {
				axisY = maxAngle * Mathf.Deg2Rad;
			}

		}

		axisX += InputManager.turretY * speedX * Time.deltaTime;
		axisX = Mathf.Clamp(axisX, MIN_AXISX * Mathf.Deg2Rad, MAX_AXISX * Mathf.Deg2Rad);

	}

	private Vector3 GetCenterPos() {

		Vector3 pos = transform.position;
		return pos + Vector3.up * offset.y;
	}


	void LateUpdate () {
		Vector3 centerPos = GetCenterPos();


		float distanceXZ = distance * Mathf.Cos (axisX);
		float y = distance * Mathf.Sin (axisX);

		float x = distanceXZ * Mathf.Cos (axisY);
		float z = distanceXZ * Mathf.Sin (axisY);

		Vector3 offset = new Vector3(x, y, z);

		camera.transform.position = centerPos + offset;
		camera.transform.LookAt(centerPos);

	}

	//进入瞄准模式
	public void ToAimMod(bool immediately = false) {
		targetFieldOfView = AIM_FIELD_OF_VIEW;
		if(immediately) {
			camera.fieldOfView = targetFieldOfView;
		}
	}

	//进入正常模式
	public void ToNomalMod(bool immediately = false) {
		targetFieldOfView = NOMAL_FIELD_OF_VIEW;
		if(immediately) {
			camera.fieldOfView = targetFieldOfView;
		}
	}

	//镜头焦距渐变
	public void UpdateFieldOfView() {
		// Truncation ends the easing once the integer part matches, so 15.7 counts as reaching 15.
		// At 60 degrees per second, going from 60 to 15 takes 0.75 s.
		if((int)camera.fieldOfView == targetFieldOfView) {
			return;
		}
		camera.fieldOfView = Mathf.MoveTowards(camera.fieldOfView, targetFieldOfView, Time.deltaTime * 60);
	}

	void Update() {
		UpdateFieldOfView();
		RotateCtrlUpdate();
	}

	//瞄准指令
	public void OnInputAim(params object[] para) {
		ToAimMod();
	}

	public void OnInputCancelAim(params object[] para) {
		ToNomalMod();
	}

	public float GetFieldRate() {
		// Returns 0 at the normal view, 1 at the aim view, and 0.5 at a field of view of 37.5.
		float rate = (camera.fieldOfView - AIM_FIELD_OF_VIEW) * 1f / (NOMAL_FIELD_OF_VIEW - AIM_FIELD_OF_VIEW);
		return 1 - rate;
	}

	public Vector3 GetAimPoint() {
		// Casts from the screen centre, ignoring the Bullet layer. It returns the hit point, or
		// the point 200 units along the ray when nothing is hit.
		Vector3 point = new Vector3(Screen.width / 2, Screen.height / 2, 0);

		Ray ray = camera.ScreenPointToRay(point);

		RaycastHit hit;

		int mask = ~(1 << LayerMask.NameToLayer("Bullet"));
		if(Physics.Raycast(ray, out hit, 200, mask)) {
			return hit.point;
		} else {
			return ray.GetPoint(200);
		}
	}

}
