/*
 * Shows the room lobby: it asks the server for the room list, rebuilds one entry per RoomInfo from
 * a hidden template, and sends create or join requests with the selected tank id. Replies come
 * back through MatchManager, which calls ReflashRoomList. Update counts down on the refresh button
 * and requests the list again every 30 seconds. A manual refresh resets that countdown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using match;

public class RoomListPanel : BasePanel
{
	private Button createButton;//创建按钮
	private Button reflashButton;//刷新按钮
	private Text reflashText;

	private Transform content;
	private GameObject roomObj;//列表界面
	private Button closeBtn;//关闭按钮
	/// <summary>
	/// Interval in seconds between automatic list requests; Update also caps the displayed
	/// countdown at twice this value.
	/// </summary>
	private static readonly float AUTO_REFLASH_INTERVAL = 30;
	//上次刷新房间列表的时间
	private float lastAutoReflashTime = -1;
	//数据初始化//加载房间打开UI
	public override void OnInit(params object[] args)
	{
		skinPath = "UIPrefab/Match/RoomListPanel";
		layer = PanelManager.Layer.Panel;
		unloadPrefab = false;
		aniStyle = PanelManager.AniStyle.Right;
	}

	/// <summary>
	/// 组件获取，变量初始化
	/// </summary>
	/// <param name="args">Arguments.</param>
	public override void OnShow(params object[] args)
	{
		createButton = skin.transform.Find ("Box/CtrlBox/CreateButton").GetComponent<Button>();
		reflashButton = skin.transform.Find ("Box/CtrlBox/ReflashButton").GetComponent<Button>();
		reflashText = reflashButton.transform.GetChild (0).GetComponent<Text> ();
		closeBtn = skin.transform.Find ("Box/CloseBtn").GetComponent<Button> ();
		content = skin.transform.Find ("Box/ScrollView/Viewport/Content");
		roomObj = content.Find ("Room").gameObject;
		roomObj.SetActive (false);
		// The template is moved out of Content because ReflashRoomList destroys every child of
		// Content; left there, it would be destroyed on the first refresh.
		roomObj.transform.SetParent(skin.transform);

		closeBtn.onClick.AddListener (OnCloseBtnClick);
		createButton.onClick.AddListener (OnCreateClick);
		reflashButton.onClick.AddListener (OnReflashClick);

		//协议定义，请求房间列表
		MsgRecommendList msg = new MsgRecommendList ();
		NetManager.Send (msg);
		lastAutoReflashTime = Time.time;
	}

	//关闭
	public void OnCloseBtnClick()
	{
		//关闭面板
		Close ();
	}

	//创建按钮
	public void OnCreateClick()
	{
		//创建房间协议
		MsgCreateRoom msg = new MsgCreateRoom ();
		msg.tankID = HomeManager.GetSelectTankId ();
		NetManager.Send (msg);
	}

	//刷新
	public void OnReflashClick()
	{
		//记录刷新时间并请求房间列表
		lastAutoReflashTime = Time.time;
		MsgRecommendList msg = new MsgRecommendList ();
		NetManager.Send (msg);
	}

	/// <summary>
	/// 刷新房间列表
	/// </summary>
	/// <param name="msg"></param>
	public void ReflashRoomList(MsgRecommendList msg)
	{
		//删除原有房间
		for(int i = content.childCount - 1; i >= 0; i--)
		{
			GameObject o = content.GetChild(i).gameObject;
			// Iterating from the last child down keeps the remaining indexes valid while children
			// are destroyed.
			Destroy(o);
		}
		//如果收到的列表为空则返回
		if (msg.rooms == null) {
			// A null rooms array leaves the list empty after the clear above.
			return;
		}
		//遍历添加room方法
		for(int i = 0; i < msg.rooms.Length; i++)
		{
			GenerateRoom(msg.rooms[i]);
		}
	}

	//生成房间条目，设定数据，加入按钮
	public void GenerateRoom(RoomInfo roomInfo)
	{
		//实例化生成，设定父类
		GameObject roomObj = GameObject.Instantiate(this.roomObj);
		roomObj.transform.SetParent(content);
		roomObj.SetActive(true);
		roomObj.transform.localScale = Vector3.one;

		//参数设置
		Transform trans = roomObj.transform;
		Text idText = trans.Find("IdText").GetComponent<Text>();
		Text countText = trans.Find("CountText").GetComponent<Text>();
		Button btn = trans.Find("JoinButton").GetComponent<Button>();
		idText.text = "房间" + roomInfo.id.ToString();
		countText.text = roomInfo.count.ToString();
		// The room id is kept in the button's name, and the listener reads it back when clicked.
		// For example, room 7 gives a button named "7", which OnJoinClick parses back to 7.
		btn.name = roomInfo.id.ToString();
		btn.onClick.AddListener(
			delegate(){
				OnJoinClick(btn.name);
			}
		);
	}

	//加入按钮，
	//idString //加入具体room
	public void OnJoinClick(string idString)
	{
		//加入协议,roomID
		MsgEnterRoom msg = new MsgEnterRoom ();
		// The string always comes from GenerateRoom's int id, so it parses back to the room id.
		msg.roomID = int.Parse (idString);
		//战车类型
		msg.tankID = HomeManager.GetSelectTankId ();
		NetManager.Send (msg);
	}

	//更新自动刷新房间列表倒计时
	public void Update()
	{
		if (skin == null) return;
		if (lastAutoReflashTime <= 0) return;

		// Seconds left before the next request, e.g. last request at 10 and Time.time 25 gives 30
		// - 15 = 15, shown as "刷新(15s)".
		float time = AUTO_REFLASH_INTERVAL - (Time.time - lastAutoReflashTime);
		time = Mathf.Clamp (time, 0, AUTO_REFLASH_INTERVAL*2);
		reflashText.text = "刷新(" + ((int)time).ToString () + "s)";

		//自动刷新
		if (Time.time - lastAutoReflashTime < AUTO_REFLASH_INTERVAL)
			return;
		// Once 30 seconds have passed, OnReflashClick sends a new request and resets
		// lastAutoReflashTime, which restarts the countdown.
		OnReflashClick ();
	}
}
