/*
 * Base for UI panels: PanelManager calls OnInit right after adding the component, OnShow once the
 * skin is instantiated, and OnClose before destroying it.
 */
using UnityEngine;

public class BasePanel : MonoBehaviour
{
    //UI皮肤
    public string skinPath;
    //UI物体
    public GameObject skin;

    public PanelManager.Layer layer = PanelManager.Layer.Panel;

    //panel返回时，是否删除panel的资源
    public bool unloadPrefab = false;

    public PanelManager.AniStyle aniStyle = PanelManager.AniStyle.None;

    //关闭界面
    public void Close()
    {
        // Matches the key PanelManager.Open stores, which is the runtime type name.
        string name = this.GetType().ToString();
        PanelManager.Close(name);
    }

    public virtual void OnInit(params object[] para)
    {
    }

    public virtual void OnShow(params object[] para)
    {
    }

    public virtual void OnClose()
    {
    }
}
