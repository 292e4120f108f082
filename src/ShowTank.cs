/*
 * Loads the tank prefab for cfgID and parents an instance at zero local offset and rotation, so
 * the model takes the holder's pose.
 */
using UnityEngine;
using UnityEngine.UI;
using config;
using UnityEngine.EventSystems;
public class ShowTank:MonoBehaviour
{
    GameObject skin;
    public int cfgID = -1;
    void Start()
    {
        // cfgID is read in Start, so it can be set right after AddComponent; a value of 0 or less
        // loads nothing.
        if (cfgID<=0)
        {
            return;
        }
        ResManager.LoadPrefab(Global.tankPrefabPath+cfgID, gameObject, onLoaded);
    }
    void onLoaded(GameObject obj,string path)
    {
        if (obj!=null)
        {
            skin = GameObject.Instantiate(obj); 
            skin.transform.SetParent(transform);
            skin.transform.localPosition = Vector3.zero;
            skin.transform.localRotation = Quaternion.identity;
        }
    }

}
