/*
 * A projectile that flies straight along its forward direction. It is destroyed on its first
 * collision with anything other than its own tank, or after 10 s. A hit on a tank sends a MsgHit
 * with the impact point and firePos, but only when the firing tank is hosted on this client.
 */
using UnityEngine;

public class Bullet : MonoBehaviour {
    public BaseTank tank;
    public float speed = 300;
    private GameObject skin;
    private Rigidbody rigidBody;
    /// <summary>
    /// Stays -1 until Init; the 10 s limit checks startTime &gt; 0, so a bullet that was never
    /// initialised is never timed out.
    /// </summary>
    public float startTime = -1;
    public Vector3 firePos;

    // Use this for initialization
    public void Init() {
        GameObject prefab = ResManager.GetLoadedPrefab(Global.bulletPrefab);
        skin = Instantiate(prefab);
        skin.transform.parent = this.transform;
        skin.transform.localPosition = Vector3.zero;
        skin.transform.localEulerAngles = Vector3.zero;
        rigidBody = this.gameObject.AddComponent<Rigidbody>();
        rigidBody.useGravity = false;
        startTime = Time.time;
    }

    private void FixedUpdate() {
        Vector3 currPos = this.transform.position;
        // Each physics step moves the bullet speed * fixedDeltaTime; with 300 and a 0.02 s step,
        // that is 6 units.
        rigidBody.MovePosition(currPos + transform.forward*speed*Time.fixedDeltaTime);
        // self destory
        if (this.startTime > 0 && Time.time - startTime > 10) {
            Destroy(this.gameObject);
        }
    }

    void OnCollisionEnter(Collision collisionInfo) {
        GameObject go = collisionInfo.gameObject;
        // If attackedTank is the bullet's own tank, the method returns before Destroy, so the
        // bullet keeps flying.
        BaseTank attackedTank = go.GetComponent<BaseTank>();
        // 自己不碰撞自己
        if (attackedTank == this.tank) { return; }
        // send hit
        if (attackedTank != null && this.tank.isHost) {
            this.SendMsgHit(this.tank, attackedTank);
        }
        // instantiate fire
        EffectManager.InstantiateFire(this);
        // self destory
        Destroy(this.gameObject);
    }

    void SendMsgHit(BaseTank tank, BaseTank attackedTank) {
        sync.MsgHit msgHit = new sync.MsgHit();
        msgHit.playerID = tank.playerID;
        msgHit.targetID = attackedTank.playerID;
        msgHit.x = this.transform.position.x;
        msgHit.y = this.transform.position.y;
        msgHit.z = this.transform.position.z;
        msgHit.sx = firePos.x;
        msgHit.sy = firePos.y;
        msgHit.sz = firePos.z;
        NetManager.Send(msgHit);
    }
}
