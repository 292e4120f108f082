/*
 * Replays remote tanks from received state. SyncPos queues each MsgSyncTank, UpdateSyncInfo
 * dequeues entries at the sync interval, and SyncUpdate interpolates hull pose, turret yaw and gun
 * pitch between the previous entry and the current one. When the queue backs up, the dequeue rate
 * rises by ACCELERATE_RATE, and beyond SKIP_THRESHOLD the oldest entries are dropped. SetHost
 * switches a tank to local AI control, which frees its physics, stops the replay and makes it send
 * its own state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using sync;
using battle;

/// <summary>
/// Holds one queued state message plus the pose built from it when it is dequeued.
/// </summary>
public class SyncInfo
{
    //接收时间
    public float recvTime;
    //同步信息 
    public MsgSyncTank msg;
    //坐标缓存
    public Vector3 posCache;
    //旋转缓存
    public Quaternion rotCache;
    /// <summary>
    /// Set when the entry was dequeued from a backlog; SyncUpdate then interpolates 1.5 times
    /// faster.
    /// </summary>
    public bool needAccelerate;
}
//其它客户端的坦克
public class SyncTank : BaseTank
{
    /// <summary>
    /// With more than 5 queued, entries are dequeued every syncInterval/1.5, about 0.133 s; with
    /// more than 12, entries are dropped down to 12.
    /// </summary>
    static int ACCELERATE_THRESHOLD = 5;
    static int SKIP_THRESHOLD = 12;
    static float ACCELERATE_RATE = 1.5f;
    //坦克AI
    AIAgent ai;
    //同步信息
    SyncInfo syncInfo;
    //上一个同步信息
    SyncInfo lastSyncInfo;
    /// <summary>
    /// Received messages waiting to be replayed, oldest first.
    /// </summary>
    Queue<SyncInfo> syncQueue = new Queue<SyncInfo>();
    //上一次取出队列的时间
    float lastDequeueTime = 0;

    public override void Init(TankInfo tankInfo)
    {
        base.Init(tankInfo);
        isHost = false;
        ai = gameObject.AddComponent<AIAgent>();
        ai.Init(this);
        // isHost is already false, so this call returns at its first check. Physics is set in
        // OnSkinLoaded instead, because rigidBody does not exist yet.
        SetHost(false);
    }

    //更改物理
    public void UpdatePhysics()
    {
        // Needs rigidBody, which exists only after the skin has loaded. A replayed tank is frozen
        // and weightless because its pose is written from messages.
        if (isHost)  //设置自己控制的
        {
            rigidBody.constraints = RigidbodyConstraints.None;
            rigidBody.useGravity = true;
        }
        else
        {
            //冻结当前对象
            rigidBody.constraints = RigidbodyConstraints.FreezeAll;//全部冻结
            //移除地心引力
            rigidBody.useGravity = false;
        }
    }

    //外观加载
    public override void OnSkinLoaded()
    {
        base.OnSkinLoaded();
        //物理设置
        UpdatePhysics();
    }

    //被攻击回调
    public override void Attacked(BaseTank attTank, float damage, float hp)
    {
        // After the base hit handling, the AI is told about the attacker only while this client
        // simulates the tank.
        base.Attacked(attTank, damage, hp);
        //让坦克转向对方
        if (ai && this.isHost)
            ai.OnAttacked(attTank, damage);
    }

    public void UpdateSyncInfo()
    {
        // Example: with 15 queued, the loop drops 3 to leave 12 and the last dropped entry becomes
        // current while lastSyncInfo stays; the backlog branch below can then dequeue one more in
        // the same frame.
        if(syncQueue.Count > SKIP_THRESHOLD)
        {
            // The last skipped entry becomes the current one, so it gets its pose cached too; the
            // next interpolation starts from it.
            while(syncQueue.Count > SKIP_THRESHOLD)
            {
                syncInfo = syncQueue.Dequeue();
                syncInfo.posCache = new Vector3(syncInfo.msg.x, syncInfo.msg.y, syncInfo.msg.z);
                syncInfo.rotCache = Quaternion.Euler(syncInfo.msg.ex, syncInfo.msg.ey, syncInfo.msg.ez);
            }
        }
        // In a backlog, entries are dequeued every syncInterval/ACCELERATE_RATE and flagged so the
        // interpolation keeps pace.
        if(syncQueue.Count > ACCELERATE_THRESHOLD)
        {
            if(Time.time - lastDequeueTime > syncInterval/ACCELERATE_RATE)
            {
                lastSyncInfo = syncInfo;
                syncInfo = syncQueue.Dequeue();
                syncInfo.needAccelerate = true;
                syncInfo.posCache = new Vector3(syncInfo.msg.x, syncInfo.msg.y, syncInfo.msg.z);
                syncInfo.rotCache = Quaternion.Euler(syncInfo.msg.ex, syncInfo.msg.ey, syncInfo.msg.ez);
                // lastDequeueTime sets both the dequeue pace and SyncUpdate's interpolation
                // progress.
                lastDequeueTime = Time.time;
            }
        }
        else if(syncQueue.Count > 0 && Time.time - lastDequeueTime > syncInterval)
        {
            lastSyncInfo = syncInfo;
            syncInfo = syncQueue.Dequeue();
            syncInfo.needAccelerate = false;
            syncInfo.posCache = new Vector3(syncInfo.msg.x, syncInfo.msg.y, syncInfo.msg.z);
            syncInfo.rotCache = Quaternion.Euler(syncInfo.msg.ex, syncInfo.msg.ey, syncInfo.msg.ez);
            lastDequeueTime = Time.time;
        }
    }

    //根据接收到的网络信息，同步坦克
    public void SyncUpdate()
    {
        //等待皮肤加载完毕
        if (skin == null)
        {
            return;
        }
        //由自己通过AI控制时，不执行同步
        if (isHost)
            return;
        //无网络数据时
        if (syncInfo == null)
            return;
        // Interpolation needs two entries, so a remote tank stays still until its second message
        // is dequeued.
        if (lastSyncInfo == null)
            return;

        //两次同步的时间间隔
        float lerpTime = (Time.time - lastDequeueTime) / syncInterval;
        if (syncInfo.needAccelerate)
        {
            lerpTime *= ACCELERATE_RATE;
        }
        lerpTime = Mathf.Clamp(lerpTime, 0, 1);

        //移动
        float wheelAxis = 0;
        //坦克自身坐标
        Vector3 oldPos = this.transform.position;
        Vector3 newPos = Vector3.Lerp(lastSyncInfo.posCache, syncInfo.posCache, lerpTime);
        // Computed before the move, so z is the new position's offset in the old hull frame and
        // its sign tells forward from backward.
        Vector3 term = this.transform.InverseTransformPoint(newPos);
        this.transform.position = newPos;
        // When SquareUtils.isInSquare(oldPos, newPos, 0.2f) is false, the wheels count as moving
        // in that direction.
        if (!SquareUtils.isInSquare(oldPos, newPos, 0.2f))
            wheelAxis += Mathf.Sign(term.z);
        //转动
        Quaternion rot = Quaternion.Lerp(lastSyncInfo.rotCache, syncInfo.rotCache, lerpTime);
        this.transform.transform.rotation = rot;
        // A yaw more than 10 degrees from the target message's yaw adds +1 for turning.
        if (Mathf.Abs(this.transform.eulerAngles.y - syncInfo.msg.ey) > 10)
            wheelAxis += Mathf.Sign(1);
        // Clamped to -1..1: driving backward (-1) while turning (+1) sums to 0, and the wheels
        // then do not spin.
        wheelAxis = Mathf.Clamp(wheelAxis, -1, 1);
        if (Mathf.Abs(wheelAxis) > 0.5f)
            WheelUpdate(wheelAxis);
        //炮塔转动
        Vector3 turretAngle = turret.localEulerAngles;
        // LerpAngle takes the short way round, so a yaw going from 350 to 10 passes through 0, not
        // 180.
        turretAngle.y = Mathf.LerpAngle(lastSyncInfo.msg.ty, syncInfo.msg.ty, lerpTime);
        turret.localEulerAngles = turretAngle;
        //炮管转动
        turretAngle = gun.localEulerAngles;
        turretAngle.x = Mathf.LerpAngle(lastSyncInfo.msg.tx, syncInfo.msg.tx, lerpTime);
        gun.localEulerAngles = turretAngle;
    }

    //同步坐标信息
    public void SyncPos(MsgSyncTank msg)
    {
        //记录信息
        SyncInfo info = new SyncInfo();
        // Only stored here; the pose is built when the entry is dequeued.
        info.msg = msg;
        info.recvTime = Time.time;
        syncQueue.Enqueue(info);
    }

    //Unity的Update刷新
    public void Update()
    {
        // Dequeuing before interpolating lets a new entry be used in the same frame.
        UpdateSyncInfo();
        //同步
        SyncUpdate();

        // Does nothing unless this client hosts the tank.
        AutoSendSyncUpdate();
    }

    //控制者
    public void SetHost(bool isHost)
    {
        // The AI and physics switch only on a real change of control.
        if (this.isHost == isHost)
            return;
        this.isHost = isHost;
        if (isHost)  //自己模拟控制，不同步
        {
            // Hosting starts the AI and restores gravity and unconstrained physics.
            ai.Open();
            UpdatePhysics();
        }
        else      //使用服务器同步坦克的控制
        {
            // Replay stops the AI and freezes the body.
            ai.Close();
            UpdatePhysics();
        }
    }

    //开火
    public void SyncFire(MsgFire msg)
    {
        // Fire applies the usual battle, death and skin checks and updates lastFireTime, but no
        // reload check is made for a replayed shot.
        Bullet bullet = Fire();
        if (bullet == null)
            return;
        Vector3 pos = new Vector3(msg.x, msg.y, msg.z);
        Vector3 ang = new Vector3(msg.ex, msg.ey, msg.ez);
        // The bullet is then moved to the sender's recorded pose instead of the local fire point.
        bullet.transform.position = pos;
        bullet.transform.eulerAngles = ang;
    }
}
