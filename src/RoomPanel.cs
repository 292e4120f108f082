using UnityEngine;
using UnityEngine.UI;
using match;

/// <summary>
/// 房间界面: the room's players with camp and record, the owner marked. Start and leave go to the
/// server; MatchManager refreshes the list from its replies and pushes.
/// </summary>
public class RoomPanel : BasePanel
{
	private Button startButton;//开始战斗按钮
	private Button closeBtn;//退出房间按钮
	private Transform content;
	private GameObject playerObj;//玩家条目模板

	public override void OnInit(params object[] args)
	{
		skinPath = "UIPrefab/Match/RoomPanel";
		layer = PanelManager.Layer.Panel;
		unloadPrefab = false;
		aniStyle = PanelManager.AniStyle.Right;
	}

	public override void OnShow(params object[] args)
	{
		startButton = skin.transform.Find ("Box/CtrlBox/StartButton").GetComponent<Button>();
		closeBtn = skin.transform.Find ("Box/CloseBtn").GetComponent<Button> ();
		content = skin.transform.Find ("Box/ScrollView/Viewport/Content");
		playerObj = content.Find ("Player").gameObject;
		playerObj.SetActive (false);
		// The template row leaves Content, as in RoomListPanel, so Reflash never destroys it.
		playerObj.transform.SetParent(skin.transform);

		startButton.onClick.AddListener (OnStartClick);
		closeBtn.onClick.AddListener (OnCloseClick);

		//请求房间信息
		MsgGetRoomInfo msg = new MsgGetRoomInfo ();
		NetManager.Send (msg);
	}

	//开始战斗，只有房主能开始，失败由MatchManager提示
	public void OnStartClick()
	{
		MsgStartBattle msg = new MsgStartBattle ();
		NetManager.Send (msg);
	}

	//退出房间，成功后MatchManager关闭面板
	public void OnCloseClick()
	{
		MsgLeave msg = new MsgLeave ();
		NetManager.Send (msg);
	}

	/// <summary>
	/// 刷新玩家列表. A push that arrives before the skin has loaded is dropped.
	/// </summary>
	public void Reflash(RoomDetail roomDetail)
	{
		if (skin == null) return;
		for(int i = content.childCount - 1; i >= 0; i--)
		{
			Destroy(content.GetChild(i).gameObject);
		}
		if (roomDetail.players == null) {
			return;
		}
		for(int i = 0; i < roomDetail.players.Length; i++)
		{
			GeneratePlayer(roomDetail.players[i], roomDetail.ownerID);
		}
	}

	//生成玩家条目
	public void GeneratePlayer(PlayerInfo playerInfo, int ownerID)
	{
		GameObject obj = GameObject.Instantiate(playerObj);
		obj.transform.SetParent(content);
		obj.SetActive(true);
		obj.transform.localScale = Vector3.one;

		Transform trans = obj.transform;
		trans.Find("NameText").GetComponent<Text>().text = playerInfo.name;
		// 阵营1红方，2蓝方，as BattlePanel counts them
		trans.Find("CampText").GetComponent<Text>().text = playerInfo.camp == 1 ? "红" : "蓝";
		trans.Find("ScoreText").GetComponent<Text>().text = string.Format("{0}胜 {1}负", playerInfo.win, playerInfo.lost);
		trans.Find("OwnerText").gameObject.SetActive(playerInfo.playerID == ownerID);
	}
}
