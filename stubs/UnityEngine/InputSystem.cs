// Stand-in for Unity's Input System: actions, maps, assets, binding overrides and a scripted keyboard/mouse/gamepad (InputStandIn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public class InputAction
    {
        public struct CallbackContext { public bool started, performed, canceled; }
        internal static List<InputAction> all = new();
        internal string path, over;
        internal InputActionMap map;
        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started, performed, canceled;
        public InputAction(string name = null, InputActionType type = default, string binding = null) { this.name = name; path = binding; all.Add(this); }
        internal string Path => over ?? path ?? "";
        /// <summary>
        /// Returns default for a disabled action, a missing value or a different T. Unity throws
        /// when T does not match the control's value type.
        /// </summary>
        public T ReadValue<T>() where T : struct => enabled && InputStandIn.v.TryGetValue(Path, out var v) && (object)v is T t ? t : default;
        /// <summary>
        /// Capitalizes the last path segment (&lt;Mouse&gt;/leftButton gives LeftButton) instead of
        /// using Unity's control display names.
        /// </summary>
        public string GetBindingDisplayString() { var s = Path.Split('/').Last(); return s.Length > 0 ? char.ToUpper(s[0]) + s[1..] : s; }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        internal void Fire(int k)
        {
            if (!enabled) return;
            try { (k == 0 ? started : k == 1 ? performed : canceled)?.Invoke(new CallbackContext { started = k == 0, performed = k == 1, canceled = k == 2 }); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class InputActionMap
    {
        internal List<InputAction> a = new();
        public string name { get; }
        public InputActionMap(string name) => this.name = name;
        public void Enable() => a.ForEach(x => x.Enable());
        public void Disable() => a.ForEach(x => x.Disable());
    }

    public interface IInputActionCollection2 : IEnumerable<InputAction> { void Enable(); void Disable(); }

    public class InputActionAsset : IInputActionCollection2
    {
        internal List<InputActionMap> m = new();
        public void Enable() => m.ForEach(x => x.Enable());
        public void Disable() => m.ForEach(x => x.Disable());
        public IEnumerator<InputAction> GetEnumerator() => m.SelectMany(x => x.a).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name) { var m = new InputActionMap(name); asset.m.Add(m); return m; }
        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null)
        {
            var a = new InputAction(name, type, binding) { map = map };
            map.a.Add(a); return a;
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json)
        {
            if (string.IsNullOrEmpty(json)) return;
            foreach (var b in JsonDocument.Parse(json).RootElement.GetProperty("bindings").EnumerateArray())
            {
                var n = b.GetProperty("action").GetString();
                foreach (var a in actions) if (n == a.map?.name + "/" + a.name || n == a.name) a.over = b.GetProperty("path").GetString();
            }
        }
    }

    public static class InputStandIn
    {
        internal static Dictionary<string, Vector2> v = new(StringComparer.OrdinalIgnoreCase);
        static void Fire(string path, params int[] k)
        {
            foreach (var a in InputAction.all.ToArray())
                if (string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase)) foreach (var i in k) a.Fire(i);
        }
        public static void Hold(string path) => Fire(path, 0, 1);
        public static void Release(string path) => Fire(path, 2);
        public static void Press(string path) { Hold(path); Release(path); }
        public static void SetMouseDelta(Vector2 d) => v["<Mouse>/delta"] = d;
        public static void SetStick(Vector2 v) => InputStandIn.v["<Gamepad>/leftStick"] = v;
    }
}
