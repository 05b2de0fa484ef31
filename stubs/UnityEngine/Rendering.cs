// Stand-in for Unity's renderers, cameras, animators, particles and colliders: they draw nothing,
// keep what the code sets and report it back.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material m_Material;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// Unity's isVisible is true only while some camera renders the renderer. This stub needs
        /// only enabled and an active object.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        /// <summary>As in Unity: the renderer's own copy of its shared material, made on first use after each assignment.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial.owner != this) m_Material = new Material(m_Material) { owner = this };
                return m_Material;
            }
            set { m_Material = value; }
        }

        public Material sharedMaterial
        {
            get
            {
                // With no material assigned, Unity's sharedMaterial gives null. This stub instead
                // creates and keeps a new material with the "Sprites/Default" shader.
                if (m_Material == null) m_Material = new Material(Shader.Find("Sprites/Default"));
                return m_Material;
            }
            set { m_Material = value; }
        }
        public Material[] materials { get { return m_Materials; } set { m_Materials = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
    }

    public class LineRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) m_Mesh = new Mesh();
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }

        /// <summary>
        /// In Unity, sharedMesh gives null until a mesh is set, and mesh gives the renderer its own
        /// copy. Here both give the same Mesh, created empty on first read.
        /// </summary>
        public Mesh sharedMesh { get { return mesh; } set { m_Mesh = value; } }
    }

    public sealed class TextMesh : Component
    {
        [SerializeField] string m_Text = string.Empty;
        [SerializeField] Color m_Color = Color.white;

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    /// <summary>An orthographic camera: the conversions between world, viewport and screen points are real.</summary>
    public class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5f;
        /// <summary>
        /// A new Unity camera is a perspective camera. This stub starts orthographic.
        /// </summary>
        [SerializeField] bool m_Orthographic = true;
        [SerializeField] Color m_BackgroundColor = Color.black;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in PlayerLoop.AllObjects())
                {
                    // Unity's Camera.main also requires the Camera to be enabled. This stub
                    // ignores enabled.
                    if (go.activeInHierarchy && go.tag == "MainCamera" && go.GetComponent<Camera>() != null) return go.GetComponent<Camera>();
                }
                return null;
            }
        }

        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        /// <summary>
        /// This always projects orthographically and ignores the camera's rotation, even when
        /// orthographic is false. Unity projects perspectively in that case.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            float halfH = m_OrthographicSize;
            float halfW = m_OrthographicSize * aspect;
            return new Vector3(0.5f + d.x / (2f * halfW), 0.5f + d.y / (2f * halfH), d.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = m_OrthographicSize;
            float halfW = m_OrthographicSize * aspect;
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - 0.5f) * 2f * halfW, c.y + (position.y - 0.5f) * 2f * halfH, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }
    }

    /// <summary>Keeps the state and trigger it was last given.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        readonly Dictionary<string, int> _ints = new Dictionary<string, int>();

        public string currentState { get; private set; }
        public string lastTrigger { get; private set; }
        public float speed { get; set; } = 1f;

        public void Play(string stateName) { currentState = stateName; }
        public void Play(string stateName, int layer) { currentState = stateName; }
        public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; }
        public void SetTrigger(string name) { lastTrigger = name; }
        public void ResetTrigger(string name) { if (lastTrigger == name) lastTrigger = null; }
        public void SetFloat(string name, float value) { _floats[name] = value; }
        public float GetFloat(string name) { float v; return _floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetBool(string name, bool value) { _bools[name] = value; }
        public bool GetBool(string name) { bool v; return _bools.TryGetValue(name, out v) && v; }
        public void SetInteger(string name, int value) { _ints[name] = value; }
        public int GetInteger(string name) { int v; return _ints.TryGetValue(name, out v) ? v : 0; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isStopped { get { return !isPlaying; } }

        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Clear() { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Collider2D : Behaviour { }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }
    }
}
