/*
 * Opens, tracks and closes UI panels keyed by type name, each parented under the Panel, Tip or
 * Mask layer of Root/Canvas. Init finds those layers and starts four asynchronous loads: the two
 * mask prefabs and two animator controllers. Once all four have arrived, it calls the finish
 * callback with 0. Open adds the panel component to Root and runs OnInit so the panel sets its
 * skin path and layer. It then loads the skin with the loading mask shown; the callback
 * instantiates, animates, shows and parents the skin. Two counters let overlapping loads and scene
 * transitions share one mask each.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PanelManager
{
    public enum Layer
    {
        Panel = 0,
        Tip = 1,
        Mask = 2,
    }

    public enum AniStyle
    {
        None = 0,
        Scale = 1,
        Right = 2,
    }

    static Dictionary<Layer, Transform> layers;
    public static Dictionary<string, BasePanel> panels;
    public static Transform root;
    public static Transform canvas;
    public static GameObject loadingMask;
    public static int maskCount;
    public static GameObject sceneMask;
    public static int sceneMaskCount;

    static Action<int> initFinish;
    public static int initLoadCount = 0;
    /// <summary>
    /// Must equal the number of loads Init starts, since each load callback counts one.
    /// </summary>
    public static int INIT_LOAD_COUNT = 4;

    public static RuntimeAnimatorController scaleAniCtrl;
    public static RuntimeAnimatorController rightAniCtrl;
    

    public static void Init(Action<int> finish)
    {
        layers = new Dictionary<Layer, Transform>();
        panels = new Dictionary<string, BasePanel>();

        // Needs Root with a Canvas child holding Panel, Tip and Mask; without Root, reading
        // transform throws.
        root = GameObject.Find("Root").transform;
        canvas = root.Find("Canvas");
        Transform panel = canvas.Find("Panel");
        Transform tip = canvas.Find("Tip");
        Transform mask = canvas.Find("Mask");
        
        layers.Add(Layer.Panel, panel);
        layers.Add(Layer.Tip, tip);
        layers.Add(Layer.Mask, mask);

        initFinish = finish;

        ResManager.LoadPrefab(Global.panelLoading, Main.inst, onMaskLoaded);
        ResManager.LoadPrefab(Global.sceneLoading, Main.inst, onSceneMaskLoaded);
        ResManager.LoadRuntimeAnimatorController(Global.panelScaleAni, Main.inst, onAniCtrlLoaded);
        // Shares the callback, which tells the two controllers apart by path.
        ResManager.LoadRuntimeAnimatorController(Global.panelRightAni, Main.inst, onAniCtrlLoaded);
    }

    static void onSceneMaskLoaded(GameObject skin, string path)
    {
        sceneMask = GameObject.Instantiate(skin);

        Transform layer = layers[Layer.Mask];
        sceneMask.transform.SetParent(layer, false);
        sceneMask.SetActive(false);

        onLoaded();
    }

    static void onMaskLoaded(GameObject skin, string path)
    {
        loadingMask = GameObject.Instantiate(skin);

        Transform layer = layers[Layer.Mask];
        loadingMask.transform.SetParent(layer, false);
        loadingMask.AddComponent<LoadingMask>();
        loadingMask.SetActive(false);

        onLoaded();
    }

    static void onAniCtrlLoaded(RuntimeAnimatorController controller, string path)
    {
        if (path == Global.panelScaleAni) scaleAniCtrl = controller;
        if (path == Global.panelRightAni) rightAniCtrl = controller;
        onLoaded();
    }

    static void onLoaded()
    {
        //预制体加载未完成，等待
        initLoadCount++;
        // Example: after the third callback the count is 3 and the method returns early; the
        // fourth reaches 4 and fires finish.
        if (initLoadCount < INIT_LOAD_COUNT) return;

        //完成
        if (initFinish != null)
        {
            initFinish(0);
        }
    }

    static void openMask()
    {
        // Reference count: each openMask needs one closeMask, and the mask hides only when the
        // count returns to zero.
        maskCount++;
        loadingMask.SetActive(true);
    }

    static void closeMask()
    {
        maskCount--;
        if (maskCount < 0)
        {
            Debug.LogError("PanelManager err, maskCount < 0");
        }

        if (maskCount == 0) loadingMask.SetActive(false);
    }

    public static void openSceneMask()
    {
        // Same counting as the loading mask; HomeManager releases one count when no story opens.
        sceneMaskCount++;
        sceneMask.SetActive(true);
    }

    public static void closeSceneMask()
    {
        sceneMaskCount--;
        if (sceneMaskCount < 0)
        {
            Debug.LogError("PanelManager err, sceneMaskCount < 0");
        }

        if (sceneMaskCount == 0) sceneMask.SetActive(false);
    }

    //打开界面
    public static T Open<T>(params object[] para) where T : BasePanel
    {
        string name = typeof(T).ToString();
        // Only one panel per type: reopening returns the existing instance without calling OnInit
        // or OnShow again, even while its skin is still loading.
        if (panels.ContainsKey(name)) return panels[name] as T;

        BasePanel panel = root.gameObject.AddComponent<T>();
        panels.Add(name, panel);

        // OnInit must set skinPath, because the load right after reads it.
        panel.OnInit(para);
        openMask();

        ResManager.LoadPrefab(panel.skinPath, Main.inst, (skinPrefab, path) =>
        {
            // The panel was closed before its skin arrived; drop the load and its mask.
            if (!panels.ContainsKey(name))
            {
                closeMask();
                if (panel.unloadPrefab) ResManager.Unload(panel.skinPath);
                return;
            }

            // Balances the openMask above; the early-return branch does the same.
            closeMask();

            GameObject skin = GameObject.Instantiate(skinPrefab);
            panel.skin = skin;

            // The Animator is added before OnShow and before the skin is parented under its layer.
            PlayOpenAni(panel);
            panel.OnShow(para);

            Transform layer = layers[panel.layer];
            skin.transform.SetParent(layer, false);
        });

        return panel as T;
    }

    public static void PlayOpenAni(BasePanel panel)
    {
        // Relies on the controllers loaded by Init, so panels should be opened after Init's finish
        // callback.
        if (panel.aniStyle == AniStyle.None) return;

        Animator ani = panel.skin.gameObject.AddComponent<Animator>();
        if (panel.aniStyle == AniStyle.Scale) ani.runtimeAnimatorController = scaleAniCtrl; //创建Animation脚本
        else if (panel.aniStyle == AniStyle.Right) ani.runtimeAnimatorController = rightAniCtrl; //创建Animation脚本

    }

    //获取界面
    public static T GetPanel<T>() where T : BasePanel
    {
        string name = typeof(T).ToString();
        if (panels.ContainsKey(name)) return panels[name] as T;

        return null;
    }

    //关闭界面
    public static void Close<T>() where T : BasePanel
    {
        string name = typeof(T).ToString();
        Close(name);
    }

    public static void Close(string name)
    {
        if (!panels.ContainsKey(name)) return;

        BasePanel panel = panels[name];
        // OnClose runs while the panel is still registered. Removing the key afterwards also tells
        // a pending skin load to discard itself.
        panel.OnClose();
        panels.Remove(name);

        string path = panel.skinPath;
        bool unload = panel.unloadPrefab;
        GameObject.Destroy(panel.skin);
        GameObject.Destroy(panel);

        if (panel.skin && unload) ResManager.Unload(path);
    }

    public static void CloseAll()
    {
        if (panels == null) return;

        // Panels are copied first because Close removes entries from the dictionary being
        // iterated.
        List<BasePanel> list = new List<BasePanel>();
        foreach (BasePanel panel in panels.Values)
        {
            list.Add(panel);
        }

        for (int i = list.Count - 1; i >= 0; i--)
        {
            BasePanel panel = list[i];
            panel.Close();
        }
    }
}
