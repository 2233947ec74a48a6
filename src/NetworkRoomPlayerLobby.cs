using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NetworkRoomPlayerLobby : NetworkBehaviour
{
  [Header("UI")]
  [SerializeField]
  private GameObject lobbyUI;
  [SerializeField]
  private TMP_Text[] playerNameTexts = new TMP_Text[4];
  [SerializeField]
  private TMP_Text[] playerReadyTexts = new TMP_Text[4];
  [SerializeField]
  private TMP_Text gameModeText;
  [SerializeField]
  private TMP_Text gameMapText;
  [SerializeField]
  private TMP_Text lobbyCodeText;
  [SerializeField]
  private TMP_Text spectatorList;
  [SerializeField]
  private Button startGameButton;
  [SerializeField]
  private Button leftGameModeButton;
  [SerializeField]
  private Button rightGameModeButton;
  [SerializeField]
  private Button leftGameMapButton;
  [SerializeField]
  private Button rightGameMapButton;
  [SerializeField]
  private Toggle spectreToggle;

  [SyncVar(hook = nameof(HandleSpectreChange))]
  public bool isSpectre;
  [SyncVar(hook = nameof(HandleDisplayNameChanged))]
  public string DisplayName = "Loading...";
  [SyncVar(hook = nameof(HandleReadyStatusChanged))]
  public bool IsReady = false;
  [SyncVar(hook = nameof(HandleGameTypeChange))] [HideInInspector]
  public string SelectedGamemode = "Classic";
  [SyncVar(hook = nameof(HandleGameMapChange))] [HideInInspector]
  public string SelectedMap = "RS_Classic_01";

  private int gameModeIndex = 0;
  private int gameMapIndex = 0;
  // Is leader?
  private bool isLeader;
  public bool IsLeader
  {
    // Have my private bool set to my set variable for leader.
    set
    {
      // Only the leader sees the start, mode and map controls.
      this.startGameButton.gameObject.SetActive(value);
      this.leftGameModeButton.gameObject.SetActive(value);
      this.rightGameModeButton.gameObject.SetActive(value);
      this.leftGameMapButton.gameObject.SetActive(value);
      this.rightGameMapButton.gameObject.SetActive(value);

      isLeader = value;
    }
    // Get my private bool.
    get
    {
      return this.isLeader;
    }
  }

  private NetworkManagerMK room;

  private NetworkManagerMK Room
  {
    get
    {
      if (room != null)
      {
        return room;
      }
      // The cast result is cached. If it is null, the lookup is repeated on every access.
      return room = NetworkManager.singleton as NetworkManagerMK;
    }
  }

  // Start based off authority:

  public override void OnStartAuthority()
  {
    CmdSetDisplayName(PlayerNameInput.displayName);
    lobbyUI.SetActive(true);
  }

  // Start based off the client:
  public override void OnStartClient()
  {
    Room.RoomPlayers.Add(this);
    UpdateDisplay();
  }

  // Basically the opposite of OnStart:

  public override void OnStopClient()
  {
    Room.RoomPlayers.Remove(this);
    UpdateDisplay();
  }

  public void OnDestroy()
  {
    Room.RoomPlayers.Remove(this);
  }

  public void Disconnect()
  {
    if (isClient)
    {
      NetworkClient.Disconnect();
    }
    if (isServer)
    {
      NetworkServer.Shutdown();
    }
  }

  public void HandleReadyStatusChanged(bool oldValue, bool newValue) => UpdateDisplay();

  public void HandleDisplayNameChanged(string oldValue, string newValue) => UpdateDisplay();
  public void HandleGameTypeChange(string oldValue, string newValue) => UpdateDisplay();
  public void HandleGameMapChange(string oldValue, string newValue) => UpdateDisplay();
  public void HandleSpectreChange(bool oldValue, bool newValue) => UpdateDisplay();

  public void UpdateDisplay()
  {
    // Each client owns only one of these objects, so a SyncVar change on another player's object
    // redraws through the owned one; the owned UI is the only one left visible.
    if (!isOwned)
    {
      lobbyUI.SetActive(false);
      foreach (var player in Room.RoomPlayers)
      {
        if (player.isOwned)
        {
          player.UpdateDisplay();
          break;
        }
      }
      return;
    }
    lobbyUI.SetActive(true);

    spectreToggle.isOn = isSpectre;

    for (int i = 0; i < playerNameTexts.Length; i++)
    {
      playerNameTexts[i].text = "Waiting For Player...";
      playerReadyTexts[i].text = string.Empty;
    }
    spectatorList.text = "Spectators: ";

    int playerIndex = 0;
    bool spectator = false;
    for (int i = 0; i < Room.RoomPlayers.Count; i++)
    {
      // Check if they are a spectator and add them to the spectator list
      if (Room.RoomPlayers[i].isSpectre)
      {
        // The separator goes before every spectator except the first.
        if (spectator) spectatorList.text += ", ";
        spectatorList.text += Room.RoomPlayers[i].DisplayName;
        spectator = true;
      }
      else
      {
        // The number of non-spectators must not exceed the length of playerNameTexts, or this
        // index runs past the array.
        playerNameTexts[playerIndex].text = $"{Room.RoomPlayers[i].DisplayName}";
        playerReadyTexts[playerIndex].text = Room.RoomPlayers[i].IsReady ?
            "<color=green>Ready</color>" :
            "<color=red>Not Ready</color>";
        ++playerIndex;
      }

    }

    // Nothing is left to read when no room players remain, and indexing [0] would throw.
    if (Room.RoomPlayers.Count == 0) return;
    // The mode and map shown are those held by the first room player, the same entry CmdStartGame
    // treats as the leader.
    gameModeText.text = Room.RoomPlayers[0].SelectedGamemode;
    gameMapText.text = Room.RoomPlayers[0].SelectedMap;
    lobbyCodeText.text = Room.LobbyCode;

  }



  // CMDs
  [Command]
  // CMD = Client to Server.
  private void CmdSetDisplayName(string displayName)
  {
    // Server, set the display name that the player sent as this id.
    // This only executes on the server.
    // The sent, displayname will be seen by everyone, since the variable is synced across the network
    DisplayName = displayName;
  }

  [Command]
  public void CmdReadyUp()
  {
    // Each call flips the state, so two calls return it to where it started.
    IsReady = !IsReady;
    // Tell Lobby Stuff
    Room.NotifyPlayersOfReadyState();
  }

  [Command]
  public void CmdStartGame()
  {
    // Check If player is actually the leader
    // This is just to be safe, to REQUIRE server-side authorization for this to work.
    if (Room.RoomPlayers[0].connectionToClient != connectionToClient)
    {
      return;
    }

    Room.StartGame();
  }

  [Command]
  public void CmdChangeGamemode(int change)
  {
    var list = Room.OrderedGamemodes;
    // The index wraps at both ends: with 3 modes, 2 + 1 becomes 0 and 0 - 1 becomes 2.
    gameModeIndex += change;
    if (gameModeIndex > list.Count - 1)
    {
      gameModeIndex = 0;
    }
    else if (gameModeIndex < 0)
    {
      gameModeIndex = list.Count - 1;
    }
    SelectedGamemode = list[gameModeIndex];
    // A new mode starts at its first map. If the mode has no map entry, SelectedMap keeps its
    // previous value.
    gameMapIndex = 0;
    if (Room.GameModeAndMap.TryGetValue(SelectedGamemode, out string[] maps))
    {
      SelectedMap = maps[0];
    }
  }

  [Command]
  public void CmdChangeMap(int change)
  {
    if (Room.GameModeAndMap.TryGetValue(SelectedGamemode, out string[] maps))
    {
      gameMapIndex += change;
      if (gameMapIndex > maps.Length - 1)
      {
        gameMapIndex = 0;
      }
      else if (gameMapIndex < 0)
      {
        gameMapIndex = maps.Length - 1;
      }
      SelectedMap = maps[gameMapIndex];

    }
  }

  [Command]
  public void CmdChangeSpectre(bool change)
  {
    // Count the players that are not spectating
    int playercount = 0;
    foreach (var player in Room.RoomPlayers)
    {
      if (!player.isSpectre)
      {
        playercount++;
      }
    }
    // Only a current spectator is held back, and only while 4 or more players are not spectating.
    // The caller is redrawn so its toggle returns to the unchanged synced value.
    if (playercount >= 4 && isSpectre)
    {
      // Force Update the display to set it back if a spectator attempted to join the players whilst the lobby is full
      SrvForceUpdateDisplay();
      return;
    }
    isSpectre = change;
  }

  [TargetRpc]
  public void SrvForceUpdateDisplay()
  {
    UpdateDisplay();
  }
}
