// The host's part: builds the Main scene in code, as Unity would load it from the scene file, with blank
// placeholders (box meshes, plain materials, empty clips) for the art that is missing.
using System.Collections.Generic;
using System.Reflection;
using BeltezaGames;
using DranoVel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every object and serialized field of the Main scene that the game's scripts use. The newest build is kept in
/// Last, for the status line and the tests.
/// </summary>
public class MainScene
{
    /// <summary>
    /// The stair box mesh in Build spans -2.5 to 2.5, -0.5 to 0.5 and -1.5 to 1.5, so this 5 by 1
    /// by 3 collider matches it exactly. The first stair and the stair prefab both use it, and its
    /// top face sits at local y 0.5, where StairPrefab puts its slots.
    /// </summary>
    public static readonly Vector3 StairSize = new Vector3(5, 1, 3);

    public Material WaterMaterial;
    public GameObject GameplayUI;
    public GameObject ReviveUI;
    public GameObject GameOverUI;
    public GameObject RewardPanel;
    public GameObject GameNameTxt;
    public GameObject PlayBtn;
    public GameObject RestartBtn;
    public GameObject ShareBtn;
    public GameObject FreeCoinsBtn;
    public GameObject SoundOnBtn;
    public GameObject MusicOnBtn;
    /// <summary>
    /// Always three. BuildUI gives each one a child named Full as its first child and maps them to
    /// UIManager's heart_0 to heart_2 by index, and Status counts the hearts whose Full child is
    /// active. A different length needs all three places changed.
    /// </summary>
    public GameObject[] Hearts = new GameObject[3];
    public Text CoinsTxt;
    public Text BestScoreTxt;
    public Text DailyRewardTxt;
    public Text RewardTxt;
    public Image MagnetTimeImg;
    public Image ReviveCoverImg;
    public RawImage ShareImage;
    public Button DailyRewardBtn;
    public Animator SettingAnim;
    public Animator ServicesAnim;

    /// <summary>
    /// The buttons a player can press: each button's object, the UIManager method its click is wired to, and the
    /// argument that it passes.
    /// </summary>
    public readonly List<(GameObject Button, string Method, object[] Args)> Buttons = new List<(GameObject, string, object[])>();

    /// <summary>
    /// Null until Main is first built. Each build replaces it, so Program's Click and Status always
    /// read the newest scene's objects.
    /// </summary>
    public static MainScene Last { get; private set; }

    /// <summary>
    /// Registers the game's two scenes with the engine; the Character scene's contents are not part of this code.
    /// </summary>
    public static void Register()
    {
        // The builder runs Build each time Main is loaded and keeps the result in Last. Character
        // yields a single empty object.
        Host.RegisterScene("Main", () => Last = Build());
        Host.RegisterScene("Character", () => new GameObject("Character Scene"));
    }

