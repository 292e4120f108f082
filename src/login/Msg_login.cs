using UnityEngine;
using UnityEngine.UI;

namespace login
{
	/// <summary>
	/// 注册
	/// </summary>
	public class MsgRegister : MsgBase 
	{
		/// <summary>
		/// The request fills account, pw and reppw. The reply fills result and err.
		/// </summary>
		public MsgRegister() {}
		public string account = string.Empty; 
		public string pw = string.Empty;
		public string reppw = string.Empty;
		//返回结果判定
		public int result; //0成功， 1失败
		public string err = string.Empty; //错误信息 
	}

	/// <summary>
	/// 登录
	/// </summary>
	public class MsgLogin : MsgBase 
	{
		/// <summary>
		/// The request fills account and pw. The reply fills result, err and playerID.
		/// </summary>
		public MsgLogin() {}
		//协议内容，返回结果判定
		public string account = string.Empty; 
		public string pw = string.Empty;
		public int result; //0成功， 1失败
		public string err = string.Empty; //错误信息 
		public int playerID;//角色id
	}

	/// <summary>
	/// 踢下线
	/// </summary>
	public class MsgKick : MsgBase
	{
		public MsgKick() {}
		public int reason; //1其他地方登录
	}
}
