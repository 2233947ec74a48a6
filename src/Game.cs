/*
 * Runs the round on the server. StartGame and AddNewPlayer put players on spawn points and let
 * them move and collide. UpdateGame records the taco's level, so a player who joins once the taco
 * is ready gets the turn-in hint. EndGame starts a coroutine that announces the top scorer and,
 * five seconds later, sends everyone back to the menu scene.
 */
using System.Collections;
using UnityEngine;
using Mirror;

public class Game : NetworkBehaviour
{
    [SerializeField] private Transform[] spawnPoints;
    private int tacoLevel;

    private NetworkManagerMK room;
    /// <summary>
    /// Caches the singleton cast to NetworkManagerMK. A null result is not cached, so it is looked
    /// up again on the next access.
    /// </summary>
    private NetworkManagerMK Room
    {
        get
        {
            if (room != null) { return room; }
            return room = NetworkManager.singleton as NetworkManagerMK;
        }
    }

    [Server]
    public void StartGame()
    {
        foreach (NetworkGamePlayer player in Room.GamePlayers)
        {
            PlacePlayer(player);
        }
    }

    [Server]
    public void AddNewPlayer(NetworkGamePlayer player)
    {
        PlacePlayer(player);
        if (tacoLevel == Taco.Taco_Ready)
        {
            player.ChangeTopText("Pick up the Taco and give it to the customer!");
        }
    }

    [Server]
    public void UpdateGame(Taco taco)
    {
        tacoLevel = taco.Level;
    }

    [Server]
    public void EndGame()
    {
        StartCoroutine(ReturnToLobby());
    }

    void PlacePlayer(NetworkGamePlayer player)
    {
        // Player numbers wrap around the spawn points: with four spawn points, player 5 uses spawn
        // 1.
        Transform spawnPoint = spawnPoints[player.PlayerNumber % spawnPoints.Length];
        player.SetPos(spawnPoint.position);
        player.SetRotation(spawnPoint.rotation);
        player.CanMove = true;
        player.CanCollide = true;
    }

    IEnumerator ReturnToLobby()
    {
        // the turn-in clears the winner's item (and its top text) after EndGame, so tell the winner a frame later
        yield return null;
        NetworkGamePlayer winner = null;
        foreach (NetworkGamePlayer player in Room.GamePlayers)
        {
            // On a tie, the player earlier in GamePlayers keeps the win.
            if (winner == null || player.Score > winner.Score) { winner = player; }
        }
        foreach (NetworkGamePlayer player in Room.GamePlayers)
        {
            player.ChangeTopText(winner.DisplayName + " wins!");
        }
        yield return new WaitForSeconds(5);
        Room.ServerChangeScene("Assets/Scenes/MainMenu.unity");
    }
}
