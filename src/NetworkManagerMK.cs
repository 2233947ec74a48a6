/*
 * Coordinates a networked lobby-and-match flow on top of Mirror's NetworkManager. On server start
 * it loads spawnable prefabs and registers the session with a lobby service over HTTP, storing the
 * returned lobby code. On the menu scene it spawns lobby players, and when the leader starts a map
 * it swaps every lobby player for a game player or spectator, numbering the game players.
 * Returning to the menu reverses the swap. GamePlayers and GameSpectres are filled through
 * AddToGamePlayers and AddToSpectrePlayers, and lookups like FindPlayer read them.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;

/// <summary>
/// This seems to handle most stuff
/// </summary>


public class NetworkManagerMK : NetworkManager
{
    /// <summary>
    /// Compared against the active scene's path, not its name, in OnServerAddPlayer and StartGame.
    /// </summary>
    [Scene]
    [SerializeField] private string menuScene = string.Empty;

    [Header("Room")]
    [SerializeField] private NetworkRoomPlayerLobby roomPlayerPrefab;
    /// <summary>
    /// Both ready checks refuse to start while numPlayers is below this.
    /// </summary>
    [SerializeField] private int minPlayers = 2;
    
    [Header("Game")]
    [SerializeField] private NetworkGamePlayer gamePlayerPrefab;
    [SerializeField] private Spectre spectrePrefab;
    [SerializeField] private GroundItem groundItemPrefab;

    public static string DisplayName = "Loading...";
    public string VersionText = "Too Many Cooks Alpha v. 3_01";
    /// <summary>
    /// Placeholder until getLobbyCode succeeds; it stays unchanged if the request fails.
    /// </summary>
    public string LobbyCode = "NULLNULL";
    public string LobbyServerUrl = "https://lobbies.example/tmc/lobbies";

    public List<string> OrderedGamemodes = new() {"Classic","Grocery Rush"};
    /// <summary>
    /// Maps a game mode name to its map scene names; only one mode has maps listed here.
    /// </summary>
    public Dictionary<string, string[]> GameModeAndMap = new() 
    { {"Classic", new string[] {"RS_Classic_01"} }};

    /// <summary>
    /// Lobby players on the server; OnServerDisconnect removes from it and OnStopServer clears it.
    /// </summary>
    public List<NetworkRoomPlayerLobby> RoomPlayers { get; } = new List<NetworkRoomPlayerLobby>();
    public List<NetworkGamePlayer> GamePlayers { get; } = new List<NetworkGamePlayer>();
    public List<Spectre> GameSpectres { get; } = new List<Spectre>();

    /// <summary>
    /// Static, so listeners can subscribe without holding a reference to the manager instance.
    /// </summary>
    public static event Action OnClientConnected;
    public static event Action OnClientDisconnected;

    public override void OnStartServer()
    {
        // The server takes its spawnable prefabs from the same Resources folder that OnStartClient
        // registers on clients, so both sides agree on the set.
        spawnPrefabs=Resources.LoadAll<GameObject>("SpawnablePrefabs").ToList();
        StartCoroutine(getLobbyCode());
    }

    /// <summary>
    /// Registers this server with the lobby service by POSTing a JSON body with port 4999 and a
    /// private flag. On success it reads "lobbycode" from the response and asks the first room
    /// player to refresh its display so the code appears. Connection or protocol errors are only
    /// logged, leaving LobbyCode at its previous value.
    /// </summary>
    IEnumerator getLobbyCode()
    {
        string url = LobbyServerUrl;
        string jsonData =
            "{" +
                "\"port\": 4999, " +
                "\"name\": \"A TMC Game\", " +
                "\"is_private\": 1" +
            "}";
        byte[] jsonToSend = System.Text.Encoding.UTF8.GetBytes(jsonData);
        using (UnityWebRequest webRequest = new UnityWebRequest(url, "POST"))
        {
            webRequest.uploadHandler = new UploadHandlerRaw(jsonToSend);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");

            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError($"<color=red>Error during POST request: {webRequest.error}</color>");
            }
            else
            {
                Debug.Log($"<color=green>POST Request Successful!</color> Status Code: {webRequest.responseCode}");
                string jsonResponse = webRequest.downloadHandler.text;

                Debug.Log("Received Data:\n" + jsonResponse);
                JObject json = JObject.Parse(jsonResponse);
                LobbyCode = (string)json["lobbycode"];
                // Guarded because the response can arrive before any lobby player has joined.
                if (RoomPlayers.Count > 0) RoomPlayers[0].UpdateDisplay();
            }
        }
    }

    /// <summary>
    /// Registers every prefab from the shared Resources folder so this client can instantiate
    /// objects the server spawns.
    /// </summary>
    public override void OnStartClient()
    {
        var spawnablePrefabs = Resources.LoadAll<GameObject>("SpawnablePrefabs");

        foreach (var prefab in spawnablePrefabs)
        {
            NetworkClient.RegisterPrefab(prefab);
        }

    }

    public override void OnClientConnect()
    {
        base.OnClientConnect();

        OnClientConnected?.Invoke();
        Debug.Log($"Client Connected To Server!!!");
    }
    public override void OnClientDisconnect()
    {
        base.OnClientDisconnect();

        OnClientDisconnected?.Invoke();
        Debug.Log($"Client Disconnected From Server!!!");
        Debug.Log($"ActiveHost: " + NetworkServer.activeHost);
        // A host's own client also disconnects when it stops; returning here keeps the menu from
        // being re-enabled in that case, and only remote clients get it back.
        if (NetworkServer.activeHost) return;
        MainMenu mainMenu = FindObjectOfType<MainMenu>();
        if(mainMenu!=null) mainMenu.EnableMenuStuff();
    }
    public override void OnServerConnect(NetworkConnectionToClient conn)
    {
        // Rejects the connection without calling the base method once the server already has
        // maxConnections players.
        if (numPlayers >= maxConnections)
        {
            conn.Disconnect();
            return;
        }
        Debug.Log("Server Recieved Client!!!");
    }
    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        Debug.Log("Server Lost Client!!!");

        // GetComponent returns null for non-lobby player objects, and List.Remove(null) then
        // leaves RoomPlayers unchanged. The bool from NotifyPlayersOfReadyState is discarded here.
        if (conn.identity != null)
        {
            var player = conn.identity.GetComponent<NetworkRoomPlayerLobby>();

            RoomPlayers.Remove(player);

            NotifyPlayersOfReadyState();
        }

        base.OnServerDisconnect(conn);
    }
    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        Scene scene = SceneManager.GetActiveScene();
        // On the menu scene a lobby player is created; in any other scene a late joiner gets a
        // game player directly.
        if (scene.path == menuScene)
        {
            // The first lobby player on an empty list becomes leader.
            bool isLeader = RoomPlayers.Count == 0;

            NetworkRoomPlayerLobby roomPlayerInstance;
            roomPlayerInstance = Instantiate(roomPlayerPrefab);
            roomPlayerInstance.IsLeader = isLeader;

            // A connection arriving when four players already exist joins as a spectator; for
            // example the fifth joiner gets isSpectre set.
            if(numPlayers == 4)
            {
                roomPlayerInstance.isSpectre = true;
            }

            NetworkServer.AddPlayerForConnection(conn, roomPlayerInstance.gameObject);
        }
        else
        {
            NetworkGamePlayer gamePlayerInstance;
            gamePlayerInstance = Instantiate(gamePlayerPrefab);
            // Numbered by the current game-player count, so with three game players the newcomer
            // gets number 3.
            gamePlayerInstance.PlayerNumber = GamePlayers.Count;
            NetworkServer.AddPlayerForConnection(conn, gamePlayerInstance.gameObject);
            FindFirstObjectByType<Game>().AddNewPlayer(gamePlayerInstance);
            gamePlayerInstance.UpdatePlayerListNames(false);
        }
        
    }
    public override void OnStopServer()
    {
        RoomPlayers.Clear();
    }

    /// <summary>
    /// True only with enough players and every lobby player ready, spectators included.
    /// </summary>
    public bool NotifyPlayersOfReadyState()
    {
        if (numPlayers < minPlayers) return false;

        foreach (var player in RoomPlayers)
        {
            if (!player.IsReady) return false;
        }
        return true;
    }
    /// <summary>
    /// Like NotifyPlayersOfReadyState but ignores spectators' ready flags; StartGame uses this one.
    /// </summary>
    private bool IsReadyToStart()
    {
        if (numPlayers < minPlayers) return false;

        foreach (var player in RoomPlayers)
        {
            if (!player.IsReady && !player.isSpectre) return false;
        }
        return true;
    }

    /// <summary>
    /// Swaps player objects before delegating to Mirror's scene change, which is called exactly
    /// once on every path. Menu to a map starting with "RS" turns lobby players into spectators or
    /// game players; a map back to the menu scene path turns game players and spectators into lobby
    /// players, keeping names and leader flags.
    /// </summary>
    public override void ServerChangeScene(string newSceneName)
    {
        Debug.Log("ServerChangeScene was called " + newSceneName);
        if (SceneManager.GetActiveScene().name == "MainMenu" && newSceneName.StartsWith("RS"))
        {
            // Starts at one less than the count of non-spectators so the backwards loop hands out
            // numbers from the top down. With RoomPlayers [A, S(spectator), B, C] the count is 3,
            // so C gets 2, B gets 1, S is skipped, and A gets 0.
            int playerNumberPrecountSpectres = -1;
            foreach (var p in RoomPlayers)
            {
                if (!p.isSpectre) playerNumberPrecountSpectres++;
            }

            // Going from Menu to Ingame

            // Create NetworkGamePlayer for each NetworkRoomPlayer
            for (var i=RoomPlayers.Count-1; i>=0; i--)
            {
                NetworkConnectionToClient conn = RoomPlayers[i].connectionToClient;
                if (RoomPlayers[i].isSpectre)
                {
                    Spectre spectreInstance = Instantiate(spectrePrefab);
                    spectreInstance.SetDisplayName(RoomPlayers[i].DisplayName);
                    if (RoomPlayers[i].IsLeader) spectreInstance.isLeader = true;
                    // The old lobby object is destroyed and the new object replaces it on the same
                    // connection, keeping client authority.
                    NetworkServer.Destroy(conn.identity.gameObject);
                    NetworkServer.ReplacePlayerForConnection(conn, spectreInstance.gameObject, true);
                }
                else
                {
                    NetworkGamePlayer gamePlayerInstance = Instantiate(gamePlayerPrefab);
                    gamePlayerInstance.SetDisplayName(RoomPlayers[i].DisplayName);
                    gamePlayerInstance.PlayerNumber=playerNumberPrecountSpectres;
                    playerNumberPrecountSpectres--;
                    if (RoomPlayers[i].IsLeader) gamePlayerInstance.isLeader = true;
                    NetworkServer.Destroy(conn.identity.gameObject);
                    NetworkServer.ReplacePlayerForConnection(conn, gamePlayerInstance.gameObject, true);
                }
                
            }
        }
        else if (SceneManager.GetActiveScene().name.StartsWith("RS") && newSceneName==("Assets/Scenes/MainMenu.unity"))
        {
            // Delete NetworkGamePlayers
            for (var i = GamePlayers.Count - 1; i >= 0; i--)
            {
                NetworkConnectionToClient conn = GamePlayers[i].connectionToClient;
                NetworkRoomPlayerLobby roomPlayerInstance = Instantiate(roomPlayerPrefab);
                roomPlayerInstance.DisplayName = GamePlayers[i].DisplayName;
                roomPlayerInstance.IsLeader=GamePlayers[i].isLeader;
                NetworkServer.Destroy(conn.identity.gameObject);
                NetworkServer.ReplacePlayerForConnection(conn, roomPlayerInstance.gameObject,true);
                Debug.Log("Added new RoomPlayer at Game Finish");
            }
            // With no spectators the scene change happens here and the method returns, so the
            // spectator loop never runs.
            if (GameSpectres.Count <= 0)
            {
                Debug.Log("Room Players Count: "+RoomPlayers.Count);
                base.ServerChangeScene(newSceneName);
                return;
            }
            for (var i = GameSpectres.Count - 1; i >= 0; i--)
            {
                NetworkConnectionToClient conn = GameSpectres[i].connectionToClient;
                NetworkRoomPlayerLobby roomPlayerInstance = Instantiate(roomPlayerPrefab);
                roomPlayerInstance.DisplayName = GameSpectres[i].DisplayName;
                roomPlayerInstance.IsLeader = GameSpectres[i].isLeader;
                NetworkServer.Destroy(conn.identity.gameObject);
                NetworkServer.ReplacePlayerForConnection(conn, roomPlayerInstance.gameObject, true);
                Debug.Log("Added new RoomPlayer at Game Finish");
            }
        }
        Debug.Log("Room Players Count: " + RoomPlayers.Count);
        base.ServerChangeScene(newSceneName);
    }
    /// <summary>
    /// After the server loads a map starting with "RS", finds the root object named "GameHandler",
    /// starts its Game, then refreshes each game player's name list. After returning to the menu
    /// scene path, it resets the menu object.
    /// </summary>
    public override void OnServerSceneChanged(string sceneName)
    {
        Debug.Log("OnServerSceneChanged was called "+sceneName);
        if (sceneName.StartsWith("RS"))
        {
            var scene = SceneManager.GetActiveScene();
            foreach (GameObject rootObject in scene.GetRootGameObjects())
            {
                if (rootObject.name == "GameHandler")
                {
                    rootObject.GetComponent<Game>().StartGame();
                    foreach(NetworkGamePlayer networkGamePlayer in GamePlayers)
                    {
                        networkGamePlayer.UpdatePlayerListNames(true);
                    }
                }
            }
        }
        if(sceneName==("Assets/Scenes/MainMenu.unity"))
        {
            var scene = SceneManager.GetActiveScene();
            foreach (GameObject rootObject in scene.GetRootGameObjects())
            {
                if (rootObject.name == "MainMenu")
                {
                    rootObject.GetComponent<MainMenu>().DisableStuffForNewGame();
                }
            }
        }
        base.OnServerSceneChanged(sceneName);
    }
    /// <summary>
    /// Clients compare the scene name rather than its path, unlike the server-side check.
    /// </summary>
    public override void OnClientSceneChanged()
    {
        if (SceneManager.GetActiveScene().name == "MainMenu")
        {
            var scene = SceneManager.GetActiveScene();
            foreach (GameObject rootObject in scene.GetRootGameObjects())
            {
                if (rootObject.name == "MainMenu")
                {
                    rootObject.GetComponent<MainMenu>().DisableStuffForNewGame();
                }
            }
        }
        base.OnClientSceneChanged();
    }

    /// <summary>
    /// Searches the active scene's root objects for one named "MainMenu" and resets it for a new
    /// game, the same search the scene-change callbacks perform inline.
    /// </summary>
    void DisableMainMenuStuff()
    {
        var scene = SceneManager.GetActiveScene();
        foreach (GameObject rootObject in scene.GetRootGameObjects())
        {
            if (rootObject.name == "MainMenu")
            {
                rootObject.GetComponent<MainMenu>().DisableStuffForNewGame();
            }
        }
    }
    /// <summary>
    /// Runs only on the menu scene and only when IsReadyToStart passes. The leader's SelectedMap
    /// becomes the scene name, which triggers the lobby-to-game branch of ServerChangeScene when it
    /// starts with "RS".
    /// </summary>
    public void StartGame()
    {
        if (SceneManager.GetActiveScene().path == menuScene)
        {
            if (!IsReadyToStart()) return;

            NetworkRoomPlayerLobby leader=null;
            foreach(NetworkRoomPlayerLobby player in RoomPlayers)
            {
                if (player.IsLeader) leader = player;
            }
            ServerChangeScene(leader.SelectedMap);
        }
    }

    /// <summary>
    /// Linear search by PlayerNumber; returns null when no game player has that number, which
    /// callers such as Oven use to tell whether an owner is present.
    /// </summary>
    public NetworkGamePlayer FindPlayer(int playerNumber)
    {
        foreach(NetworkGamePlayer p in GamePlayers)
        {
            if (p.PlayerNumber == playerNumber) return p;
        }
        return null;
    }
    public void AddToGamePlayers(NetworkGamePlayer player)
    {
        // New entries go to the front, so list order is the reverse of registration order.
        GamePlayers.Insert(0, player);
    }
    public void AddToSpectrePlayers(Spectre player)
    {
        GameSpectres.Insert(0, player);
    }

    public override void OnApplicationQuit()
    {
        // Only a running server removes its lobby listing.
        if (NetworkServer.active)
        {
            StartCoroutine(deleteServerFromList());
        }
        base.OnApplicationQuit();
    }

    /// <summary>
    /// Deletes this server's lobby listing by sending DELETE to the lobby URL with the same port
    /// 4999 used at registration; the outcome is only logged.
    /// </summary>
    IEnumerator deleteServerFromList()
    {
        string url = LobbyServerUrl + "/4999";
        using (UnityWebRequest webRequest = new UnityWebRequest(url, "DELETE"))
        {
            webRequest.downloadHandler = new DownloadHandlerBuffer();

            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError($"<color=red>Error during DELETE request: {webRequest.error}</color>");
            }
            else
            {
                Debug.Log($"<color=green>DELETE Request Successful!</color> Status Code: {webRequest.responseCode}");
            }
        }
    }

}
