/*
 * Shows one queued tip in the Tip layer, closes it after SHOW_TIME seconds, then asks AlertManager
 * for the next tip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TipPanel : BasePanel
{
    Text text;

    public float SHOW_TIME = 1.5f;
    AlertMsg alertMsg;

    float startTime;

    //初始化数据
    public override void OnInit(params object[] args)
    {
        skinPath = "UIPrefab/Alert/TipPanel";
        layer = PanelManager.Layer.Tip;
        unloadPrefab = false;
        aniStyle = PanelManager.AniStyle.Scale;
        alertMsg = (AlertMsg)args[0];

    }

    //初始化界面
    public override void OnShow(params object[] args)
    {
        if (alertMsg == null)
        {
            Debug.LogError("AlertPanel.OnSHow fail, alertMsg == null");
        }

        //查找子节点
        text = skin.transform.Find("Box/Text").GetComponent<Text>();
        text.text = alertMsg.text;

        startTime = Time.time;
    }

    public void Update()
    {
        // The skin stays null until its load finishes, so the timer, which starts in OnShow, only
        // runs once the tip is visible.
        if (skin != null)
        {
            if (Time.time - startTime > SHOW_TIME)
            {
                // Closing first unregisters the panel, so tipNext can open the following tip.
                Close();
                AlertManager.tipNext();
            }
        }
    }
}
