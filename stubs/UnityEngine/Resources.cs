// Stand-in for the Unity engine, not Unity itself: Resources reads the Resources folder beside the
// program (prefabs in a text form, README has it), and scene loads, which only unload the scene's
// objects because no scene is written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int doneFrame = int.MaxValue;
        public virtual bool isDone { get { return Time.frameCount >= doneFrame; } }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    // done on a later frame
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public override bool isDone { get { return Time.frameCount > doneFrame; } }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class RuntimeAnimatorController : Object { }

    public static class Resources
    {
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // The file is read during this call and isDone turns true only on the following frame,
            // whereas Unity loads in the background.
            return new ResourceRequest { asset = Load(path, typeof(T)), doneFrame = Time.frameCount };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only the cache entry goes: the object stays as it was and the next Load reads the
            // file into a new object, whereas Unity frees the asset's loaded data.
            foreach (var pair in new List<KeyValuePair<string, Object>>(loaded))
            {
                if (ReferenceEquals(pair.Value, assetToUnload)) loaded.Remove(pair.Key);
            }
        }

        // The stand-in keeps what it has read, as it can't tell which assets are still held.
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { doneFrame = Time.frameCount };
        }

        static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            Object asset;
            if (loaded.TryGetValue(key, out asset) && asset) return asset;
            string dir = Path.Combine(root, Path.GetDirectoryName(path));
            string name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            asset = null;
            foreach (string file in Directory.GetFiles(dir, name + ".*"))
            {
                string ext = Path.GetExtension(file);
                // Sprites, clips and controllers come back as empty objects named after the file,
                // with their content never read, unlike Unity, which loads the asset's data.
                if (type == typeof(GameObject) && ext == ".prefab") asset = ParsePrefab(File.ReadAllLines(file));
                else if (type == typeof(TextAsset) && (ext == ".json" || ext == ".txt")) asset = new TextAsset { text = File.ReadAllText(file) };
                else if (type == typeof(Sprite) && ext == ".png") asset = new Sprite();
                else if (type == typeof(AudioClip) && ext == ".wav") asset = new AudioClip();
                else if (type == typeof(RuntimeAnimatorController) && ext == ".controller") asset = new RuntimeAnimatorController();
                if (asset != null) break;
            }
            if (asset == null) return null;
            asset.name = name;
            loaded[key] = asset;
            return asset;
        }

        // NAME [COMPONENT[(FIELD=VALUE;...)]]... ["TEXT"], indented two spaces a level
        static GameObject ParsePrefab(string[] lines)
        {
            var stack = new List<KeyValuePair<int, GameObject>>();
            GameObject root = null;
            foreach (string line in lines)
            {
                string body = line.Trim();
                if (body.Length == 0 || body.StartsWith("#")) continue;
                int indent = line.Length - line.TrimStart().Length;
                MatchCollection tokens = Regex.Matches(body, "\"[^\"]*\"|[^\\s(]+(\\([^)]*\\))?");
                bool rect = false;
                for (int i = 1; i < tokens.Count; i++)
                {
                    string typeName = tokens[i].Value.Split('(')[0];
                    Type t = typeName.StartsWith("\"") ? null : FindType(typeName);
                    rect |= typeName == "RectTransform" || (t != null && typeof(EventSystems.UIBehaviour).IsAssignableFrom(t));
                }
                var go = new GameObject(tokens[0].Value, rect);
                while (stack.Count > 0 && stack[stack.Count - 1].Key >= indent) stack.RemoveAt(stack.Count - 1);
                if (stack.Count > 0) go.transform.SetParent(stack[stack.Count - 1].Value.transform, false);
                else root = go;
                stack.Add(new KeyValuePair<int, GameObject>(indent, go));
                for (int i = 1; i < tokens.Count; i++)
                {
                    string token = tokens[i].Value;
                    if (token.StartsWith("\""))
                    {
                        go.GetComponent<UI.Text>().text = token.Trim('"');
                        continue;
                    }
                    string typeName = token.Split('(')[0];
                    object target = typeName == "GameObject" ? go
                        : typeName == "Transform" || typeName == "RectTransform" ? go.transform
                        : (object)go.AddComponent(FindType(typeName));
                    int open = token.IndexOf('(');
                    if (open < 0) continue;
                    foreach (string setting in token.Substring(open + 1, token.Length - open - 2).Split(';'))
                    {
                        string[] kv = setting.Split('=');
                        if (kv.Length == 2) Set(target, kv[0].Trim(), kv[1].Trim());
                    }
                }
            }
            return root;
        }

        static void Set(object target, string member, string value)
        {
            if (target is GameObject && member == "active")
            {
                ((GameObject)target).activeFlag = bool.Parse(value);
                return;
            }
            Type type = target.GetType();
            FieldInfo f = type.GetField(member);
            PropertyInfo p = f == null ? type.GetProperty(member) : null;
            Type valueType = f != null ? f.FieldType : p.PropertyType;
            object v;
            float[] n = Array.ConvertAll(value.Split(','), s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ? x : float.NaN);
            if (valueType == typeof(Vector3)) v = new Vector3(n[0], n[1], n[2]);
            else if (valueType == typeof(Vector2)) v = new Vector2(n[0], n[1]);
            else if (valueType == typeof(Color)) v = new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
            else if (valueType == typeof(int) && float.IsNaN(n[0])) v = LayerMask.NameToLayer(value);
            else if (valueType.IsEnum) v = Enum.Parse(valueType, value);
            else v = Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
            if (f != null) f.SetValue(target, v);
            else p.SetValue(target, v);
        }

        static Type FindType(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (string ns in new[] { "", "UnityEngine.", "UnityEngine.UI.", "UnityEngine.AI." })
                {
                    t = t ?? a.GetType(ns + name);
                }
            }
            if (t == null) throw new Exception("prefab: no component type " + name);
            types[name] = t;
            return t;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static bool unloadPending;
        static readonly List<AsyncOperation> loading = new List<AsyncOperation>();

        // The scene is not written: loading it unloads every root object not kept by
        // DontDestroyOnLoad, at the end of this frame.
        public static void LoadScene(string sceneName)
        {
            unloadPending = true;
        }

        // Progress over a few frames, then the unload, then done.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            loading.Add(op);
            return op;
        }

        internal static void Progress()
        {
            foreach (AsyncOperation op in loading.ToArray())
            {
                // allowSceneActivation is never checked, so the load finishes on the third call
                // (0.3, 0.6, then 0.9) either way, whereas in Unity progress stops at 0.9 and
                // isDone stays false while it is false.
                op.progress = Math.Min(0.9f, op.progress + 0.3f);
                if (op.progress < 0.9f) continue;
                Unload();
                op.progress = 1;
                op.doneFrame = Time.frameCount;
                loading.Remove(op);
            }
        }

        internal static void UnloadIfPending()
        {
            if (!unloadPending) return;
            unloadPending = false;
            Unload();
        }

        static void Unload()
        {
            foreach (GameObject go in PlayerLoop.roots.ToArray())
            {
                if (!go.keepOnLoad) Object.DestroyImmediate(go);
            }
        }
    }
}
