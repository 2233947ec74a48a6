using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the example does and plays it with typed lines.
public abstract class Session
{
    /// <summary>
    /// Holds all console output; Screen reads from its end.
    /// </summary>
    protected readonly StringWriter log = new();

    protected Session()
    {
        // Clears prefs so rebinds and names never carry between tests, which run one at a time.
        PlayerPrefs.DeleteAll();
        // Set before Setup so its output is captured too.
        Console.SetOut(log);
        // no lobby list server here unless a test starts one
        Environment.SetEnvironmentVariable("LOBBY_SERVER_URL", "http://127.0.0.1:1/tmc/lobbies");
        Program.Setup();
    }

    protected static void Type(params string[] lines)
    {
        foreach (string line in lines) Program.Run(line);
    }

    /// <summary>
    /// With no predicate, the first object of the type; null when there is none.
    /// </summary>
    protected static T Find<T>(Func<T, bool> where = null) where T : UnityEngine.Object =>
        UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(where ?? (_ => true));

    protected string Screen()
    {
        // Only the text the screen command writes after this offset is returned.
        int start = log.GetStringBuilder().Length;
        Program.Run("screen");
        return log.ToString().Substring(start);
    }

    // Ann hosts; each name joins as a remote player.
    protected static void Lobby(params string[] names)
    {
        Type("ui PlayerNameInput.SetPlayerName Ann", "ui NetworkManagerMK.StartHost", "frames 2");
        foreach (string name in names) Type("join " + name);
        Type("frames 2");
    }

    // Lobby, everyone ready, the leader starts the round.
    protected static void Round(params string[] names)
    {
        Lobby(names);
        Type("ui NetworkRoomPlayerLobby.CmdReadyUp");
        // Remote numbers follow join order from 1; the host is 0.
        for (int i = 1; i <= names.Length; i++) Type($"remote {i} CmdReadyUp");
        Type("ui NetworkRoomPlayerLobby.CmdStartGame", "frames 5");
    }

    // Turns the host's cook by that many degrees (right is positive) at sensitivity 1.
    protected static void Turn(float degrees) => Type($"mouse {degrees * 50} 0", "frames 2");
}
