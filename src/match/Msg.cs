using UnityEngine;
using UnityEngine.UI;

namespace match
{
	/// <summary>
	/// 玩家对战信息
	/// </summary>
	[System.Serializable]
	public class PlayerInfo
	{
		public int playerID;
		public int camp;
		public string name = "guest";
		public int win;
		public int lost;
		public int tankCfgID;
	}
	//房间信息
	[System.Serializable]
	public class RoomInfo //id count
	{
		/// <summary>
		/// id is the value sent back as MsgEnterRoom.roomID. count is shown as-is in the lobby row.
		/// </summary>
		public int id;
		public int count;
	}
	/// <summary>
	/// 房间详细信息
	/// </summary>
	[System.Serializable]
	public class RoomDetail
	{
		public int id; //房间ID
		public int ownerID; //房主ID    如果我是房主可以开始游戏 
		public PlayerInfo[] players; //玩家信息 
	}

	//消息框架，协议类型

	public class MsgRecommendList : MsgBase //响应客户端请求房间列表
	{
		public MsgRecommendList (){}
		/// <summary>
		/// Sent empty as the request. ReflashRoomList treats a null rooms in the reply as an empty
		/// list.
		/// </summary>
		public RoomInfo[] rooms;
	}

	public class MsgCreateRoom : MsgBase //创建房间
	{
		public MsgCreateRoom() {}
		/// <summary>
		/// Stays -1 until it is set from the selected tank before sending.
		/// </summary>
		public int tankID = -1; //战车类型
		public int result; //0成功， 其他失败
		public string err = string.Empty; //错误信息 
	}

	/// <summary>
	/// 进入房间
	/// </summary>
	public class MsgEnterRoom : MsgBase
	{
		public MsgEnterRoom() {}
		public int tankID; //战车类型
		public int roomID; //房间ID
		public int result; //0成功， 其他失败
		public string err = string.Empty; //错误信息 
	}

	/// <summary>
	/// 获取房间信息
	/// </summary>
	public class MsgGetRoomInfo : MsgBase
	{
		public MsgGetRoomInfo() {}
		public RoomDetail roomDetail;
	}

	public class MsgUpdateRoomDetail : MsgBase//服务器推送
	{
		public MsgUpdateRoomDetail() {}
		public RoomDetail roomDetail;
	}

	public class MsgLeave : MsgBase//退出房间
	{
		public MsgLeave() {}
		/// <summary>
		/// In this namespace 0 means success. battle.MsgLeave uses 1 for success.
		/// </summary>
		public int result; //0成功， 其他失败
		public string err = string.Empty; //错误信息 
	}

	/// <summary>
	/// 开始战斗//房间消息
	/// </summary>

	public class MsgStartBattle : MsgBase//开始游戏
	{
		/// <summary>
		/// Shares its name with battle.MsgStartBattle. MatchManager gets this one through using
		/// match.
		/// </summary>
		public MsgStartBattle() {}
		public int result; //0成功， 其他失败
		public string err = string.Empty; //错误信息 
	}

}
