// Stand-in for Unity's UnityEngine.Resources, TextAsset, Texture2D and Sprite (engine not available
// here): text from the Resources folder copied beside the program, prefabs registered by the host,
// and blank placeholders named after their path for art that no file holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        /// <summary>
        /// A component type gives null in this stub, while Unity returns that component from the
        /// root of the prefab at the path; GameObject and plain Object come only from the prefabs
        /// the host registered.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject)) return Prefab(path);
            if (loaded.TryGetValue((path, type), out Object o) && o) return o;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault() : null;
            if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
                o = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            else if (type == typeof(Object)) return Prefab(path);
            else if (type.IsAbstract || type == typeof(TextAsset) || typeof(Component).IsAssignableFrom(type)) return null;
            else
            {
                o = (Object)Activator.CreateInstance(type, true);
                o.name = path;
            }
            return loaded[(path, type)] = o;
        }

        static GameObject Prefab(string path) => Engine.prefabs.TryGetValue(path, out GameObject p) && p ? p : null;
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public string text => new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true).ReadToEnd();
        public TextAsset(string text) { bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        // Named after the texture and the cell cut from it, e.g. "Textures/NPC icons[290,624,290,208]".
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite
        {
            texture = texture,
            rect = rect,
            pivot = pivot,
            name = (texture ? texture.name : "") + "[" + string.Join(",", new[] { rect.x, rect.y, rect.width, rect.height }.Select(v => Mathf.F(v, "0.###"))) + "]",
        };
    }
}
