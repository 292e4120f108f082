/*
 * Ping and pong heartbeat messages with no fields of their own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace sys
{
	//系统协议，心跳协议
	//ping
	public class MsgPing : MsgBase //客户端发送Ping消息
	{
		public MsgPing() {}
	}
	//pong
	public class MsgPong : MsgBase
	{
		public MsgPong() {}
	}
}
