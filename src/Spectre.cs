/*
 * A spectator's network object. On each client it survives scene loads and joins the manager's
 * spectre list. The owner's copy watches one game player by turning that player's camera on and
 * their third-person view off. Update starts on player 0 whenever nothing is watched, and the
 * server's ForceNextCamera moves on to the next player.
 */
using UnityEngine;
using Mirror;

public class Spectre : NetworkBehaviour
{
    [SyncVar] public string DisplayName = "Loading...";
    public bool isLeader;
    private NetworkGamePlayer watched;

    private NetworkManagerMK room;
    private NetworkManagerMK Room
    {
        get
        {
            if (room != null) { return room; }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    [Server]
    public void SetDisplayName(string displayName)
    {
        DisplayName = displayName;
    }

    public override void OnStartClient()
    {
        DontDestroyOnLoad(gameObject);
        Room.AddToSpectrePlayers(this);
    }

    public override void OnStopClient()
    {
        Watch(null);
        Room.GameSpectres.Remove(this);
    }

    public void OnDestroy()
    {
        Room.GameSpectres.Remove(this);
    }

    void Update()
    {
        if (isOwned && watched == null && Room.GamePlayers.Count > 0)
        {
            Watch(Room.GamePlayers[0]);
        }
    }

    [TargetRpc]
    public void ForceNextCamera(int index)
    {
        int count = Room.GamePlayers.Count;
        // Nothing happens unless this client owns the Spectre and is watching the player at index.
        // With 3 players, index 2 moves to (2 + 1) % 3 = 0. With one player, Watch(null) runs, and
        // Update picks player 0 again on the next frame.
        if (!isOwned || index >= count || Room.GamePlayers[index] != watched) { return; }
        Watch(count > 1 ? Room.GamePlayers[(index + 1) % count] : null);
    }

    void Watch(NetworkGamePlayer player)
    {
        if (watched != null)
        {
            watched.playerCamera.gameObject.SetActive(false);
            watched.TurnThirdPersonOnOff(true);
        }
        watched = player;
        if (watched != null)
        {
            watched.playerCamera.gameObject.SetActive(true);
            watched.TurnThirdPersonOnOff(false);
        }
    }
}
