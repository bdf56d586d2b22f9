// The example host's scenes, built as the Unity scene files would be: every serialized field the
// scripts read is set before the objects are activated, prefabs sit under an inactive holder and
// the placeholder art is blank.
using System;
using System.Collections.Generic;
using System.Linq;
using TapjoyUnity.Internal;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the Game scene and keeps what a host needs to drive and read it: the controller, both end
/// screens, the ad countdown, each named button with the action it stands for, and every recorded
/// Animator.
/// </summary>
public class GameScene
{
    public GameController game;
    public GameObject looserScreen;
    public GameObject victoryScreen;
    public Image adCountdown;
    /// <summary>
    /// Keyed by object name, so a repeated name overwrites the earlier entry. Press is the only way
    /// these actions run, because the Button component holds none.
    /// </summary>
    public readonly Dictionary<string, (Button button, Action press)> buttons = new Dictionary<string, (Button, Action)>();
    /// <summary>
    /// Filled by Add, plus one added by hand for the combo value text. Show prints the triggers and
    /// then clears them, so each call reports only what was set since the previous call.
    /// </summary>
    public readonly List<Animator> animators = new List<Animator>();

    /// <summary>
    /// Top-level objects. Make leaves them inactive until the loop at the end of Build activates
    /// them in the order they were made.
    /// </summary>
    private readonly List<GameObject> roots = new List<GameObject>();

    public static GameScene Load()
    {
        var scene = new GameScene();
        // Host.LoadScene destroys the previous scene's objects and then runs Build at once. The
        // scene is therefore complete, with Awake and OnEnable already sent, when Load returns;
        // Start waits for the next frame.
        Host.LoadScene("Game", scene.Build);
        return scene;
    }

    // Built inactive, so that no Awake runs before its fields are set.
    private GameObject Make(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        // A root stays inactive here. A child is switched on at once but does not wake: its root
        // is still inactive, so activeInHierarchy stays false until the root is activated.
        if (parent == null)
        {
            roots.Add(go);
        }
        else
        {
            go.transform.parent = parent;
            go.SetActive(true);
        }
        return go;
    }

    private T Add<T>(string name, Transform parent) where T : Component, new()
    {
        var component = Make(name, parent).AddComponent<T>();
        // Only Animators made through Add are recorded for Show. Ones added with AddComponent,
        // such as the pickup model's, are not.
        if (component is Animator animator)
        {
            animators.Add(animator);
        }
        return component;
    }

    private Pickup MakePickup(string name, PickupType type, Color color, Transform holder, GameObject explosion)
    {
        var pickup = Add<Pickup>(name, holder);
        // Kinematic, so Physics.Step does not make it fall. The body also lets the stub physics
        // pass the child model's trigger hits up to this root, so the Pickup gets OnTriggerEnter.
        pickup.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        var model = Make("model", pickup.transform);
        model.AddComponent<MeshRenderer>();
        var collider = model.AddComponent<SphereCollider>();
        collider.isTrigger = true;
        // A solid sphere of radius 0.3, such as the cone's, touches this one once the centres are
        // closer than 1 + 0.3 = 1.3.
        collider.radius = 1f;
        model.AddComponent<Animator>();
        pickup.type = type;
        pickup.color = color;
        pickup.model = model.transform;
        pickup.submodels = new MeshRenderer[0];
        pickup.modelRotiation = new Vector3(0, 1, 0);
        pickup.bombExplosionPrefab = explosion;
        return pickup;
    }

    private Button MakeButton(string name, Transform parent, Action press)
    {
        // Press checks this button's interactable flag and visibility before calling the stored
        // action.
        var button = Add<Button>(name, parent);
        buttons[name] = (button, press);
        return button;
    }