    /// <summary>
    /// The order is fixed: the player first, then the prefabs and GameManager's fields, the UI, the
    /// other managers, and the water last. Every field is written by name through Set, which throws
    /// MissingFieldException when a script lacks that name, so a renamed serialized field stops the
    /// build instead of leaving a null.
    /// </summary>
    private static MainScene Build()
    {
        var scene = new MainScene();
        // One mesh is shared by the first stair, the stair prefab, the fading stair and every
        // character's stairMesh. Its extents are half of StairSize on each axis.
        var stairMesh = Box(new Vector3(-2.5f, -0.5f, -1.5f), new Vector3(2.5f, 0.5f, 1.5f));
        var stairMaterial = Plain(new Color(0.9f, 0.9f, 0.9f));

        // The player comes first, so its Start (PlayerPrepare) runs before GameManager's.
        BuildPlayer();

        var characters = new GameObject[2];
        for (int i = 0; i < characters.Length; i++)
        {
            // The colour depends on the index: character 0 is (1, 0, 0.2) and character 1 is (1,
            // 0.3, 0.2). No collider size is passed, so the character gets no collider.
            var character = Shape("Character" + i, Box(Vector3.one * -0.5f, Vector3.one * 0.5f), Plain(new Color(1, 0.3f * i, 0.2f)), null);
            var info = character.AddComponent<CharacterInfo>();
            info.stairMesh = stairMesh;
            // This is the stair material for the character: index 0 gives (0.8, 0.8, 0.9) and
            // index 1 gives (0.8, 0.6, 0.9).
            info.material = Plain(new Color(0.8f, 0.8f - 0.2f * i, 0.9f));
            // The array holds what Host.Prefab returns and is handed to CharacterManager further
            // down.
            characters[i] = Host.Prefab(character);
        }

        // Placed at the origin with a StairSize collider, so its top face is at y 0.5.
        var firstStair = Shape("FirstStair", stairMesh, stairMaterial, StairSize).transform;
        scene.WaterMaterial = Plain(new Color(0.2f, 0.5f, 0.9f));

        var game = new GameObject("GameManager").AddComponent<GameManager>();
        // The first of the three colours is the same as WaterMaterial's starting colour.
        Set(game, "waterColors", new[] { new Color(0.2f, 0.5f, 0.9f), new Color(0.1f, 0.7f, 0.6f), new Color(0.4f, 0.3f, 0.8f) });
        // The four frequencies add up to 0.75, and scoreToCreate rises 0, 20, 40, 60 across Coin,
        // Heart, Magnet and Mystery_Box.
        Set(game, "itemData", new[]
        {
            new ItemData { itemType = ItemType.Coin, frequency = 0.4f, scoreToCreate = 0 },
            new ItemData { itemType = ItemType.Heart, frequency = 0.1f, scoreToCreate = 20 },
            new ItemData { itemType = ItemType.Magnet, frequency = 0.1f, scoreToCreate = 40 },
            new ItemData { itemType = ItemType.Mystery_Box, frequency = 0.15f, scoreToCreate = 60 }
        });
        var events = new List<EventData>();
        // Every value of the enum gets frequency 0.25, however many values there are, so adding a
        // value to the enum raises the total.
        foreach (MysteryBoxEventType type in System.Enum.GetValues(typeof(MysteryBoxEventType)))
        {
            events.Add(new EventData { eventType = type, frequency = 0.25f });
        }
        Set(game, "mysteryBoxEventData", events.ToArray());
        // Two score bands that meet at 200. The later band moves faster (2 to 3 against 1 to 2)
        // and further (±2 against ±1.5), both within the stair's half width of 2.5.
        Set(game, "movingStairData", new[]
        {
            new MovingStairData { minScoreToCreate = 100, maxScoreToCreate = 200, minMovingSpeed = 1, maxMovingSpeed = 2, lerpType = new[] { LerpType.Linear, LerpType.EaseInOut }, frequency = 0.3f, limitLeft = -1.5f, limitRight = 1.5f },
            new MovingStairData { minScoreToCreate = 200, maxScoreToCreate = 100000, minMovingSpeed = 2, maxMovingSpeed = 3, lerpType = new[] { LerpType.EaseIn, LerpType.EaseOut }, frequency = 0.5f, limitLeft = -2, limitRight = 2 }
        });
        Set(game, "stairMaterial", stairMaterial);
        Set(game, "waterMaterial", scene.WaterMaterial);
        // Field names are built by suffix, so coin becomes coinExplodePrefab. Each of these
        // prefabs holds only a ParticleSystem.
        foreach (var effect in new[] { "coin", "mysteryBox", "bonusScore", "heart", "magnet", "cube" })
        {
            // The component, not its GameObject, is written, so each of these GameManager fields
            // must accept a ParticleSystem. FieldInfo.SetValue throws ArgumentException on a type
            // the field can't take.
            var particle = Host.Prefab(new GameObject(effect + "Explode")).AddComponent<ParticleSystem>();
            Set(game, effect + "ExplodePrefab", particle);
        }
        // Written as a Transform, unlike the prefabs, which are GameObjects.
        Set(game, "firstStair", firstStair);
        Set(game, "stairPrefab", StairPrefab(stairMesh, stairMaterial));
        // Same mesh as the stairs, white at alpha 0.6, and no collider, since no size is passed.
        var fadingStair = Shape("FadingStair", stairMesh, Plain(new Color(1, 1, 1, 0.6f)), null);
        fadingStair.AddComponent<FadingStairController>();
        Set(game, "fadingStairPrefab", Host.Prefab(fadingStair));
        // Of the five items only BonusScore carries a tag of its own. The others are Untagged, and
        // ItemController's itemType tells them apart.
        Set(game, "coinPrefab", ItemPrefab("Coin", ItemType.Coin, "Untagged"));
        Set(game, "mysteryBoxPrefab", ItemPrefab("MysteryBox", ItemType.Mystery_Box, "Untagged"));
        Set(game, "bonusScorePrefab", ItemPrefab("BonusScore", ItemType.Bonus_Score, "BonusScore"));
        Set(game, "heartPrefab", ItemPrefab("Heart", ItemType.Heart, "Untagged"));
        Set(game, "magnetPrefab", ItemPrefab("Magnet", ItemType.Magnet, "Untagged"));
        // The renderer gets a material but the object has no MeshFilter; the text comes from
        // TextMesh.
        var textMesh = new GameObject("TextMesh");
        textMesh.AddComponent<MeshRenderer>().sharedMaterial = Plain(Color.white);
        textMesh.AddComponent<TextMesh>();
        textMesh.AddComponent<TextMeshController>();
        Set(game, "textMeshPrefab", Host.Prefab(textMesh));
        // Two obstacles share a 0.7 square base and differ only in height, 0.7 and 1.
        Set(game, "obstaclePrefabs", new[] { ObstaclePrefab("Cube", 0.7f), ObstaclePrefab("Pillar", 1.0f) });

        // BuildUI is an instance method because it fills this scene's UI fields and Buttons, which
        // Program reads through Last.
        scene.BuildUI();

        // Each clip is an empty AudioClip that carries only its name.
        var sound = new GameObject("SoundManager").AddComponent<SoundManager>();
        sound.background = Clip("Background");
        sound.button = Clip("Button");
        sound.scored = Clip("Scored");
        sound.coin = Clip("Coin");
        sound.bonusScore = Clip("BonusScore");
        sound.item = Clip("Item");
        sound.obstacle = Clip("Obstacle");
        sound.fall = Clip("Fall");
        new GameObject("ScoreManager").AddComponent<ScoreManager>();
        new GameObject("CoinManager").AddComponent<CoinManager>();
        new GameObject("CharacterManager").AddComponent<CharacterManager>().characters = characters;
        // Stored in ShareManager's appUrl field. FacebookManager reads
        // ShareManager.Instance.AppUrl when it shares.
        Set(new GameObject("ShareManager").AddComponent<ShareManager>(), "appUrl", "https://play.google.com/store/apps/details?id=com.example.stairs");
        new GameObject("FacebookManager").AddComponent<FacebookManager>();
        var ads = new GameObject("AdManager").AddComponent<AdManager>();
        // A single rule, keyed on GameState.GameOver, with a count of 2 and a delay of 1.
        Set(ads, "showAdConfigs", new List<ShowAdConfig> { new ShowAdConfig { GamestateForShowAd = GameState.GameOver, GameStateCountForShowAd = 2, ShowAdDelay = 1 } });
        new GameObject("DailyRewardManager").AddComponent<DailyRewardManager>();

        // Neither a mesh nor a collider is given here. The plane sits 4 below the origin and 10
        // ahead of it.
        var water = Shape("WaterPlane", null, scene.WaterMaterial, null);
        water.transform.position = new Vector3(0, -4, 10);
        water.AddComponent<WaterPlaneGenerator>();
        return scene;
    }

