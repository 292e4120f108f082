/*
 * Drives the local player's tank. It always hosts its own state, steers and drives from
 * InputManager axes every frame, and aims turret and gun at the CameraFollow aim point. It also
 * runs the engine sound and the periodic state sync, and fires on the input fire event after the
 * reload check.
 */
using UnityEngine;
using battle;

//客户端自身控制的坦克，需要映射输入到坦克，发回同步信息发送给其它客户端
public class CtrlTank : BaseTank
{
    /// <summary>
    /// Found on the same object; TankManager adds CameraFollow before it calls Init.
    /// </summary>
    CameraFollow cf;

    public override void Init(TankInfo tankInfo)
    {
        base.Init(tankInfo);
        isHost = true;
        //自身控制的坦克使用第三人称相机
        cf = this.gameObject.GetComponent<CameraFollow>();
        // Registered with this tank as its owner, so fire input arrives as an event instead of
        // being polled.
        EventManager.AddListener(InputManager.EVENT_FIRE, this, OnInputFire);
    }

    //更新控制坦克的移动
    void Update()
    {
        // Frame order is move, aim, sound, then AutoSendSyncUpdate, which adds syncs on top of
        // those the move and aim calls already request.
        MoveUpdate();
        TurretUpdate();
        SoundUpdate();
        AutoSendSyncUpdate();
    }

    //坦克的移动
    public void MoveUpdate()
    {
        if (IsDie())
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        float moveX = InputManager.moveX;
        this.MoveSteer(moveX, Time.deltaTime);
        //直行
        float moveY = InputManager.moveY;
        this.MoveForward(moveY, Time.deltaTime);
    }

    //坦克的声音
    public void SoundUpdate()
    {
        if (IsDie())
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        float moveY = InputManager.moveY;
        // Engine sound needs |moveY| of at least 0.5, a higher threshold than the 0.05 movement
        // dead zone.
        if (Mathf.Abs(moveY) < 0.5f)
        {
            if (audioSource.isPlaying)
                audioSource.Stop();
            return;
        }
        if(!audioSource.isPlaying)
            audioSource.Play();
    }

    //坦克的旋转
    public void TurretUpdate()
    {
        if (IsDie())
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        Vector3 aimPoint = cf.GetAimPoint();
        TurretSteerTo(aimPoint, Time.deltaTime);
        // Turret and gun share one aim point: the turret yaws toward it and the gun pitches within
        // its config limits.
        GunSteerTo(aimPoint, Time.deltaTime);
    }

    //坦克的开火
    public void OnInputFire(params object[] para)
    {
        if (IsDie())
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        //检查开火cd
        if (!CheckFireCD())
            return;
        //记录上次开火时间
        lastFireTime = Time.time;
        //开火
        Fire();
        cf.ToNomalMod(true);
    }

    //获取炮弹等待读取时间的百分比
    public float GetFireWaitTime(bool isPercent)
    {
        float reloadTime = tankInfo.reloadTime / 1000.0f;
        // Example: reloadTime 2000 and 0.5 s since firing give 1.5 s, or 0.75 as a fraction; once
        // reloaded, both modes return 0.
        float waitTime = reloadTime - (Time.time - lastFireTime);
        if (isPercent == false)
        {
            waitTime = Mathf.Clamp(waitTime, 0, float.MaxValue);
            return waitTime;
        }
        else
        {
            waitTime = Mathf.Clamp(waitTime / reloadTime, 0f, 1f);
            return waitTime;
        }
    }

    /// <summary>
    /// Overrides the base method, so the engine sound stops however the tank is reached.
    /// </summary>
    public override void Attacked(BaseTank attTank, float damage, float hp)
    {
        base.Attacked(attTank, damage, hp);
        // Checked after the base call, so the sound stops on the hit that kills.
        if (IsDie())
        {
            audioSource.Stop();
        }
    }

}
