/*
 * Shows load progress on a slider; SetProgress keeps the value so that a call made before the skin
 * loads is applied in OnShow.
 */
using UnityEngine;
using UnityEngine.UI;
public class LoadingPanel:BasePanel
{
    Slider bar;
    float progress = 0;
    public LoadingPanel()
    {

    }
    public override void OnInit(params object[] args)
    {
        skinPath = "UIPrefab/Loading/LoadingPanel";
        layer = PanelManager.Layer.Panel;
        unloadPrefab = true; 
    }
    public override void OnShow(params object[] args)
    {
        bar = skin.transform.Find("Bar").GetComponent<Slider>();
        SetProgress(progress);
    }
    public void SetProgress(float progress)
    {
        this.progress = progress;
        // Unity's object bool check, false while the skin is not yet loaded.
        if (skin)
        {
            bar.value = progress;
        }
    }
}