    private void Build()
    {
        var camera = Make("Main Camera");
        camera.AddComponent<Camera>();
        // The stub's ScreenToWorldPoint adds the screen point to this position, with screen x, y
        // and depth going to world z, y and x. A point at depth 16 therefore lands on world x 0.
        camera.transform.position = new Vector3(-16, 0, 0);

        // Never activated, so nothing under it wakes. Instantiate copies a prefab as a new root
        // and activates it by the prefab's own activeSelf, which Make left true, so the copies
        // wake.
        var prefabs = Make("Prefabs").transform;
        var ring = Make("Block", prefabs);
        ring.AddComponent<MeshFilter>();
        ring.AddComponent<MeshRenderer>().materials = new[] { new Material(), new Material() };
        ring.AddComponent<Block>();
        var cone = Make("Cone", prefabs);
        cone.AddComponent<MeshRenderer>();
        cone.AddComponent<SphereCollider>().radius = 0.3f;
        var explosion = Make("Explosion", prefabs);

        var ui = Make("Canvas").transform;
        var background = Make("Background").AddComponent<BackgroundAnimator>();
        background.levelColors = new List<Color> { new Color(0.1f, 0.1f, 0.2f), new Color(0.2f, 0.1f, 0.1f), new Color(0.1f, 0.2f, 0.1f) };

        var level = Make("Level").AddComponent<LevelExecutor>();
        level.levelText = Add<TextMeshProUGUI>("LevelText", ui);
        level.currentLevelText = Add<TextMeshProUGUI>("CurrentLevel", ui);
        level.nextLevelText = Add<TextMeshProUGUI>("NextLevel", ui);

        var generator = Make("BlockGenerator").AddComponent<BlockGenerator>();
        generator.blockPrefab = ring;
        generator.conePrefab = cone;
        generator.transparentMaterial = new Material { color = new Color(1, 1, 1, 0.5f) };

        Make("Player").AddComponent<Player>();

        game = Make("GameController").AddComponent<GameController>();
        game.camera = camera;
        // Reads Resources/ColorPreset.json beside the program; when that file is missing the
        // preset is null.
        game.objectsColorPreset = Resources.Load<ElementsColorPreset>("ColorPreset");
        looserScreen = Make("LooserScreen", ui);
        // Hidden before the Canvas is activated. This screen and everything added to it below stay
        // unwoken until it is shown, and until then Press refuses its buttons.
        looserScreen.SetActive(false);
        adCountdown = Add<Image>("AdCountdown", looserScreen.transform);
        var adAnim = looserScreen.AddComponent<ContinueForAdAnim>();
        adAnim.image = adCountdown;
        // The method group is bound to this controller. The button's interactable flag is what
        // Show reports as whether the player can pay.
        game.continueButton = MakeButton("ContinueForCoins", looserScreen.transform, game.ContinueForCoins);
        game.continueText = Add<TextMeshProUGUI>("ContinueText", looserScreen.transform);
        MakeButton("ContinueForAd", looserScreen.transform, game.ContinueForAd);
        MakeButton("Restart", looserScreen.transform, game.Restart);
        victoryScreen = Make("VictoryScreen", ui);
        victoryScreen.SetActive(false);
        victoryScreen.AddComponent<TextMeshProUGUI>();
        game.victoryScreen = victoryScreen;
        game.looserScreen = looserScreen;
        game.touchEffectPrefab = Make("TouchEffect", prefabs);
        game.blockSoundPrefab = Make("BlockSound", prefabs);
        game.coinSoundPrefab = Make("CoinSound", prefabs);
        // Adding a RectTransform replaces the plain Transform and keeps its parent. An x scale of
        // 0 makes Show print "progress 0.00" at the start.
        game.levelProgressIndicator = Make("Progress", ui).AddComponent<RectTransform>();
        game.levelProgressIndicator.localScale = new Vector3(0, 1, 1);
        game.pointsText = Add<TextMeshProUGUI>("Points", ui);
        game.soundImage = Add<Image>("SoundImage", ui);
        game.soundOnSprite = new Sprite { name = "sound on" };
        game.soundOfSprite = new Sprite { name = "sound off" };
        game.soundImage.sprite = game.soundOnSprite;
        game.soundText = Add<TextMeshProUGUI>("SoundText", ui);
        game.soundText.text = "Sound ON";
        game.closeOne1 = Add<Animator>("CloseOne1", ui);
        game.closeOne2 = Add<Animator>("CloseOne2", ui);
        game.coinPrefab = MakePickup("Coin", PickupType.Coin, new Color(1, 0.85f, 0), prefabs, explosion);
        game.bombPrefab = MakePickup("Bomb", PickupType.Bomb, Color.black, prefabs, explosion);
        MakeButton("StartGame", ui, game.StartGame);
        MakeButton("ResetProgress", ui, game.ResetProgress);
        MakeButton("ChangeSound", ui, game.ChangeSound);

        var combo = Make("Combo").AddComponent<Combo>();
        combo.comboImage = Add<Image>("ComboImage", ui);
        combo.comboImage.gameObject.SetActive(false);
        combo.comboImageFrames = Enumerable.Range(0, 3).Select(i => new Sprite { name = "combo " + i }).ToArray();
        combo.animDelay = 0.1f;
        combo.comboPanel = Add<Animator>("ComboPanel", ui).gameObject;
        combo.comboTexts = Add<Animator>("ComboTexts", ui).gameObject;
        combo.coinsReward = Add<Animator>("CoinsReward", ui).gameObject;
        combo.coins = Enumerable.Range(0, 5).Select(i => Make("RewardCoin" + i, ui)).ToList();
        combo.comboValueText = Add<TextMeshProUGUI>("ComboValue", combo.comboTexts.transform);
        // Added with AddComponent rather than Add, so it is recorded here by hand.
        animators.Add(combo.comboValueText.gameObject.AddComponent<Animator>());
        combo.comboProgress = Make("ComboProgress", ui).AddComponent<RectTransform>();

        Make("TapjoyUnityInit").AddComponent<TapjoyUnityInit>();
        Make("FPS").AddComponent<FPSDisplay>();

        // Activated in order: the background before the level executor, whose Awake sets it.
        foreach (var root in roots.Where(r => r != prefabs.gameObject))
        {
            // Each activation sends Awake and then OnEnable through that root's active subtree.
            // Roots made earlier in Build, starting with the camera, are therefore awake before
            // later ones.
            root.SetActive(true);
        }
    }

