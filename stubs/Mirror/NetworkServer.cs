// Stands in for Mirror's NetworkServer, NetworkClient and NetworkConnectionToClient: one process in host mode, remote clients driven by calls
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror;

/// <summary>
/// Spawn gives an identity the next netId, records its owner and calls OnStartServer, then, while
/// the client is active, OnStartClient and, for the local connection's objects, OnStartAuthority;
/// Unspawn calls the stop callbacks and clears netId, client flag and owner. ConnectRemote adds a
/// numbered connection, hands it to the NetworkManager singleton and asks for its player if it is
/// still connected, and SendCommand invokes a Command method found by name and argument count with
/// Weaved.caller set to that connection, converting string arguments by invariant culture.
/// Exceptions from callbacks and commands are logged instead of thrown.
/// </summary>
public class NetworkConnectionToClient
{
    public readonly int connectionId;
    public NetworkIdentity identity { get; internal set; }
    internal NetworkConnectionToClient(int connectionId) => this.connectionId = connectionId;

    public void Disconnect()
    {
        if (!NetworkServer.connections.Remove(connectionId)) return;
        if (this == NetworkServer.localConnection) NetworkServer.localConnection = null;
        NetworkManager.singleton?.OnServerDisconnect(this);
    }
}

public static class NetworkServer
{
    static uint nextNetId = 1;
    static int nextConnectionId = 1;
    public static bool active { get; internal set; }
    public static bool activeHost => localConnection != null;
    public static NetworkConnectionToClient localConnection { get; internal set; }
    public static readonly Dictionary<int, NetworkConnectionToClient> connections = new();
    public static readonly Dictionary<uint, NetworkIdentity> spawned = new();

    public static void Spawn(GameObject obj, NetworkConnectionToClient ownerConnection = null)
    {
        NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
        if (!active || identity == null) { Debug.LogError($"Cannot spawn {obj.name}: no active server or no NetworkIdentity"); return; }
        if (IsSpawned(identity)) return;
        identity.netId = nextNetId++;
        spawned[identity.netId] = identity;
        identity.connectionToClient = ownerConnection;
        Each(identity, b => b.OnStartServer());
        if (!NetworkClient.active) return;
        identity.client = true;
        Each(identity, b => b.OnStartClient());
        if (identity.isOwned) Each(identity, b => b.OnStartAuthority());
    }

    public static void Destroy(GameObject obj)
    {
        NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
        if (identity != null) Unspawn(identity);
        UnityEngine.Object.Destroy(obj);
    }

    public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
    {
        conn.identity = player.GetComponent<NetworkIdentity>();
        Spawn(player, conn);
    }

    public static void ReplacePlayerForConnection(NetworkConnectionToClient conn, GameObject player, bool keepAuthority = false)
    {
        NetworkIdentity old = conn.identity;
        if (!keepAuthority && old != null && old.connectionToClient == conn) old.connectionToClient = null;
        AddPlayerForConnection(conn, player);
    }

    public static void Shutdown()
    {
        while (spawned.Count > 0) Destroy(spawned.Values.First().gameObject);
        connections.Clear();
        localConnection = null;
        active = false;
    }

    public static NetworkConnectionToClient ConnectRemote()
    {
        if (!active) { Debug.LogWarning("No server is running to connect to."); return null; }
        var conn = new NetworkConnectionToClient(nextConnectionId++);
        connections[conn.connectionId] = conn;
        NetworkManager.singleton.OnServerConnect(conn);
        if (connections.ContainsKey(conn.connectionId)) NetworkManager.singleton.OnServerAddPlayer(conn);
        return conn;
    }

    public static void SendCommand(NetworkConnectionToClient conn, NetworkBehaviour target, string method, params object[] args)
    {
        MethodInfo command = null;
        for (Type t = target.GetType(); command == null && t != null; t = t.BaseType)
            command = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length && m.IsDefined(typeof(CommandAttribute)));
        if (command == null) { Debug.LogWarning($"No Command {method} with {args.Length} arguments on {target.GetType().Name}"); return; }
        NetworkConnectionToClient previous = Weaved.caller;
        Weaved.caller = conn;
        try
        {
            ParameterInfo[] ps = command.GetParameters();
            command.Invoke(target, args.Select((a, i) => a is string s && ps[i].ParameterType != typeof(string) ? Convert.ChangeType(s, ps[i].ParameterType, CultureInfo.InvariantCulture) : a).ToArray());
        }
        catch (Exception e) { Debug.LogException(e is TargetInvocationException ? e.InnerException : e); }
        finally { Weaved.caller = previous; }
    }

    internal static bool IsSpawned(NetworkIdentity identity) => spawned.TryGetValue(identity.netId, out NetworkIdentity s) && ReferenceEquals(s, identity);

    internal static void Unspawn(NetworkIdentity identity)
    {
        if (!IsSpawned(identity)) return;
        spawned.Remove(identity.netId);
        if (identity.client) Each(identity, b => b.OnStopClient());
        Each(identity, b => b.OnStopServer());
        (identity.netId, identity.client, identity.connectionToClient) = (0, false, null);
    }

    internal static void SpawnObjects()
    {
        if (!active) return;
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            if (root.GetComponent<NetworkIdentity>() != null) Spawn(root);
    }

    internal static void Reset()
    {
        (active, localConnection, nextNetId, nextConnectionId) = (false, null, 1, 1);
        connections.Clear();
        spawned.Clear();
    }

    static void Each(NetworkIdentity identity, Action<NetworkBehaviour> callback)
    {
        foreach (NetworkBehaviour b in identity.GetComponents<NetworkBehaviour>())
            try { callback(b); } catch (Exception e) { Debug.LogException(e); }
    }
}

public static class NetworkClient
{
    public static bool active { get; internal set; }
    static readonly HashSet<GameObject> prefabs = new();
    public static void RegisterPrefab(GameObject prefab) => prefabs.Add(prefab);
    internal static void Reset() { active = false; prefabs.Clear(); }

    public static void Disconnect()
    {
        if (!active) return;
        if (NetworkServer.localConnection != null) NetworkServer.connections.Remove(NetworkServer.localConnection.connectionId);
        NetworkServer.localConnection = null;
        active = false;
        NetworkManager.singleton?.OnClientDisconnect();
    }
}

public static class NetworkTime
{
    // the only client is the host's own, in the same process: no round trip to measure
    public static double rtt => 0;
}
