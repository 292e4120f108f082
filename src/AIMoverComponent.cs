/*
 * Moves the tank along a NavMesh path by turning it and driving it each frame. MoveTo plans a path
 * and enables the component. Update walks the corners one by one and disables the component once
 * the last corner is reached, and StopMove disables it and drops the path. While a path is held,
 * it is recalculated toward the same destination every 10 s.
 */
using UnityEngine;
using UnityEngine.AI;

public class AIMoverComponent : MonoBehaviour {

    private NavMeshPath navPath;
    private Vector3 targetPos;
    private Vector3[] path;
    private int pathIndex;
    private Vector3 pathTarget;
    private float changePathTime;
    public SyncTank tank;
    public AIAgent agent;

    void Start () {
        // Pointing targetPos at the current position makes the first Update find it arrived and
        // disable the component until MoveTo is called.
        this.targetPos = this.transform.position;
        this.navPath = new NavMeshPath();
    }
    
    public void StopMove() {
        this.enabled = false;
        this.path = null;
        this.pathIndex = 0;
    }

    public bool MoveTo(Vector3 pos) {
        // When no path is found, path is cleared and false is returned, while targetPos keeps its
        // old value.
        bool ret = UnityEngine.AI.NavMesh.CalculatePath(this.transform.position, pos, NavMesh.AllAreas, this.navPath);
        // 计算失败
        if (!ret) {
            path = null;
            return false;
        }
        int len = navPath.corners.Length;
        Vector3[] posArr = new Vector3[len];
        for (int i = 0; i < len; i++) {
            posArr[i] = navPath.corners[i];
        }
        this.changePathTime = Time.time;
        this.pathTarget = pos;
        MovePath(posArr);
        return true;
    }

    private void MovePath(Vector3[] path) {
        this.path = path;
        this.pathIndex = 0;
        // An empty corner list leaves the component as it was, with no new targetPos.
        if (path.Length <= 0) {
            return;
        }
        this.MoveToPoint(path[this.pathIndex], false);
    }

    /// <summary>
    /// With isResetPath true, the path would be dropped; both callers pass false, so the path is
    /// kept.
    /// </summary>
    private void MoveToPoint(Vector3 pos, bool isResetPath = true) {
        this.targetPos = pos;
        this.enabled = true;
        if (isResetPath) {
            this.path = null;
            this.pathIndex = 0;
        }
    }

    public bool isReachTargetPos() {
        bool isInSqure = SquareUtils.isInSquare(transform.position, this.targetPos, 1);
        return isInSqure;
    }

    // target: 0表示目标点, -1表示未到达, >0下一个点
    public int CheckAndGetNextIndex() {
        bool isInSqure = isReachTargetPos();
        if (!isInSqure) {
            return -1;
        }
        if (this.path == null) {
            return 0;
        }
        // Reaching the last corner, index Length - 1, reports 0, the same as reaching a single
        // target with no path.
        if (this.pathIndex >= this.path.Length-1) {
            return 0;
        }
        return this.pathIndex + 1;
    }

    void CheckAndChangePath() {
        if (this.path == null || this.path.Length <= 0) {
            return;
        }
        // Replanning happens at most every 10 s from the last MoveTo. If it fails, path becomes
        // null and no further replans follow, while the tank still heads for the current
        // targetPos.
        if (Time.time - this.changePathTime < 10) { return; }
        this.changePathTime = Time.time;
        MoveTo(this.pathTarget);
    }
	
	// Update is called once per frame
	void Update () {
        if (BattleManager.status != BattleManager.Status.BATTLE) { return; }
        if (tank.IsDie()) { return; }
        
        // check arrived
        int ret = CheckAndGetNextIndex();
        // A result of 0 disables the component so later frames stop until MoveTo, but the rest of
        // this frame still steers once.
        if (ret == 0) 
        {
            this.enabled = false;
        } else if (ret > 0) {
            this.pathIndex++;
            this.MoveToPoint(this.path[this.pathIndex], false);
        }

        // 检查换路
        CheckAndChangePath();

        // steer
        Vector3 localTargetPos = this.transform.InverseTransformPoint(this.targetPos);
        // Height is dropped so the turn and forward tests look only at the ground plane.
        localTargetPos.y = 0;
        Vector3 localNor = localTargetPos.normalized;

        if (localNor.x > 0) {
            tank.MoveSteer(1, Time.deltaTime);
        } else if (localNor.x < 0) {
            tank.MoveSteer(-1, Time.deltaTime);
        }
        // The tank drives only when the target lies within about 10 degrees of straight ahead or
        // behind, since sin 10° ≈ 0.174. A point at local (0.5, 0, 1) normalises to x ≈ 0.447, so
        // the tank only turns.
        if (Mathf.Abs(localNor.x) > 1 * Mathf.Sin(10f/180 * Mathf.PI)) { return; } //无论是物体坐标还是世界坐标，很难判断是否在前方
        // A target just behind makes the tank reverse instead of turning all the way round.
        if (localNor.z > 0) {
            tank.MoveForward(1, Time.deltaTime);
        } else {
            tank.MoveForward(-1, Time.deltaTime);
        }
    }

    void OnDrawGizmos() {
        // draw target pos & path
        Gizmos.color = Color.blue; 
        Gizmos.DrawCube(this.targetPos, new Vector3(0.2f, 0.2f, 0.2f));

        Gizmos.color = Color.red;
        // The first segment is drawn red and the rest yellow; the cyan line below joins the tank
        // to the final destination.
        if (this.path != null && this.path.Length >= 2) {
            // start go first
            for (int i = 1; i < this.path.Length; i++) {
                if (i > 1) {
                    Gizmos.color = Color.yellow;
                }
                Gizmos.DrawLine(this.path[i - 1], this.path[i]);
            }
        }

        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(this.transform.position,this.pathTarget);

    }
}