    /// <summary>
    /// The ball stands on the first stair. The camera and the Respawn trigger ride under the trail, which follows
    /// the ball without its spin: the camera above and behind, the trigger two stairs back and down, so that it
    /// meets each stair the ball has passed. The trail still takes one spin step a frame, which tilts it further at
    /// faster hops and lifts the trigger; it is tall enough to meet the stairs at every hop speed.
    /// </summary>
    private static void BuildPlayer()
    {
        // No mesh or material, only a 0.8 cube collider. At y 1 it spans 0.6 to 1.4, just 0.1
        // above the first stair's top at 0.5.
        var player = Shape("Player", null, null, Vector3.one * 0.8f);
        player.tag = "Player";
        player.transform.position = new Vector3(0, 1, 0);
        // At local -0.49 the shadow starts at world y 0.51, which is 0.01 above the stair top, so
        // it does not lie in the stair face's plane.
        var shadow = Child("FakeShadow", player, new Vector3(0, -0.49f, 0));
        var trail = Child("Trail", player, Vector3.zero);
        var camera = Child("Main Camera", trail, new Vector3(0, 6, -8));
        camera.tag = "MainCamera";
        camera.transform.localRotation = Quaternion.Euler(30, 0, 0);
        camera.AddComponent<Camera>();
        // The starting world position is (0, -2, -6.5). Going 6.5 back is just past two stairs 3
        // deep each, and the 3-tall box spans y -3.5 to -0.5.
        var respawn = Child("Respawn", trail, new Vector3(0, -3, -6.5f));
        respawn.tag = "Respawn";
        var trigger = respawn.AddComponent<BoxCollider>();
        // Twenty wide, so it covers x -10 to 10, far beyond the stair's width of 5 and the moving
        // stairs' limits of ±2. A shifted stair still meets it.
        trigger.size = new Vector3(20, 3, 0.5f);
        trigger.isTrigger = true;
        var control = player.AddComponent<PlayerController>();
        // Both fields take the child's Transform, not its GameObject.
        Set(control, "fakeShadow", shadow.transform);
        Set(control, "trail", trail.transform);
    }

