// Stand-in for Unity's smaller UnityEngine services and components (engine not available here):
// Time, Debug, Input, PlayerPrefs, Application, Screen, SystemInfo, Camera, LayerMask, Social,
// audio, particles, renderers, materials, colliders and Canvas.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Time
    {
        internal static double t, ut;
        public static float time => (float)t;
        public static float unscaledTime => (float)ut;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Engine.FrameTime;
            deltaTime = Engine.FrameTime * timeScale;
            t += deltaTime;
            ut += unscaledDeltaTime;
        }
    }

    public static class Debug
    {
        static readonly object gate = new object();

        public static void Log(object message) => Write("", message);
        /// <summary>
        /// The context object is ignored here; in Unity it lets the Editor highlight that object
        /// when the message is selected.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) =>
            Write("Error: ", exception.GetType().Name + ": " + exception.Message, "Error: " + exception);

        static void Write(string kind, object message, string console = null)
        {
            string line = kind + (message ?? "Null");
            lock (gate)
            {
                Console.Out.WriteLine(console ?? line);
                Engine.Log.Add(line);
            }
        }
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, A = 97, D = 100,
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Engine.keysUp.Contains(key);
        public static Vector3 mousePosition => Engine.MousePosition;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary for the life of the process; Unity's PlayerPrefs
        /// persist to disk between runs.
        /// </summary>
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void SetString(string key, string value) => prefs[key] = value;
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static void DeleteKey(string key) => prefs.Remove(key);
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17,
    }

    public enum SystemLanguage
    {
        English = 10, Russian = 30,
    }

    public static class Application
    {
        static readonly JsonSerializerOptions quoting = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Settable in this stub; Unity's platform is read-only and reports the player actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string bundleIdentifier => "com.example.match3map";
        public static string loadedLevelName => Engine.sceneName;
        public static SystemLanguage systemLanguage
        {
            get
            {
                try
                {
                    string lang = new CultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName;
                    return Enum.TryParse(lang, out SystemLanguage l) ? l : SystemLanguage.English;
                }
                catch (CultureNotFoundException) { return SystemLanguage.English; }
            }
        }

        public static void Quit() => Engine.QuitRequested = true;
        public static void ExternalEval(string script) => Engine.RaisePageScript(script);
        public static void ExternalCall(string functionName, params object[] args) =>
            Engine.RaisePageScript(args.Length == 0 ? functionName : functionName + "(" + string.Join(", ", args.Select(Quote)) + ")");

        static string Quote(object a) => a switch
        {
            null => "null",
            bool b => b ? "true" : "false",
            string s => JsonSerializer.Serialize(s, quoting),
            IFormattable f when !(a is Enum) => f.ToString(null, CultureInfo.InvariantCulture),
            _ => JsonSerializer.Serialize(a.ToString(), quoting),
        };
    }

    public static class Screen
    {
        public static int width { get; private set; } = 760;
        public static int height { get; private set; } = 620;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// These are settable and fixed here; Unity's resolutions and currentResolution are
        /// read-only and come from the display.
        /// </summary>
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        /// <summary>
        /// The new size applies at once here; Unity switches resolution only when the current frame
        /// finishes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; } = DeviceId();

        static string DeviceId()
        {
            string seed;
            try { seed = File.ReadAllText("/etc/machine-id").Trim(); }
            catch (Exception) { seed = Environment.MachineName; }
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
        }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;

        // Built-in layers first; any other name takes the next free user layer (8..31) on first lookup.
        public static int NameToLayer(string layerName)
        {
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            if (names.Count > 31) return -1;
            // Unity returns -1 for a name not defined in the project's layers; here any unknown
            // name gets a layer until all 32 are used.
            names.Add(layerName);
            return names.Count - 1;
        }
    }

    public class Camera : Behaviour
    {
        public int cullingMask { get; set; } = -1;
        public float orthographicSize { get; set; } = 5f;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.objects.ToArray())
                    if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        // Orthographic: the screen centre is the camera's position, Screen.height spans 2 * orthographicSize.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 p = transform.position;
            float k = 2 * orthographicSize / Screen.height;
            // Unity puts an orthographic ray's origin on the near clipping plane; here it keeps
            // the camera's own z.
            var origin = new Vector3(p.x + (position.x - Screen.width / 2f) * k, p.y + (position.y - Screen.height / 2f) * k, p.z);
            return new Ray(origin, transform.rotation * Vector3.forward);
        }
    }

    public static class Social
    {
        static ISocialPlatform active;
        public static ISocialPlatform Active { get => active ??= new SocialPlatforms.Local(); set => active = value; }
        public static ILocalUser localUser => Active.localUser;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
            else Debug.Log("[Audio] " + clip.name);
        }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Only Play and Stop change this flag; Unity's isPlaying also turns false once the system
        /// finishes on its own.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        Material _material;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// The first read creates a blank Material here; Unity's getter returns a copy of the
        /// renderer's shared material.
        /// </summary>
        public Material material { get => _material ??= new Material(); set => _material = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider { }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    public interface ILocalUser
    {
        string id { get; }
        string userName { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    // The platform with no sign-in service behind it: its local user never authenticates.
    public class Local : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser => this;
        public string id => "";
        public string userName => "";
        public bool authenticated => false;
        public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
    }
}
