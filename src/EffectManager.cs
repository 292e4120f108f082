/*
 * Spawns preloaded effect prefabs at an object's pose. The explosion is parented to its tank so it
 * moves with it, while the fire effect stays unparented at the bullet's position.
 */
using UnityEngine;

public class EffectManager {
	
	//爆炸效果
	public static void InstantiateExplosion(BaseTank tank) {
		Vector3 pos = tank.transform.position;
		Quaternion rote = tank.transform.rotation;

		GameObject prefab = ResManager.GetLoadedPrefab(Global.ExplosionEffectPrefab);
		GameObject obj = GameObject.Instantiate(prefab, pos, rote);
		obj.transform.SetParent(tank.transform);

	}

	//开火效果
	public static void InstantiateFire(Bullet bullet) {
		Vector3 pos = bullet.transform.position;
		Quaternion rote = bullet.transform.rotation;

		GameObject prefab = ResManager.GetLoadedPrefab(Global.FireEffectPrefab);
		GameObject.Instantiate(prefab, pos, rote);
	}

	void Update () {

	}
}
