// Stand-in for the Unity engine (UnityEngine), which can't be had here: only the members that the
// app's scripts and the start call. Host runs the frames, the life cycle, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using SkiaSharp;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        internal virtual bool Dead => destroyed;

        internal static bool IsNull(Object o) => o is null || o.Dead;

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        internal Object Copy() => (Object)MemberwiseClone();

        public static void Destroy(Object obj)
        {
            if (obj is not null)
            {
                Host.destroyQueue.Add(obj);
            }
        }

        /// <summary>
        /// The third argument is ignored here, unlike Unity, where it decides whether the copy
        /// keeps its world position or its local one.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays = true) => Host.Clone(original, parent);

        public static T FindObjectOfType<T>() where T : Component =>
            Host.objects.Where(o => o.live).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool live;
        internal bool active = true;

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            Host.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            Component c = (Component)Activator.CreateInstance(typeof(T));
            c.gameObject = this;
            // As Unity's serialization does for a new component: no null strings, arrays or events.
            for (Type t = typeof(T); t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Host.Members))
                {
                    if (f.GetValue(c) != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        continue;
                    if (f.FieldType == typeof(string))
                        f.SetValue(c, string.Empty);
                    else if (f.FieldType.IsArray)
                        f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (typeof(UnityEvent).IsAssignableFrom(f.FieldType))
                        f.SetValue(c, Activator.CreateInstance(f.FieldType));
                }
            }
            components.Add(c);
            if (live)
                Host.Wake(c);
            else
                Host.Refresh(this);
            return (T)c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                found.AddRange(GetComponents<T>());
                foreach (Transform child in transform)
                    found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal override bool Dead => destroyed || gameObject.destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return;
            }
            var r = new Host.Routine { owner = this };
            r.stack.Push(routine);
            Host.routines.Add(r);
            Host.Step(r);
        }

        public void StopAllCoroutines() => Host.Stop(this);

        public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Host.time + time));

        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// worldPositionStays is ignored here and the local position and scale never change, unlike
        /// Unity, which by default adjusts them so that the object keeps its place in the world.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Attach(newParent);
            Host.Refresh(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(parent.children.Count);
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta;

        /// <summary>
        /// The rect comes from sizeDelta alone and is always centred, so a size of 100 by 40 gives
        /// x -50, y -20, unlike Unity, where the anchors and the pivot also shape it.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
                sizeDelta.x = size;
            else
                sizeDelta.y = size;
        }

        public void ForceUpdateRectTransforms() { }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 size => new Vector2(width, height);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public enum TextureFormat { ARGB32 }

    public class Texture2D : Object
    {
        private SKBitmap bitmap;

        /// <summary>
        /// The format and mipChain arguments are ignored here: the bitmap is always 8-bit RGBA,
        /// unlike Unity, which uses the format that it is given.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipChain = true)
        {
            bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
        }

        public int width => bitmap.Width;
        public int height => bitmap.Height;

        public bool LoadImage(byte[] data)
        {
            using SKCodec codec = data == null ? null : SKCodec.Create(new MemoryStream(data));
            SKBitmap decoded = codec == null ? null : SKBitmap.Decode(codec);
            if (decoded == null)
                return false;
            bitmap = decoded;
            return true;
        }

        public Color[] GetPixels()
        {
            var colors = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    SKColor p = bitmap.GetPixel(x, y);
                    colors[y * width + x] = new Color(p.Red / 255f, p.Green / 255f, p.Blue / 255f, p.Alpha / 255f);
                }
            return colors;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    Color c = colors[j * blockWidth + i];
                    bitmap.SetPixel(x + i, y + j, new SKColor((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255)));
                }
        }

        /// <summary>
        /// Apply does nothing here, because SetPixels writes straight into the bitmap; in Unity,
        /// Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToJPG(int quality = 75) => bitmap.Encode(SKEncodedImageFormat.Jpeg, quality).ToArray();

        public byte[] EncodeToPNG() => bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and the pivot are ignored here and the sprite shows the whole texture, unlike
        /// Unity, which cuts the sprite from that rect.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Animator : Component
    {
        /// <summary>The state that Play was last given (the start shows it).</summary>
        public string state { get; private set; }

        public void Play(string stateName) => state = stateName;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    /// <summary>GETs the url, or POSTs the form url-encoded, over real HTTP.</summary>
    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task request;
        private byte[] bytes = Array.Empty<byte>();

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form) { request = Fetch(url, form); }

        private async Task Fetch(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage answer = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                bytes = await answer.Content.ReadAsByteArrayAsync();
                if (!answer.IsSuccessStatusCode)
                    error = (int)answer.StatusCode + " " + answer.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone => request.IsCompleted;

        public string error { get; private set; }

        public string text => isDone ? Encoding.UTF8.GetString(bytes) : string.Empty;

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(8, 8);
                tex.LoadImage(isDone ? bytes : null);
                return tex;
            }
        }

        /// <summary>
        /// Dispose only drops the bytes that were received, and a request still under way runs on,
        /// unlike Unity, where disposing a WWW aborts its download.
        /// </summary>
        public void Dispose() => bytes = Array.Empty<byte>();
    }

    /// <summary>Keeps its keys in a file (PlayerPrefs.file), so that they outlast the run.</summary>
    public static class PlayerPrefs
    {
        public static string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        private static string loadedFrom;
        private static Dictionary<string, string> keys;

        private static Dictionary<string, string> Keys()
        {
            if (loadedFrom != file)
            {
                loadedFrom = file;
                keys = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            }
            return keys;
        }

        private static void Set(string key, string value)
        {
            Keys()[key] = value;
            File.WriteAllText(file, JsonSerializer.Serialize(keys));
        }

        private static string Get(string key, string type) => Keys().TryGetValue(key, out string v) && v.StartsWith(type) ? v.Substring(type.Length) : null;

        public static bool HasKey(string key) => Keys().ContainsKey(key);

        public static void SetInt(string key, int value) => Set(key, "i:" + value);

        public static void SetString(string key, string value) => Set(key, "s:" + value);

        public static int GetInt(string key) => int.TryParse(Get(key, "i:"), out int v) ? v : 0;

        public static string GetString(string key) => Get(key, "s:") ?? string.Empty;

        public static void DeleteAll()
        {
            Keys().Clear();
            File.WriteAllText(file, "{}");
        }
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, WindowsEditor }

    public static class Application
    {
        public static int targetFrameRate;

        public static string dataPath = AppContext.BaseDirectory;

        /// <summary>
        /// The platform is fixed here, unlike Unity, which reports the platform that the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// The address is only written to the output here, unlike Unity, which opens it in the
        /// browser or the app that handles it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        /// <summary>
        /// Only a line is written here, unlike Unity, where Debug.Break pauses the editor's play
        /// mode.
        /// </summary>
        public static void Break() => Console.WriteLine("Debug.Break: the editor would pause here.");
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    public class HideInInspector : Attribute { }

    public class SerializeField : Attribute { }

    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
