// Stand-in for the game's server, not the real one. State lives in memory only.
// Frames: 2-byte big-endian length, then MsgBase.EncodeName, then MsgBase.Encode (same as NetManager).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using home;

namespace GameServer;

public class Server
{
    class Conn { public int id; public Socket sock; public Player player; }

    class Player
    {
        public int id, win, lost, coin;
        public string account, pw, name;
        public long storyTime;
        public List<TankData> tanks = new List<TankData>();
        public Conn conn;
        public Room room;
    }

    class Member { public Player p; public int camp; public TankData tank; }

    // 战斗中的一辆坦克 (玩家或机器人)
    class Fighter
    {
        public battle.TankInfo info;
        public Player human; // null = robot
        public int hostID;
        public bool ready, left;
        public bool Alive { get { return !left && info.hp > 0; } }
    }

    class Room
    {
        public int id, ownerID;
        public List<Member> members = new List<Member>();
        public List<Fighter> fighters; // not null = fighting
        public bool running;
    }

    const int MaxRoomPlayers = 6;
    static readonly string[] GenNames = { "虎头", "长风", "铁骑", "烈焰", "寒星", "磐石", "疾风", "苍狼" };
    static readonly string[] RobotNames = { "铁拳", "猎豹", "野狼", "雷霆", "钢盔", "飓风" };

    readonly object gate = new object();
    readonly Random rnd = new Random();
    TcpListener listener;
    readonly List<Conn> conns = new List<Conn>();
    readonly Dictionary<string, Player> byAccount = new Dictionary<string, Player>();
    readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
    int nextConnID = 1, nextPlayerID = 1, nextTankID = 1, nextRoomID = 1;

    Dictionary<int, config.Tank> tankCfg;
    Dictionary<int, config.StrengthenCost> costCfg;
    long firstStoryTime;
    int topLevel;

