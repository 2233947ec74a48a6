// Stands in for Mirror's attributes, NetworkIdentity, NetworkBehaviour, NetworkAnimator, NetworkWriter/Reader and the weaver's runtime calls
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Mirror;

/// <summary>
/// Behaviours read server, client and ownership flags from the NetworkIdentity NetworkServer
/// numbers; Weaved sets a synced field and, on an active client, calls its hook for a real change
/// unless that hook is already running; commands pass only when the target belongs to the recorded
/// caller, which Target and Untarget swap.
/// </summary>
public class SyncVarAttribute : Attribute { public string hook; }
public class CommandAttribute : Attribute { public bool requiresAuthority = true; }
public class ClientRpcAttribute : Attribute { }
public class TargetRpcAttribute : Attribute { }
public class ServerAttribute : Attribute { }
public class ServerCallbackAttribute : Attribute { }
public class ClientCallbackAttribute : Attribute { }
public class SceneAttribute : Attribute { }

public class NetworkIdentity : MonoBehaviour
{
    internal bool client;
    public uint netId { get; internal set; }
    public NetworkConnectionToClient connectionToClient { get; internal set; }
    public bool isOwned => connectionToClient != null && connectionToClient == NetworkServer.localConnection;
    void OnDestroy() => NetworkServer.Unspawn(this);
}

[RequireComponent(typeof(NetworkIdentity))]
public class NetworkBehaviour : MonoBehaviour
{
    public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
    public bool isServer => NetworkServer.active && netIdentity.netId != 0;
    public bool isClient => NetworkClient.active && netIdentity.client;
    public bool isOwned => netIdentity.isOwned;
    public NetworkConnectionToClient connectionToClient => netIdentity.connectionToClient;
    public virtual void OnStartServer() { }
    public virtual void OnStopServer() { }
    public virtual void OnStartClient() { }
    public virtual void OnStopClient() { }
    public virtual void OnStartAuthority() { }
}

public class NetworkAnimator : NetworkBehaviour
{
    public Animator animator;
    /// <summary>
    /// Sets the trigger only locally; Mirror's NetworkAnimator also sends it to the other side.
    /// </summary>
    public void SetTrigger(string triggerName) => animator.SetTrigger(triggerName);
}

public class NetworkWriter
{
    readonly List<byte> bytes = new();
    public void WriteInt(int value) => bytes.AddRange(BitConverter.GetBytes(value));
    public void WriteFloat(float value) => bytes.AddRange(BitConverter.GetBytes(value));
    public byte[] ToArray() => bytes.ToArray();
}

public class NetworkReader
{
    readonly byte[] bytes;
    int position;
    public NetworkReader(byte[] bytes) => this.bytes = bytes;
    public int ReadInt() => BitConverter.ToInt32(bytes, (position += 4) - 4);
    public float ReadFloat() => BitConverter.ToSingle(bytes, (position += 4) - 4);
}

public static class Weaved
{
    internal static NetworkConnectionToClient caller;
    static readonly NetworkConnectionToClient nobody = new(-1);
    static readonly HashSet<(object, FieldInfo)> hooking = new();
    static NetworkConnectionToClient Caller => caller ?? NetworkServer.localConnection;

    public static void Set<T>(object target, T value, RuntimeFieldHandle handle)
    {
        FieldInfo field = FieldInfo.GetFieldFromHandle(handle);
        T old = (T)field.GetValue(target);
        field.SetValue(target, value);
        string hook = field.GetCustomAttribute<SyncVarAttribute>().hook;
        if (EqualityComparer<T>.Default.Equals(old, value) || !NetworkClient.active || hook == null || !hooking.Add((target, field))) return;
        try
        {
            MethodInfo method = field.DeclaringType.GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, new[] { typeof(T), typeof(T) });
            ((Action<T, T>)Delegate.CreateDelegate(typeof(Action<T, T>), target, method ?? throw new MissingMethodException(field.DeclaringType.Name, hook)))(old, value);
        }
        finally { hooking.Remove((target, field)); }
    }

    public static bool Command(NetworkBehaviour target, string method)
    {
        if (Caller != null && target.connectionToClient == Caller) return true;
        Debug.LogWarning($"Trying to send command for object without authority. {target.GetType().Name}.{method}");
        return false;
    }

    public static NetworkConnectionToClient Target(NetworkBehaviour target)
    {
        NetworkConnectionToClient previous = caller;
        caller = target.connectionToClient ?? nobody;
        return previous;
    }

    public static bool Active(bool server) => server ? NetworkServer.active : NetworkClient.active;

    public static void Untarget(NetworkConnectionToClient previous) => caller = previous;
}
