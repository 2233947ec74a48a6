// Stand-in for UnityEngine's runtime services (Time, Random, Debug, Cursor, PlayerPrefs, Resources, Application), attributes and simple components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// deltaTime is always 0.02 here, while Unity's varies with each frame's real duration.
        /// </summary>
        public static float deltaTime => .02f;
        public static float fixedDeltaTime => .02f;
    }

    public static class Random
    {
        static System.Random r = new();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? r.Next(minInclusive, maxExclusive) : minInclusive;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)r.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Out.WriteLine($"Exception: {e.GetType().Name}: {e.Message} {e.StackTrace?.Split('\n')[0].Trim()}");
    }

    public enum CursorLockMode { None, Locked }
    public static class Cursor { public static CursorLockMode lockState; public static bool visible = true; }

    public static class PlayerPrefs
    {
        const string F = "playerprefs.json";
        static Dictionary<string, object> d;
        static Dictionary<string, object> D => d ??= File.Exists(F)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(F)).ToDictionary(k => k.Key, k => k.Value.ValueKind == JsonValueKind.Number ? (object)k.Value.GetSingle() : k.Value.GetString())
            : new();
        public static float GetFloat(string key, float defaultValue = 0) => D.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        /// <summary>
        /// Each set writes the file at once, whereas Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetFloat(string key, float value) { D[key] = value; Save(); }
        public static void SetString(string key, string value) { D[key] = value; Save(); }
        public static void DeleteAll() { D.Clear(); Save(); }
        public static void Save() => File.WriteAllText(F, JsonSerializer.Serialize(D));
    }

    public static class Application { public static void Quit() => Engine.Quit(); }

    public static class Resources
    {
        static Dictionary<string, Object> c = new();
        /// <summary>
        /// Only Sprite and Material are made from a found file; any other type gives null, unlike
        /// Unity, which loads the asset.
        /// </summary>
        public static T Load<T>(string path) where T : Object => Dir(Path.GetDirectoryName(path)) is { } d ? Get<T>(Directory.GetFiles(d, Path.GetFileName(path) + ".*").FirstOrDefault()) : null;
        public static T[] LoadAll<T>(string path) where T : Object => Dir(path) is { } d ? Directory.GetFiles(d).OrderBy(f => f).Select(Get<T>).Where(x => x != null).ToArray() : new T[0];
        static string Dir(string p) { var d = Path.Combine(AppContext.BaseDirectory, "Resources", p); return Directory.Exists(d) ? d : null; }
        static T Get<T>(string f) where T : Object
        {
            if (f == null) return null;
            var n = Path.GetFileNameWithoutExtension(f); var k = typeof(T).Name + f;
            if (!c.TryGetValue(k, out var o)) c[k] = o = typeof(T) == typeof(Sprite) ? new Sprite { name = n } : typeof(T) == typeof(Material) ? new Material { name = n } : null;
            return o as T;
        }
    }

    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { internal Type[] t; public RequireComponent(params Type[] types) => t = types; }

    public class Animator : Behaviour
    {
        Dictionary<string, float> f = new();
        HashSet<string> t = new();
        public void SetFloat(string name, float value) => f[name] = value;
        public float GetFloat(string name) => f.GetValueOrDefault(name);
        public void SetTrigger(string name) => t.Add(name);
        /// <summary>
        /// The state is always default and IsName always false, so no animation state ever matches,
        /// unlike Unity.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
    }
    public struct AnimatorStateInfo { public bool IsName(string name) => false; }

    // there is no screen or sound device: effects and sounds play nowhere
    public class ParticleSystem : Component { public void Play() { } }
    public class AudioClip : Object { }
    public class AudioSource : Behaviour { public void PlayOneShot(AudioClip clip) { } }

    public class Renderer : Behaviour
    {
        [SerializeField] Material[] m = new Material[0];
        bool own;
        public Material[] materials
        {
            get { if (!own) { m = m.Select(x => x ? new Material(x) : x).ToArray(); own = true; } return (Material[])m.Clone(); }
            set { m = value; own = false; }
        }
    }
    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        Dictionary<string, Color> c = new();
        internal Material() => color = Color.white;
        public Material(Material source) { name = source.name; c = new(source.c); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => c[name] = value;
        public Color GetColor(string name) => c.GetValueOrDefault(name);
    }
    public class Sprite : Object { internal Sprite() { } }
    public class Camera : Behaviour { }
    public class Canvas : Behaviour { }
}
