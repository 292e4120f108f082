/*
 * Shared tank behaviour for both the locally controlled tank and the network-synced tank. Init
 * copies TankInfo, caches the tank config and loads the skin prefab asynchronously. The skin,
 * rigidBody and the turret, gun, fire-point, wheel and track transforms exist only once that
 * callback runs, and until then the movement, aiming and firing methods return early on the skin
 * check. Movement and aiming write the transform directly under per-call speed caps, and when
 * isHost is set each call requests a state message through SendSync, which sends at most one per
 * syncInterval. Fire builds a bullet at the fire point and reports it when hosting, and Attacked
 * applies the new hp and raises hit and death events.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using battle;
using sync;

public class BaseTank : MonoBehaviour
{
    //外观
    public GameObject skin;
    //坦克信息
    public TankInfo tankInfo;
    //炮台
    public Transform turret;
    //炮管
    public Transform gun;
    //炮口
    public Transform firePoint;
    //轮子
    public Transform wheels;
    //轨道
    public Transform track;
    //碰撞体,同步用
    public NavMeshObstacle navObstacle;
    //上一次开火的时间
    public float lastFireTime = 0;
    //刚体
    public Rigidbody rigidBody;
    //是否是房间主机
    public bool isHost = false;
    //声音组件
    public AudioSource audioSource = null;
    //配置表缓存
    config.Tank cfgCache = null;
    //常规坦克高度
    public const float OrdinaryHeight = 1.5f;
    //同步时间间隔
    public static float syncInterval = 0.2f;
    //生命值
    public float hp = 100;
    //玩家id
    public int playerID = -1;
    //阵营
    public int camp = -1;

   
    /// <summary>
    /// Time.time when the skin finished loading; it stays -1 until then, so AutoSendSyncUpdate's
    /// five-second window cannot start early.
    /// </summary>
    public float loadedTime = -1;
    
    /// <summary>
    /// Fired with the player ID once the skin callback has set up the tank.
    /// </summary>
    public const string EVENT_SKIN_LOADED = "basetank_event_skin_loaded";
    
    /// <summary>
    /// Fired on every accepted hit with the victim's player ID and the attacker's player ID.
    /// </summary>
    public const string EVENT_ON_ATTACKED = "basetank_event_on_hit";
    
    /// <summary>
    /// Fired with the same two IDs when a hit brings hp to zero or below.
    /// </summary>
    public const string EVENT_ON_DIE = "basetank_event_on_die";

    //上一次发送同步信息的时间
    float lastSendSyncTime = 0;
    
    //初始化坦克
    public virtual void Init(TankInfo tankInfo)
    {
        gameObject.tag = "Tank";
        this.tankInfo = tankInfo;
        this.playerID = tankInfo.playerID;
        this.camp = tankInfo.camp;
        this.hp = tankInfo.hp;
        //缓存配置
        this.cfgCache = CfgManager.Get<config.Tank>(tankInfo.tankCfgID);
        //加载外观
        string strPath = Global.tankPrefabPath + tankInfo.tankCfgID;
        // The prefab path is the prefab folder plus the config ID. Everything in the delegate runs
        // later, when the resource manager calls back, so skin and rigidBody must not be assumed
        // to exist right after Init returns.
        ResManager.LoadPrefab(strPath, gameObject, delegate (GameObject skinRes, string path)
        {
            this.skin = GameObject.Instantiate(skinRes);
            this.loadedTime = Time.time;
            //重力组件
            rigidBody = this.gameObject.AddComponent<Rigidbody>();
            // The Rigidbody is added here rather than in Init, so rigidBody stays null until the
            // skin has loaded; SyncTank changes its constraints in OnSkinLoaded.
            rigidBody.mass = 300;
            //计算挂点
            this.skin.transform.parent = this.transform;
            this.skin.transform.localPosition = Vector3.zero;
            this.skin.transform.localEulerAngles = Vector3.zero;
            // Children are found by fixed names, with Gun under Turret and FirePoint under Gun; if
            // Turret or Gun is missing, the next Find is called on null and throws.
            turret = skin.transform.Find("Turret");
            gun = turret.transform.Find("Gun");
            firePoint = gun.transform.Find("FirePoint");
            wheels = skin.transform.Find("Wheels");
            // After these lookups OnSkinLoaded runs, before navObstacle is assigned and before the
            // loaded event is fired, so overrides can use the transforms and rigidBody but not
            // navObstacle.
            track = skin.transform.Find("Track");
            //音效组件
            audioSource = skin.GetComponent<AudioSource>();
            //子类自行实现回调
            OnSkinLoaded();
            //碰撞体
            navObstacle = skin.GetComponent<NavMeshObstacle>();
            //发送外观加载完毕事件
            EventManager.Fire(EVENT_SKIN_LOADED, tankInfo.playerID);
        });
    }
    
    // 是否死亡
    public bool IsDie()
    {
        // Zero counts as dead, so a hit that leaves exactly 0 hp kills.
        return hp <= 0;
    }

    //当外观加载完毕
    public virtual void OnSkinLoaded()
    {

    }

    //滚动轮子
    protected void WheelUpdate(float axis)
    {
        // Unity's bool conversion is false for a missing or destroyed object, so this check also
        // stops on a destroyed skin.
        if (this.skin == false)
            return;
        // Example: deltaTime 0.02, moveSpeed 10 and axis 1 give 20 degrees of wheel spin and a
        // track offset change of -20/256, about -0.078. moveSpeed is used raw here but divided by
        // 1000 in MoveForwardTo.
        float angles = Time.deltaTime * tankInfo.moveSpeed * axis * 100;
        // Iterating a Transform visits only its direct children, so each wheel must be an
        // immediate child of Wheels.
        foreach (Transform trans in wheels)
        {
            trans.Rotate(new Vector3(angles, 0, 0), Space.Self);
        }
        MeshRenderer mr = track.gameObject.GetComponent<MeshRenderer>();
        if (mr == null)
            return;
        // Reading material gives this renderer its own material instance, so scrolling the texture
        // does not move other tanks' tracks.
        Material mat = mr.material;
        mat.mainTextureOffset += new Vector2((-angles) / 256, 0);
    }
    
    // 检查冷却
    public bool CheckFireCD()
    {
        // reloadTime is in milliseconds: 2000 allows firing once 2 s have passed since
        // lastFireTime.
        if (Time.time - lastFireTime < tankInfo.reloadTime/1000.0f)
            return false;
        return true;
    }

    //发射炮弹
    public Bullet Fire()
    {
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return null;
        if (IsDie())
            return null;
        //未加载皮肤时返回
        if (skin == null)
            return null;
        //发射炮弹
        GameObject go = new GameObject("bullet");
        //记录发射点
        go.layer = LayerMask.NameToLayer("Bullet");
        // Bullet.Init runs before tank and firePos are assigned, so it cannot rely on them.
        Bullet bullet = go.AddComponent<Bullet>();
        bullet.Init();
        bullet.tank = this;
        bullet.firePos = firePoint.position;
        bullet.transform.position = firePoint.position;
        bullet.transform.rotation = firePoint.rotation;
        //记录本地开火时间
        lastFireTime = Time.time;
        //通知服务器
        if (isHost)
        {
            // Only a hosting tank reports the shot, so a shot replayed from a received message on
            // a non-hosting tank is not sent again.
            SendFire(bullet);
        }
        return bullet;
    }

    //被攻击回调
    public virtual void Attacked(BaseTank attTank, float damage, float hp)
    {
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        // Hits on an already dead tank are ignored, so through this method the explosion and death
        // event happen once per death.
        if (IsDie())
            return;
        // hp is the new absolute value, not a reduction; damage is not applied here and is only
        // passed on to overrides. attTank must be non-null because its playerID is read.
        this.hp = hp;
        EventManager.Fire(EVENT_ON_ATTACKED, tankInfo.playerID, attTank.playerID);
        if (IsDie())
        {
            EffectManager.InstantiateExplosion(this);
            EventManager.Fire(EVENT_ON_DIE, tankInfo.playerID, attTank.playerID);
        }     
    }

    //由房主，自动定时发送自己的信息
    public void AutoSendSyncUpdate()
    {
        if (isHost == false)
            return;
        // rigidBody is created in the skin callback, so this check also waits for loading.
        if (rigidBody == null)
            return;
        //皮肤加载5秒内，其它客户端第一次接受到的坐标可能不准确，应持续发送
        if(loadedTime > 0 && Time.time - loadedTime < 5)
        {
            // SendSync throttles itself, so calling it every frame yields at most one message per
            // syncInterval.
            SendSync();
            return;
        }
        //有高速移动时，其它客户端坦克会因为延迟低速移动，所以也应持续发送状态
        if(rigidBody.velocity.magnitude > 1)
        {
            SendSync();
            return;
        }
    }
    
    // 预测炮弹落地点,供AI使用
    public Vector3 ForecastExplodePoint(out RaycastHit outHit)
    {
        Vector3 explodePoint = Vector3.zero;
        RaycastHit hit;
        Vector3 firePos = firePoint.position;
        Ray ray = new Ray(firePos, firePoint.forward);
        // Mask with every layer except Bullet, so the ray does not stop on shells in flight.
        int layerMask =  ~(1 << LayerMask.NameToLayer("Bullet"));
        // The range is 200 units; on a miss, the point 200 units ahead along the barrel is
        // returned instead.
        if (Physics.Raycast(ray, out hit, 200, layerMask))
        {
            explodePoint = hit.point;
            outHit = hit;
        }
        else
        {
            explodePoint = ray.GetPoint(200);
            outHit = hit;
        }
        return explodePoint;
    }

    //同步开火信息
    public void SendFire(Bullet bullet)
    {
        // Position and Euler angles come from the bullet, which Fire has just placed at the fire
        // point.
        MsgFire msg = new MsgFire();
        msg.playerID = playerID;
        msg.x = bullet.transform.position.x;
        msg.y = bullet.transform.position.y;
        msg.z = bullet.transform.position.z;
        msg.ex = bullet.transform.eulerAngles.x;
        msg.ey = bullet.transform.eulerAngles.y;
        msg.ez = bullet.transform.eulerAngles.z;
        NetManager.Send(msg);
    }
    
    //同步状态信息
    public void SendSync()
    {
        // Example: with syncInterval 0.2, calls at 0.00, 0.10 and 0.25 s send at 0.00 and 0.25
        // only.
        if (Time.time - lastSendSyncTime < syncInterval)       //限制发送频率
            return;
        // This check comes before the timestamp update, so a call skipped because
        // TankManager.isSingle() is true does not delay the next send.
        if(TankManager.isSingle())
            return;
        lastSendSyncTime = Time.time;
        MsgSyncTank msg = new MsgSyncTank();
        msg.x = this.transform.position.x;
        msg.y = this.transform.position.y;
        msg.z = this.transform.position.z;
        msg.ex = this.transform.eulerAngles.x;
        msg.ey = this.transform.eulerAngles.y;
        msg.ez = this.transform.eulerAngles.z;
        // Turret yaw and gun pitch are sent as local angles; SyncTank interpolates them with
        // LerpAngle.
        msg.ty = turret.localEulerAngles.y;
        msg.tx = gun.localEulerAngles.x;
        msg.playerID = playerID;
        //发送
        NetManager.Send(msg);
    }
    
    //朝指定位置前进，会自动转向
    public void MoveForwardTo(Vector3 target, float deltaTime)
    {
        if (skin == false)
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        // Only the z (forward) part of the local target is used, so a sideways offset is ignored
        // and a target behind produces backward movement.
        Vector3 localTarget = transform.InverseTransformPoint(target);
        
        float moveSpeed = tankInfo.moveSpeed/1000.0f;
        // MoveTowards caps the step without overshooting. moveSpeed 5000 gives 5 units/s, so with
        // deltaTime 0.02 the step is 0.1, or only 0.05 if the target is 0.05 ahead.
        float moveZ = Mathf.MoveTowards(0, localTarget.z, moveSpeed*deltaTime);
        Vector3 vec = moveZ * transform.forward;
        Vector3 pos = this.transform.transform.position;
        // Position is written directly and does not go through the Rigidbody's velocity.
        this.transform.transform.position = pos + vec;
        // Wheels spin only while the target is farther than half the scaled speed, in the
        // direction given by the sign of z.
        if (Mathf.Abs(localTarget.z) > moveSpeed/2)
            WheelUpdate(Mathf.Sign(localTarget.z));
        if (isHost)
        {
            SendSync();
        }
    }
    
    //按axis方向前进
    public void MoveForward(float axis, float deltaTime)
    {
        if (skin == false)
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        if (Math.Abs(axis) < 0.05f)
            return;
        Vector3 forward = this.transform.forward;
        // The target is 10*axis units ahead. Because the step is capped, this distance only sets
        // the direction and whether the wheels spin (10*|axis| against moveSpeed/2000).
        Vector3 forwardTarget = this.transform.position + forward * 10 * axis;
        MoveForwardTo(forwardTarget, deltaTime);
    }
    
    //向指定方向转向
    public void MoveSteerTo(float target, float deltaTime)
    {
        if (skin == false)
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        float rotateSpeed = tankInfo.rotateSpeed;
        Vector3 eulerAngle = this.transform.eulerAngles;
        float lastAngle = eulerAngle.y;
        // MoveTowardsAngle handles the wrap at 360 and turns at most rotateSpeed*deltaTime
        // degrees: rotateSpeed 90 with deltaTime 0.02 allows 1.8 degrees.
        eulerAngle.y = Mathf.MoveTowardsAngle(eulerAngle.y, target, rotateSpeed * deltaTime);
        this.transform.eulerAngles = eulerAngle;
        // Wheels spin at half rate when this frame's yaw change exceeds rotateSpeed/100 degrees,
        // which is 0.9 in the example above.
        if (Mathf.Abs(eulerAngle.y - lastAngle) > rotateSpeed / 100)
            WheelUpdate(0.5f);
        if (isHost)
        {
            SendSync();
        }
    }
    
    //按axis方向转向
    public void MoveSteer(float axis, float deltaTime)
    {
        if (skin == false)
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        if (Math.Abs(axis) < 0.05f)
            return;
        Vector3 cur = this.transform.eulerAngles;
        // Aiming 10*axis degrees past the current yaw makes the turn per call the smaller of that
        // and rotateSpeed*deltaTime.
        float moveTargetY = cur.y+10*axis;
        MoveSteerTo(moveTargetY, deltaTime);
    }

    //转动炮塔，会自动计算角度
    public void TurretSteerTo(Vector3 aimPoint, float deltaTime)
    {
        if (this.skin == null)
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        //炮塔转向目标方向
        Vector3 dir = aimPoint - turret.position;
        // Looks along the direction to the aim point while keeping the turret's current up vector.
        Quaternion rot = Quaternion.LookRotation(dir, turret.up);
        float turretSpeed = tankInfo.turretSpeed;
        // Each call turns the turret by at most turretSpeed*deltaTime degrees.
        turret.rotation = Quaternion.RotateTowards(turret.rotation, rot, turretSpeed * deltaTime);
        //限制坦克旋转，只允许绕竖直轴旋转
        turret.localEulerAngles = new Vector3(0, turret.localEulerAngles.y, 0);
        if (isHost)
        {
            SendSync();
        }
    }
    
    //按axis方向转动炮塔
    public void TurretSteer(float axis, float deltaTime)
    {
        if (this.skin == null)
            return;
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        if (Math.Abs(axis) < 0.05f)
            return;
        // The aim point is one unit ahead and axis units to the turret's left, so a positive axis
        // turns left and axis 1 asks for 45 degrees.
        Vector3 term = turret.position + turret.forward - turret.right * axis;
        TurretSteerTo(term, deltaTime);
    }

    //控制炮管转动,会自动计算角度
    public void GunSteerTo(Vector3 aimPoint, float deltaTime)
    {
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        if (skin == null)
            return;
        //炮管转向目标方向，不能转动太快
        Vector3 dir = aimPoint - gun.position;
        Quaternion rot = Quaternion.LookRotation(dir, gun.up);
        // The gun moves at a third of turretSpeed.
        float turretSpeed = tankInfo.turretSpeed / 3;
        gun.rotation = Quaternion.RotateTowards(gun.rotation, rot, turretSpeed * deltaTime);
        //限制坦克旋转，只允许绕左右轴旋转
        float pitch = AnglesUtils.ClampAngle(gun.localEulerAngles.x, cfgCache.gunPitch[0], cfgCache.gunPitch[1]);
        gun.localEulerAngles = new Vector3(pitch, 0, 0);
        
        //发送
        if (isHost)
        {
            SendSync();
        }
    }
    
    //控制炮管转动
    public void GunSteer(float axis, float deltaTime)
    {
        if (BattleManager.status != BattleManager.Status.BATTLE)
            return;
        if (skin == null)
            return;
        if (Math.Abs(axis) < 0.05f)
            return;
        // The aim point is one unit ahead and axis units along the gun's up vector, so a positive
        // axis asks to raise the muzzle.
        Vector3 term = gun.position + gun.forward + gun.up * axis;
        GunSteerTo(term, deltaTime);
    }
}