    private void BuildUI()
    {
        var canvas = new GameObject("Canvas");
        // CoinsTxt hangs straight under the canvas, outside every panel, so showing or hiding a
        // panel never hides it.
        CoinsTxt = Child("CoinsTxt", canvas, Vector3.zero).AddComponent<Text>();

        GameplayUI = Child("GameplayUI", canvas, Vector3.zero);
        var scoreTxt = Child("ScoreTxt", GameplayUI, Vector3.zero).AddComponent<Text>();
        // Each heart's first child is Full, and Status reads GetChild(0) to count the hearts.
        for (int i = 0; i < Hearts.Length; i++)
        {
            Hearts[i] = Child("Heart_" + i, GameplayUI, Vector3.zero);
            Child("Full", Hearts[i], Vector3.zero);
        }
        MagnetTimeImg = Child("MagnetTimeImg", GameplayUI, Vector3.zero).AddComponent<Image>();

        ReviveUI = Child("ReviveUI", canvas, Vector3.zero);
        ReviveCoverImg = Child("ReviveCoverImg", ReviveUI, Vector3.zero).AddComponent<Image>();
        ButtonChild("ReviveBtn", ReviveUI, "ReviveBtn");
        ButtonChild("SkipBtn", ReviveUI, "SkipBtn");
        // Hidden after its children are made, so they start active under an inactive parent.
        // GameplayUI and GameOverUI start shown.
        ReviveUI.SetActive(false);

        GameOverUI = Child("GameOverUI", canvas, Vector3.zero);
        GameNameTxt = Child("GameNameTxt", GameOverUI, Vector3.zero);
        GameNameTxt.AddComponent<Text>().text = "STAIRS";
        BestScoreTxt = Child("BestScoreTxt", GameOverUI, Vector3.zero).AddComponent<Text>();
        ShareImage = Child("ShareImage", GameOverUI, Vector3.zero).AddComponent<RawImage>();
        FreeCoinsBtn = ButtonChild("FreeCoinsBtn", GameOverUI, "FreeCoinsBtn");
        // This is the only button given a Button component, so Program.Click's interactable check
        // can hold back only this one. The others are pressable whenever they are active.
        DailyRewardBtn = ButtonChild("DailyRewardBtn", GameOverUI, "DailyRewardBtn").AddComponent<Button>();
        DailyRewardTxt = Child("DailyRewardText", DailyRewardBtn.gameObject, Vector3.zero).AddComponent<Text>();
        PlayBtn = ButtonChild("PlayBtn", GameOverUI, "PlayBtn");
        // Passes 0.5f as the single argument to UIManager.RestartBtn. The other buttons pass an
        // empty array.
        RestartBtn = ButtonChild("RestartBtn", GameOverUI, "RestartBtn", 0.5f);
        ShareBtn = ButtonChild("ShareBtn", GameOverUI, "ShareBtn");
        var services = Child("ServicesBtns", GameOverUI, Vector3.zero);
        ServicesAnim = services.AddComponent<Animator>();
        // These four are wired to methods with the same names as their objects.
        foreach (var name in new[] { "RateAppBtn", "FacebookBtn", "CharacterBtn", "SettingBtn" })
        {
            ButtonChild(name, services, name);
        }
        var settings = Child("SettingBtns", GameOverUI, Vector3.zero);
        SettingAnim = settings.AddComponent<Animator>();
        // Each on/off pair shares one method. Click uses the first active button of the pair in
        // build order, so whichever one is shown answers the command.
        SoundOnBtn = ButtonChild("SoundOnBtn", settings, "ToggleSound");
        var soundOffBtn = ButtonChild("SoundOffBtn", settings, "ToggleSound");
        MusicOnBtn = ButtonChild("MusicOnBtn", settings, "ToggleMusic");
        var musicOffBtn = ButtonChild("MusicOffBtn", settings, "ToggleMusic");
        ButtonChild("BackBtn", settings, "BackBtn");

        RewardPanel = Child("RewardPanel", canvas, Vector3.zero);
        RewardTxt = Child("RewardTxt", RewardPanel, Vector3.zero).AddComponent<Text>();
        var rewardedCoins = RewardPanel.AddComponent<RewardedCoinsController>();
        // RewardedCoinsController writes to RewardTxt through its coinsTxt field.
        Set(rewardedCoins, "coinsTxt", RewardTxt);
        RewardPanel.SetActive(false);

        var ui = canvas.AddComponent<UIManager>();
        // The keys are UIManager's field names. gameNameTxt takes the Text component while the
        // scene keeps the GameObject, and dailyRewardBtn takes the Button.
        var fields = new Dictionary<string, object>
        {
            { "gameplayUI", GameplayUI }, { "scoreTxt", scoreTxt }, { "coinsTxt", CoinsTxt },
            { "heart_0", Hearts[0] }, { "heart_1", Hearts[1] }, { "heart_2", Hearts[2] }, { "magnetTimeImg", MagnetTimeImg },
            { "reviveUI", ReviveUI }, { "reviveCoverImg", ReviveCoverImg }, { "gameOverUI", GameOverUI },
            { "gameNameTxt", GameNameTxt.GetComponent<Text>() }, { "bestScoreTxt", BestScoreTxt }, { "shareImage", ShareImage },
            { "freeCoinsBtn", FreeCoinsBtn }, { "dailyRewardBtn", DailyRewardBtn }, { "dailyRewardText", DailyRewardTxt },
            { "playBtn", PlayBtn }, { "restartBtn", RestartBtn }, { "shareBtn", ShareBtn },
            { "soundOnBtn", SoundOnBtn }, { "soundOffBtn", soundOffBtn }, { "musicOnBtn", MusicOnBtn }, { "musicOffBtn", musicOffBtn },
            { "rewardedCoinsControl", rewardedCoins }, { "settingAnim", SettingAnim }, { "servicesAnim", ServicesAnim }
        };
        foreach (var name in new[] { "servicesBtns_Show", "servicesBtns_Hide", "settingBtns_Hide", "settingBtns_Show" })
        {
            // The clip name is the key with its first letter raised, so servicesBtns_Show gives
            // ServicesBtns_Show. The field name keeps the lower-case key.
            fields.Add(name, new AnimationClip { name = char.ToUpper(name[0]) + name.Substring(1) });
        }
        foreach (var field in fields)
        {
            // Any key that UIManager lacks throws MissingFieldException and stops the build.
            Set(ui, field.Key, field.Value);
        }
    }

