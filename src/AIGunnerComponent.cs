/*
 * Aims and fires for the AI tank on the client that hosts it. Every UpdateDeviationInterval it
 * rolls a new random offset. It scales that offset by the distance to the agent's target, steers
 * turret and gun at the offset point, and fires on some cooldowns. Without a target, it turns the
 * turret toward this object's forward and steers the gun by the sign of its pitch.
 */
using UnityEngine;

public class AIGunnerComponent : MonoBehaviour {

    public float maxDeviation = 0.2f; // 最大偏移量
    public float UpdateDeviationInterval = 2f; // 偏移量更新间隔
    private float lastUpdateDeviationTime;
    public SyncTank tank;
    public AIAgent agent;
    private Vector3 deviation;

    void Update () {
        if (tank != null && tank.skin == null) { return; } // wait loaded
        if (tank.IsDie()) { return; }
        if (BattleManager.status != BattleManager.Status.BATTLE) { return; }
        if (tank.isHost == false) { return; }
        // update
        if (Time.time - lastUpdateDeviationTime > UpdateDeviationInterval) {
            // Each axis is drawn from -maxDeviation to maxDeviation, which is ±0.2 with the
            // default.
            lastUpdateDeviationTime = Time.time;
            deviation.x = Random.Range(-maxDeviation, maxDeviation);
            deviation.y = Random.Range(-maxDeviation, maxDeviation);
            deviation.z = Random.Range(-maxDeviation, maxDeviation);
        }
        // 瞄准目标后轻微偏移
        if (agent.target != null) {
            // 目标中心
            Vector3 targetPos = agent.target.transform.position + Vector3.up*BaseTank.OrdinaryHeight;
            // 距离
            float dis = Vector3.Distance(tank.transform.position, agent.target.transform.position);
            // The offset grows with distance: at 50 units, each axis shifts by up to 0.2 * 50 / 10
            // = 1 unit.
            targetPos.x += deviation.x * dis / 10;
            targetPos.y += deviation.y * dis / 10;
            targetPos.z += deviation.z * dis / 10;
            
            tank.TurretSteerTo(targetPos, Time.deltaTime);
            tank.GunSteerTo(targetPos, Time.deltaTime);
            // 开火
            if (tank.CheckFireCD()) {
                // The cooldown restarts whether or not the shot is taken, so each ready cooldown
                // gives a single 50 % chance to fire: values 0 to 49 fire.
                tank.lastFireTime = Time.time;
                if (Random.Range(0, 100) < 50) {
                    tank.Fire();
                } 
            }
        } else { // 没有目标，炮塔朝向前方
            // check turret direction: > forward or <
            Vector3 localTargetPos = transform.position + transform.forward * 50;
            Vector3 toPos = tank.turret.InverseTransformPoint(localTargetPos);
            // The sign of the local x of a point 50 units ahead gives the turn direction.
            // Mathf.Sign returns 1 for zero, so a turret already facing forward still turns one
            // way each frame.
            float dir = Mathf.Sign(toPos.x); 

            // steer
            tank.TurretSteer(dir, Time.deltaTime);

            // gun steer to zero
            // Folded to -180..180, so an elevated gun gives a negative angle.
            float gunX = Mathf.DeltaAngle(0, tank.gun.localEulerAngles.x);
            float sign = Mathf.Sign(gunX);
            tank.GunSteer(sign, Time.deltaTime);
        }
    }
}
