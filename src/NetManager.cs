/*
 * Runs a single TCP client connection. Messages are framed as a two-byte big-endian length
 * followed by an encoded message name and body. Each decoded message is delivered as an
 * EventManager event named EVENT_DATA plus the message name. Connect resets the connection state
 * and starts an asynchronous connect; its callback starts the receive loop, which appends bytes to
 * readBuff and lets OnReceiveData decode every complete frame. Send queues encoded frames, and
 * only the send that finds the queue empty starts BeginSend. SendCallback continues with the rest
 * and completes a Close that was deferred while data was pending. Init registers the pong
 * listener, and Update drives the optional ping check.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text.RegularExpressions;
using sys;

public static class NetManager
{
	public static readonly string EVENT_CONNECT_SUCC= "NETMANAGER_EVENT_CONNECT_SUCC";
	public static readonly string EVENT_CONNECT_FAIL = "NETMANAGER_EVENT_CONNECT_FAIL";
	public static readonly string EVENT_CONNECT_CLOSE = "NETMANAGER_EVENT_CONNECT_CLOSE";
	public static readonly string EVENT_DATA = "NETMANAGER_EVENT_DATA...";
	/// <summary>
	/// Seconds between pings; a connection with no pong for four times this long is closed.
	/// </summary>
	public static int pingInterval = 30;

	/// <summary>
	/// Values returned by GetStatus; -1 is returned when no combination of state matches.
	/// </summary>
	public static readonly int STATUS_CLOSED = 0;
	public static readonly int STATUS_CONNECING = 1;
	public static readonly int STATUS_CONNECTED = 2;
	public static readonly int STATUS_CLOSING = 3;

	static Socket socket = null;
	static ByteArray readBuff = null;
	/// <summary>
	/// Frames waiting to be sent, with the head being the one in flight; locked because
	/// SendCallback runs on a socket thread.
	/// </summary>
	static Queue<ByteArray> writeQueue = null;
	static bool isConnecting = false;
	static bool isClosing = false;
	// The reason of a deferred Close, fired once SendCallback closes the socket.
	static string closeReason = "";
	public static bool isUsePing = false;
	static float lastPingTime = 0f;
	static float lastPongTime = 0f;

	/// <summary>
	/// Builds the event name for message listeners: for a name X it gives EVENT_DATA followed
	/// directly by X, with no separator.
	/// </summary>
	public static string GetMsgEventName(string msgName)
	{
		return EVENT_DATA + msgName;
	}
	/// <summary>
	/// Listeners receive a message only when this type name equals the protoName that OnReceiveData
	/// decodes.
	/// </summary>
	public static void AddMsgListener<T>(object obj, EventListener listener, bool isOnce = false) where T : MsgBase
	{
		string msgName = typeof(T).ToString();
		AddMsgListener(msgName, obj, listener, isOnce);
	}
	public static void AddMsgListener(string msgName, object obj, EventListener listener, bool isOnce = false)
	{
		string evName = GetMsgEventName(msgName);
		EventManager.AddListener(evName, obj, listener, isOnce);
	}
	public static void RemoveMsgListener<T>(object obj, EventListener listener) where T : MsgBase
	{
		string msgName = typeof(T).ToString();
		RemoveMsgListener(msgName, obj, listener);
	}

    public static void RemoveMsgListener(string msgName, object obj, EventListener listener)
    {
        string evName = GetMsgEventName(msgName);
        EventManager.RemoveListener(evName, obj, listener);

    }
    public static void RemoveAllListener<T>() where T : MsgBase
	{
		string msgName = typeof(T).ToString();
		RemoveAllListener(msgName);
	}
	public static void RemoveAllListener(string msgName)
	{
		string evName = GetMsgEventName(msgName);
		EventManager.RemoveAll(evName);
	}
	public static int GetListenerCount<T>() where T : MsgBase
	{
		string msgName = typeof(T).ToString();
		return GetListenerCount(msgName);
	}
	public static int GetListenerCount(string msgName)
	{
		string evName = GetMsgEventName(msgName);
		return EventManager.GetHandleCount(evName);
	}
	static string host2ip(string host)
	{
        IPHostEntry ihe = Dns.GetHostEntry(host);
        IPAddress[] v = ihe.AddressList;
		// The socket is IPv4 only, so the first IPv4 address is taken.
		IPAddress ip = v.First(a => a.AddressFamily == AddressFamily.InterNetwork);
		string str = ip.ToString();
		return str;
    }

	/// <summary>
	/// A second call while connected or connecting is ignored. A host that does not contain a
	/// dotted IPv4 address is resolved by DNS, and the first IPv4 address is used.
	/// </summary>
	public static void Connect(string host, int port)
	{
		if (socket != null && socket.Connected)
		{
			Debug.Log("Connect fail, already connected!");
			return;
		}
		if (isConnecting)
		{
			Debug.Log("Connect fail, isConnecting");
			return;
		}
		// Replaces the socket, buffers and queue with fresh ones for this connection.
		InitState();
		socket.NoDelay = true;

		string ip = host;
		Regex r = new Regex(@"((?:(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d)))\.){3}(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d))))");
		if (!r.IsMatch(ip))
        {
			ip = host2ip(host);
        }
		// Set after the lookup, so a lookup that throws does not refuse every later Connect.
		isConnecting = true;

		// The socket itself is the async state, so the callbacks use the instance they were
		// started on.
		socket.BeginConnect(ip, port, ConnectCallback, socket);
	}
	public static void Init()
    {
		// Pong replies only update lastPongTime; the listener is held by a weak reference to
		// Main.inst.
		AddMsgListener<MsgPong>(Main.inst, OnMsgPong);
	}
	private static void InitState()
	{
		socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		readBuff = new ByteArray(1024);
		writeQueue = new Queue<ByteArray>();
		isConnecting = false;
		isClosing = false;
		lastPingTime = Time.time;
		lastPongTime = Time.time;
	}

	/// <summary>
	/// Derived from socket.Connected plus the two flags rather than stored; the checks run in
	/// order, so a missing socket reads as closed whatever the flags say.
	/// </summary>
	public static int GetStatus()
	{
		if (socket == null)
		{
			return STATUS_CLOSED;
		}
		if (socket.Connected == false && isConnecting == false)
		{
			return STATUS_CLOSED;
		}
		if (socket.Connected == false && isConnecting == true)
		{
			return STATUS_CONNECING;
		}
		if (socket.Connected == true && isClosing == false)
		{
			return STATUS_CONNECTED;
		}
		if (socket.Connected == true && isClosing == true)
		{
			return STATUS_CLOSING;
		}
		Debug.LogError("NetManager status err");
		return -1;
	}

	// 连接回调
	static void ConnectCallback(IAsyncResult ar)
	{
		try
		{
			// This local shadows the static field and is the socket the connect was started on.
			Socket socket = (Socket)ar.AsyncState;
			socket.EndConnect(ar);
			isConnecting = false;
			Debug.Log("Socket Connect Succ ");

			// Reads go into readBuff from writeIdx up to its free space; each completed read
			// re-arms this call from ReceiveCallback.
			socket.BeginReceive(readBuff.bytes, readBuff.writeIdx, readBuff.remain, 0, ReceiveCallback, socket);
			// Fired on a socket thread, so EventManager queues the listeners for its Update.
			EventManager.Fire(EVENT_CONNECT_SUCC);
		}
		catch (SocketException e)
		{
			Debug.Log("Socket Connect fail " + e.ToString());
			EventManager.Fire(EVENT_CONNECT_FAIL, e.ToString()/*需要把throwable object转成具体的字符串化对象再传递，否则crash在native层*/);
			isConnecting = false;
		}
	}

	/// <summary>
	/// 关闭链接
	/// </summary>
	public static void Close(string reason = "")
	{
		if (socket == null || socket.Connected == false)
		{
			return;
		}
		if (isConnecting)
		{
			return;
		}
		// With frames still pending, closing is deferred: isClosing blocks new sends and
		// SendCallback closes once the queue is empty.
		if (writeQueue.Count > 0)
		{
			isClosing = true;
			closeReason = reason;
		}
		else
		{
			socket.Close();
			EventManager.Fire(EVENT_CONNECT_CLOSE, reason);
		}
	}

	/// <summary>
	/// Registers a once-only listener under msg._cmd and then sends, so the listener handles the
	/// first incoming message whose name equals msg._cmd.
	/// </summary>
	public static void Send(MsgBase msg, object obj, EventListener listen)
	{
		AddMsgListener(msg._cmd, obj, listen, true);
		Send(msg);
	}
	public static void Send(MsgBase msg)
	{
		if (socket == null || socket.Connected == false)
		{
			return;
		}
		if (isConnecting)
		{
			return;
		}
		if (isClosing)
		{
			return;
		}

		byte[] nameBytes = MsgBase.EncodeName(msg);
		byte[] bodyBytes = MsgBase.Encode(msg);
		int len = nameBytes.Length + bodyBytes.Length;
		// Layout: two length bytes, high byte first, then name and body. For example, a 5-byte
		// name and a 300-byte body give len 305, stored as 1 and 49. len must stay below 65536 to
		// fit the two bytes.
		byte[] sendBytes = new byte[2 + len];
		sendBytes[1] = (byte)(len % 256);
		sendBytes[0] = (byte)(len / 256);

		Array.Copy(nameBytes, 0, sendBytes, 2, nameBytes.Length);
		Array.Copy(bodyBytes, 0, sendBytes, 2 + nameBytes.Length, bodyBytes.Length);

		ByteArray ba = new ByteArray(sendBytes);
		int count = 0;
		lock (writeQueue)
		{
			writeQueue.Enqueue(ba);
			count = writeQueue.Count;
		}
		// Only the send that finds the queue previously empty starts BeginSend; later frames are
		// picked up by SendCallback, so one send is in flight at a time.
		if (count == 1)
		{
			// async callback of socket.send
			// always send a consecutive data buffer, reduce the data flow, js's crash is due to the serie of small pack is fired at one time.
			socket.BeginSend(sendBytes, 0, sendBytes.Length, 0, SendCallback, socket);
		}
	}

	public static void SendCallback(IAsyncResult ar)
	{
		Socket socket = (Socket)ar.AsyncState;
		if (socket == null || socket.Connected == false)
		{
			return;
		}
		// EndSend may report fewer bytes than requested; readIdx advances by that count, and the
		// rest of the head frame is sent next.
		int count = socket.EndSend(ar);
		ByteArray ba;
		lock (writeQueue)
		{
			ba = writeQueue.First();
		}
		ba.readIdx += count;
		// A head frame with no bytes left is dequeued, and the next one, if any, becomes the head.
		if (ba.length == 0)
		{
			lock (writeQueue)
			{
				writeQueue.Dequeue();
				ba = writeQueue.FirstOrDefault();
			}
		}
		if (ba != null)
		{
			socket.BeginSend(ba.bytes, ba.readIdx, ba.length, 0, SendCallback, socket);
		}
		else if (isClosing)
		{
			socket.Close();
			EventManager.Fire(EVENT_CONNECT_CLOSE, closeReason);
		}
	}

	public static void ReceiveCallback(IAsyncResult ar)
	{
		try
		{
			Socket socket = (Socket)ar.AsyncState;
			int count = socket.EndReceive(ar);
			// A zero-byte read means the peer closed the connection.
			if (count == 0)
			{
				Close("收到长度为0的数据");
				return;
			}
			readBuff.writeIdx += count;
			OnReceiveData();
			//继续接收. 当数据处理速度慢于接收速度时, 缓冲会满, 所以要扩张到原始的两倍.
			if (readBuff.remain < 8)
			{
				readBuff.MoveBytes();
				readBuff.ReSize(readBuff.length * 2);
			}
			socket.BeginReceive(readBuff.bytes, readBuff.writeIdx, readBuff.remain, 0, ReceiveCallback, socket);
		}
		catch (SocketException e)
		{
			Debug.Log("Socket Receive fail" + e.ToString());
			// OperationAborted is this client's own Close, which has fired its event already.
			if (e.SocketErrorCode != SocketError.OperationAborted)
			{
				EventManager.Fire(EVENT_CONNECT_CLOSE, e.ToString());
			}
		}
	}


	public static void OnReceiveData()
	{
		// More than the two length bytes are needed; a frame whose header alone has arrived waits
		// for more data.
		if (readBuff.length <= 2)
		{
			return;
		}
		int readIdx = readBuff.readIdx;
		byte[] bytes = readBuff.bytes;
		//消息体长度
		int bodyLength = (bytes[readIdx + 1] | (bytes[readIdx] << 8));
		// An incomplete frame returns without moving readIdx, so the same header is read again
		// after the next receive.
		if (readBuff.length < bodyLength + 2)
		{
			return;
		}
		readBuff.readIdx += 2;

		//解析协议名
		int nameCount = 0;
		string protoName = MsgBase.DecodeName(readBuff.bytes, readBuff.readIdx, out nameCount);

		if (protoName == string.Empty)
		{
			Debug.Log("OnReceiveData MsgBase.DecodeName fail");
			Close("协议名解析错误");
			return;
		}
		// The name cannot be longer than the whole length field, or bodyCount below would be
		// negative.
		if (nameCount <= 0 || nameCount > bodyLength)
		{
			Debug.Log("OnReceiveData invalid message length");
			Close("消息长度错误");
			return;
		}
		readBuff.readIdx += nameCount;
		//解析协议体
		int bodyCount = bodyLength - nameCount;
        MsgBase msgBase = MsgBase.Decode(protoName, readBuff.bytes, readBuff.readIdx, bodyCount);
        readBuff.readIdx += bodyCount;
		readBuff.CheckAndMoveBytes();
		//分发消息
		string evName = GetMsgEventName(protoName);
		// Called on a socket thread, so listeners run later in EventManager.Update.
		EventManager.Fire(evName, msgBase);
		//继续读取消息
		if (readBuff.length > 2)
		{
			OnReceiveData();
		}
	}

	public static void Update()
	{
		PingUpdate();
	}

	private static void PingUpdate()
	{
		if (isUsePing == false)
		{
			return;
		}
		// Sends a ping every pingInterval seconds; with the default of 30, a pong must arrive
		// within 120 seconds or the connection is closed.
		if (Time.time - lastPingTime > pingInterval)
		{
			MsgPing msgPing = new MsgPing();
			Send(msgPing);
			lastPingTime = Time.time;
		}
		if (Time.time - lastPongTime > pingInterval * 4)
		{
			Close("PONG 超时");
		}
	}

	private static void OnMsgPong(params object[] para)
	{
		lastPongTime = Time.time;
	}



}
