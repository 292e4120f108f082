/*
 * Drives one computer-controlled tank, but only while the battle is running, the tank is alive and
 * this client hosts it. Init adds a mover and a gunner component to the same object and links both
 * back here. Each frame the agent first refreshes target, which the gunner reads to aim and fire.
 * It then alternates between standing still and sending the mover to a random spot near one of the
 * patrol points read in Start. OnAttacked can switch target to whichever tank dealt the damage.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIAgent : MonoBehaviour {
    public SyncTank tank;
    public BaseTank target;

    private AIMoverComponent mover;
    private AIGunnerComponent gunner;
    /// <summary>
    /// Filled in Start from the children of the object named PatrolPoint; when that object is
    /// missing it stays null, and patrol moves then head for the world origin.
    /// </summary>
    private Transform[] patrolPoints;
    private float lastPatrolCheckTime;
    public float moveInterval = 20f;
    public float waitInterval = 2f;
    /// <summary>
    /// Starts true, so the first switch, once waitInterval has passed since time zero, sets off a
    /// move rather than a stop.
    /// </summary>
    private bool isPatrolWaitingMod=true;

    private float sightDistance = 150f;
    private float findTargetTime;
    /// <summary>
    /// How long a target that has left sight is still kept, counted from findTargetTime.
    /// </summary>
    private float naggingInterval;

    private float lastSearchTargetTime;
    private float searchTargetInterval = 1.5f;

    /// <summary>
    /// Must run before the first Update, because mover and gunner are only created here and Update,
    /// Open and Close all use them.
    /// </summary>
    public void Init(SyncTank tank) {
        this.tank = tank;

        mover = gameObject.AddComponent<AIMoverComponent>();
        mover.tank = tank;
        mover.agent = this;

        gunner = gameObject.AddComponent<AIGunnerComponent>();
        gunner.tank = tank;
        gunner.agent = this;
    }

    // Use this for initialization
    void Start () {
        GameObject go = GameObject.Find("PatrolPoint");
        if (go == null) {
            Debug.LogError("AI找不到巡逻点");
            return;
        }
        int childCount = go.transform.childCount;
        patrolPoints = new Transform[childCount];
        for (int i = 0; i < childCount; i++) {
            patrolPoints[i] = go.transform.GetChild(i);
        }
    }

    Vector3 GetRandomPatrolPoint() {
        if (patrolPoints == null || patrolPoints.Length <= 0) {
            return Vector3.zero;
        }
        int len = patrolPoints.Length;
        // 随机找个点，点位置在巡逻范围(中心点,巡逻范围X,巡逻范围Y)
        float height = Terrain.activeTerrain.transform.position.y;

        // Random.Range with ints leaves out the upper bound, so index runs from 0 to len - 1.
        int index = Random.Range(0, len);

        Transform point = patrolPoints[index];
        // Scale x is the range on x and scale z the range on z, on both sides of the point. For
        // example, scale x 5 and z 10 give x within 5 and z within 10 of it.
        float x = (point.position.x + Random.Range(-point.localScale.x, point.localScale.x));
        float z = (point.position.z + Random.Range(-point.localScale.z, point.localScale.z));
        // SampleHeight takes the world position and gives the height above the terrain's own y.
        float y = height + Terrain.activeTerrain.SampleHeight(new Vector3(x, 0, z)); // 使用UnityEngine.AI寻路，y取用地形中的高度

        Vector3 newPos = new Vector3(x, y, z);
        return newPos;
    }

    public void PatrolMoveUpdate() {
        float interval = moveInterval;
        if (isPatrolWaitingMod) {
            interval = waitInterval;
        }
        // With the default intervals, the first move starts at about 2 s, stops at about 22 s,
        // moves again at about 24 s, and so on.
        if (Time.time - lastPatrolCheckTime < interval) {
            return;
        }
        // check next move time
        isPatrolWaitingMod = !isPatrolWaitingMod;
        lastPatrolCheckTime = Time.time;
        if (isPatrolWaitingMod) { // stop
            mover.StopMove();
            return;
        }
        // try up to 8 times to move
        for (int i = 0; i < 8; i++) {
            Vector3 targetPos = GetRandomPatrolPoint();
            bool ret = mover.MoveTo(targetPos);
            if (ret == true) { break; }       
        }
    }

    /// <summary>
    /// A position counts as seen when it is within sightDistance and in front of the turret: in
    /// turret space z must not be negative and |x| may be at most 3 times z, about 71.6 degrees
    /// either side of the turret's forward. Normalising keeps the x to z ratio, so the test gives
    /// the same answer on the raw offset.
    /// </summary>
    private bool IsInSign(Vector3 targetPos) {
        Vector3 myPos = this.transform.position;
        
        // 是否在视距内
        float dis = Vector3.Distance(myPos, targetPos);
        if (dis > this.sightDistance) {
            return false;
        }

        // 目标在炮塔前方扇形区域内
        if (tank.skin == null) { return false; } // 底盘可能还没加载
        Vector3 uv = tank.turret.transform.InverseTransformPoint(targetPos);
        Vector3 uvNormal = uv.normalized;
        if (uv.z < 0) {
            return false;
        }
        if (Mathf.Abs(uvNormal.x) > Mathf.Abs(uvNormal.z*3)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A dead target is dropped at once. A target out of sight is dropped only once more than
    /// naggingInterval has passed since findTargetTime; otherwise it is kept.
    /// </summary>
    private void SearchWithTarget() {
        Vector3 targetPos = target.transform.position;
        if (target.IsDie()) {
            target = null;
        } else if (!this.IsInSign(targetPos)) {
            if (Time.time - findTargetTime > naggingInterval) { target = null;}
            return;
        }
    }

    /// <summary>
    /// Chooses, among living tanks of other camps that IsInSign accepts, the one with the lowest
    /// hp. Because the test is strict, with equal hp the first one met in the dictionary wins.
    /// </summary>
    private void SearchWithoutTarget() {
        float minHp = float.MaxValue;
        Dictionary<int, BaseTank> tanks = TankManager.GetTanks();
        foreach (BaseTank tank in tanks.Values) {
            if (tank == null) { continue; }
            if (tank.camp == this.tank.camp) { continue; } // 同阵营
            if (tank.IsDie()) { continue; } // 死亡状态
            if (!this.IsInSign(tank.transform.position)) { continue; }
            if (minHp > tank.hp) {
                minHp = tank.hp;
                target = tank;
                findTargetTime = Time.time;
            }
        }
    }

    public void SearchTarget() {
        // Runs at most once per searchTargetInterval, which is 1.5 s by default.
        if (Time.time - lastSearchTargetTime < searchTargetInterval) { return; }
        lastSearchTargetTime = Time.time;
        // 检查当前目标是否有效
        if (target != null) {
            SearchWithTarget();
        } else {
            SearchWithoutTarget();
        }
    }

    void Update() {
        // check
        if (BattleManager.status != BattleManager.Status.BATTLE) { return; }
        if (tank.IsDie()) { return; }
        if (tank.isHost == false) { return; }

        // 索敌
        SearchTarget();
        // 巡逻
        PatrolMoveUpdate();
    }

    /// <summary>
    /// Open and Close switch the agent and both components together and clear target, so a reopened
    /// agent starts searching afresh.
    /// </summary>
    public void Open() {
        enabled = true;
        mover.enabled = true;
        gunner.enabled = true;
        target = null;
    }

    public void Close() {
        enabled = false;
        mover.enabled = false;
        gunner.enabled = false;
        target = null;
    }

    public void OnAttacked(BaseTank attTank, float damage) {
        if (attTank == null) { return; }
        if (attTank.IsDie()) { return; }
        if (attTank.camp == this.tank.camp) { return; } // 同阵营
        if (target == attTank) { return; }
        // 优先打向对自己构成伤害的坦克
        int p = 0;
        bool isInSign = this.IsInSign(attTank.transform.position);
        if (target == null && isInSign) {
            p = 90;
        } else if (target == null && !isInSign) {
            p = 70;
        } else if (target != null && isInSign) {
            p = 60;
        } else if (target != null && !isInSign) {
            p = 40;
        }
        // A target found or switched to less than 10 s ago is kept, whatever p is.
        if (target != null && Time.time - findTargetTime < 10) { return; }
        // Random.Range(0, 100) yields 0 to 99, so the switch happens in p of 100 cases; with p 60,
        // the values 0 to 59 switch.
        bool isChange = Random.Range(0, 100) < p;
        if (isChange) {
            findTargetTime = Time.time;
            target = attTank;
        }
    }
}
