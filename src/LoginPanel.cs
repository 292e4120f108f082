/*
 * Login screen: OnShow finds the inputs and buttons and closes the scene mask, and Update pulses
 * the background and spins the waiting circle. Each button acts at once when connected; otherwise
 * it shows the waiting state, connects through LoginManager and acts in the connect callback.
 */
using UnityEngine;
using UnityEngine.UI;
public class LoginPanel:BasePanel
{
    InputField idInput;
    InputField pwInput;
    Button loginBtn;
    Button regBtn;
    Image bgImage;

    GameObject waitingBox;
    GameObject circleImage;

    public LoginPanel()
    {
    }
    public override void OnInit(params object[] args)
    {
        Debug.Log("LoginPanel OnInit");
        skinPath = "UIPrefab/Login/LoginPanel";
        layer = PanelManager.Layer.Panel;
        unloadPrefab = false; 
    }

    /// <summary>
    /// The waiting box and the form are shown exclusively: turning the spinner on hides both
    /// buttons and both inputs.
    /// </summary>
    void ShowWaiting(bool isShow=true)
    {
        waitingBox.SetActive(isShow);
        loginBtn.gameObject.SetActive(!isShow);
        regBtn.gameObject.SetActive(!isShow);
        idInput.gameObject.SetActive(!isShow);
        pwInput.gameObject.SetActive(!isShow);
    }

    public override void OnShow(params object[] args)
    {
        idInput = skin.transform.Find("LoginBox/IdInput").GetComponent<InputField>();
        pwInput = skin.transform.Find("LoginBox/PwInput").GetComponent<InputField>();
        loginBtn = skin.transform.Find("LoginBox/LoginBtn").GetComponent<Button>();
        regBtn = skin.transform.Find("LoginBox/RegisterBtn").GetComponent<Button>();

        bgImage = skin.transform.Find("BgImage").GetComponent<Image>();
        waitingBox = skin.transform.Find("WaitingBox").gameObject;
        circleImage = skin.transform.Find("WaitingBox/CircleImage").gameObject;

        loginBtn.onClick.AddListener(OnLoginClick);
        regBtn.onClick.AddListener(OnRegClick);
        ShowWaiting(false);
        PanelManager.closeSceneMask();
    }
    public void Update()
    {
        // The skin loads a frame or more after the panel is added.
        if (skin == null) return;
        // Background scale swings between 1.0 and 1.2. rate jumps to 500 while ceil(2t) is a
        // multiple of 10, i.e. for t in (4.5, 5], (9.5, 10] and so on. That gives a fast shake for
        // half a second every five seconds; for example, t = 4.7 gives ceil(9.4) = 10.
        float rate = Mathf.Ceil(Time.time*2) % 10==0? 500f:0.1f;
		float scale = 1.1f- 0.1f*Mathf.Sin(rate*Time.time);
        bgImage.transform.localScale = new Vector3(scale,scale,1);

        if (waitingBox && circleImage)
        {
            circleImage.transform.Rotate(0, 0, 360 * Time.deltaTime);
        }
    }
    public void OnLoginClick()
    {
        if (NetManager.GetStatus()==NetManager.STATUS_CONNECTED)
        {
            LoginManager.Login(idInput.text, pwInput.text);
        }
        else
        {

            ShowWaiting();
            // Credentials are read from the fields when the connect callback runs, not when the
            // button is clicked.
            LoginManager.Connect(this, (para) =>
            {
                ShowWaiting(false);
                LoginManager.Login(idInput.text, pwInput.text);
            });

        }
    }
    public void OnRegClick()
    {
        if (NetManager.GetStatus()==NetManager.STATUS_CONNECTED)
        {
            LoginManager.OpenReg();
        }else{
            ShowWaiting();
            LoginManager.Connect(this, (para) =>
            {
                ShowWaiting(false);
                LoginManager.OpenReg();
            });
        }
    }
    public void SetAccount(string account)
    {
        if (skin==null)
        {
            return;
        }
        idInput.text = account;

    }
}
