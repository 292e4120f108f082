/*
 * Reacts to the room-matching replies from the server and keeps the room list and room panels it
 * opened in static fields. Init registers one handler per match message with NetManager under
 * Main.inst, and each handler casts para[0] to its message type. Create and enter replies open the
 * room panel when result is 0 and show msg.err otherwise. Room info and room detail messages
 * refresh the room panel, and list replies refresh the list panel, in each case only when that
 * panel reference is set. Open has to run first for list replies to have a panel to fill.
 */
using UnityEngine;
using UnityEngine.UI;
using match;

public class MatchManager
{
	//相应的协议处理
	private static RoomListPanel listPanel;
	private static RoomPanel roomPanel;

	//初始化
	public static void Init()
	{
		// A handler only runs after Init has registered it, so room and list replies that arrive
		// before Init are not handled here.
		NetManager.AddMsgListener<MsgCreateRoom> (Main.inst, OnMsgCreateRoom);
		NetManager.AddMsgListener<MsgEnterRoom> (Main.inst, OnMsgEnterRoom);
		NetManager.AddMsgListener<MsgGetRoomInfo> (Main.inst, OnMsgGetRoomInfo);
		NetManager.AddMsgListener<MsgRecommendList> (Main.inst, OnMsgRecommendList);
		NetManager.AddMsgListener<MsgStartBattle> (Main.inst, OnMsgStartBattle);
		NetManager.AddMsgListener<MsgUpdateRoomDetail> (Main.inst, OnMsgUpdateRoomDetail);
		NetManager.AddMsgListener<MsgLeave> (Main.inst, OnMsgLeave);
	}

	public static void Open()
	{
		//房间大厅，推荐列表
		listPanel = PanelManager.Open<RoomListPanel> ();
	}

	//关
	public static void Close()
	{
		if (listPanel != null) {
			PanelManager.Close<RoomListPanel>();
		}

		if (roomPanel != null) {
			PanelManager.Close<RoomPanel>();
		}
	}

	/// <summary>
	/// /room界面
	/// </summary>
	public static void OpenRoom()
	{
		//关闭已有的房间面板
		if (roomPanel != null) {
			// Closing first keeps a single room panel; a second create or enter reply reopens it
			// instead of stacking another.
			PanelManager.Close<RoomPanel>();
		}
		//打开房间面板
		roomPanel = PanelManager.Open<RoomPanel> ();
	}


	//创建房间的协议回应
	public static void OnMsgCreateRoom(params object[] para)
	{
		MsgCreateRoom msg = (MsgCreateRoom)para [0];
		//判断是否成功
		if (msg.result == 0) {
			//成功，打开房间
			OpenRoom ();
		} else {//失败
			AlertManager.Open (msg.err);
		}
	}

	//进入房间协议响应
	public static void OnMsgEnterRoom(params object[] para)
	{
		MsgEnterRoom msg = (MsgEnterRoom)para [0];
		//判断是否成功
		if (msg.result == 0) {
			//成功
			OpenRoom ();
		} else {//失败
			AlertManager.Open (msg.err);
		}
	}

	//获取房间信息协议响应
	public static void OnMsgGetRoomInfo(params object[] para)
	{
		MsgGetRoomInfo msg = (MsgGetRoomInfo)para [0];
		//参数检查
		if (roomPanel != null) {
			// MsgGetRoomInfo (a reply) and MsgUpdateRoomDetail (a push) both carry a RoomDetail
			// and drive the same Reflash call.
			roomPanel.Reflash (msg.roomDetail);
		}
	}


//相应的协议处理
	/// <summary>
	/// 推荐列表协议响应//获取room的列表，
	/// </summary>
	/// <param name="para">Para.</param>
	public static void OnMsgRecommendList(params object[] para)
	{
		MsgRecommendList msg = (MsgRecommendList)para [0];
		//为推荐列表/参数检查
		if (listPanel != null) {
			listPanel.ReflashRoomList (msg);
		}
	}

	/// <summary>
	/// 开始战斗协议响应，失败时提示
	/// </summary>
	/// <param name="para">Para.</param>
	public static void OnMsgStartBattle(params object[] para)
	{
		MsgStartBattle msg = (MsgStartBattle)para [0];
		// A successful start needs no action in this handler; only a nonzero result shows the
		// error.
		if (msg.result != 0) {
			AlertManager.Open (msg.err);
		}
	}
	/// <summary>
	/// 房间详情刷新，推送房间及其中角色信息
	/// </summary>
	/// <param name="para">Para.</param>
	public static void OnMsgUpdateRoomDetail(params object[] para)
	{
		MsgUpdateRoomDetail msg = (MsgUpdateRoomDetail)para [0];
		//参数检查，
		if (roomPanel != null) {
			roomPanel.Reflash (msg.roomDetail);
		}
	}

	/// <summary>
	/// 退出房间的消息回应
	/// </summary>
	public static void OnMsgLeave(params object[] para)
	{
		//获取参数，
		MsgLeave msg = (MsgLeave)para [0];
		//判断结果
		if (msg.result == 0) {
			//退出房间成功
			//关闭房间面板
			if (roomPanel) {
				// On success the room panel closes itself; a failed leave leaves it open and shows
				// msg.err.
				roomPanel.Close ();
			}
		} else {
			//退出失败
			AlertManager.Open (msg.err);
		}
	}
}
