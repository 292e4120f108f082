/*
 * Name dialog: OnShow shows the name cached in HomeManager.msgCache, the change button sends an
 * empty MsgGenName request, and OK closes the panel. nameText changes only through the public
 * Reflash.
 */
using UnityEngine;
using UnityEngine.UI;
using config;
using UnityEngine.EventSystems;
public class SetNamePanel:BasePanel
{
    Text nameText;
    Button changeBtn;
    Button okBtn;

    public SetNamePanel()
    {
    }
    public override void OnInit(params object[] args)
    {
        skinPath = "UIPrefab/Home/SetNamePanel";
        layer = PanelManager.Layer.Panel;
        unloadPrefab = true;
        aniStyle = PanelManager.AniStyle.Scale;
    }
    public override void OnShow(params object[] args)
    {
        nameText = skin.transform.Find("NameText").GetComponent<Text>();
        changeBtn = skin.transform.Find("ChangeBtn").GetComponent<Button>();
        okBtn = skin.transform.Find("OkBtn").GetComponent<Button>();

        changeBtn.onClick.AddListener(OnChangeClick);
        okBtn.onClick.AddListener(OnOkClick);

        Reflash(HomeManager.msgCache.name);

    }
    public void OnChangeClick()
    {
        home.MsgGenName msg = new home.MsgGenName();
        // The request has no fields set, and this panel does not read the reply.
        NetManager.Send(msg);
    }
    public void OnOkClick()
    {
        Close();
    }
    /// <summary>
    /// There is no skin check here, so this must be called after OnShow has found nameText.
    /// </summary>
    public void Reflash(string name)
    {
        nameText.text = name;

    }

}
