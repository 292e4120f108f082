/*
 * Keeps a single persistent Main that sets the shared inst and mainThread, opens the loading
 * screen, and ticks the event, network, input and battle managers every frame.
 */
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Main : MonoBehaviour
{
    static bool hasInit = false;
    public static Main inst;
    public Thread mainThread;

    void Awake()
    {
        // Any later Main destroys itself, so only the first one runs; DontDestroyOnLoad keeps that
        // one across scene loads.
        if (hasInit)
        {
            Destroy(gameObject);
            return;
        }

        hasInit = true;

        //首先调用，其他模块可能需要mainThread，inst
        inst = this;
        mainThread = Thread.CurrentThread;

        //常驻
        DontDestroyOnLoad(this.gameObject);

        //读表后，启动loading界面
        LoadingManager.Open();
    }

    //update 驱动处理
    void Update()
    {
        EventManager.Update();
        NetManager.Update();
        InputManager.Update();

        BattleManager.Update();
    }
}
