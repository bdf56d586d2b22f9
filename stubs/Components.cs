// Stand-in for the Unity engine's built-in components and modules: Transform, Camera, rendering
// data (Mesh, MeshFilter, MeshRenderer, Material), trigger physics, Animator, Input, audio, IMGUI,
// the UI (Image, Button) and TextMeshPro's text. Nothing is drawn; what a player would see is kept
// as data for the host to show.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        // Setting the parent keeps the world position and rotation.
        public Transform parent
        {
            get { return parentTransform; }
            // Unlike Unity, which also keeps world scale when the parent changes, only position
            // and rotation are kept here; local scale is left as it was.
            set
            {
                var worldPosition = position;
                var worldRotation = rotation;
                SetParentRaw(value);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            // Unlike Unity, the parent's scale plays no part. A child at local x 1 under a parent
            // at the origin scaled by 2 is at world x 1 here, where Unity gives 2.
            get { return parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition; }
            set { localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        // Rotates about the object's own axes by the given degrees.
        public void Rotate(Vector3 eulers)
        {
            var q = localRotation * Quaternion.Euler(eulers);
            float length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            localRotation = new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        internal void SetParentRaw(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }

        internal override Object Copy()
        {
            var copy = (Transform)base.Copy();
            copy.children = new List<Transform>();
            copy.parentTransform = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;

        public static Camera main
        {
            // Unlike Unity, which returns the first enabled camera tagged MainCamera, this returns
            // the camera of the first active object that has one. It checks no tag and ignores
            // enabled.
            get { return Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        // A plain mapping: the screen's x and y become the world's z and y, its depth the world's x.
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            return transform.position + new Vector3(screen.z, screen.y, screen.x);
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    public class Mesh : Object
    {
        internal readonly List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices;
        public Vector2[] uv;

        public int[] triangles
        {
            get { return subMeshes[0]; }
            set { subMeshes[0] = value; }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count < value)
                {
                    subMeshes.Add(new int[0]);
                }
                subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            subMeshes[submesh] = triangles.ToArray();
        }

        // Nothing is lit, so no normals are kept.
        public void RecalculateNormals()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Component
    {
        public Material[] materials = { new Material() };

        // Each renderer works on its own copy of a material it is given.
        public Material material
        {
            // Unlike Unity, whose getter gives the renderer its own instance of a shared material
            // on first read, the stored material is returned as it is.
            get { return materials[0]; }
            set { materials[0] = new Material(value); }
        }

        internal override Object Copy()
        {
            var copy = (MeshRenderer)base.Copy();
            copy.materials = materials.Select(m => new Material(m)).ToArray();
            return copy;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    // Collides with the mesh of the MeshFilter beside it.
    public class MeshCollider : Collider
    {
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public float mass = 1f;
        internal Vector3 velocity;
        internal Vector3 force;

        public void AddForce(Vector3 force)
        {
            this.force += force;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        private static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // One physics step a frame: bodies that are not kinematic fall, then every trigger that an
        // enabled solid collider starts to overlap tells its object and its body's object.
        internal static void Step()
        {
            var all = Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).ToList();
            foreach (var body in all.OfType<Rigidbody>().Where(b => !b.isKinematic))
            {
                body.velocity += (gravity + body.force / body.mass) * Time.deltaTime;
                body.force = Vector3.zero;
                body.transform.position += body.velocity * Time.deltaTime;
            }
            var colliders = all.OfType<Collider>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            // Unlike Unity, no Rigidbody is needed on either side, two triggers never meet, and
            // only the trigger's side gets OnTriggerEnter. OnTriggerStay and OnTriggerExit are
            // never sent.
            foreach (var trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (var other in colliders.Where(c => !c.isTrigger && Overlap(trigger, c)))
                {
                    if (now.Add((trigger, other)) && !touching.Contains((trigger, other)))
                    {
                        Enter(trigger.gameObject, other);
                        var body = BodyOf(trigger.transform);
                        if (body != null && body.gameObject != trigger.gameObject)
                        {
                            Enter(body.gameObject, other);
                        }
                    }
                }
            }
            touching = now;
        }

        private static void Enter(GameObject go, Collider other)
        {
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToList())
            {
                Engine.Send(behaviour, "OnTriggerEnter", other);
            }
        }

        private static Rigidbody BodyOf(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var body = t.GetComponent<Rigidbody>();
                if (body != null)
                {
                    return body;
                }
            }
            return null;
        }

        private static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa && b is SphereCollider sb)
            {
                return (sa.transform.position - sb.transform.position).magnitude < sa.radius + sb.radius;
            }
            if (a is MeshCollider)
            {
                (a, b) = (b, a);
            }
            return a is SphereCollider sphere && b is MeshCollider mesh && Touches(sphere, mesh);
        }

        // A sphere touches a mesh when it touches the world-space box of any of its triangles.
        private static bool Touches(SphereCollider sphere, MeshCollider collider)
        {
            var mesh = collider.GetComponent<MeshFilter>()?.mesh;
            if (mesh?.vertices == null)
            {
                return false;
            }
            var t = collider.transform;
            var s = t.localScale;
            var world = mesh.vertices.Select(v => t.position + t.rotation * new Vector3(v.x * s.x, v.y * s.y, v.z * s.z)).ToArray();
            var c = sphere.transform.position;
            foreach (var triangles in mesh.subMeshes)
            {
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    Vector3 p = world[triangles[i]], q = world[triangles[i + 1]], r = world[triangles[i + 2]];
                    float dx = Gap(c.x, p.x, q.x, r.x), dy = Gap(c.y, p.y, q.y, r.y), dz = Gap(c.z, p.z, q.z, r.z);
                    if (dx * dx + dy * dy + dz * dz <= sphere.radius * sphere.radius)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static float Gap(float c, float p, float q, float r)
        {
            float min = Math.Min(p, Math.Min(q, r)), max = Math.Max(p, Math.Max(q, r));
            return c < min ? min - c : c > max ? c - max : 0f;
        }
    }

    // Records the triggers set, for the host to show.
    public class Animator : Behaviour
    {
        public List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        internal override Object Copy()
        {
            var copy = (Animator)base.Copy();
            copy.triggers = new List<string>();
            return copy;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        internal static bool pressed;
        internal static bool down;

        // True during the one frame after the host's press.
        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && down;
        }
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    public class Sprite : Object
    {
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        internal static readonly List<string> labels = new List<string>();
        internal static string click;

        // True in the frame that the host clicks this label.
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            bool hit = click == text;
            if (hit)
            {
                click = null;
            }
            return hit;
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            labels.Add(text);
        }

        public static GUILayoutOption MinWidth(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption MinHeight(float height)
        {
            return new GUILayoutOption();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        private float fill = 1f;

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp(value, 0f, 1f); }
        }
    }

    /// <summary>
    /// Unlike Unity's Button, there is no onClick event, so the button alone runs nothing.
    /// </summary>
    public class Button : Behaviour
    {
        public bool interactable = true;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color faceColor = UnityEngine.Color.white;
    }
}

namespace UnityEngine.SocialPlatforms
{
    // Placeholder so that the namespace exists; the project names it but uses none of its types.
    public interface ILocalUser
    {
    }
}
