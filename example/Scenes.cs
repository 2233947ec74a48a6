/*
 * Builds the game's objects in code. BuildPrefabs makes the GroundItem, DoughBall, Spectre,
 * GamePlayer and RoomPlayer prefabs, wires their serialized fields through Set, and keeps their
 * components in the static fields. BuildMenu and BuildKitchen are the scene builders that Setup
 * registers; they pass those prefabs on to the network manager, the oven and the lettuce. The
 * kitchen places its stations on a circle of radius 3 around the origin, so each one can be
 * reached by turning from spawn point 0.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Program
{
    /// <summary>
    /// Prefab components that the scene builders pass on. They stay null until BuildPrefabs has
    /// run.
    /// </summary>
    static GroundItem groundItem;
    static DoughBall doughBall;
    static NetworkGamePlayer gamePlayer;
    static NetworkRoomPlayerLobby roomPlayer;
    static Spectre spectre;

    /// <summary>
    /// Writes a named field through Engine.SetField. Many targets, such as Game.spawnPoints, are
    /// private serialized fields.
    /// </summary>
    static void Set(object o, string field, object v) => Engine.SetField(o, field, v);

    /// <summary>
    /// The parent is set before localPosition, so x, y and z are relative to it. Deactivation comes
    /// last, after placement.
    /// </summary>
    static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, float z = 0, bool active = true)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent);
        g.transform.localPosition = new Vector3(x, y, z);
        if (!active) g.SetActive(false);
        return g;
    }

    /// <summary>
    /// Adds a sphere collider of the given radius, then returns the existing T or adds one, so a T
    /// already on the object is not doubled.
    /// </summary>
    static T Ball<T>(GameObject g, float radius) where T : Component
    {
        g.AddComponent<SphereCollider>().radius = radius;
        return g.GetComponent<T>() ?? g.AddComponent<T>();
    }

    static TMP_Text Text(Transform parent, string name, string text = "")
    {
        var t = Go(name, parent).AddComponent<TMP_Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// The returned component sits on the new object itself. Its text is a child named label, so
    /// Screen prints the label under this object's name.
    /// </summary>
    static T Labelled<T>(Transform parent, string name, string label) where T : Component
    {
        var g = Go(name, parent);
        Text(g.transform, "label", label);
        return g.AddComponent<T>();
    }

    static void BuildPrefabs()
    {
        var gi = Engine.NewPrefab("GroundItem");
        groundItem = gi.AddComponent<GroundItem>();
        Ball<Rigidbody>(gi, 0.6f);
        var db = Engine.NewPrefab("DoughBall");
        doughBall = db.AddComponent<DoughBall>();
        Ball<Rigidbody>(db, 0.3f);
        spectre = Engine.NewPrefab("Spectre").AddComponent<Spectre>();

        var p = Engine.NewPrefab("GamePlayer");
        var pt = p.transform;
        var g = gamePlayer = p.AddComponent<NetworkGamePlayer>();
        Set(g, "playerRigidBody", Ball<Rigidbody>(p, 0.5f));
        // The camera object starts inactive. Spectre.Watch switches it on, and Screen marks the
        // player with an active camera as "(view)".
        var cam = Go("playerCamera", pt, 0, 0.4f, 0, false);
        var ct = cam.transform;
        Set(g, "playerCamera", cam.AddComponent<Camera>());
        Set(p.AddComponent<EffectControl>(), "playerCamera", cam);
        // Each of these texts is parented to the camera and stored in the NetworkGamePlayer field
        // of the same name.
        foreach (var n in new[] { "playerScoreText", "topText", "versionText", "promptText" }) Set(g, n, Text(ct, n));
        var menu = Go("gameMenu", ct, active: false);
        Text(menu.transform, "title", "Paused");
        Labelled<Button>(menu.transform, "resumeButton", "Resume");
        Set(g, "gameMenu", menu);
        var list = Go("playerList", ct, active: false);
        Set(g, "playerList", list);
        TMP_Text[] names = new TMP_Text[4], scores = new TMP_Text[4];
        // Four rows of name and score texts, the same count as the spawn points BuildKitchen
        // makes.
        for (int i = 0; i < 4; i++) { names[i] = Text(list.transform, "name" + i); scores[i] = Text(list.transform, "score" + i); }
        Set(g, "playerListNames", names);
        Set(g, "playerListScores", scores);
        // The bar's Image has no sprite and is sized 200 by 20 just below, so Screen lists it as
        // staminaBar 200/20.
        var bar = Go("staminaBar", ct);
        bar.AddComponent<Image>();
        ((RectTransform)bar.transform).sizeDelta = new Vector2(200, 20);
        Set(g, "staminaBar", bar);
        // The first-person item display hangs under the camera. The one stored as itemDisplay
        // hangs under the player root.
        Set(g, "itemFirstPersonDisplay", Go("itemFirstPersonDisplay", ct, 0.3f, -0.2f, 0.5f).AddComponent<ItemDisplay>());
        var nc = Go("nameCanvas", pt, 0, 1.2f, 0);
        Set(g, "nameCanvas", nc.AddComponent<Canvas>());
        var nt = Text(nc.transform, "nameText");
        Set(g, "nameText", nt);
        var nh = nc.AddComponent<NameTextHandler>();
        Set(nh, "nameText", nt);
        // The name label's background is the RectTransform of an empty child.
        Set(nh, "backgroundImage", (RectTransform)Go("background", nc.transform).transform);
        Set(g, "nameTextHandler", nh);
        Set(g, "itemDisplay", Go("itemDisplay", pt, 0.3f, 0.2f, 0.4f).AddComponent<ItemDisplay>());
        var body = Go("body", pt);
        var mr = body.AddComponent<MeshRenderer>();
        // Two material slots, both holding the default player material.
        mr.materials = new[] { Resources.Load<Material>("Materials/Player-Default"), Resources.Load<Material>("Materials/Player-Default") };
        var pc = body.AddComponent<PlayerColor>();
        pc.renderer = mr;
        Set(g, "playerColor", pc);
        Set(g, "groundItemPrefab", groundItem);
        Set(g, "doughBallPrefab", doughBall);

        var r = Engine.NewPrefab("RoomPlayer");
        roomPlayer = r.AddComponent<NetworkRoomPlayerLobby>();
        // Every lobby widget lives under lobbyUI, which starts inactive.
        var ui = Go("lobbyUI", r.transform, active: false);
        var u = ui.transform;
        Set(roomPlayer, "lobbyUI", ui);
        TMP_Text[] ready = new TMP_Text[4];
        names = new TMP_Text[4];
        for (int i = 0; i < 4; i++) { names[i] = Text(u, "playerName" + i); ready[i] = Text(u, "playerReady" + i); }
        Set(roomPlayer, "playerNameTexts", names);
        Set(roomPlayer, "playerReadyTexts", ready);
        foreach (var n in new[] { "spectatorList", "gameModeText", "gameMapText", "lobbyCodeText" }) Set(roomPlayer, n, Text(u, n));
        Labelled<Button>(u, "readyButton", "Ready Up");
        // Each pair is a field name and a button label. The button goes into the room player's
        // field of that name.
        foreach (var (n, l) in new[] { ("startGameButton", "Start Game"), ("leftGameModeButton", "< Mode"), ("rightGameModeButton", "Mode >"),
            ("leftGameMapButton", "< Map"), ("rightGameMapButton", "Map >") }) Set(roomPlayer, n, Labelled<Button>(u, n, l));
        Set(roomPlayer, "spectreToggle", Labelled<Toggle>(u, "spectreToggle", "Spectate"));
        Labelled<Button>(u, "leaveButton", "Leave");
    }

    static void BuildMenu()
    {
        var root = Go("MainMenu");
        var panel = Go("MenuPanel", root.transform);
        // The cursor-unlock component is on the panel, which MainMenu hides once a client
        // connects.
        panel.AddComponent<UnlockCursorOnMainMenu>();
        Text(panel.transform, "title", "Too Many Cooks");
        Labelled<Button>(panel.transform, "hostButton", "Host Lobby");
        Set(root.AddComponent<MainMenu>(), "menuPanel", panel);
        root.AddComponent<PlayerNameInput>();
        // The network manager is made only on the first menu build. A later menu load keeps the
        // existing singleton, which NetworkManager.Awake marked DontDestroyOnLoad.
        if (NetworkManager.singleton != null) return;
        var m = Go("NetworkManager").AddComponent<NetworkManagerMK>();
        Set(m, "menuScene", "Assets/Scenes/MainMenu.unity");
        Set(m, "roomPlayerPrefab", roomPlayer);
        Set(m, "gamePlayerPrefab", gamePlayer);
        Set(m, "spectrePrefab", spectre);
        Set(m, "groundItemPrefab", groundItem);
        // A non-empty LOBBY_SERVER_URL replaces the manager's LobbyServerUrl. If it is unset or
        // empty, the existing value is kept.
        var url = System.Environment.GetEnvironmentVariable("LOBBY_SERVER_URL");
        if (!string.IsNullOrEmpty(url)) m.LobbyServerUrl = url;
    }

    // The kitchen, seen from spawn point 0 (the origin, facing +z, camera 0.4 up; everything 3 away at camera height).
    // Turning right by one degree of yaw takes mouse DX 50 at sensitivity 1 (left: negative); yaw 0 meets nothing.
    //   yaw  -111 instant-rise dough   -87 grease bottle   -63 Cheese_Grater (a column, hit from -40 to +40 pitch)
    //        -39 Oven (owner 0)        -15 raw beef          15 kitchen knife    39 Lettuce    63 block cheese
    //         87 Taco                  111 TurnIn           135 CarrotBox       180 spawn point 1 (3 away)
    static Vector3 At(float yaw, float y = 0.4f) => Quaternion.Euler(0, yaw, 0) * new Vector3(0, y, 3);

    /// <summary>
    /// The station sits at At(yaw) and is turned by the same yaw, so its forward points away from
    /// the origin. Its collider radius is 0.4 unless one is given.
    /// </summary>
    static GameObject Station(string name, float yaw, float radius = 0.4f)
    {
        var g = Go(name);
        g.transform.position = At(yaw);
        g.transform.rotation = Quaternion.Euler(0, yaw, 0);
        g.AddComponent<SphereCollider>().radius = radius;
        return g;
    }

    static void BuildKitchen()
    {
        var game = Go("GameHandler").AddComponent<Game>();
        // Each tuple is (x, z, yaw). Spawn 1 at (0, 0, -3) faces 180, toward the origin. Spawns 2
        // and 3 sit 6 to either side, facing +x and -x.
        var spawns = new[] { (0f, 0f, 0f), (0f, -3f, 180f), (6f, 0f, 90f), (-6f, 0f, 270f) }.Select((s, i) =>
        {
            // Spawn points are children of GameHandler, so the tuple values are local to it.
            var t = Go("SpawnPoint" + i, game.transform, s.Item1, 0, s.Item2).transform;
            t.rotation = Quaternion.Euler(0, s.Item3, 0);
            return t;
        }).ToArray();
        Set(game, "spawnPoints", spawns);
        foreach (var (id, yaw) in new[] { (Item.ItemID.INSTANT_RISE_DOUGH, -111f), (Item.ItemID.GREASE_BOTTLE, -87f), (Item.ItemID.RAW_BEEF, -15f),
            (Item.ItemID.KITCHEN_KNIFE, 15f), (Item.ItemID.BLOCK_CHEESE, 63f) })
        {
            // These ground items get the same 0.6 collider radius as the GroundItem prefab.
            var gi = Station("GroundItem", yaw, 0.6f).AddComponent<GroundItem>();
            Set(gi, "item", new Item(id));
        }
        var grater = Go("Cheese_Grater");
        grater.transform.position = At(-63);
        // k from -5 to 5 makes 11 spheres of radius 0.4, spaced 0.5 apart above and below the
        // grater's height, so they overlap into one column. Every child is also named
        // Cheese_Grater.
        for (int k = -5; k <= 5; k++) Go("Cheese_Grater", grater.transform, 0, 0.5f * k, 0).AddComponent<SphereCollider>().radius = 0.4f;
        var oven = Station("Oven", -39).AddComponent<Oven>();
        // This oven belongs to player number 0.
        Set(oven, "playerOwnerNumber", 0);
        Set(oven, "groundItemPrefab", groundItem);
        Set(oven, "firePS", Go("firePS", oven.transform, active: false));
        var lettuce = Station("Lettuce", 39);
        lettuce.AddComponent<Rigidbody>();
        var sound = Go("randomSound", lettuce.transform).AddComponent<RandomSound>();
        // A single clip, so RandomSound always plays index 0.
        Set(sound, "clips", new[] { new AudioClip() });
        var l = lettuce.AddComponent<Lettuce>();
        Set(l, "groundItemPrefab", groundItem);
        Set(l, "randomSound", sound);
        Station("Taco", 87).AddComponent<Taco>();
        Set(Station("TurnIn", 111).AddComponent<TurnIn>(), "game", game);
        Station("CarrotBox", 135).AddComponent<CarrotBox>();
    }
}
