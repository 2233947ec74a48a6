/*
 * Plays whole rounds through typed input lines and checks scoring, stamina, knockback, dough
 * balls, pausing, rebinding, spectating, joining, leaving and player looks. Each test first calls
 * Round or Lobby from Session, drives keys, frames and mouse turns with Type, then reads Screen
 * text or scene objects.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Item.ItemID;

public class RoundTests : Session
{
    const string Punch = "key <Mouse>/leftButton";
    /// <summary>
    /// Returns the first player with that PlayerNumber, or null once none exists, as after a leave.
    /// </summary>
    static NetworkGamePlayer P(int n) => Find<NetworkGamePlayer>(p => p.PlayerNumber == n);
    /// <summary>
    /// Reads a private instance field through reflection; a wrong name makes GetField return null
    /// and the call throw.
    /// </summary>
    static T F<T>(object o, string n) => (T)o.GetType().GetField(n, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    /// <summary>
    /// Only the server's GroundItem counts, so a client copy of the drop cannot satisfy the check.
    /// </summary>
    static bool Dropped(Item.ItemID id) => Find<GroundItem>(g => g.item.ID == id && g.isServer) != null;

    [Fact]
    public void TurnInScoresEndsRoundTellsWinnerAndReturnsToLobby()
    {
        Round("Bob");
        // Bob starts at 1500, above the 1000 Ann earns, so the end message names Bob.
        P(1).Score = 1500;
        P(0).item = new Item(TACO);
        Turn(111);
        Type("key <Keyboard>/e", "frames 1");
        Assert.Equal(1000, P(0).Score);
        Assert.Contains("Bob wins!", Screen());
        // The round scene stays for 200 frames after the win; within 60 more the game is back in
        // the menu.
        Type("frames 200");
        Assert.Equal("RS_Classic_01", SceneManager.GetActiveScene().name);
        Type("frames 60");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Contains("lobbyUI: Ann | Not Ready | Bob | Not Ready", Screen());
    }

    [Fact]
    public void PunchCostsStaminaShownOnBarAndKnocksBackCookWhoDropsItem()
    {
        Round("Bob");
        P(1).item = new Item(CARROT);
        Turn(180);
        Type(Punch);
        Assert.Equal(92, P(0).Stamina);
        Assert.Contains("staminaBar 184/20", Screen());
        // The bar's green channel follows stamina as a fraction: 92 of 100 gives 0.92.
        Assert.Equal(.92f, Find<Image>(i => i.name == "staminaBar").color.g, 3);
        Type("frames 5");
        Assert.True(P(1).transform.position.z < -3.5f);
        Assert.Equal(EMPTY, P(1).item.ID);
        Assert.True(Dropped(CARROT));
    }

    [Fact]
    public void StaminaTiersCooldownRefillAndEmptyBar()
    {
        Round("Bob");
        var a = P(0);
        // Pairs of starting stamina and the cost of one punch at that level; pressing twice still
        // costs once, so the second press falls in the cooldown.
        foreach (var (s, cost) in new[] { (100f, 8f), (80f, 16f), (65f, 20f), (35f, 30f), (5f, 30f) })
        {
            a.Stamina = s;
            Type(Punch, Punch);
            Assert.Equal(s - cost, a.Stamina, 3);
            // The last pass at 5 skips the wait, leaving 5 - 30 = -25, and the next 50 frames
            // cover that cooldown.
            if (s > 5) Type("frames 41");
        }
        Type("frames 50", Punch);
        Assert.Equal(-10, a.Stamina, 2);
        Assert.Contains("staminaBar 0/20", Screen());
        Assert.Equal(new Color(1, 0, 0), Find<Image>(i => i.name == "staminaBar").color);
        Type("frames 400");
        Assert.Equal(100, a.Stamina);
    }

    [Fact]
    public void DoughBallKnocksBackOthersNotThrowerAndIsGoneAfterThreeHits()
    {
        Round("Bob");
        NetworkGamePlayer a = P(0), b = P(1);
        a.item = new Item(INSTANT_RISE_DOUGH);
        b.item = new Item(CARROT);
        Turn(180);
        Type("key <Keyboard>/e", "frames 30");
        Assert.True(b.transform.position.z < -3.5f);
        Assert.Equal(EMPTY, b.item.ID);
        Assert.True(Dropped(CARROT));
        var ball = Find<DoughBall>();
        a.item = new Item(LETTUCE);
        // Standing the thrower on the ball shows it does not hit its own thrower: Ann keeps the
        // lettuce.
        a.transform.position = ball.transform.position;
        Type("frames 20");
        Assert.Equal(LETTUCE, a.item.ID);
        for (int hit = 2; hit <= 3; hit++)
        {
            Assert.True(ball != null);
            b.transform.position = ball.transform.position;
            Type("frames 20");
        }
        // Unity's overloaded == reports the destroyed ball as null after its third hit.
        Assert.True(ball == null);
    }

    [Fact]
    public void EscapePausesUntilResumedAndTabShowsPlayerList()
    {
        Round("Bob");
        Type("key <Keyboard>/escape");
        // (.|\n)* lets the pattern span the lines between the pause text and the cursor state.
        Assert.Matches("Paused(.|\n)*cursor: free", Screen());
        Type("ui NetworkGamePlayer.UnpauseGame");
        Assert.DoesNotMatch("Paused|cursor: free", Screen());
        Type("hold <Keyboard>/tab");
        Assert.Contains("playerList: Ann | 0 | Bob | 0", Screen());
        Type("release <Keyboard>/tab");
        Assert.DoesNotContain("playerList", Screen());
    }

    [Fact]
    public void RebindMovesInteractToNewKeyAndPrompt()
    {
        // The saved rebind moves Interact to F before the round starts, so E then picks nothing
        // up.
        PlayerPrefs.SetString("Rebinds", "{\"bindings\":[{\"action\":\"Player/Interact\",\"path\":\"<Keyboard>/f\"}]}");
        Round("Bob");
        Turn(-15);
        Assert.Contains("Press F to pick up Raw Beef", Screen());
        Type("key <Keyboard>/e", "frames 1");
        Assert.Equal(EMPTY, P(0).item.ID);
        Type("key <Keyboard>/f", "frames 1");
        Assert.Equal(RAW_BEEF, P(0).item.ID);
    }

    [Fact]
    public void SpectatorWatchesOneCookAndMovesOnWhenItLeaves()
    {
        Lobby("Bob", "Cy");
        // The host spectates while Bob and Cy ready up; the view goes to Bob, then passes to Cy
        // once Bob leaves.
        Type("ui NetworkRoomPlayerLobby.CmdChangeSpectre true", "remote 1 CmdReadyUp", "remote 2 CmdReadyUp",
            "ui NetworkRoomPlayerLobby.CmdStartGame", "frames 5");
        var s = Screen();
        Assert.Matches(@"Bob at .*\(view\)", s);
        Assert.DoesNotMatch(@"Cy at .*\(view\)", s);
        Type("leave 1");
        Assert.Matches(@"Cy at .*\(view\)", Screen());
    }

    [Fact]
    public void LateJoinerGetsCookSpawnPointAndPlayerList()
    {
        Round("Bob");
        P(1).Score = 5;
        Type("join Cy", "frames 2");
        Assert.Contains("player 2 Cy at (6.0, 0.0, 0.0) yaw 90", Screen());
        Assert.True(P(2).CanMove);
        // Index 1 of the private name and score lists holds Bob.
        Assert.Equal("Bob", F<TMP_Text[]>(P(2), "playerListNames")[1].text);
        Assert.Equal("5", F<TMP_Text[]>(P(2), "playerListScores")[1].text);
    }

    [Fact]
    public void LeaverDropsHeldItem()
    {
        Round("Bob");
        P(1).item = new Item(CARROT);
        Type("leave 1", "frames 2");
        Assert.True(P(1) == null);
        Assert.True(Dropped(CARROT));
    }

    [Fact]
    public void LooksColourNameTagTurnAndWidth()
    {
        Round("Bob", "Cy", "Dee");
        string[] m = { "Player-Default", "Player2", "Player3", "Player4" };
        for (int i = 0; i < 4; i++)
            Assert.Equal(Resources.Load<Material>("Materials/" + m[i]).color, F<PlayerColor>(P(i), "playerColor").renderer.materials[1].GetColor("_PlayerColor"));
        var tag = F<Canvas>(P(1), "nameCanvas").transform;
        // Bob's name tag yaw follows the host's turn: 90 becomes 120 after turning 30 degrees.
        Assert.Equal(90, tag.eulerAngles.y, 1);
        Turn(30);
        Assert.Equal(120, tag.eulerAngles.y, 1);
        var bg = F<RectTransform>(F<NameTextHandler>(P(1), "nameTextHandler"), "backgroundImage");
        float w = bg.sizeDelta.x;
        Type("remote 1 CmdSetDisplayName Christopher");
        Assert.True(bg.sizeDelta.x > w);
    }
}
