/*
 * Home-screen message types: a tank's stats and upgrade levels, the player's summary sent to the
 * main screen, coin updates and generated names. Most fields default to -1 until the server fills
 * them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace home
{
	//tank信息
	[System.Serializable]
	public class TankData
	{
		public int id = -1; //ID
		public int cfgid = -1; //配置ID
		public int attack = -1; //攻击
		public int maxHp = -1;
		/// <summary>
		/// StrengthenPanel divides this by 1000 to show seconds.
		/// </summary>
		public int reloadTime = -1;
		public int moveSpeed = -1;
		public int rotateSpeed = -1;
		public int turretSpeed = -1;
		/// <summary>
		/// This is the current level; the cost shown is the StrengthenCost config for level + 1.
		/// </summary>
		public int attackLevel = -1;
		public int reloadLevel = -1;
		public int maxHpLevel = -1;
		public int speedLevel = -1;
	}

	//主界面信息协议，七个字段
	public class MsgGetInfo : MsgBase//主界面，获取具体数据，，，服务器推送过来，消息
	{
		public MsgGetInfo() {}
		//主界面所需对象，多余字段返回null，按照结构定义赋值，
		public int playerID = -1; 
		public int win; //胜场次数
		public int lost; //失败场次
		public long storyTime = -1; //剧情时间
		public int coin = -1; //金币
		/// <summary>
		/// HomeManager looks up the selected tank's cached data by id.
		/// </summary>
		public TankData[] tanks; //坦克列表
		public string name = "handsome";//玩家名字
	}

	public class MsgUpdateCoin : MsgBase//刷新coin,战斗结束推送，强化坦克--返回值
	{
		public MsgUpdateCoin() {}
		public int coin = -1; //金币
		public int delta = -1; //金币增加值
	}

	/// <summary>
	/// 生成随机玩家名字
	/// </summary>
	public class MsgGenName : MsgBase
	{
		public MsgGenName() {}
		public string name = string.Empty; //名字 
	}
}
