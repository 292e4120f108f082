/*
 * Registration dialog opened with a scale animation. The register button sends account, password
 * and repeated password through LoginManager.Register, and the close button closes the panel. No
 * fields are checked here; LoginManager.OnMsgRegister handles the result and closes this panel on
 * success.
 */
using UnityEngine;
using UnityEngine.UI;
public class RegisterPanel:BasePanel
{
    InputField idInput;
    InputField pwInput;
    InputField repInput;
    Button regBtn;
    Button closeBtn;
    
    public RegisterPanel()
    {
    }
    public override void OnInit(params object[] args)
    {
        skinPath = "UIPrefab/Login/RegisterPanel";
        layer = PanelManager.Layer.Panel;
        unloadPrefab = false;
        aniStyle = PanelManager.AniStyle.Scale;
    }
    public override void OnShow(params object[] args)
    {
        idInput = skin.transform.Find("IdInput").GetComponent<InputField>();
        pwInput = skin.transform.Find("PwInput").GetComponent<InputField>();
        repInput = skin.transform.Find("RepInput").GetComponent<InputField>();
        regBtn = skin.transform.Find("RegisterBtn").GetComponent<Button>();
        closeBtn = skin.transform.Find("CloseBtn").GetComponent<Button>();
        regBtn.onClick.AddListener(OnRegClick);
        closeBtn.onClick.AddListener(OnCloseClick);
    }
    /// <summary>
    /// Each click sends a new request, and the panel stays open until a success reply or the close
    /// button.
    /// </summary>
    public void OnRegClick()
    {
        LoginManager.Register(idInput.text,pwInput.text,repInput.text);
    }
    public void OnCloseClick()
    {
        Close();
    }
}
