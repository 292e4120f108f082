/*
 * Shows the selected tank's four stats and the cost of the next level for each, with one
 * strengthen button per stat. Each click sends a request through StrengthenManager and disables
 * all four buttons until the reply re-enables them. The values come from HomeManager's cached tank
 * data, and a refresh is requested through StrengthenManager, which forwards it to the panel it
 * holds.
 */
using UnityEngine;
using UnityEngine.UI;
using home;
using config;

public class StrengthenPanel : BasePanel
{
	//ui控件
	private Button closeBtn;
	private Button attackBtn;//攻击
	private Button reloadBtn;//重装
	private Button maxHpBtn;//最大血量
	private Button speedBtn;//速度
	private Text attackValText;
	private Text reloadValText;
	private Text maxHpValText;
	private Text speedValText;
	private Text attackCostText;//cost
	private Text reloadCostText;
	private Text maxHpCostText;
	private Text speedCostText;

	public override void OnInit(params object[] args)
	{
		skinPath = "UIPrefab/Strengthen/StrengthenPanel";
		layer = PanelManager.Layer.Panel;
		unloadPrefab = false;
		aniStyle = PanelManager.AniStyle.Right;
	}

	/// <summary>
	/// 组件绑定
	/// </summary>
	/// <param name="args">Arguments.</param>
	public override void OnShow(params object[] args)
	{
		//控件
		closeBtn = skin.transform.Find ("Box/CloseBtn").GetComponent<Button>();
		attackBtn = skin.transform.Find ("Box/AttackBtn").GetComponent<Button>();
		reloadBtn = skin.transform.Find ("Box/ReloadBtn").GetComponent<Button>();
		maxHpBtn = skin.transform.Find ("Box/MaxHpBtn").GetComponent<Button>();
		speedBtn = skin.transform.Find ("Box/SpeedBtn").GetComponent<Button>();
		attackValText = skin.transform.Find ("Box/AttackBox/ValText").GetComponent<Text>();
		reloadValText = skin.transform.Find ("Box/ReloadBox/ValText").GetComponent<Text>();
		maxHpValText = skin.transform.Find ("Box/MaxHpBox/ValText").GetComponent<Text>();
		speedValText = skin.transform.Find ("Box/SpeedBox/ValText").GetComponent<Text>();
		attackCostText = skin.transform.Find ("Box/AttackBox/CostText").GetComponent<Text>();
		reloadCostText = skin.transform.Find ("Box/ReloadBox/CostText").GetComponent<Text>();
		maxHpCostText = skin.transform.Find ("Box/MaxHpBox/CostText").GetComponent<Text>();
		speedCostText = skin.transform.Find ("Box/SpeedBox/CostText").GetComponent<Text>();
		
		closeBtn.onClick.AddListener (OnCloseBtnClick);
		attackBtn.onClick.AddListener (OnAttackBtnClick);
		reloadBtn.onClick.AddListener (OnReloadBtnClick);
		maxHpBtn.onClick.AddListener (OnMaxHpBtnClick);
		speedBtn.onClick.AddListener (OnSpeedBtnClick);

		//刷新界面
		StrengthenManager.Reflash ();
	}

	//获取下一级强化费用
	private int GetCostByLevel(int level)
	{
		// The cost shown is for the next level, so a tank at level 2 looks up the StrengthenCost
		// config with key 3.
		level += 1;
		//读取强化费用配置
		StrengthenCost cost = CfgManager.Get<StrengthenCost> (level);
		//判空
		if (cost != null) {
			return cost.cost;
		}
		// When the next level has no config, the cost text shows "-1".
		return -1;
	}
//刷新界面
	public void Reflash()
	{
		//home tank data
		int tankId = HomeManager.GetSelectTankId ();
		// This uses the cached data that HomeManager holds for the selected tank.
		TankData tank = HomeManager.GetTankCacheData (tankId);
		//参数读取
		attackValText.text = tank.attack.ToString ();//攻击
		// reloadTime is stored in thousandths of a second, so 1500 is shown as "1.50秒".
		reloadValText.text = (tank.reloadTime/1000f).ToString ("F2") + "秒";//时间
		maxHpValText.text = tank.maxHp.ToString ();//最大血量
		// moveSpeed is likewise divided by 1000, so 2500 is shown as "2.5米/秒".
		speedValText.text = (tank.moveSpeed/1000f).ToString ("F1") + "米/秒";//速度

		attackCostText.text = GetCostByLevel (tank.attackLevel).ToString ();//cost
		reloadCostText.text = GetCostByLevel (tank.reloadLevel).ToString ();
		maxHpCostText.text = GetCostByLevel (tank.maxHpLevel).ToString ();
		speedCostText.text = GetCostByLevel (tank.speedLevel).ToString ();
	}

//ui控件事件
	public void OnCloseBtnClick()
	{
		//关
		Close ();
	}

	public void OnAttackBtnClick()
	{
		//强化方式不同，使用协议1-2-3-4区分
		StrengthenManager.ReqStrengthen (1);
		// All buttons stay disabled until StrengthenManager.OnMsgStrengthen handles the reply,
		// which blocks a second request while one is pending.
		SetBtnEnable (false);
	}

	public void OnReloadBtnClick()
	{
		StrengthenManager.ReqStrengthen (2);
		SetBtnEnable (false);
	}

	public void OnMaxHpBtnClick()
	{
		StrengthenManager.ReqStrengthen (3);
		SetBtnEnable (false);
	}

	public void OnSpeedBtnClick()
	{
		StrengthenManager.ReqStrengthen (4);
		SetBtnEnable (false);
	}

	/// <summary>
	/// 按钮使能
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	public void SetBtnEnable(bool enable)
	{
		// This toggles the Button components themselves rather than interactable, so clicks are
		// ignored but the buttons keep their normal look.
		attackBtn.enabled = enable;
		reloadBtn.enabled = enable;
		maxHpBtn.enabled = enable;
		speedBtn.enabled = enable;
	}
}
