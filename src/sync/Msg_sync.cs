/*
 * Real-time battle sync messages. They carry a tank's position, body rotation and turret angles, a
 * shot's origin and direction, and a hit's start point, impact point, damage and resulting hp for
 * the shooter and target ids.
 */
using UnityEngine;
using UnityEngine.UI;

namespace sync
{
	//坦克位置信息
	public class MsgSyncTank : MsgBase 
	{
		public MsgSyncTank() {}
		public int playerID = -1; //玩家ID 
		public float x;	//x位置信息
		public float y;
		public float z;
		public float ex;	//角度信息
		public float ey;
		public float ez;
		/// <summary>
		/// Only two turret angle components are carried, unlike the three used for the body.
		/// </summary>
		public float tx; //炮塔角度
		public float ty;
	}
	public class MsgFire : MsgBase
	{
		public MsgFire() {}
		public float x;
		public float y;
		public float z;
		public float ex;
		public float ey;
		public float ez;
		public int playerID = -1;
	}
	//命中协议
	public class MsgHit : MsgBase {
		public MsgHit(){}  

		public float sx;//原始位置
		public float sy;
		public float sz;
		public float x; //命中结果值
		public float y;
		public float z;
		public int hp; //血量
		public int damage; //伤害
		public bool isNear; //近战
		public int playerID = -1; //发射者id 
		public int targetID = -1; //接受者id 
	}
}
