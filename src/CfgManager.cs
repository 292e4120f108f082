/*
 * Loads every config JSON named in the config list file and deserializes each into the static
 * dicts field of its config class. Init loads the list, onListLoaded requests each listed file,
 * and onFileLoaded stores each text under its file name. When the count reaches the list length,
 * onFileLoaded calls Global.ReadCfg, reports 0 to the callback and drops the texts. Read and both
 * Get methods reach each class's dicts through reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Newtonsoft.Json;

public class CfgManager
{
    private static bool isInited = false;            //配置是否已经初始化了
    private static bool isIniting = false;
    private static int loadCount = 0;
    private static string[] files;
    private static Dictionary<string, string> jsonDict = new Dictionary<string, string>();
    private static System.Action<int> initFinish;
    //初始化
    public static void Init(System.Action<int> finish)
    {
        // A second Init, during or after loading, reports -1 at once and keeps the first callback.
        if(isInited || isIniting)
        {
            finish?.Invoke(-1);
            return;
        }
        isIniting = true;
        initFinish = finish;
        ResManager.LoadTextAsset(Global.cfgListFile, Main.inst, onListLoaded);
    }

    //cfg.list获取完成
    private static void onListLoaded(TextAsset textAsset, string path)
    {
        if(textAsset == null)
        {
            Debug.LogError("CfgManager init fail");
            return;
        }
        files = JsonConvert.DeserializeObject<string[]>(textAsset.text);
        for(int i=0; i<files.Length; ++i)
        {
            // Each list entry is reduced to its file name without extension and prefixed with the
            // JSON folder; the same string later comes back as the callback path.
            files[i] = Global.cfgJsonDir + Path.GetFileNameWithoutExtension(files[i]);
            Debug.Log("获取配置文件 " + files[i]);
            ResManager.LoadTextAsset(files[i], Main.inst, onFileLoaded);
        }
        ResManager.Unload(path);
    }

    //单个cfg类获取json
    private static void onFileLoaded(TextAsset textAsset, string path)
    {
        if (textAsset == null)
        {
            Debug.Log("加载配置文件失败 " + path);
            return;
        }
        // The key is the path minus the folder prefix, which is the bare file name that Read
        // matches against the class name.
        string fileName = path.Substring(Global.cfgJsonDir.Length);
        string fileJson = textAsset.text;
        jsonDict[fileName] = fileJson;

        ResManager.Unload(path);

        ++loadCount;
        if (loadCount < files.Length)
            return;

        
        Global.ReadCfg();

        if(initFinish != null)
            initFinish(0);

        // The texts are released after Global.ReadCfg, so Read can only succeed before this point.
        jsonDict = null;
        isIniting = false;
        isInited = true;
    }
     
    //泛型读取配置文件
    public static void Read<T>() where T : BaseCfg
    {
        // The key is the part after the first dot of the full type name: config.Tank gives Tank,
        // so a config class needs a one-level namespace and a JSON file of the same name.
        string key = typeof(T).ToString().Split('.')[1];
        string json = jsonDict[key];
        Dictionary<int, T> dict = JsonConvert.DeserializeObject<Dictionary<int, T>>(json);
        BindingFlags flag = BindingFlags.Static | BindingFlags.Public;
        FieldInfo field = typeof(T).GetField("dicts", flag);
        // For a static field the object argument is ignored, so this stores dict into T.dicts.
        field.SetValue(typeof(Dictionary<int, T>), dict);
        
    }

    //获取具体某个配置
    public static T Get<T>(int id) where T : BaseCfg
    {
        BindingFlags flag = BindingFlags.Static | BindingFlags.Public;
        FieldInfo field = typeof(T).GetField("dicts", flag);
        Dictionary<int, T> dict = (Dictionary<int, T>)field.GetValue(null);
        // Returns null for an id that is not in the table.
        if (dict.ContainsKey(id))
            return dict[id];
        return null;
    }

    //获取整个配置
    public static Dictionary<int, T> Get<T>() where T : BaseCfg
    {
        BindingFlags flag = BindingFlags.Static | BindingFlags.Public;
        FieldInfo field = typeof(T).GetField("dicts", flag);
        // Null until Read has run for T.
        Dictionary<int, T> dict = field.GetValue(null) as Dictionary<int, T>;
        return dict;
    }

}