    // 0 = pick a free port. Returns the bound port; accepts on a background thread.
    public int Start(int port)
    {
        LoadConfig();
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Thread t = new Thread(AcceptLoop) { IsBackground = true };
        t.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    // Closes the listener and every connection.
    public void Stop()
    {
        try { listener?.Stop(); } catch (Exception) { }
        List<Conn> all;
        lock (gate) all = conns.ToList();
        foreach (Conn c in all) CloseSocket(c);
    }

    void LoadConfig()
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "CfgJson");
        tankCfg = Read<config.Tank>(dir, "Tank");
        costCfg = Read<config.StrengthenCost>(dir, "StrengthenCost");
        var story = Read<config.Story>(dir, "Story");
        config.Story first = story[story.Keys.Min()];
        // 与客户端 StoryManager 相同的换算
        firstStoryTime = TimeUtils.DateTimeToStamp(new DateTime(first.time.year, first.time.month, first.time.day));
        topLevel = costCfg.Keys.Max();
    }

    static Dictionary<int, T> Read<T>(string dir, string name)
    {
        string json = File.ReadAllText(Path.Combine(dir, name + ".json"));
        return JsonConvert.DeserializeObject<Dictionary<int, T>>(json);
    }

    // ---------- network ----------

    void AcceptLoop()
    {
        while (true)
        {
            Socket s;
            try { s = listener.AcceptSocket(); } catch (Exception) { return; }
            s.NoDelay = true;
            Conn c = new Conn { sock = s };
            lock (gate) { c.id = nextConnID++; conns.Add(c); }
            Console.WriteLine("connect #" + c.id + " from " + s.RemoteEndPoint);
            Thread t = new Thread(() => ReadLoop(c)) { IsBackground = true };
            t.Start();
        }
    }

    void ReadLoop(Conn c)
    {
        byte[] buf = new byte[4096];
        int len = 0;
        try
        {
            while (true)
            {
                if (len == buf.Length) Array.Resize(ref buf, buf.Length * 2);
                int n = c.sock.Receive(buf, len, buf.Length - len, SocketFlags.None);
                if (n <= 0) break;
                len += n;
                int pos = 0;
                // 可能有半包, 也可能一次多包
                while (len - pos >= 2)
                {
                    int flen = (buf[pos] << 8) | buf[pos + 1];
                    if (len - pos - 2 < flen) break;
                    byte[] frame = new byte[flen];
                    Array.Copy(buf, pos + 2, frame, 0, flen);
                    pos += 2 + flen;
                    if (!OnFrame(c, frame)) throw new IOException("bad frame");
                }
                Array.Copy(buf, pos, buf, 0, len - pos);
                len -= pos;
            }
        }
        catch (Exception e)
        {
            if (!(e is SocketException || e is ObjectDisposedException)) Console.WriteLine("error #" + c.id + ": " + e.Message);
        }
        OnClose(c);
    }

    bool OnFrame(Conn c, byte[] frame)
    {
        int nameCount;
        string name = MsgBase.DecodeName(frame, 0, out nameCount);
        if (name == "" || nameCount > frame.Length) return false;
        Console.WriteLine("recv " + name + " from #" + c.id);
        MsgBase msg = MsgBase.Decode(name, frame, nameCount, frame.Length - nameCount);
        if (msg == null) return true;
        lock (gate) Dispatch(c, msg);
        return true;
    }

    void OnClose(Conn c)
    {
        CloseSocket(c);
        lock (gate)
        {
            if (!conns.Remove(c)) return;
            Console.WriteLine("close #" + c.id);
            Player p = c.player;
            c.player = null;
            if (p != null && p.conn == c)
            {
                LeaveRoom(p);
                p.conn = null;
            }
        }
    }

    static void CloseSocket(Conn c)
    {
        try { c.sock.Shutdown(SocketShutdown.Both); } catch (Exception) { }
        try { c.sock.Close(); } catch (Exception) { }
    }

    void Send(Conn c, MsgBase msg)
    {
        if (c == null) return;
        byte[] name = MsgBase.EncodeName(msg);
        byte[] body = MsgBase.Encode(msg);
        int len = name.Length + body.Length;
        byte[] bytes = new byte[2 + len];
        bytes[0] = (byte)(len / 256);
        bytes[1] = (byte)(len % 256);
        Array.Copy(name, 0, bytes, 2, name.Length);
        Array.Copy(body, 0, bytes, 2 + name.Length, body.Length);
        Console.WriteLine("send " + msg._cmd + " to #" + c.id);
        try { lock (c) c.sock.Send(bytes); } catch (Exception) { }
    }

    void Send(Player p, MsgBase msg) { Send(p.conn, msg); }

    // ---------- handlers (called under gate) ----------

    void Dispatch(Conn c, MsgBase m)
    {
        switch (m)
        {
            case sys.MsgPing _: Send(c, new sys.MsgPong()); return;
            case login.MsgRegister x: OnRegister(c, x); return;
            case login.MsgLogin x: OnLogin(c, x); return;
        }
        Player p = c.player;
        if (p == null) return; // 未登录
        switch (m)
        {
            case MsgGetInfo _: Send(c, Info(p)); break;
            case MsgGenName x: OnGenName(p, x); break;
            case strengthen.MsgStrengthen x: OnStrengthen(p, x); break;
            case match.MsgRecommendList x: OnRecommendList(p, x); break;
            case match.MsgCreateRoom x: OnCreateRoom(p, x); break;
            case match.MsgEnterRoom x: OnEnterRoom(p, x); break;
            case match.MsgGetRoomInfo x: x.roomDetail = p.room == null ? null : Detail(p.room); Send(p, x); break;
            case match.MsgLeave x: OnMatchLeave(p, x); break;
            case match.MsgStartBattle x: OnStartBattle(p, x); break;
            case battle.MsgReady _: OnReady(p); break;
            case battle.MsgLeave x: OnBattleLeave(p, x); break;
            case sync.MsgSyncTank _:
            case sync.MsgFire _: Relay(p, m); break;
            case sync.MsgHit x: OnHit(p, x); break;
        }
    }

    void OnRegister(Conn c, login.MsgRegister m)
    {
        m.result = 1;
        if (string.IsNullOrEmpty(m.account)) m.err = "用户名不能为空";
        else if (byAccount.ContainsKey(m.account)) m.err = "用户名已存在";
        else if (m.pw != m.reppw) m.err = "两次密码不一致";
        else
        {
            Player p = new Player { id = nextPlayerID++, account = m.account, pw = m.pw, coin = 1000, storyTime = firstStoryTime };
            p.name = "player" + p.id;
            // 新玩家: cfg 1 和 2 两辆坦克
            foreach (int cfgID in tankCfg.Keys.OrderBy(k => k).Take(2))
            {
                TankData t = StartData(cfgID);
                t.id = nextTankID++;
                p.tanks.Add(t);
            }
            byAccount[m.account] = p;
            m.result = 0;
            m.err = "";
        }
        m.pw = m.reppw = "";
        Send(c, m);
    }

    // 各项属性取区间起点, 等级 1
    TankData StartData(int cfgID)
    {
        config.Tank t = tankCfg[cfgID];
        return new TankData
        {
            cfgid = cfgID, attack = t.attack[0], maxHp = t.maxHp[0], reloadTime = t.reloadTime[0],
            moveSpeed = t.moveSpeed[0], rotateSpeed = t.rotateSpeed, turretSpeed = t.turretSpeed,
            attackLevel = 1, reloadLevel = 1, maxHpLevel = 1, speedLevel = 1,
        };
    }

    void OnLogin(Conn c, login.MsgLogin m)
    {
        Player p;
        bool ok = byAccount.TryGetValue(m.account ?? "", out p) && p.pw == m.pw;
        m.pw = "";
        if (!ok)
        {
            m.result = 1;
            m.err = "用户名或密码错误";
            Send(c, m);
            return;
        }
        if (c.player != null && c.player != p) { LeaveRoom(c.player); c.player.conn = null; }
        // 顶号: 旧连接收到 MsgKick 后关闭
        if (p.conn != null && p.conn != c)
        {
            Conn old = p.conn;
            Send(old, new login.MsgKick { reason = 1 });
            old.player = null;
            LeaveRoom(p);
            CloseSocket(old);
        }
        p.conn = c;
        c.player = p;
        m.result = 0;
        m.err = "";
        m.playerID = p.id;
        Send(c, m);
    }

    MsgGetInfo Info(Player p)
    {
        return new MsgGetInfo
        {
            playerID = p.id, win = p.win, lost = p.lost, coin = p.coin,
            storyTime = p.storyTime, name = p.name, tanks = p.tanks.ToArray(),
        };
    }

    void OnGenName(Player p, MsgGenName m)
    {
        string[] pool = GenNames.Where(n => n != p.name).ToArray();
        p.name = pool[rnd.Next(pool.Length)];
        m.name = p.name;
        Send(p, m);
    }

    // level 1 = range start, top level = range end
    int Step(int[] range, int level)
    {
        if (topLevel <= 1) return range[1];
        return range[0] + (range[1] - range[0]) * (level - 1) / (topLevel - 1);
    }

    void OnStrengthen(Player p, strengthen.MsgStrengthen m)
    {
        m.result = 1;
        TankData t = p.tanks.Find(x => x.id == m.id);
        if (t == null) { m.err = "没有这辆坦克"; Send(p, m); return; }
        if (m.part < 1 || m.part > 4) { m.err = "没有这个部位"; Send(p, m); return; }
        int level = m.part == 1 ? t.attackLevel : m.part == 2 ? t.reloadLevel : m.part == 3 ? t.maxHpLevel : t.speedLevel;
        config.StrengthenCost cost;
        if (!costCfg.TryGetValue(level + 1, out cost)) { m.err = "已经是最高等级"; Send(p, m); return; }
        if (p.coin < cost.cost) { m.err = "金币不足"; Send(p, m); return; }
        p.coin -= cost.cost;
        level++;
        config.Tank cfg = tankCfg[t.cfgid];
        switch (m.part)
        {
            case 1: t.attackLevel = level; t.attack = Step(cfg.attack, level); break;
            case 2: t.reloadLevel = level; t.reloadTime = Step(cfg.reloadTime, level); break;
            case 3: t.maxHpLevel = level; t.maxHp = Step(cfg.maxHp, level); break;
            case 4: t.speedLevel = level; t.moveSpeed = Step(cfg.moveSpeed, level); break;
        }
        m.result = 0;
        m.err = "";
        Send(p, m);
        Send(p, new MsgUpdateCoin { coin = p.coin, delta = -cost.cost });
    }

    // ---------- rooms ----------

    void OnRecommendList(Player p, match.MsgRecommendList m)
    {
        m.rooms = rooms.Values.Where(r => r.fighters == null)
            .Select(r => new match.RoomInfo { id = r.id, count = r.members.Count }).ToArray();
        Send(p, m);
    }

    void OnCreateRoom(Player p, match.MsgCreateRoom m)
    {
        m.result = 1;
        TankData t = p.tanks.Find(x => x.id == m.tankID);
        if (p.room != null) m.err = "已经在房间里";
        else if (t == null) m.err = "没有这辆坦克";
        else
        {
            Room r = new Room { id = nextRoomID++, ownerID = p.id };
            rooms[r.id] = r;
            r.members.Add(new Member { p = p, camp = 1, tank = t });
            p.room = r;
            m.result = 0;
            m.err = "";
        }
        Send(p, m);
    }

    void OnEnterRoom(Player p, match.MsgEnterRoom m)
    {
        m.result = 1;
        Room r;
        TankData t = p.tanks.Find(x => x.id == m.tankID);
        if (p.room != null) m.err = "已经在房间里";
        else if (t == null) m.err = "没有这辆坦克";
        else if (!rooms.TryGetValue(m.roomID, out r)) m.err = "房间不存在";
        else if (r.fighters != null) m.err = "房间正在战斗";
        else if (r.members.Count >= MaxRoomPlayers) m.err = "房间已满";
        else
        {
            int c1 = r.members.Count(x => x.camp == 1), c2 = r.members.Count - c1;
            r.members.Add(new Member { p = p, camp = c1 <= c2 ? 1 : 2, tank = t });
            p.room = r;
            m.result = 0;
            m.err = "";
            Send(p, m);
            PushDetail(r, p);
            return;
        }
        Send(p, m);
    }

    match.RoomDetail Detail(Room r)
    {
        return new match.RoomDetail
        {
            id = r.id, ownerID = r.ownerID,
            players = r.members.Select(x => new match.PlayerInfo
            {
                playerID = x.p.id, camp = x.camp, name = x.p.name,
                win = x.p.win, lost = x.p.lost, tankCfgID = x.tank.cfgid,
            }).ToArray(),
        };
    }

    void PushDetail(Room r, Player except)
    {
        foreach (Member x in r.members)
            if (x.p != except) Send(x.p, new match.MsgUpdateRoomDetail { roomDetail = Detail(r) });
    }

    void OnMatchLeave(Player p, match.MsgLeave m)
    {
        if (p.room == null) { m.result = 1; m.err = "不在房间里"; }
        else { LeaveRoom(p); m.result = 0; m.err = ""; }
        Send(p, m);
    }

    // 离开房间; 战斗中则坦克算作被摧毁 (also used on close and kick)
    void LeaveRoom(Player p)
    {
        Room r = p.room;
        if (r == null) return;
        p.room = null;
        r.members.RemoveAll(x => x.p == p);
        if (r.members.Count == 0) { rooms.Remove(r.id); return; }
        if (r.ownerID == p.id) r.ownerID = r.members[0].p.id;
        if (r.fighters == null) { PushDetail(r, null); return; }
        Fighter f = r.fighters.Find(x => x.human == p);
        if (f != null) f.left = true;
        if (!CheckEnd(r) && !r.running) CheckReady(r);
    }

    // ---------- battle ----------

    void OnStartBattle(Player p, match.MsgStartBattle m)
    {
        m.result = 1;
        Room r = p.room;
        if (r == null) m.err = "不在房间里";
        else if (r.ownerID != p.id) m.err = "只有房主才能开始战斗";
        else if (r.fighters != null) m.err = "房间正在战斗";
        else
        {
            m.result = 0;
            m.err = "";
            Send(p, m);
            StartBattle(r);
            return;
        }
        Send(p, m);
    }

    static Fighter NewFighter(int camp, int id, string name, TankData t)
    {
        return new Fighter
        {
            info = new battle.TankInfo
            {
                camp = camp, playerID = id, name = name, tankCfgID = t.cfgid, attack = t.attack, maxHp = t.maxHp,
                hp = t.maxHp, reloadTime = t.reloadTime, moveSpeed = t.moveSpeed, rotateSpeed = t.rotateSpeed, turretSpeed = t.turretSpeed,
            },
        };
    }

    void StartBattle(Room r)
    {
        r.fighters = new List<Fighter>();
        r.running = false;
        int c1 = r.members.Count(x => x.camp == 1);
        int size = Math.Max(1, Math.Max(c1, r.members.Count - c1));
        int robotID = 100001;
        int[] cfgIDs = tankCfg.Keys.ToArray();
        for (int camp = 1; camp <= 2; camp++)
        {
            List<Fighter> side = new List<Fighter>();
            foreach (Member x in r.members.Where(x => x.camp == camp))
            {
                Fighter f = NewFighter(camp, x.p.id, x.p.name, x.tank);
                f.human = x.p;
                side.Add(f);
            }
            // 人数不足用机器人补齐, 由房主托管
            while (side.Count < size)
            {
                TankData t = StartData(cfgIDs[rnd.Next(cfgIDs.Length)]);
                Fighter f = NewFighter(camp, robotID, RobotNames[(robotID - 100001) % RobotNames.Length], t);
                f.hostID = r.ownerID;
                robotID++;
                side.Add(f);
            }
            // camp 1 在 z=-20 朝 +z, camp 2 在 z=+20 朝 -z, 间隔 6
            for (int i = 0; i < side.Count; i++)
            {
                side[i].info.x = (i - (side.Count - 1) / 2f) * 6;
                side[i].info.z = camp == 1 ? -20 : 20;
                side[i].info.ey = camp == 1 ? 0 : 180;
            }
            r.fighters.AddRange(side);
        }
        battle.MsgEnterBattle msg = new battle.MsgEnterBattle { mapId = 1, tanks = r.fighters.Select(f => f.info).ToArray() };
        foreach (Fighter f in Humans(r)) Send(f.human, msg);
    }

    static IEnumerable<Fighter> Humans(Room r)
    {
        return r.fighters.Where(f => f.human != null && !f.left).ToList();
    }

    void OnReady(Player p)
    {
        Room r = p.room;
        if (r == null || r.fighters == null || r.running) return;
        Fighter f = r.fighters.Find(x => x.human == p);
        if (f == null) return;
        f.ready = true;
        CheckReady(r);
    }

    void CheckReady(Room r)
    {
        List<Fighter> humans = Humans(r).ToList();
        if (humans.Count == 0 || humans.Any(f => !f.ready)) return;
        r.running = true;
        battle.MsgHostInfo host = new battle.MsgHostInfo
        {
            robotHost = r.fighters.Where(f => f.human == null)
                .Select(f => new battle.RobotHost { robotID = f.info.playerID, hostID = f.hostID }).ToArray(),
        };
        foreach (Fighter f in humans)
        {
            Send(f.human, new battle.MsgStartBattle());
            Send(f.human, host);
        }
    }

    void OnBattleLeave(Player p, battle.MsgLeave m)
    {
        // battle.MsgLeave: 1 成功, 0 失败
        if (p.room == null || p.room.fighters == null) { m.result = 0; m.err = "不在战斗中"; }
        else { LeaveRoom(p); m.result = 1; m.err = ""; }
        Send(p, m);
    }

    void Relay(Player p, MsgBase m)
    {
        Room r = p.room;
        if (r == null || r.fighters == null) return;
        foreach (Fighter f in Humans(r))
            if (f.human != p) Send(f.human, m);
    }

    void OnHit(Player p, sync.MsgHit m)
    {
        Room r = p.room;
        if (r == null || r.fighters == null || !r.running) return;
        Fighter a = r.fighters.Find(f => f.info.playerID == m.playerID);
        Fighter t = r.fighters.Find(f => f.info.playerID == m.targetID);
        if (a == null || t == null || !a.Alive || !t.Alive) return;
        m.damage = a.info.attack;
        t.info.hp -= m.damage;
        m.hp = t.info.hp;
        float dx = m.x - m.sx, dy = m.y - m.sy, dz = m.z - m.sz;
        m.isNear = Math.Sqrt(dx * dx + dy * dy + dz * dz) < 10;
        foreach (Fighter f in Humans(r)) Send(f.human, m);
        CheckEnd(r);
    }

    // 一方全灭则结算并解散房间
    bool CheckEnd(Room r)
    {
        bool alive1 = r.fighters.Any(f => f.info.camp == 1 && f.Alive);
        bool alive2 = r.fighters.Any(f => f.info.camp == 2 && f.Alive);
        if (alive1 && alive2) return false;
        int win = alive1 ? 1 : alive2 ? 2 : 0;
        foreach (Fighter f in Humans(r))
        {
            Player h = f.human;
            bool won = f.info.camp == win;
            int coin = won ? 100 : 20, adv = won ? 86400 : 43200;
            if (won) h.win++; else h.lost++;
            h.coin += coin;
            h.storyTime += adv;
            Send(h, new battle.MsgBattleResult { winCamp = win, coin = coin, storyTime = adv });
            Send(h, new MsgUpdateCoin { coin = h.coin, delta = coin });
        }
        foreach (Member x in r.members) x.p.room = null;
        r.members.Clear();
        r.running = false;
        rooms.Remove(r.id);
        return true;
    }
}
