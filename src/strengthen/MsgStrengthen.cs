/*
 * Strengthen request for tank id and part 1–4, plus the server's result and error.
 */
using UnityEngine;
using UnityEngine.UI;

namespace strengthen
{
	//强化协议
	public class MsgStrengthen : MsgBase
	{
		public MsgStrengthen() {}
		public int id = -1; //强化哪一个战车
		public int part = -1;//强化部位
		public int result = -1;//结果
		public string err = string.Empty;//报错
	}
}
