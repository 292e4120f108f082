using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// The far end of NetManager's connection for tests that need to see or shape the raw frames: it
// reads each frame with MsgBase's codec and may answer it.
public sealed class Peer : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly List<MsgBase> received = new List<MsgBase>();
    readonly GameHost host;
    Socket socket;
    public Func<MsgBase, MsgBase> reply = m => null;

    // NetManager connects to a new peer, on the game's thread.
    public Peer(GameHost host)
    {
        this.host = host;
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        host.Do(() => NetManager.Connect("127.0.0.1", port));
        socket = listener.AcceptSocket();
        new Thread(Read) { IsBackground = true }.Start();
        host.Net(() => NetManager.GetStatus() == NetManager.STATUS_CONNECTED);
    }

    public static byte[] Frame(MsgBase msg)
    {
        byte[] name = MsgBase.EncodeName(msg), body = MsgBase.Encode(msg);
        int len = name.Length + body.Length;
        return new[] { (byte)(len / 256), (byte)(len % 256) }.Concat(name).Concat(body).ToArray();
    }

    public void Write(byte[] bytes) { socket.Send(bytes); }

    // The connection fails: a reset instead of a close.
    public void Reset()
    {
        socket.LingerState = new LingerOption(true, 0);
        socket.Close();
    }

    public int Count(string name)
    {
        lock (received) return received.Count(m => m._cmd == name);
    }

    void Read()
    {
        try
        {
            var stream = new NetworkStream(socket);
            byte[] head = new byte[2];
            while (ReadAll(stream, head))
            {
                byte[] frame = new byte[head[0] * 256 + head[1]];
                if (!ReadAll(stream, frame)) return;
                int count;
                string name = MsgBase.DecodeName(frame, 0, out count);
                MsgBase msg = MsgBase.Decode(name, frame, count, frame.Length - count);
                lock (received) received.Add(msg);
                MsgBase answer = reply(msg);
                if (answer != null) Write(Frame(answer));
            }
        }
        catch (Exception) { }
    }

    static bool ReadAll(NetworkStream s, byte[] buf)
    {
        for (int n = 0, r; n < buf.Length; n += r)
        {
            if ((r = s.Read(buf, n, buf.Length - n)) <= 0) return false;
        }
        return true;
    }

    // The game leaves first, back to login, so this end's close reaches no live connection.
    public void Dispose()
    {
        host.Do(() => LoginManager.Open());
        socket.Close();
        listener.Stop();
    }
}
