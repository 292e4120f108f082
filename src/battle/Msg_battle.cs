using UnityEngine;
using UnityEngine.UI;

namespace battle
{
	/// <summary>
	/// 单体坦克信息
	/// </summary>
	[System.Serializable]
	public class TankInfo
	{
		public int camp; //阵营
		public int playerID = -1;//角色ID
		public string name = string.Empty;//名字
		public int tankCfgID = -1;//配置信息
		public int attack = -1;//攻击
		public int maxHp = -1;//最大血量
		public int hp;//血量
		public int reloadTime = -1;//cd
		public int moveSpeed = -1;//速度
		public int rotateSpeed = -1;//转向速度
		public int turretSpeed = -1;//炮台速度

		//位置信息
		public float x;
		public float y;
		public float z;
		/// <summary>
		/// ex, ey, ez are angles, matching the angle fields of sync.MsgSyncTank.
		/// </summary>
		public float ex;
		public float ey;
		public float ez;
	}

	//协议，进入战场，
	public class MsgEnterBattle : MsgBase
	{
		public MsgEnterBattle() {}
		public TankInfo[] tanks;
		/// <summary>
		/// 地图ID
		/// </summary>
		public int mapId = 1;
	}

	public class MsgReady : MsgBase
	{
		public MsgReady() {}
		/// <summary>
		/// Unlike the match messages, 1 means success here and is the default.
		/// </summary>
		public int result = 1; //1成功， 0失败
		public string err = string.Empty;//错误
	}
	//开始协议
	public class MsgStartBattle : MsgBase
	{
		/// <summary>
		/// Has no fields, unlike match.MsgStartBattle, which carries result and err.
		/// </summary>
		public MsgStartBattle() {}
	}

	//战斗结果
	public class MsgBattleResult : MsgBase//战斗结果
	{
		public MsgBattleResult() {}
		public int winCamp; //0未分胜负 1红方胜 2白方胜
		public int coin; //金币 
		public int storyTime; 
	}

	//战斗中的ping
	public class MsgBattlePing : MsgBase {
		public MsgBattlePing() {}
		public int fps; 
	}

	/// <summary>
	/// 机器人托管 信息
	/// </summary>

	[System.Serializable]
	public class RobotHost {
		public int robotID = -1; //机器人ID
		public int hostID = -1;  //托管者ID
	}
	//托管信息
	public class MsgHostInfo : MsgBase {
		public MsgHostInfo(){}  
		public RobotHost[] robotHost; //机器人托管信息 
	}

	//退出战场协议
	public class MsgLeave : MsgBase//退出战场
	{
		public MsgLeave() {}
		/// <summary>
		/// Same name as match.MsgLeave, but here 1 is success and is the default.
		/// </summary>
		public int result = 1; //1成功， 0失败
		public string err = string.Empty; //错误信息 
	}
}
