// Stand-in for Unity's Resources and its assets. Resources.Load reads src/Assets/Resources (copied next to
// the program): a TextAsset from a text file, a GameObject from prefab data (a .prefab file, see Prefab.cs);
// art (sprites, clips, materials, textures) is a blank placeholder with that name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv" };
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        /// <summary>The folder that holds the resources.</summary>
        public static string root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            Object result;
            if (_cache.TryGetValue(key, out result)) return result;

            string file = Path.Combine(root, path);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
            {
                if (File.Exists(file + ".prefab"))
                {
                    GameObject template = Prefab.Load(file + ".prefab", path);
                    result = type == typeof(GameObject) || type == typeof(Object) ? (Object)template : template.GetComponent(type);
                }
            }
            if (result == null && (type == typeof(TextAsset) || type == typeof(Object)))
            {
                string found = TextExtensions.Select(e => file + e).FirstOrDefault(File.Exists);
                if (found != null) result = new TextAsset(File.ReadAllBytes(found)) { name = Path.GetFileName(path) };
            }
            // Unity's Resources.Load returns null when no asset is found, but here any art type
            // with no file behind it still gets a blank instance under that name.
            if (result == null && IsArt(type))
            {
                result = (Object)Activator.CreateInstance(type, true);
                result.name = Path.GetFileName(path);
            }
            _cache[key] = result;
            return result;
        }

        /// <summary>
        /// Unity loads every asset of type T in the folder at path; this stub returns at most the
        /// one asset found at path itself.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            T one = Load<T>(path);
            return one == null ? new T[0] : new[] { one };
        }

        /// <summary>
        /// Does nothing; Unity's version starts unloading and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        static bool IsArt(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && type != typeof(TextAsset)
                && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        public TextAsset() : this(new byte[0]) { }

        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }

        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return _bytes; } }
    }

    public class Texture : Object
    {
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Takes the size of a PNG or JPEG image (nothing is drawn); false, and the size kept, for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            for (int i = 2; data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8 && i + 8 < data.Length && data[i] == 0xFF; i += 2 + (data[i + 2] << 8 | data[i + 3]))
            {
                if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xCF && data[i + 1] != 0xC4 && data[i + 1] != 0xC8 && data[i + 1] != 0xCC)
                {
                    height = data[i + 5] << 8 | data[i + 6];
                    width = data[i + 7] << 8 | data[i + 8];
                    return true;
                }
            }
            return false;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture == null ? "sprite" : texture.name };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity returns null for an unknown shader name; this always returns a new Shader.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name; }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }
        internal Renderer owner;   // the renderer whose own copy this is (Renderer.material)

        /// <summary>
        /// Only _Color is kept, in color; Unity stores any named property, and SetFloat here drops
        /// its value.
        /// </summary>
        public void SetColor(string propertyName, Color value) { if (propertyName == "_Color") color = value; }
        public void SetFloat(string propertyName, float value) { }
        public bool SetPass(int pass) { return true; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
    }

    public class Font : Object { }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }
}
