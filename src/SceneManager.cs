/*
 * Wraps Unity's scene loading and allows one asynchronous load at a time, tracked by status.
 * LoadSceneAsync starts a coroutine on Main.inst that loads the scene and fires EVENT_LOADED with
 * the scene name. It then sets status back to None so another load can start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SceneManager
{
    public enum Status
    {
        None,
        Loading,
        Loaded,
    }
    static string loadingSceneName = string.Empty;
    public static string EVENT_LOADED = "scene_manager_event_loaded";
    public static Status status;
    static AsyncOperation async;
    public SceneManager()
    {
    }
    public static void LoadScene(string sceneName)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
    }

    public static float GetProgress()
    {
        if (async == null)
        {
            return 0;
        }
        return async.progress;
    }

    public static bool LoadSceneAsync(string sceneName)
    {
        // A second request while one is loading returns false rather than being queued.
        if (status != Status.None)
        {
            return false;
        }
        async = null;
        loadingSceneName = sceneName;
        status = Status.Loading;
        Main.inst.StartCoroutine(DoLoadSceneAsync());
        return true;
    }
    static IEnumerator DoLoadSceneAsync()
    {
        async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(loadingSceneName);
        async.allowSceneActivation = true;
        // Resumes once the load operation completes; GetProgress reads the same operation in the
        // meantime.
        yield return async;
        status = Status.Loaded;
        EventManager.Fire(EVENT_LOADED, loadingSceneName);
        status = Status.None;
    }
}
