/*
 * Checks the lobby through the Session helpers: slot and spectator lists, ready toggles, game mode
 * and map stepping, who may start a round and who spawns as what, leaving, and the lobby code the
 * NetworkManagerMK host fetches from a LobbyServer process; the last two tests check Item on its
 * own. Remote players act through "remote N" command lines and the host through "ui" calls.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LobbyTests : Session
{
    static NetworkManagerMK Room => (NetworkManagerMK)NetworkManager.singleton;
    static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void NameTypedIsHostsNameInLobbyAndRound()
    {
        Lobby("Bob");
        Assert.Contains("lobbyUI: Ann | Not Ready | Bob", Screen());
        Type("ui NetworkRoomPlayerLobby.CmdReadyUp", "remote 1 CmdReadyUp", "ui NetworkRoomPlayerLobby.CmdStartGame", "frames 5");
        Assert.Contains("player 0 Ann at", Screen());
    }

    [Fact]
    public void HostGetsLobbyCodeFromServerAndQuitRemovesIt()
    {
        // Binding port 0 lets the system choose a free port, which is released so the server
        // process can bind it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        var server = Process.Start(new ProcessStartInfo("dotnet", $"LobbyServer.dll {port}") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
        try
        {
            // Waits for the server's startup line so the host's POST cannot arrive before it
            // listens.
            Assert.Contains("listening", server.StandardOutput.ReadLine());
            Room.LobbyServerUrl = $"http://127.0.0.1:{port}/tmc/lobbies";
            Type("ui NetworkManagerMK.StartHost", "frames 2");
            // Eight capital letters, as the server generates, rather than the NULLNULL shown when
            // no server answers.
            Assert.Matches("^[A-Z]{8}$", Room.LobbyCode);
            Assert.NotEqual("NULLNULL", Room.LobbyCode);
            string s = Screen();
            Assert.Contains("| " + Room.LobbyCode, s);
            Assert.Contains("startGameButton", s);
            Assert.Contains("rightGameMapButton", s);
            Type("quit");
        }
        finally { server.Kill(); }
        // The server answers DELETE with 200 only when that port held a lobby, so this proves the
        // host registered port 4999 and removed it on quitting.
        Assert.Contains("DELETE /tmc/lobbies/4999 -> 200", server.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void LobbyCodeStaysNullWithoutServer()
    {
        Lobby();
        Assert.Contains("Error during POST request", log.ToString());
        Assert.Contains("| NULLNULL", Screen());
    }

    [Fact]
    public void RemotesJoinWithNamesAndFifthSpectates()
    {
        Lobby("Bob", "Cy", "Di", "Ed");
        // Four player slots fill in joining order and the fifth joiner lands among the spectators.
        Assert.Contains("lobbyUI: Ann | Not Ready | Bob | Not Ready | Cy | Not Ready | Di | Not Ready | Spectators: Ed |", Screen());
    }

    [Fact]
    public void ReadyToggleShowsReadyAndNotReady()
    {
        Lobby("Bob");
        Type("remote 1 CmdReadyUp");
        Assert.Contains("Ann | Not Ready | Bob | Ready |", Screen());
        Type("remote 1 CmdReadyUp");
        Assert.Contains("Bob | Not Ready |", Screen());
    }

    [Fact]
    public void ModeAndMapStepBothWaysWrappingAndModeWithoutMapsKeepsMap()
    {
        Room.GameModeAndMap["Classic"] = new[] { "RS_Classic_01", "RS_Two" };
        Lobby();
        string Step(string what, int by) { Type($"ui NetworkRoomPlayerLobby.CmdChange{what} {by}"); return Screen(); }
        // Classic has two maps, so +1 and -1 wrap; Grocery Rush keeps RS_Two and ignores map
        // steps, and going back to Classic restarts at its first map.
        Assert.Contains("| Classic | RS_Two |", Step("Map", 1));
        Assert.Contains("| Classic | RS_Classic_01 |", Step("Map", 1));
        Assert.Contains("| Classic | RS_Two |", Step("Map", -1));
        Assert.Contains("| Grocery Rush | RS_Two |", Step("Gamemode", -1));
        Assert.Contains("| Grocery Rush | RS_Two |", Step("Map", 1));
        Assert.Contains("| Classic | RS_Classic_01 |", Step("Gamemode", 1));
        Assert.Contains("| Classic | RS_Two |", Step("Map", 1));
    }

    [Fact]
    public void SpectatorToggleAndNoRejoiningFourPlayers()
    {
        Lobby("Bob", "Cy", "Di", "Ed");
        Type("ui NetworkRoomPlayerLobby.CmdChangeSpectre true");
        string s = Screen();
        Assert.Contains("Bob | Not Ready | Cy | Not Ready | Di | Not Ready | Waiting For Player... | Spectators: Ann, Ed", s);
        Assert.Contains("[x] Spectate", s);
        // Ed takes the slot Ann freed and readies, so Ann's request to stop spectating finds all
        // four slots full and she stays a spectator.
        Type("remote 4 CmdChangeSpectre false", "remote 4 CmdReadyUp", "ui NetworkRoomPlayerLobby.CmdChangeSpectre false");
        s = Screen();
        Assert.Contains("Di | Not Ready | Ed | Ready | Spectators: Ann |", s);
        Assert.Contains("[x] Spectate", s);
    }

    [Fact]
    public void StartMakesGamePlayersAndSpectatorsInKitchen()
    {
        Lobby("Bob", "Cy");
        // Cy spectates and so gets a Spectre instead of a game player; Ann and Bob ready up, the
        // host starts, and Tab is held so the player list reaches the screen.
        Type("remote 2 CmdChangeSpectre true", "ui NetworkRoomPlayerLobby.CmdReadyUp", "remote 1 CmdReadyUp", "ui NetworkRoomPlayerLobby.CmdStartGame", "frames 5", "stick 0 1", "frames 10", "stick 0 0", "hold <Keyboard>/tab", "frames 2");
        Assert.Equal("RS_Classic_01", Scene);
        string s = Screen();
        Assert.Contains("player 0 Ann at (0.0, 0.0, 1.0)", s);
        Assert.Contains("player 1 Bob at (0.0, 0.0, -3.0) yaw 180", s);
        Assert.Contains("playerList: Ann | 0 | Bob | 0", s);
        Assert.True(Find<NetworkGamePlayer>(p => p.isOwned).isLeader);
        Assert.True(Find<Spectre>(p => p.DisplayName == "Cy") != null);
    }

    [Fact]
    public void StartNeedsTwoReadyPlayersAndTheLeader()
    {
        Lobby();
        // Starting fails alone and again with Bob not ready; then Bob is ready but his own start
        // is refused, and the host's start loads the map.
        Type("ui NetworkRoomPlayerLobby.CmdReadyUp", "ui NetworkRoomPlayerLobby.CmdStartGame", "join Bob", "frames 2", "ui NetworkRoomPlayerLobby.CmdStartGame");
        Assert.Equal("MainMenu", Scene);
        Type("remote 1 CmdReadyUp", "remote 1 CmdStartGame", "frames 2");
        Assert.Equal("MainMenu", Scene);
        Type("ui NetworkRoomPlayerLobby.CmdStartGame", "frames 2");
        Assert.Equal("RS_Classic_01", Scene);
    }

    [Fact]
    public void RemoteLeavingIsDroppedAndHostLeavingReturnsToMenu()
    {
        Lobby("Bob", "Cy");
        Type("leave 1", "frames 2");
        Assert.Contains("Ann | Not Ready | Cy | Not Ready | Waiting", Screen());
        Type("ui NetworkRoomPlayerLobby.Disconnect", "frames 2");
        Assert.Contains("MenuPanel: Too Many Cooks", Screen());
    }

    [Fact]
    public void ItemsUpgradeAndKeepCookTimes()
    {
        // Raw beef upgrades to beef and block cheese to shredded cheese; the default cook time of
        // 31 is replaced by a second constructor argument.
        Assert.Equal(Item.ItemID.BEEF, new Item(Item.ItemID.RAW_BEEF).UpgradeToNextItem().ID);
        Assert.Equal(Item.ItemID.SHREDDED_CHEESE, new Item(Item.ItemID.BLOCK_CHEESE).UpgradeToNextItem().ID);
        Assert.Equal(31f, new Item(Item.ItemID.RAW_BEEF).TimeToCook);
        Assert.Equal(5f, new Item(Item.ItemID.RAW_BEEF, 5f).TimeToCook);
    }

    [Fact]
    public void ItemReadsBackAsWritten()
    {
        var w = new NetworkWriter();
        // WriteItem and ReadItem round-trip the ID, cook time and both grating amounts.
        w.WriteItem(new Item(Item.ItemID.BLOCK_CHEESE, 7f) { AmountGrated = 120f, NumTimesGrated = 2f });
        var i = new NetworkReader(w.ToArray()).ReadItem();
        Assert.Equal((Item.ItemID.BLOCK_CHEESE, 7f, 120f, 2f), (i.ID, i.TimeToCook, i.AmountGrated, i.NumTimesGrated));
    }
}
