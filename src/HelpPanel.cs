/*
 * Shows the help panel from its prefab on the Panel layer with the scale animation, and closes it
 * when the OK button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class HelpPanel : BasePanel
{
    Button okBtn;


    //初始化数据
    public override void OnInit(params object[] args)
    {
        skinPath = "UIPrefab/Home/HelpPanel";
        layer = PanelManager.Layer.Panel;
        unloadPrefab = false;
        aniStyle = PanelManager.AniStyle.Scale;
    }

    //初始化界面
    public override void OnShow(params object[] args)
    {
        //查找子节点
        okBtn = skin.transform.Find("OkBtn").GetComponent<Button>();

        //添加监听事件
        okBtn.onClick.AddListener(OnOkClick);
    }

    /// <summary>
    /// Close removes the panel from PanelManager and destroys its skin.
    /// </summary>
    public void OnOkClick()
    {
        Close();
    }
}
