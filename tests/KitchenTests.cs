/*
 * Checks kitchen rules from the owned cook's side: the prompt for each station, taking and
 * dropping items, the oven's cooking and fire, cutting lettuce, grating cheese and filling the
 * taco. Each test starts a round with Bob, turns the owned cook to fixed yaws where stations lie
 * and asserts on held items, scores, dropped-item counts and screen text.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Item.ItemID;

public class KitchenTests : Session
{
    static NetworkGamePlayer Me => Find<NetworkGamePlayer>(p => p.isOwned);
    static NetworkGamePlayer Bob => Find<NetworkGamePlayer>(p => !p.isOwned);
    /// <summary>
    /// Reads the private topText field by reflection; flags 36 are Instance (4) plus NonPublic
    /// (32).
    /// </summary>
    static string Top(NetworkGamePlayer p) => ((TMP_Text)typeof(NetworkGamePlayer).GetField("topText", (System.Reflection.BindingFlags)36).GetValue(p)).text;
    /// <summary>
    /// Turns by the signed difference to the target yaw, folded into [-180, 180): from 350 to 10,
    /// (10 - 350) % 360 = -340, +540 = 200, % 360 = 200, -180 = 20. The +540 keeps the second %
    /// positive, since C# % keeps the dividend's sign.
    /// </summary>
    static void Face(float yaw) => Turn(((yaw - Me.transform.eulerAngles.y) % 360 + 540) % 360 - 180);
    static void E() => Type("key <Keyboard>/e", "frames 2");
    static void Take(float yaw) { Face(yaw); E(); }
    static void Hold(Item.ItemID id) => Me.item = new Item(id);
    static int Count(Item.ItemID id) => Object.FindObjectsOfType<GroundItem>().Count(g => g.item.ID == id);
    static void Punch(int n) { while (n-- > 0) Type("key <Mouse>/leftButton", "frames 30"); }
    void Sees(float yaw, string text) { Face(yaw); Assert.Contains(text, Screen()); }

    [Fact]
    public void MoveAndLookFollowSavedSensitivityAndSlider()
    {
        PlayerPrefs.SetFloat("Sensitivity", 2);
        Round("Bob");
        Type("mouse 500 0", "frames 2");
        // Saved sensitivity 2 turns 500 mouse units into 20 degrees; after the slider sets 1, the
        // next 500 units add only 10, giving 30.
        Assert.Equal(20, Me.transform.eulerAngles.y, 1);
        Type("ui NetworkGamePlayer.UpdateSens 1", "mouse 500 0", "frames 2");
        Assert.Equal(30, Me.transform.eulerAngles.y, 1);
        Type("stick 0 1", "frames 10", "stick 0 0");
        // Ten frames of full forward stick at yaw 30 end one unit along (sin 30°, 0, cos 30°) ≈
        // (0.5, 0, 0.87), printed as (0.5, 0.0, 0.9).
        Assert.Contains("player 0 Ann at (0.5, 0.0, 0.9)", Screen());
    }

    [Fact]
    public void PromptTellsWhatCanBeDoneWithWhatTheCookLooksAt()
    {
        Round("Bob");
        // Stations sit at fixed yaws from the cook's start: -15 raw beef, -39 oven, -63 grater, 87
        // taco, 111 customer.
        Sees(-15, "Press E to pick up Raw Beef");
        E();
        Sees(-39, "Press E to put Raw Beef in the oven");
        E();
        Sees(-39, "Press E to take Raw Beef out of the oven");
        Sees(180, "Press LeftButton to punch");
        Hold(GREASE_BOTTLE);
        Sees(-39, "Press E to start grease fire");
        E();
        Sees(-39, "The oven is on fire!");
        Hold(BLOCK_CHEESE);
        Sees(-63, "Look up and down to grate");
        Hold(BEEF);
        Sees(87, "Press E to put on taco");
        Hold(TACO);
        Sees(111, "Press E to give to customer");
    }

    [Fact]
    public void ItemsArePickedUpDroppedAndTakenFromTheCarrotBox()
    {
        Round("Bob");
        Take(-15);
        Assert.Equal(RAW_BEEF, Me.item.ID);
        string s = Screen();
        Assert.Contains("itemFirstPersonDisplay: raw-beef", s);
        Assert.Contains("Get the beef to your oven!", s);
        Take(135);
        Assert.Equal(CARROT, Me.item.ID);
        Assert.Equal(1, Count(RAW_BEEF));
        Type("key <Keyboard>/q", "frames 2");
        Assert.Equal(EMPTY, Me.item.ID);
        Assert.Equal(1, Count(CARROT));
    }

    [Fact]
    public void OvenTakesSwapsCooksBeefAndCatchesFire()
    {
        Round("Bob");
        var oven = Find<Oven>();
        Take(-15);
        Take(-39);
        Assert.Equal((EMPTY, RAW_BEEF), (Me.item.ID, oven.item.ID));
        E();
        Assert.Equal((RAW_BEEF, EMPTY), (Me.item.ID, oven.item.ID));
        E();
        // The knife taken at yaw 15 swaps with the beef in the oven, and E swaps them back so the
        // beef cooks.
        Take(15);
        Take(-39);
        Assert.Equal((RAW_BEEF, KITCHEN_KNIFE), (Me.item.ID, oven.item.ID));
        E();
        Type("frames 1560");
        Assert.Equal(BEEF, oven.item.ID);
        Assert.Equal(3300, Me.Score);
        Assert.Equal("Beef is cooked, put it on the Taco!", Top(Bob));
        Take(-87);
        Take(-39);
        Assert.True(oven.IsOnFire);
        Assert.Equal(EMPTY, oven.item.ID);
        Assert.Equal(1, Count(BEEF));
    }

    [Fact]
    public void OvenOnFireTakesNothingUntilTheFireDiesAfterTenSeconds()
    {
        Round("Bob");
        var oven = Find<Oven>();
        Take(-87);
        Take(-39);
        Take(-15);
        // After 480 frames the burning oven still refuses the beef; 20 more frames pass the ten
        // seconds in the test's name, and E then loads it with the fire out.
        Type("frames 480");
        Take(-39);
        Assert.Equal((RAW_BEEF, EMPTY), (Me.item.ID, oven.item.ID));
        Type("frames 20");
        E();
        Assert.False(oven.IsOnFire);
        Assert.Equal(RAW_BEEF, oven.item.ID);
    }

    [Fact]
    public void LettuceCutsScoreAndBecomeLettuceAfterTwentyAndPunchesPushIt()
    {
        Round("Bob");
        var lettuce = Find<Lettuce>();
        Face(39);
        Punch(1);
        Assert.NotEqual(Quaternion.Euler(0, 39, 0) * new Vector3(0, 0.4f, 3), lettuce.transform.position);
        Take(15);
        Face(39);
        Punch(1);
        // The first knife punch scores 100 and sets Damage to 0.05; the lettuce survives 19 such
        // punches, and the 20th, at 20 × 0.05 = 1.0, leaves a dropped LETTUCE item.
        Assert.Equal(100, Me.Score);
        Assert.Equal(0.05f, Find<Animator>(a => a.name == "lettuceAnimator").GetFloat("Damage"));
        Punch(18);
        Assert.True(lettuce != null);
        Punch(1);
        Assert.True(lettuce == null);
        Assert.Equal(1, Count(LETTUCE));
    }

    [Fact]
    public void GratingBlockCheeseGivesExactlyThreeShreddedCheesesWithPoints()
    {
        Round("Bob");
        Take(63);
        Sees(-63, "Look up and down to grate");
        for (int i = 0; i < 20; i++) Type("mouse 0 1500", "frames 1", "mouse 0 -1500", "frames 1");
        Assert.Equal(EMPTY, Me.item.ID);
        Assert.Equal(3, Count(SHREDDED_CHEESE));
        Assert.True(Me.Score >= 900);
    }

    [Fact]
    public void TacoTakesBeefLettuceAndThreeCheesesThenCanBePickedUp()
    {
        Round("Bob");
        var taco = Find<Taco>();
        Face(87);
        foreach (var id in new[] { BEEF, LETTUCE, SHREDDED_CHEESE, SHREDDED_CHEESE }) { Hold(id); E(); }
        // Beef, lettuce and two cheeses reach level 2 and 1400 points; the third cheese adds 200
        // and level 3, showing all three fillings.
        Assert.Equal((2, 1400), (taco.Level, Me.Score));
        Hold(SHREDDED_CHEESE);
        E();
        Assert.Equal((3, 1600), (taco.Level, Me.Score));
        Assert.All(new[] { "Beef", "Lettuce", "Cheese" }, n => Assert.True(Find<MeshRenderer>(r => r.name == n).enabled));
        Assert.Equal("Pick up the Taco and give it to the customer!", Top(Bob));
        Sees(87, "Press E to pick up Taco");
        E();
        Assert.Equal(TACO, Me.item.ID);
        Assert.True(taco == null);
    }
}
