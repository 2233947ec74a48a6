/*
 * Drives the game from text commands. Setup resets the networking statics, builds the prefabs,
 * registers the two scenes built in code and loads the main menu. Main then passes each input line
 * to Run until input ends or a quit command arrives. Run sends a command to scripted input
 * (InputStandIn), to reflection calls on scene objects (Ui), to joined remote connections, to
 * frame stepping or to a text dump of the screen. The remotes list is shared state: after every
 * command, SendNames pushes each remote's chosen name to any player object it has newly been
 * given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Program
{
    /// <summary>
    /// One joined client. conn comes from NetworkServer.ConnectRemote, name is what SendNames sends
    /// as its display name, and identity is the player object the name was last sent for.
    /// </summary>
    class Remote { public NetworkConnectionToClient conn; public string name; public NetworkIdentity identity; }
    static readonly List<Remote> remotes = new();
    const string Usage = "usage: ui TYPE.METHOD [ARGS] | key|hold|release PATH | mouse DX DY | stick X Y | join NAME | remote N METHOD [ARGS] | leave N | frames N | screen | quit";
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    public static void Main()
    {
        Setup();
        string line;
        while ((line = Console.ReadLine()) != null && Run(line)) { }
    }

    public static void Setup()
    {
        Engine.Reset();
        // Server, client and singleton statics are cleared here, and the remotes list just below,
        // so Setup can run again from a clean start.
        NetworkManager.ResetStatics();
        NetworkManagerMK.DisplayName = "Loading...";
        remotes.Clear();
        // Prefabs are built before the menu loads because BuildMenu hands roomPlayer, gamePlayer,
        // spectre and groundItem to the new NetworkManagerMK.
        BuildPrefabs();
        Engine.RegisterScene("MainMenu", BuildMenu);
        Engine.RegisterScene("RS_Classic_01", BuildKitchen);
        SceneManager.LoadScene("MainMenu");
        Engine.RunFrames(1);
    }

    public static bool Run(string line)
    {
        // Runs of spaces collapse, so "  frames   3" gives [frames, 3], and a blank line does
        // nothing.
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return true;
        // These print the usage: missing arguments (IndexOutOfRangeException), unparsable numbers,
        // the ArgumentExceptions thrown below, and First or Player finding nothing
        // (InvalidOperationException). Anything else is logged, unwrapped from the
        // TargetInvocationException that a reflected call throws.
        try
        {
            switch (a[0])
            {
                case "ui": Ui(a); break;
                case "key": InputStandIn.Press(a[1]); break;
                case "hold": InputStandIn.Hold(a[1]); break;
                case "release": InputStandIn.Release(a[1]); break;
                case "mouse": InputStandIn.SetMouseDelta(new Vector2(F(a[1]), F(a[2]))); break;
                case "stick": InputStandIn.SetStick(new Vector2(F(a[1]), F(a[2]))); break;
                case "join": Join(string.Join(" ", a.Skip(1))); break;
                case "remote": RemoteCommand(Get(a[1]), a); break;
                case "leave": Get(a[1]).conn.Disconnect(); break;
                case "frames": Engine.RunFrames(int.Parse(a[1])); break;
                case "screen": Screen(); break;
                case "quit": Application.Quit(); return false;
                default: Console.WriteLine(Usage); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidOperationException) { Console.WriteLine(Usage); }
        catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
        // Runs after every command, failed ones too, so a player object created during the command
        // is named before the next line is read.
        SendNames();
        return true;
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same under any system locale.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Join(string name)
    {
        var conn = NetworkServer.ConnectRemote();
        // A null connection is not recorded, so the numbers of earlier remotes do not shift.
        if (conn != null) remotes.Add(new Remote { conn = conn, name = name });
    }

    /// <summary>
    /// Remotes are numbered from 1 in join order. leave only disconnects and never removes an
    /// entry, so the numbers stay fixed.
    /// </summary>
    static Remote Get(string n) => remotes[int.Parse(n) - 1];

    /// <summary>
    /// Converts words from a[i] onward to the method's parameter types, in order. A Vector2 takes
    /// two words and a Vector3 three. A string takes every remaining word, joined by spaces,
    /// without advancing i, so it only fits as the last parameter. Other types take one word
    /// through Convert.ChangeType. Example: for (Vector2, string) with a = [remote, 1, CmdX, 1, 2,
    /// hi, there] and i = 3, the result is ((1, 2), "hi there").
    /// </summary>
    static object[] Args(MethodInfo m, string[] a, int i)
    {
        var ps = m.GetParameters();
        var r = new object[ps.Length];
        for (int k = 0; k < ps.Length; k++)
        {
            var t = ps[k].ParameterType;
            r[k] = t == typeof(string) ? string.Join(" ", a.Skip(i))
                : t == typeof(Vector2) ? new Vector2(F(a[i++]), F(a[i++]))
                : t == typeof(Vector3) ? new Vector3(F(a[i++]), F(a[i++]), F(a[i++]))
                : Convert.ChangeType(a[i++], t, CultureInfo.InvariantCulture);
        }
        return r;
    }

    static void Ui(string[] a)
    {
        // a[1] must be TYPE.METHOD. Without a dot, dot[1] throws and the usage is printed.
        var dot = a[1].Split('.');
        // The type is looked up by its full name in the assembly that holds NetworkManagerMK.
        var type = typeof(NetworkManagerMK).Assembly.GetType(dot[0]) ?? throw new ArgumentException();
        // The generic, parameterless FindObjectsOfType<T>() overload is fetched by reflection
        // because the type is only known at run time.
        var find = typeof(Object).GetMethods().First(m => m.Name == "FindObjectsOfType" && m.IsGenericMethod && m.GetParameters().Length == 0);
        var all = (Object[])find.MakeGenericMethod(type).Invoke(null, null);
        // Picks the first object that is either not networked or owned here, so other clients'
        // copies of a player are skipped.
        var target = all.FirstOrDefault(o => o is not NetworkBehaviour nb || nb.isOwned) ?? throw new ArgumentException();
        // Type.GetMethods lists public methods only. If there are overloads, the first instance
        // method with the name wins.
        var method = type.GetMethods().First(m => m.Name == dot[1] && !m.IsStatic);
        method.Invoke(target, Args(method, a, 2));
    }

    static void RemoteCommand(Remote r, string[] a)
    {
        // The remote must already have a player object.
        if (r.conn.identity == null) throw new ArgumentException();
        var target = Player(r, a[2]) ?? throw new InvalidOperationException();
        // Unlike Ui, the method may be non-public (Any). Its arguments start at a[3], after the
        // remote number and the method name.
        NetworkServer.SendCommand(r.conn, target, a[2], Args(target.GetType().GetMethod(a[2], Any), a, 3));
    }

    // the behaviour on the remote's player object that has that method
    static NetworkBehaviour Player(Remote r, string method)
    {
        var go = r.conn.identity.gameObject;
        // Room player, game player and Spectre are tried in that order. The first present one that
        // declares or inherits the method is used.
        return new NetworkBehaviour[] { go.GetComponent<NetworkRoomPlayerLobby>(), go.GetComponent<NetworkGamePlayer>(), go.GetComponent<Spectre>() }
            .FirstOrDefault(b => b != null && b.GetType().GetMethod(method, Any) != null);
    }

    static void SendNames()
    {
        foreach (var r in remotes)
        {
            // References are compared, so the name is sent again whenever conn.identity points at
            // a different object than it did last time.
            if (ReferenceEquals(r.conn.identity, r.identity)) continue;
            r.identity = r.conn.identity;
            if (r.identity == null) continue;
            // The new identity is stored even when no behaviour has CmdSetDisplayName, so that
            // object is not tried again.
            var target = Player(r, "CmdSetDisplayName");
            if (target != null) NetworkServer.SendCommand(r.conn, target, "CmdSetDisplayName", r.name);
        }
    }

    /// <summary>
    /// Grouping key for Screen. A root object uses its own name; otherwise the parent's name is
    /// used, except under a parent named itemDisplay, where the root's name is used. Examples:
    /// MenuPanel/title gives MenuPanel, and GamePlayer/itemDisplay/label gives GamePlayer.
    /// </summary>
    static string Key(Transform t)
    {
        var p = t.parent;
        if (p == null) return t.name;
        if (p.name != "itemDisplay") return p.name;
        while (p.parent != null) p = p.parent;
        return p.name;
    }

    static void Screen()
    {
        var lines = new List<(string key, string text)>();
        foreach (var t in Object.FindObjectsOfType<TMP_Text>())
        {
            if (string.IsNullOrEmpty(t.text)) continue;
            var toggle = t.transform.parent?.GetComponent<Toggle>();
            // Rich-text tags are stripped. A text whose parent has a Toggle gets [x] or [ ] for
            // the toggle's state.
            lines.Add((Key(t.transform), (toggle == null ? "" : toggle.isOn ? "[x] " : "[ ] ") + Regex.Replace(t.text, "<[^>]*>", "")));
        }
        foreach (var i in Object.FindObjectsOfType<Image>())
        {
            var size = ((RectTransform)i.transform).sizeDelta;
            // Images with a sprite print the sprite name. Without a sprite, only those with
            // positive height print their name and size, e.g. staminaBar 200/20.
            if (i.sprite != null) lines.Add((Key(i.transform), i.sprite.name));
            else if (size.y > 0) lines.Add((Key(i.transform), $"{i.name} {size.x:0}/{size.y:0}"));
        }
        // One line per key, in first-seen order, with the texts joined by " | ".
        foreach (var g in lines.GroupBy(l => l.key)) Console.WriteLine($"{g.Key}: {string.Join(" | ", g.Select(l => l.text))}");
        Console.WriteLine("cursor: " + (Cursor.visible ? "free" : "locked"));
        foreach (var p in Object.FindObjectsOfType<NetworkGamePlayer>().OrderBy(p => p.PlayerNumber))
        {
            var v = p.transform.position;
            // "(view)" marks the player whose camera object is active, which Spectre.Watch
            // switches.
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "player {0} {1} at ({2:0.0}, {3:0.0}, {4:0.0}) yaw {5:0} holds {6}, score {7}{8}",
                p.PlayerNumber, p.DisplayName, v.x, v.y, v.z, p.transform.eulerAngles.y, p.item.DisplayName, p.Score, p.playerCamera.gameObject.activeInHierarchy ? " (view)" : ""));
        }
    }
}
