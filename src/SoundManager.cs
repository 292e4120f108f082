/*
 * Plays one looping background track on the AudioSource of the GameObject named Root, which Init
 * must find first. Switching tracks unloads the previous path from ResManager and loads the new
 * one. If another track was requested before the load finishes, the loaded clip is unloaded
 * instead of played.
 */
using UnityEngine;

public class SoundManager
{
    static string playingBgMusicPath = string.Empty;
    static AudioSource bgMusicSource;
    public SoundManager()
    {
    }
    public static void Init()
    {
        GameObject objRoot = GameObject.Find("Root");
        bgMusicSource = objRoot.GetComponent<AudioSource>();
        bgMusicSource.loop = true;
    }
    public static void PlayBgMusic(object[] args)
    {
        // Expects a string path followed by a float volume; other types make these casts throw.
        string musicPath = (string)args[0];
        float volume = (float)args[1];
        bgMusicSource.volume = volume;
        PlayBgMusic(musicPath);
    }
    public static void PlayBgMusic(string path)
    {
        if (playingBgMusicPath == path)
        {
            return;
        }
        ResManager.Unload(playingBgMusicPath);
        playingBgMusicPath = path;
        ResManager.LoadAudioClip(path, Main.inst, (AudioClip audioClip, string p) =>
        {
            if (playingBgMusicPath != p)
            {
                ResManager.Unload(path);
                return;
            }
            Debug.Log("播放背景音乐 " + path);
            bgMusicSource.clip = audioClip;
            bgMusicSource.Play();
        });
    }
}
