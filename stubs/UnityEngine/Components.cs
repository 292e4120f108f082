// Stand-in for the Unity engine, not Unity itself: camera, sound, rendering and physics components.
// Nothing is drawn or heard. Physics is plain: every collider is a sphere, raycasts and
// Rigidbody.MovePosition sweeps test against them; there is no gravity or collision response.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        // the active, enabled camera tagged MainCamera
        public static Camera main
        {
            get
            {
                foreach (GameObject go in PlayerLoop.ActiveObjects())
                {
                    Camera cam = go.tag == "MainCamera" ? go.GetComponent<Camera>() : null;
                    if (cam && cam.enabled) return cam;
                }
                return null;
            }
        }

        float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        float Aspect { get { return (float)Screen.width / Screen.height; } }

        // pixels, z the distance in front of the camera
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = l.x / (l.z * TanHalf * Aspect);
            float y = l.y / (l.z * TanHalf);
            return new Vector3((x + 1) * Screen.width / 2, (y + 1) * Screen.height / 2, l.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (pos.x * 2 / Screen.width - 1) * TanHalf * Aspect;
            float y = (pos.y * 2 / Screen.height - 1) * TanHalf;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
    }

    public class MeshRenderer : Component
    {
        Material instance;
        public Material material
        {
            get { return instance ?? (instance = new Material(null)); }
            set { instance = value; }
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Vector2 mainTextureOffset;

        public Material(Shader shader) { this.shader = shader; }
    }

    public class Shader : Object
    {
        public bool isSupported { get; private set; }

        // The stand-in has no shader files: a shader is made with its name and support.
        public Shader(string name, bool isSupported)
        {
            this.name = name;
            this.isSupported = isSupported;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    // no terrain is loaded
    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain { get { return null; } }
        public float SampleHeight(Vector3 worldPosition) { return 0; }
    }

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }

    public class Collider : Component
    {
        // the nearest Rigidbody on this object or above it
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb) return rb;
                }
                return null;
            }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal static List<SphereCollider> InScene()
        {
            var list = new List<SphereCollider>();
            foreach (GameObject go in PlayerLoop.ActiveObjects())
            {
                foreach (Component c in go.components)
                {
                    if (c is SphereCollider) list.Add((SphereCollider)c);
                }
            }
            return list;
        }

        // where along from + dir*t (t from 0) a sphere of radius r first meets this one; -1 if never
        internal float Meet(Vector3 from, Vector3 dir, float r)
        {
            Vector3 oc = from - WorldCenter;
            float rr = WorldRadius + r;
            float b = Vector3.Dot(oc, dir), a = Vector3.Dot(dir, dir);
            float c = oc.sqrMagnitude - rr * rr;
            if (c <= 0 || a == 0) return -1; // starts inside
            float disc = b * b - a * c;
            if (disc < 0) return -1;
            float t = (-b - (float)Math.Sqrt(disc)) / a;
            return t >= 0 ? t : -1;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider ? collider.transform : null; } }
    }

    public class Collision
    {
        public Collider collider;
        // the object with the other side's Rigidbody, else the collider's object
        public GameObject gameObject
        {
            get
            {
                Rigidbody rb = collider.attachedRigidbody;
                return rb ? rb.gameObject : collider.gameObject;
            }
        }
    }

    public static class Physics
    {
        // The nearest collider on the ray, leaving out masked layers and one the ray starts in.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            foreach (SphereCollider c in SphereCollider.InScene())
            {
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                float t = c.Meet(ray.origin, ray.direction, 0);
                if (t < 0 || t > best) continue;
                best = t;
                hitInfo = new RaycastHit { point = ray.GetPoint(t), distance = t, collider = c };
            }
            return hitInfo.collider != null;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;

        // Moves there, or to the first collider its own colliders meet on the way; that one gets
        // OnCollisionEnter on this object's behaviours.
        public void MovePosition(Vector3 position)
        {
            Vector3 move = position - transform.position;
            List<SphereCollider> all = SphereCollider.InScene();
            float best = 2;
            SphereCollider hit = null;
            foreach (SphereCollider own in all)
            {
                if (own.attachedRigidbody != this) continue;
                foreach (SphereCollider other in all)
                {
                    if (other.attachedRigidbody == this) continue;
                    float t = other.Meet(own.WorldCenter, move, own.WorldRadius);
                    if (t >= 0 && t <= 1 && t < best)
                    {
                        best = t;
                        hit = other;
                    }
                }
            }
            transform.position = hit == null ? position : transform.position + move * best;
            if (hit == null) return;
            var collision = new Collision { collider = hit };
            foreach (Component c in gameObject.components.ToArray())
            {
                if (c is MonoBehaviour) PlayerLoop.Send((MonoBehaviour)c, "OnCollisionEnter", collision);
            }
        }
    }
}

namespace UnityEngine.AI
{
    // No navigation mesh is baked: a path is the straight line.
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            return true;
        }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public class NavMeshObstacle : Behaviour { }
}
