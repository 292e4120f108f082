/*
 * Loads assets from Resources asynchronously and counts them per path in reslist, so each load is
 * meant to be paired with one Unload. Loads run as coroutines on Main.inst. loadinglist counts
 * loads still in progress, and cancellist counts Unload calls made while a load was pending. When
 * a load finishes, pending cancels are set against pending loads to decide whether the asset is
 * kept, counted or unloaded straight away. All dictionaries are static and accessed without locks.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// A loaded asset and the number of loads that still hold it.
/// </summary>
public class Res
{
    public UnityEngine.Object res;
    public int count;
}
public class ResManager
{
    public static Dictionary<string, Res> reslist = new Dictionary<string, Res>();
    // 记录每个这个资源每个path的加载请求数
    public static Dictionary<string, int> loadinglist = new Dictionary<string, int>();
    // 记录每个这个资源每个path的卸载请求数
    public static Dictionary<string, int> cancellist = new Dictionary<string, int>();
    public ResManager()
    {
    }
    /// <summary>
    /// The callback is invoked only when both obj and finish are given, and it receives null on
    /// failure or cancel.
    /// </summary>
    static IEnumerator LoadAsync<T>(string path, object obj = null, Action<T, string> finish = null)
        where T : UnityEngine.Object
    {
        if (loadinglist.ContainsKey(path))
        {
            loadinglist[path]++;
        }
        else
        {
            loadinglist.Add(path, 1);
        }
        ResourceRequest r = UnityEngine.Resources.LoadAsync<T>(path);
        // Suspends until Unity finishes the request; the counts below may have changed meanwhile
        // through other loads and Unload calls.
        yield return r;

        if (r == null)
        {
            Debug.LogError(string.Format("Load Res Fail, because r == null. path={0} ", path));
            if (obj != null && finish != null)
                finish(null, path);
            yield break;
        }
        if (r.isDone == false)
        {
            Debug.LogError(string.Format("Load Res Fail, because !r.isDone. path={0} ", path));
            if (obj != null && finish != null)
                finish(null, path);
            yield break;
        }
        if (reslist.ContainsKey(path) == false)
        {
            Debug.Log("ResManager 加载资源 " + path);
        }

        // A UnityEngine.Object converts to false when it is null, which is the case when nothing
        // was loaded from path.
        if (r.asset == false)
        {
            Debug.LogError(string.Format("Load Res Fail, because !r.asset. path={0} ", path));
            // A failed load still gives back its loadinglist entry.
            loadinglist[path]--;
            if (loadinglist[path] <= 0)
            {
                loadinglist.Remove(path);
            }
            if (obj != null && finish != null)
                finish(null, path);
            yield break;
        }

        if (loadinglist.ContainsKey(path) == false)
        {
            Debug.LogError("ResManager 加载出错, loadinglist不包含key " + path);
        }
        int loadingCount = loadinglist[path];
        int cancelCount = 0;
        if (cancellist.ContainsKey(path))
        {
            cancelCount = cancellist[path];
        }
        // Cancels are matched against loads. With two loads and one cancel, the first to finish is
        // kept but its count is taken back and the second adds one, leaving a count of 1. With one
        // load and one cancel, the asset is unloaded at once, unless an earlier load still holds it.
        bool needUnload = (loadingCount <= cancelCount);
        loadinglist[path]--;
        if (loadinglist[path] <= 0)
        {
            loadinglist.Remove(path);
        }
        if (cancellist.ContainsKey(path))
        {
            cancellist[path]--;
            if (cancellist[path] <= 0)
            {
                cancellist.Remove(path);
            }
        }

        if (needUnload == true)
        {
            if (reslist.ContainsKey(path) == false)
                DoUnload(r.asset);
            Debug.Log("ResManager 卸载资源(加载被打断) " + path);
            if (obj != null && finish != null)
                finish(null, path);
            yield break;
        }

        Res res;
        if (reslist.ContainsKey(path) == true)
        {
            res = reslist[path];
            res.count++;
        }
        else
        {
            res = new Res();
            res.res = r.asset;
            res.count = 1;
            reslist.Add(path, res);
        }

        if (cancelCount > 0)
        {
            res.count--;
        }
        if (obj != null && finish != null)
            finish((T)r.asset, path);
    }
    /// <summary>
    /// Each loader starts LoadAsync as a coroutine on Main.inst, so finish runs on a later frame
    /// while that component stays active.
    /// </summary>
    public static void LoadPrefab(string path, object obj = null, Action<GameObject, string> finish = null)
    {
        Main.inst.StartCoroutine(LoadAsync(path, obj, finish));
    }

    public static void LoadTextAsset(string path, object obj = null, Action<TextAsset, string> finish = null)
    {
        Main.inst.StartCoroutine(LoadAsync(path, obj, finish));
    }

    public static void LoadRuntimeAnimatorController(string path, object obj = null, Action<RuntimeAnimatorController, string> finish = null)
    {
        Main.inst.StartCoroutine(LoadAsync(path, obj, finish));
    }

    public static void LoadSprite(string path, object obj = null, Action<Sprite, string> finish = null)
    {
        Main.inst.StartCoroutine(LoadAsync(path, obj, finish));
    }

    public static void LoadAudioClip(string path, object obj = null, Action<AudioClip, string> finish = null)
    {
        Main.inst.StartCoroutine(LoadAsync(path, obj, finish));
    }

    /// <summary>
    /// Returns true only when the last holder has released the asset. While a load of the path is
    /// pending, the request is recorded in cancellist for LoadAsync to settle, and nothing is
    /// unloaded now. A path that is neither loading nor loaded is ignored.
    /// </summary>
    static bool CheckUnload(string path)
    {
        if (loadinglist.ContainsKey(path))
        {
            // 有异步请求
            if (cancellist.ContainsKey(path))
            {
                cancellist[path]++;
            }
            else
            {
                cancellist.Add(path, 1);
            }
            return false;
        }
        if (reslist.ContainsKey(path))
        {
            Res res = reslist[path];

            res.count--;
            // A count at or below zero means no holder is left; Unload then removes the entry.
            if (res.count <= 0)
            {
                return true;
            }
        }
        return false;
    }
    public static void DoUnload(UnityEngine.Object res)
    {
        // Resources.UnloadAsset does not accept GameObjects, and destroying a prefab asset is refused,
        // so unused assets are unloaded instead, which frees the prefab once nothing holds it.
        if (res.GetType() == typeof(GameObject))
        {
            Resources.UnloadUnusedAssets();
        }
        else
        {
            Resources.UnloadAsset(res);
        }
    }
    public static void Unload(string path)
    {
        if (CheckUnload(path) == false)
        {
            return;
        }
        DoUnload(reslist[path].res);
        reslist.Remove(path);
        Debug.Log("ResManager 卸载资源 " + path);
    }
    /// <summary>
    /// Returns the asset only if it is already loaded and is a GameObject; otherwise it returns
    /// null, logging an error when the path is not loaded.
    /// </summary>
    public static GameObject GetLoadedPrefab(string path)
    {
        Res res;
        if (reslist.TryGetValue(path, out res) == false)
        {
            Debug.LogError("ResManager 试图获取未加载的资源 " + path);
            return null;
        }
        return res.res as GameObject;
    }
}
