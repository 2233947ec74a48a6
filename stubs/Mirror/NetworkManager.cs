// Stands in for Mirror's NetworkManager: the host's start, scene changes and the callbacks a game overrides
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror;

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager singleton { get; internal set; }
    public List<GameObject> spawnPrefabs = new();
    public int maxConnections = 100;
    public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);

    public virtual void Awake()
    {
        if (singleton != null && singleton != this)
        {
            Debug.LogWarning("Multiple NetworkManagers detected: the duplicate will be destroyed.");
            Destroy(gameObject);
            return;
        }
        singleton = this;
        DontDestroyOnLoad(gameObject);
    }

    public void StartHost()
    {
        if (NetworkServer.active || NetworkClient.active) { Debug.LogWarning("Server or Client already started."); return; }
        NetworkServer.active = true;
        OnStartServer();
        NetworkClient.active = true;
        OnStartClient();
        NetworkConnectionToClient host = NetworkServer.localConnection = new NetworkConnectionToClient(0);
        NetworkServer.connections[0] = host;
        NetworkServer.SpawnObjects();
        OnServerConnect(host);
        OnClientConnect();
    }

    /// <summary>
    /// In this stub the scene loads synchronously, and every player-less connection gets
    /// OnServerAddPlayer at once. Mirror loads the scene asynchronously and adds players when
    /// clients request them.
    /// </summary>
    public virtual void ServerChangeScene(string newSceneName)
    {
        if (string.IsNullOrWhiteSpace(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
        SceneManager.LoadScene(newSceneName);
        NetworkServer.SpawnObjects();
        OnServerSceneChanged(newSceneName);
        if (NetworkClient.active) OnClientSceneChanged();
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values.ToList())
            if (conn.identity == null) OnServerAddPlayer(conn);
    }

    public virtual void OnStartServer() { }
    public virtual void OnStartClient() { }
    public virtual void OnStopServer() { }
    public virtual void OnServerConnect(NetworkConnectionToClient conn) { }
    public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) { }
    public virtual void OnServerSceneChanged(string sceneName) { }
    public virtual void OnClientSceneChanged() { }
    public virtual void OnClientDisconnect() { }

    public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        if (conn.identity != null) NetworkServer.Destroy(conn.identity.gameObject);
        conn.identity = null;
    }

    /// <summary>
    /// This stub adds the host's player directly, where Mirror has the client send ready and
    /// add-player messages.
    /// </summary>
    public virtual void OnClientConnect()
    {
        NetworkConnectionToClient host = NetworkServer.localConnection;
        if (host != null && host.identity == null) OnServerAddPlayer(host);
    }

    public virtual void OnApplicationQuit()
    {
        if (NetworkClient.active) NetworkClient.Disconnect();
        if (!NetworkServer.active) return;
        OnStopServer();
        NetworkServer.Shutdown();
    }

    public static void ResetStatics()
    {
        NetworkServer.Reset();
        NetworkClient.Reset();
        singleton = null;
    }
}