    /// <summary>
    /// Presses a named button, which does nothing while it is hidden or not interactable.
    /// </summary>
    public bool Press(string name)
    {
        // Returns false for an unknown name, a button that is not interactable, or one under an
        // inactive object such as the hidden loser screen. Otherwise the action runs at once,
        // before any further frame.
        if (!buttons.TryGetValue(name, out var entry) || !entry.button.interactable || !entry.button.gameObject.activeInHierarchy)
        {
            return false;
        }
        entry.press();
        return true;
    }

    /// <summary>
    /// Formats currentStartMod1..currentEndMod1 to three decimals, for example "0.250..0.750",
    /// adding the hazard range when badEnabled is set. A null or destroyed block gives "none",
    /// since destroyed objects compare equal to null.
    /// </summary>
    private static string Arc(Block block)
    {
        if (block == null)
        {
            return "none";
        }
        var arc = $"{block.currentStartMod1:0.000}..{block.currentEndMod1:0.000}";
        return block.badEnabled ? arc + $" hazard {block.currentBadStartMod1:0.000}..{block.currentBadEndMod1:0.000}" : arc;
    }

    /// <summary>
    /// What the screen shows: labels, bars, combo, screens, FPS, the rings' arcs and the pickups.
    /// </summary>
    public string Show()
    {
        var level = LevelExecutor.instance;
        // The IMGUI labels are those drawn by the last frame's OnGUI.
        var lines = new List<string>
        {
            $"{level.levelText.text} | {level.currentLevelText.text} -> {level.nextLevelText.text} | {game.pointsText.text} | {game.soundText.text} | progress {game.levelProgressIndicator.localScale.x:0.00} | camera x {game.camera.transform.position.x:0.0} | {string.Join(" ", Host.Labels)}",
            $"combo {Combo.instance.comboValueText.text} | " + string.Join(", ", animators.Where(a => a.triggers.Count > 0).Select(a => a.gameObject.name + ": " + string.Join(" ", a.triggers))),
            $"current {Arc(game.currentBlock)} speed {game.currentBlock?.rotationSpeed:0.00} | top {Arc(Player.instance.currentBlock)} | tower {Player.instance.blocks.Count}",
        };
        // Cleared after reading, so two calls with no frame between them show the triggers only
        // once.
        foreach (var animator in animators)
        {
            animator.triggers.Clear();
        }
        if (looserScreen.activeSelf)
        {
            lines.Add($"LOSER SCREEN: continue for {game.continueText.text} coins ({(game.continueButton.interactable ? "can pay" : "not enough coins")}), ad countdown {adCountdown.fillAmount:0.00}");
        }
        if (victoryScreen.activeSelf)
        {
            lines.Add("VICTORY SCREEN: " + victoryScreen.GetComponent<TextMeshProUGUI>().text);
        }
        // Any Block scaled wider than 1 on x is listed as a miss strip; the ring prefab, at scale
        // 1, is not.
        foreach (var strip in Host.Objects.Select(o => o.GetComponent<Block>()).Where(b => b != null && b.transform.localScale.x > 1))
        {
            lines.Add($"miss strip over {strip.end:0.000} turns, {strip.myMeshRenderer.material.color}");
        }
        // Null entries and destroyed pickups, which compare equal to null, are skipped.
        foreach (var pickup in game.pickups.Where(p => p != null))
        {
            lines.Add($"pickup {pickup.type} at x {pickup.transform.position.x:0.0}, turn {pickup.currentStartMod1:0.000}, durability {pickup.durablity}, {(pickup.pickupEnabled ? "enabled" : "waiting")}");
        }
        return string.Join(Environment.NewLine, lines);
    }
}

/// <summary>
/// A second scene with only a camera, placed as in the Game scene, and a PMTest object.
/// </summary>
public static class PMTestScene
{
    public static void Load()
    {
        Host.LoadScene("PMTest", () =>
        {
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(-16, 0, 0);
            // Objects made with new GameObject are active from the start, so PMTest gets Awake and
            // OnEnable inside AddComponent.
            new GameObject("PMTest").AddComponent<PMTest>();
        });
    }
}
