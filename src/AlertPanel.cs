/*
 * Queues alert and tip messages and shows each in its own panel, one at a time per kind. Open and
 * Tip wrap the text in an AlertMsg, enqueue it and call next or tipNext. Those methods dequeue
 * only when no panel of that type is registered in PanelManager. Each panel closes itself, alerts
 * on the OK button and tips on a timer, and then calls back to show the next queued message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AlertManager
{
    static AlertPanel alertPanel;
    static Queue<AlertMsg> queue = new Queue<AlertMsg>();

    static TipPanel tipPanel;
    static Queue<AlertMsg> tipQueue = new Queue<AlertMsg>();

    public static void Open(string text, object obj=null, Action complete=null)
    {
        AlertMsg msg = new AlertMsg();
        msg.text = text;
        msg.obj = obj;
        msg.action = complete;

        queue.Enqueue(msg);

        next();
    }

    public static void next()
    {
        alertPanel = PanelManager.GetPanel<AlertPanel>();
        if (alertPanel == null)
        {
            if (queue.Count > 0)
            {
                AlertMsg msg = queue.Dequeue();
                PanelManager.Open<AlertPanel>(msg);
            }
        }
    }

    public static void Tip(string text)
    {
        AlertMsg msg = new AlertMsg();
        msg.text = text;
        tipQueue.Enqueue(msg);

        tipNext();
    }

    public static void tipNext()
    {
        tipPanel = PanelManager.GetPanel<TipPanel>();
        if (tipPanel == null)
        {
            if (tipQueue.Count > 0)
            {
                AlertMsg msg = tipQueue.Dequeue();
                PanelManager.Open<TipPanel>(msg);
            }
        }
    }
}

public class AlertMsg
{
    public string text;
    public Action action;
    public object obj;
}

public class AlertPanel : BasePanel
{
    Text text;
    Button okBtn;

    AlertMsg alertMsg;

    //初始化数据
    public override void OnInit(params object[] args)
    {
        skinPath = "UIPrefab/Alert/AlertPanel";
        layer = PanelManager.Layer.Tip;
        unloadPrefab = false;
        aniStyle = PanelManager.AniStyle.Scale;
        // Open must pass an AlertMsg as the first argument; opening this panel with no arguments
        // fails here.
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
        text = skin.transform.Find("Text").GetComponent<Text>();
        okBtn = skin.transform.Find("OkBtn").GetComponent<Button>();

        //添加监听事件
        okBtn.onClick.AddListener(OnOkClick);

        text.text = alertMsg.text;
    }

    public void OnOkClick()
    {
        // The callback runs only when both obj and action are set, so a message opened with a null
        // obj never runs it.
        if (alertMsg.obj != null && alertMsg.action != null)
        {
            alertMsg.action();
        }

        // Closing first unregisters the panel, so next sees no AlertPanel and can open the
        // following message.
        Close();
        AlertManager.next();
    }
}
