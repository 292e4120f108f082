/*
 * Draws the battle HUD: the player's HP bar, the live tank count of each camp, and a floating name
 * and HP tag (a Top) over the other tanks. Update creates the tags lazily, cloning the hidden Top
 * template, and stores them in dict by player ID. Each frame it moves every tag to its tank's
 * screen position and hides it when the tank is behind or near the camera, or blocked from view.
 * Occlusion is tested again at most once per second for each tag. HP values and camp counts are
 * refreshed only in OnShow and on the hit event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one floating tag. lastCheckShelterTime and isShelter cache the last occlusion test between
/// the once-per-second checks.
/// </summary>
public class Top {
	public GameObject skin;
	public Transform trans;

	public int playerID = -1;

	public Image hpBar;
	public Text hpText;

	public Text nameText;

	public float lastCheckShelterTime;
	public bool isShelter;
}

public class BattlePanel : BasePanel {

	private BaseTank myTank;

	private Image hpFill;
	private Text hpText;

	private Text camp1Text;
	private Text camp2Text;

	/// <summary>
	/// Color takes channels from 0 to 1, so byte values are divided by 255.
	/// </summary>
	Color sameCampColor = new Color(0, 255/255f, 149/255f);
	Color diffCampColor = new Color(186/255f, 0, 0/255f);

	private GameObject topPrefab;

	string namePrefix = "◆";

	private Dictionary<int, Top> dict = new Dictionary<int, Top>();

	public override void OnInit(params object[] args) {
		skinPath = "UIPrefab/Battle/BattlePanel";
		layer = PanelManager.Layer.Panel;
	}

	public override void OnShow(params object[] args) {

		hpFill = skin.transform.Find("HpBar/Fill").GetComponent<Image>();
		hpText = skin.transform.Find("HpBar/HpText").GetComponent<Text>();

		camp1Text = skin.transform.Find("CampInfo/Camp1Text").GetComponent<Text>();
		camp2Text = skin.transform.Find("CampInfo/Camp2Text").GetComponent<Text>();

		topPrefab = skin.transform.Find("Top").gameObject;
		topPrefab.SetActive(false);

		myTank = TankManager.GetPlayerTank();

		ReflashCampInfo();

		//血量
		if(myTank != null) {
			ReflashPlayerHp();
		}

		EventManager.AddListener("basetank_event_on_hit", this, OnTankAttacked);
	}

	public void OnTankAttacked(params object[] args)  {
		if(myTank != null) {
			ReflashPlayerHp();
		}
		ReflashCampInfo();
		ReflashTopHp();
	}

	private void ReflashCampInfo() {
		int count1 = TankManager.GetLiveCountByCamp(1);
		int count2 = TankManager.GetLiveCountByCamp(2);
		
		// With 3 live tanks in camp 1 and 5 in camp 2, this gives "红:3" and "5:蓝".
		camp1Text.text = "红:" + count1;
		camp2Text.text = count2 + ":蓝";

	}

	private void ReflashPlayerHp() {

		float hp = myTank.hp;
		float maxHp = myTank.tankInfo.maxHp;

		// Negative hp is clamped so the bar empties and the text reads 0. CeilToInt turns 12.2
		// into 13, so any positive hp shows at least 1.
		if(hp < 0 ) {
			hp = 0;
		}

		hpFill.fillAmount = hp / maxHp;
		hpText.text = "hp:" + Mathf.CeilToInt(hp);
	}

	private void ReflashTopHp() {
		// Tanks no longer found in TankManager are skipped, and their tags keep the last values
		// written.
		foreach(Top top in dict.Values) {
			BaseTank bt = TankManager.GetTank(top.playerID);
			if(bt == null) {
				continue;
			}

			float hp = bt.hp;
			float maxHp = bt.tankInfo.maxHp;

			if(hp < 0 ) {
				hp = 0;
			}

			top.hpBar.fillAmount = hp / maxHp;
			top.hpText.text = Mathf.CeilToInt(hp).ToString();
		}
	}

	/// <summary>
	/// Returns null when TankManager has no tank for the ID. Otherwise it clones the template and
	/// registers the tag in dict before calling ReflashTopHp, which walks dict, so the new tag gets
	/// its HP values straight away.
	/// </summary>
	private Top GetOrCreateTop(int playerID) {
		if(dict.ContainsKey(playerID)) {
			return dict[playerID];
		}

		BaseTank entity = TankManager.GetTank(playerID);
		if(entity == null) {
			return null;
		}

		Top c = new Top();
		GameObject skin = GameObject.Instantiate(topPrefab);
		c.skin = skin;
		c.trans = skin.transform;
		c.nameText = skin.transform.Find("NameText").GetComponent<Text>();
		c.hpText = skin.transform.Find("HpText").GetComponent<Text>();
		c.hpBar = skin.transform.Find("Fill").GetComponent<Image>();

		c.playerID = entity.playerID;
		dict[playerID] = c;

		c.nameText.text = namePrefix + entity.tankInfo.name;
		// Without a tank of the player's own, every tag takes the other camp's colour.
		if(myTank != null && entity.camp == myTank.camp) {
			c.nameText.color = sameCampColor;
		} else {
			c.nameText.color = diffCampColor;
		}


		// The clone keeps the template's inactive state. Update decides when it is shown.
		c.trans.SetParent(this.skin.transform);
		ReflashTopHp();
		return c;
	}

	/// <summary>
	/// Returns true only when a ray from the camera toward a point OrdinaryHeight above the tank
	/// first hits the tank's skin object within 300 units. A missing camera, a nearer collider or a
	/// greater distance all count as sheltered.
	/// </summary>
	private bool IsNotShelter(BaseTank bt) {
		if(Camera.main == null) {
			return false;
		}

		RaycastHit hit;

		Vector3 point = Camera.main.transform.position;
		Vector3 pos = bt.transform.position + Vector3.up * BaseTank.OrdinaryHeight;

		Vector3 vec = pos - point;

		Ray ray = new Ray(point, vec);

		// Every layer except Bullet, so bullets in flight never count as cover.
		int mask = ~(1 << LayerMask.NameToLayer("Bullet"));
		if(Physics.Raycast(ray, out hit, 300, mask)) {
			if(hit.collider.gameObject && hit.collider.gameObject == bt.skin) {
				return true;
			}
		}

		return false;
	}

	void Update() {
		if(skin == null) {
			return;
		}
		Dictionary<int, BaseTank> dict = TankManager.GetTanks();
		if(dict == null) {
			return;
		}
		if(BattleManager.status == BattleManager.Status.END) {
			return;
		}
		foreach(BaseTank bt in dict.Values) {
			// A tag is created for the player's own tank too, but the skip below means it is never
			// positioned or activated.
			Top c = GetOrCreateTop(bt.playerID);

			if(bt == myTank) {
				continue;
			}
			Vector3 pos = bt.transform.position + Vector3.up * 3f;
			Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);

			c.trans.position = screenPos;

			// If the last check was at 9.3 and Time.time is now 10.4, the test runs again and
			// stores 10.4. The next test waits until time passes 11.4.
			if(Time.time - c.lastCheckShelterTime > 1f) {
				c.lastCheckShelterTime = Time.time;
				c.isShelter = !IsNotShelter(bt);
			}

			// screenPos.z is the distance in front of the camera. Tanks behind the camera or
			// closer than 5 units get no visible tag.
			c.skin.SetActive(screenPos.z >= 5&& !c.isShelter);
		}
	}

	void OnDrawGizmos(){
	}

}
