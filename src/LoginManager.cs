/*
 * Runs the login flow through static state. Init hooks the connection events and the login,
 * register and kick messages. Open resets to the main scene with a fresh login panel, while
 * Connect, Login and Register send requests whose replies land in the OnMsg handlers. A successful
 * login opens home and closes both login panels; a failed connection or a kick shows an alert
 * whose callback calls Open again. Open closes the network with ACTIVE_CLOSE_STRING so that OnFail
 * stays silent.
 */
using System;
using login;
using UnityEngine;

public class LoginManager {
    /// <summary>
    /// Set from a successful login reply; -1 until then.
    /// </summary>
    public static int playerID = -1;
    static LoginPanel loginPanel;
    static RegisterPanel registerPanel;
    /// <summary>
    /// Reason passed to NetManager.Close in Open and compared in OnFail to skip the failure alert.
    /// </summary>
    static string ACTIVE_CLOSE_STRING = "主动关闭";
    public static void Init()
    {
        EventManager.AddListener(NetManager.EVENT_CONNECT_SUCC, Main.inst, OnSucc);
        EventManager.AddListener(NetManager.EVENT_CONNECT_FAIL, Main.inst, OnFail);
        EventManager.AddListener(NetManager.EVENT_CONNECT_CLOSE, Main.inst, OnFail);
        NetManager.AddMsgListener<login.MsgKick>(Main.inst, OnMsgKick);
        NetManager.AddMsgListener<login.MsgLogin>(Main.inst, OnMsgLogin);
        NetManager.AddMsgListener<login.MsgRegister>(Main.inst, OnMsgRegister);

    }
    public static void Open()
    {
        PanelManager.openSceneMask();
        SceneManager.LoadScene("main");
        PanelManager.CloseAll();
        // This reason makes OnFail return early instead of opening an alert that would call Open
        // again.
        NetManager.Close(ACTIVE_CLOSE_STRING);
        loginPanel = PanelManager.Open<LoginPanel>();

        EventManager.RemoveAll(NetManager.EVENT_CONNECT_SUCC);
    }


    public static void Close()
    {
        if (loginPanel!=null)
        {
            PanelManager.Close<LoginPanel>();
        }
        if (registerPanel!=null)
        {
            PanelManager.Close<RegisterPanel>();
        }
        
    }
    public static void OpenReg()
    {
        registerPanel = PanelManager.Open<RegisterPanel>();
    }

    /// <summary>
    /// Status is read once. A connected socket is closed and then reconnected; a connect or close
    /// already in progress makes the call return without connecting or registering cb.
    /// </summary>
    public static void Connect(object obj=null,EventListener cb=null)
    {
        int status = NetManager.GetStatus();
        if (status == NetManager.STATUS_CONNECTED)
        {
            NetManager.Close();
        }
        if (status == NetManager.STATUS_CONNECING || status == NetManager.STATUS_CLOSING)
        {
            return;
        }

        // serverUrl must be host:port; a value ending in :8080 gives port 8080, and one without a
        // colon makes cs[1] throw.
        string[] cs = Global.serverUrl.Split(':');
        string host = cs[0];
        int port = int.Parse(cs[1]);

        NetManager.Connect(host, port);
        if (cb!=null)
        {
            EventManager.AddListener(NetManager.EVENT_CONNECT_SUCC, obj, cb, true);
        }
    }

    public static void Login(string account,string pw)
    {
        var msg = new login.MsgLogin();
        msg.account = account;
        msg.pw = pw;

        NetManager.Send(msg);

    }
    public static void Register(string account,string pw,string reppw)
    {
        var msg = new login.MsgRegister();
        msg.account = account;
        msg.pw = pw;
        msg.reppw = reppw;

        NetManager.Send(msg);

    }

    /// <summary>
    /// result 0 means success; any other value shows the server's err text.
    /// </summary>
    public static void OnMsgLogin(params object[] para)
    {
        var msg = (login.MsgLogin)para[0];
        if (msg.result == 0)
        {
            PanelManager.openSceneMask();

            HomeManager.Open();
            playerID = msg.playerID;
            Close();
        }
        else
        {
            AlertManager.Open(msg.err);
        }
    }
    /// <summary>
    /// On success the register panel closes and the new account is copied into the login field;
    /// failures show err.
    /// </summary>
    public static void OnMsgRegister(params object[] para)
    {
        var msg = (login.MsgRegister)para[0];
        if (msg.result == 0)
        {
            AlertManager.Open("注册成功，请记住用户名 "+msg.account);
            if (registerPanel!=null)
            {
                registerPanel.Close();
            }
            if (loginPanel!=null)
            {
                loginPanel.SetAccount(msg.account);
            }
            
        }
        else
        {
            AlertManager.Open(msg.err);
        }
    }
    public static void OnMsgKick(params object[] para)
    {
        AlertManager.Open("被踢下线了", Main.inst, () =>
        {
            LoginManager.Open();
        });
    }
    public static void OnSucc(params object[] para)
    {
        Debug.Log("LoginManager收到连接成功事件");
    }
    /// <summary>
    /// Serves both the fail and the close events. When the first argument is the quiet close reason
    /// nothing happens; otherwise an alert opens whose callback calls Open.
    /// </summary>
    public static void OnFail(params object[] para)
    {
        if (para.Length>=1 && para[0]!=null)
        {
            string reason = (string)para[0];
            if (reason==ACTIVE_CLOSE_STRING)
            {
                return;
            }
        }
        Debug.Log("LoginManager收到链失败事件");
        AlertManager.Open("连接失败或断开了",Main.inst,()=>{
           LoginManager.Open();
        });

    }
}
