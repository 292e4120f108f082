// Stand-in for the Unity engine, not Unity itself: objects, game objects, components and
// transforms, with Unity's null for destroyed objects and its Awake/OnEnable/OnDisable/OnDestroy
// calls. Start and the per-frame calls come from PlayerLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum Space { World = 0, Self = 1 }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public class Object
    {
        internal bool destroyed;
        string objectName;

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return objectName; }
        internal virtual void SetName(string value) { objectName = value; }
        public HideFlags hideFlags { get; set; }

        // A destroyed object is null, as in Unity.
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            if (!aLive || !bLive) return aLive == bLive;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other)
        {
            // Two distinct destroyed objects are unequal under Equals here, though == treats them
            // as equal, while Unity's Equals gives true for them as its == does.
            if (other == null) return destroyed;
            return ReferenceEquals(this, other);
        }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj) PlayerLoop.destroyQueue.Add(obj);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj) obj.DestroyNow();
        }
        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>
        /// Both Instantiate overloads cast the original to GameObject, so passing a component
        /// throws an InvalidCastException in this stub, whereas Unity clones that component's whole
        /// GameObject and returns the matching component of the copy.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject copy = GameObject.Clone((GameObject)(Object)original);
            copy.AddToScene();
            return (T)(Object)copy;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject copy = GameObject.Clone((GameObject)(Object)original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.AddToScene();
            return (T)(Object)copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Marks the root of the target's hierarchy as kept, whereas Unity applies
            // DontDestroyOnLoad only to root objects or their components and logs a warning for a
            // child; a target that is neither a GameObject nor a Component throws an
            // InvalidCastException here.
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.keepOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool inScene;
        internal bool keepOnLoad;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name) : this(name, false)
        {
            inScene = true;
            PlayerLoop.roots.Add(this);
        }

        // outside the scene, as a prefab's objects are
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
        }

        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy
        {
            get { return activeFlag && inScene && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            List<GameObject> before = PlayerLoop.ActiveTree(this);
            activeFlag = value;
            PlayerLoop.Transition(before, PlayerLoop.ActiveTree(this));
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) PlayerLoop.Enable(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed) return (T)(object)c;
            }
            return default(T);
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed) list.Add((T)(object)c);
            }
            return list.ToArray();
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        // active scene objects only
        public static GameObject Find(string name)
        {
            // Compares the whole string with each active object's name, so "a/b" is not walked as
            // a path here, unlike Unity's GameObject.Find, which treats a slash as a path
            // separator.
            foreach (GameObject go in PlayerLoop.ActiveObjects())
            {
                if (go.name == name) return go;
            }
            return null;
        }

        internal void AddToScene()
        {
            PlayerLoop.SetInScene(this, true);
            PlayerLoop.roots.Add(this);
            PlayerLoop.Transition(new List<GameObject>(), PlayerLoop.ActiveTree(this));
        }

        internal override void DestroyNow()
        {
            List<GameObject> tree = PlayerLoop.Tree(this);
            PlayerLoop.Transition(PlayerLoop.ActiveTree(this), new List<GameObject>());
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.awoken) PlayerLoop.Send(b, "OnDestroy");
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
            }
            if (transform.parent != null) transform.parent.children.Remove(transform);
            else PlayerLoop.roots.Remove(this);
        }

        // A copy of the whole hierarchy, outside the scene: its own objects and components, with
        // references inside the hierarchy pointing at the copies and its own, empty, UnityEvents.
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (Object o in map.Values)
            {
                if (o is Component && !(o is Transform)) Remap(o, map);
            }
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform);
            go.activeFlag = src.activeFlag;
            go.tag = src.tag;
            go.layer = src.layer;
            go.transform.CopyFrom(src.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = c.Copy();
                cc.gameObject = go;
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void Remap(Object o, Dictionary<Object, Object> map)
        {
            for (Type t = o.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(o);
                    Object mapped;
                    if (v is Object && map.TryGetValue((Object)v, out mapped)) f.SetValue(o, mapped);
                    else if (v is Events.UnityEventBase) f.SetValue(o, Activator.CreateInstance(v.GetType()));
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        internal override string GetName() { return gameObject.name; }
        internal override void SetName(string value) { gameObject.name = value; }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal virtual Component Copy()
        {
            // MemberwiseClone is shallow, so a list, array or other reference-type field of the
            // copy is the same instance as the original's, whereas Unity's Instantiate gives
            // serialized lists and arrays their own copies.
            Component c = (Component)MemberwiseClone();
            c.destroyed = false;
            return c;
        }

        internal override void DestroyNow()
        {
            // Destroying a Transform is silently ignored in this stub, whereas Unity refuses it
            // with an error that says to destroy the GameObject instead.
            if (this is Transform) return;
            Behaviour b = this as Behaviour;
            if (b != null && b.awoken)
            {
                if (b.enabled && gameObject.activeInHierarchy) PlayerLoop.Send(b, "OnDisable");
                PlayerLoop.Send(b, "OnDestroy");
            }
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (awoken && gameObject.activeInHierarchy) PlayerLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }

        internal override Component Copy()
        {
            Behaviour b = (Behaviour)base.Copy();
            b.awoken = false;
            b.started = false;
            return b;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs to its first yield at once; PlayerLoop resumes it after Update.
        public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 scale = Vector3.one;

        internal virtual void CopyFrom(Transform t)
        {
            localPos = t.localPos;
            localRot = t.localRot;
            scale = t.scale;
        }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform)) return;
            Vector3 wp = position;
            Quaternion wr = rotation;
            List<GameObject> before = PlayerLoop.ActiveTree(gameObject);
            if (parentTransform != null) parentTransform.children.Remove(this);
            else PlayerLoop.roots.Remove(gameObject);
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
                PlayerLoop.SetInScene(gameObject, p.gameObject.inScene);
            }
            else if (gameObject.inScene) PlayerLoop.roots.Add(gameObject);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
            }
            PlayerLoop.Transition(before, PlayerLoop.ActiveTree(gameObject));
        }

        // "a/b": by name, child by child, inactive ones included
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.gameObject.name == part) { next = c; break; }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return scale; } set { scale = value; } }
        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }
        public Vector3 lossyScale
        {
            get { return parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 w = localPos + localRot * Vector3.Scale(scale, p);
            return parentTransform == null ? w : parentTransform.TransformPoint(w);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (l - localPos);
            return new Vector3(v.x / scale.x, v.y / scale.y, v.z / scale.z);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.Euler(eulers);
            else rotation = Quaternion.Euler(eulers) * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            RectTransform r = t as RectTransform;
            if (r == null) return;
            anchoredPosition = r.anchoredPosition;
            sizeDelta = r.sizeDelta;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal float resumeTime;
        internal int yieldFrame;
        internal bool done;
    }
}