    /// <summary>
    /// A stair with its five slots on its top face, from the centre out.
    /// </summary>
    private static GameObject StairPrefab(Mesh mesh, Material material)
    {
        var stair = Shape("Stair", mesh, material, StairSize);
        var control = stair.AddComponent<StairController>();
        // These strings must match StairController's field names exactly, since Set looks them up
        // by name.
        var slots = new[] { "center", "middleLeft", "middleRight", "connerLeft", "connerRight" };
        // The x offsets pair with the names above: centre 0, middle ±1, corner ±2, all inside the
        // half width of 2.5. The y of 0.5 puts each slot on the top face.
        var xs = new[] { 0f, -1f, 1f, -2f, 2f };
        for (int i = 0; i < slots.Length; i++)
        {
            Set(control, slots[i], Child(slots[i], stair, new Vector3(xs[i], 0.5f, 0)).transform);
        }
        return Host.Prefab(stair);
    }

    /// <summary>
    /// Items stand on their pivot, half a unit wide, with a trigger around them.
    /// </summary>
    private static GameObject ItemPrefab(string name, ItemType type, string tag)
    {
        var item = Shape(name, Box(new Vector3(-0.25f, 0, -0.25f), new Vector3(0.25f, 0.5f, 0.25f)), Plain(Color.white), Vector3.one * 0.5f);
        item.tag = tag;
        // Raising the collider by 0.25 makes it span y 0 to 0.5, the same as the mesh, instead of
        // -0.25 to 0.25.
        item.GetComponent<BoxCollider>().center = Vector3.up * 0.25f;
        item.GetComponent<BoxCollider>().isTrigger = true;
        Set(item.AddComponent<ItemController>(), "itemType", type);
        return Host.Prefab(item);
    }

    private static GameObject ObstaclePrefab(string name, float height)
    {
        var size = new Vector3(0.7f, height, 0.7f);
        var obstacle = Shape(name, Box(new Vector3(-0.35f, 0, -0.35f), new Vector3(0.35f, height, 0.35f)), Plain(Color.black), size);
        obstacle.tag = "Finish";
        // Putting the centre at half the height lines the collider up with the mesh. The Pillar, 1
        // tall, gets centre 0.5 and spans 0 to 1.
        obstacle.GetComponent<BoxCollider>().center = Vector3.up * (height / 2);
        obstacle.GetComponent<BoxCollider>().isTrigger = true;
        obstacle.AddComponent<ObstacleController>();
        return Host.Prefab(obstacle);
    }

    /// <summary>
    /// An object with a mesh and a material, and a box collider of the given size when one is given.
    /// </summary>
    private static GameObject Shape(string name, Mesh mesh, Material material, Vector3? colliderSize)
    {
        var shape = new GameObject(name);
        // Mesh and material may be null, as for the player and the water; the filter and the
        // renderer are added all the same.
        shape.AddComponent<MeshFilter>().sharedMesh = mesh;
        shape.AddComponent<MeshRenderer>().sharedMaterial = material;
        if (colliderSize.HasValue)
        {
            shape.AddComponent<BoxCollider>().size = colliderSize.Value;
        }
        return shape;
    }

    /// <summary>
    /// A button under parent whose click calls the UIManager method with args.
    /// </summary>
    private GameObject ButtonChild(string name, GameObject parent, string method, params object[] args)
    {
        var button = Child(name, parent, Vector3.zero);
        // Recording the button here is what makes it reachable by Program.Click, which looks
        // buttons up by Method in this list.
        Buttons.Add((button, method, args));
        return button;
    }

    private static GameObject Child(string name, GameObject parent, Vector3 localPosition)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        // The offset is set after parenting, so it is relative to the parent.
        child.transform.localPosition = localPosition;
        return child;
    }

    private static Mesh Box(Vector3 min, Vector3 max)
    {
        var mesh = new Mesh();
        var vertices = new List<Vector3>();
        for (int i = 0; i < 8; i++)
        {
            // Each bit of i picks one axis: bit 0 for x, bit 1 for y, bit 2 for z, taking min when
            // the bit is 0 and max when it is 1. For example, i = 5 (binary 101) gives (max.x,
            // min.y, max.z).
            vertices.Add(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
        }
        mesh.SetVertices(vertices);
        // Thirty-six indices make two triangles for each of the six faces, all on submesh 0. For
        // example, 0, 2, 1 and 1, 2, 3 cover the face at min.z.
        mesh.SetTriangles(new List<int> { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 }, 0);
        return mesh;
    }

    private static Material Plain(Color color)
    {
        return new Material { color = color };
    }

    private static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }

    /// <summary>
    /// Writes a serialized field, as Unity does when it loads the scene.
    /// </summary>
    private static void Set(object target, string field, object value)
    {
        // Walks up the base types because GetField with NonPublic finds private fields only on the
        // type that declares them. The first type with the name wins.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
            {
                info.SetValue(target, value);
                return;
            }
        }
        // Reached only when no type in the chain has the field. The message names the target's own
        // type.
        throw new System.MissingFieldException(target.GetType().Name, field);
    }
}
