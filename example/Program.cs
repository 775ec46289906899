// The start: plays the host's part of the Unity player for Drones na Jalvirex on the stand-in in stubs/.
// It builds scenes 0 (main menu), 1 (level) and 2 (score) in code, as the editor's scene files would, and reads the player's
// input from standard input; after each line it prints one line of what the player would see. See README.md for the format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
    /// <summary>
    /// Buttons that "click" can press, by name, each with the panel that must be shown for the
    /// press to count and what it does; rebuilt with every scene.
    /// </summary>
    static readonly Dictionary<string, (GameObject panel, Action click)> buttons = new();
    static readonly Dictionary<string, Slider> sliders = new();

    /// <summary>
    /// Prints the state after the first frame, then one state line per input line until input ends
    /// or Engine.Quit is set.
    /// </summary>
    public static void Main() {
        Start();
        Console.WriteLine(Status());
        for (string line; !Engine.Quit && (line = Console.ReadLine()) != null;) {
            Console.WriteLine(Run(line));
        }
    }

    /// <summary>
    /// Resets every engine service first, so a second call starts a fresh game with earlier objects
    /// marked destroyed and saved preferences cleared.
    /// </summary>
    public static void Start() {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.Reset();
        Engine.Scenes[0] = MainMenu;
        Engine.Scenes[1] = Level;
        Engine.Scenes[2] = ScoreScreen;
        // LoadScene only marks scene 0 pending; the next Frame builds and wakes it and runs 0.02 s
        // of game time, so the first report begins t=0.02 scene=0.
        SceneManager.LoadScene(0);
        Engine.Frame();
    }

    // "N [Key ...]" holds the keys for N frames, each pressed on the first; "mouse X Y", "click NAME" and "slide NAME V" take one frame.
    public static string Run(string line) {
        // Repeated spaces are dropped; a blank line yields no words and falls through to the error
        // reply.
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int frames = 1;
        // "3 W Space" holds both keys for three frames, with Space newly pressed only in the first
        // because each frame clears the pressed set; "0" runs no frame and only reports, and a
        // negative count is an error.
        if (w.Length > 0 && int.TryParse(w[0], out int n) && n >= 0) {
            frames = n;
            var keys = new List<KeyCode>();
            foreach (var k in w.Skip(1)) {
                // Names match KeyCode members case-sensitively; Enum.TryParse also takes a bare
                // number as the member with that value.
                if (!Enum.TryParse(k, out KeyCode key)) {
                    // Returning here, before any key is held or frame run, leaves the game
                    // untouched by a bad line.
                    return "error: no key " + k;
                }
                keys.Add(key);
            }
            Engine.Hold(keys.ToArray());
        } else if (w.Length == 3 && w[0] == "mouse" && float.TryParse(w[1], out float x) && float.TryParse(w[2], out float y)) {
            Input.mousePosition = new Vector3(x, y, 0);
        } else if (w.Length == 2 && w[0] == "click" && buttons.TryGetValue(w[1], out var button) && Shown(button.panel)) {
            button.click();
        } else if (w.Length == 3 && w[0] == "slide" && sliders.TryGetValue(w[1], out var slider) && Shown(slider.gameObject) && float.TryParse(w[2], out float v)) {
            slider.value = v;
        } else {
            return "error: can't read \"" + line + "\" here";
        }
        // A frame that sets Engine.Quit ends the run early, skipping the rest of a long hold.
        for (int i = 0; i < frames && !Engine.Quit; i++) {
            Engine.Frame();
        }
        // Every key is released afterwards, so holds never carry over to the next line.
        Engine.Hold();
        return Status();
    }

    /// <summary>
    /// A missing or destroyed object, one under an inactive parent, or anything while the black
    /// screen blocks raycasts counts as hidden.
    /// </summary>
    static bool Shown(GameObject g) => g && g.activeInHierarchy && !LevelManager.Instance.transitionBlackScreen.blocksRaycasts;

    /// <summary>
    /// One line: time, scene index, black-screen alpha, music, each enabled non-empty text, open
    /// panels, and in the level the ship's position, speed and left boost bar.
    /// </summary>
    static string Status() {
        var music = LevelManager.Instance.CurrentSceneAudio;
        var s = $"t={Time.time:0.00} scene={SceneManager.GetActiveScene().buildIndex} black={LevelManager.Instance.transitionBlackScreen.alpha:0.00}"
            + (music && music.isPlaying ? $" music={music.name} {music.volume:0.00}" : " music=off");
        // Only texts on active objects are found, so a closed panel's text drops out; newlines
        // become spaces to keep one line.
        foreach (var text in UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.enabled && t.text != "")) {
            s += $" {text.name}=\"{text.text.Replace('\n', ' ')}\"";
        }
        s += " panels=" + string.Join(",", GameObject.FindGameObjectsWithTag("Panel").Select(p => p.name));
        if (Player.Instance) {
            var p = Player.Instance.transform.position;
            s += $" ship=({p.x:0.0}, {p.y:0.0}, {p.z:0.0}) speed={Player.Instance.rb.velocity.magnitude:0.0} boost={Player.Instance.boostBarLeft.value:0.00}";
        }
        return s;
    }

    /// <summary>
    /// Places the object at the parent's world position plus the offset in world axes, e.g. the
    /// arrow offset (0, 1.5, 0) under the ship at (0, 2, 0) lands at (0, 3.5, 0).
    /// </summary>
    static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, float z = 0) {
        var g = new GameObject(name);
        g.transform.parent = parent;
        g.transform.position = (parent ? parent.position : Vector3.zero) + new Vector3(x, y, z);
        return g;
    }

    static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0, float z = 0) where T : Component, new() =>
        Go(name, parent, x, y, z).AddComponent<T>();

    static AudioSource Sound(string name, Transform parent) => Add<AudioSource>(name, parent);

    static TextMeshProUGUI Text(string name, Transform parent) => Add<TextMeshProUGUI>(name, parent);

    // What the editor's context menu runs on a component.
    static void ContextMenu(MonoBehaviour b, string item) => b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        .First(m => m.GetCustomAttribute<ContextMenu>()?.menuItem == item).Invoke(b, null);

    static GameObject Panel(string name, Transform parent) {
        var g = Go(name, parent);
        g.tag = "Panel";
        return g;
    }

    // In every scene: the level manager (kept across scenes, with the black screen, one music per scene, win and lose sounds),
    // the camera and the custom cursor.
    static void Common() {
        // Each scene builder calls this first, so the previous scene's buttons and sliders stop
        // answering before the new ones are registered.
        buttons.Clear();
        sliders.Clear();
        var levelManager = Add<LevelManager>("LevelManager");
        levelManager.transitionBlackScreen = Add<CanvasGroup>("BlackScreen", levelManager.transform);
        // Listed in the order of the scene indices registered in Start: menu, level, score.
        levelManager.levelLoopingAudio = new[] { "MenuMusic", "LevelMusic", "ScoreMusic" }.Select(n => Sound(n, levelManager.transform)).ToArray();
        levelManager.otherSounds = new[] { Sound("WinSound", levelManager.transform), Sound("LoseSound", levelManager.transform) };
        foreach (var music in levelManager.levelLoopingAudio) {
            music.volume = 0.5f;
        }
        Add<Camera>("Main Camera");
        var cursor = Add<CustomMouseCursor>("Cursor");
        cursor.cursorImage = Add<Image>("CursorImage", cursor.transform);
    }

    // A menu with a first panel and a settings panel (volume sliders, Back), its panels found as the editor's "FindPanels" does.
    static Menu MenuWithSettings(string name, string firstPanel) {
        var menu = Add<Menu>(name);
        menu.selectSound = Sound("SelectSound", menu.transform);
        var first = Panel(firstPanel, menu.transform);
        var settingsPanel = Panel("Settings", menu.transform);
        var settings = settingsPanel.AddComponent<Settings>();
        // The same assignment registers the slider for "slide" and hands it to Settings.
        settings.globalVolumeSlider = sliders["GlobalVolume"] = Add<Slider>("GlobalVolume", settingsPanel.transform);
        settings.musicVolumeSlider = sliders["MusicVolume"] = Add<Slider>("MusicVolume", settingsPanel.transform);
        // Settings answers only while the first panel is open and Back only while the settings
        // panel is, as each is registered with its own panel.
        buttons["Settings"] = (first, () => menu.ToPanel(settingsPanel));
        buttons["Back"] = (settingsPanel, () => menu.ToPanel(first));
        menu.panels = new List<GameObject>();
        // Runs the method whose ContextMenu attribute reads "FindPanels", public or private, after
        // both panels exist and the list is set; First throws if none matches.
        ContextMenu(menu, "FindPanels");
        menu.firstPanelActive = first;
        return menu;
    }

    static void MainMenu() {
        Common();
        var menu = MenuWithSettings("Menu", "Main");
        buttons["Play"] = (menu.firstPanelActive, () => menu.ToScene(1));
        buttons["Quit"] = (menu.firstPanelActive, menu.Quit);
    }

    static void ScoreScreen() {
        Common();
        var score = Add<Score>("Score");
        // Each public TextMeshProUGUI field of Score gets a text object named after it, so its
        // text reports under the field's name.
        foreach (var field in typeof(Score).GetFields().Where(f => f.FieldType == typeof(TextMeshProUGUI))) {
            field.SetValue(score, Text(field.Name, score.transform));
        }
        var menu = Add<Menu>("Menu");
        menu.panels = new List<GameObject>();
        buttons["MainMenu"] = (menu.gameObject, () => menu.ToScene(0));
    }

    // The level: ground, the ship, snow, a crystal, two coins and three checkpoints along +Z, the HUD, the arrow and the pause menu.
    static void Level() {
        Common();
        // 1 << 8 is 256, only layer 8's bit, so the ship's and the coins' ground rays hit only the
        // ground box.
        LayerMask ground = 1 << 8;
        // Centered at (0, -1, 300) with size 400 x 2 x 1000, the box's top is at y = 0 and it
        // spans z from -200 to 800, past the last checkpoint at 600.
        var groundBox = Add<BoxCollider>("Ground", null, 0, -1, 300);
        groundBox.gameObject.layer = 8;
        groundBox.size = new Vector3(400, 2, 1000);
        var hud = Go("HUD");

        var ship = Go("Ship", null, 0, 2, 0);
        ship.tag = "Player";
        ship.AddComponent<SphereCollider>().radius = 1;
        var rb = ship.AddComponent<Rigidbody>();
        rb.drag = 1;
        var player = ship.AddComponent<Player>();
        var physics = ship.AddComponent<PlayerPhysics>();
        var visuals = ship.AddComponent<PlayerVisuals>();
        var body = Add<ShipBody>("Body", ship.transform);
        // One Rigidbody and one Player are shared by all ship scripts.
        body.rb = player.rb = physics.rb = visuals.rb = rb;
        body.player = physics.player = visuals.player = player;
        player.speed = 30;
        player.maneuverability = 0.05f;
        player.maneuverabilityBoostBonus = 0.05f;
        player.rotationSpeed = 100;
        player.boostBarLeft = Add<Slider>("BoostBarLeft", hud.transform);
        player.boostBarRight = Add<Slider>("BoostBarRight", hud.transform);
        player.crystalInterface = new Material();
        player.engineSound = Sound("EngineSound", ship.transform);
        player.engineSound.Play();
        player.engineSoundMinimumPitch = 0.5f;
        player.engineSoundMaximumPitch = 1.5f;
        player.boostSound = Sound("BoostSound", ship.transform);
        player.coinPickupSound = Sound("CoinPickupSound", ship.transform);
        player.playerVisuals = visuals;
        player.playerPhysics = physics;
        player.powerBarElements = Enumerable.Range(0, 5).Select(i => Add<Image>("PowerBar" + i, hud.transform)).ToArray();
        player.powerBarEdgeMat = new Material();
        player.powerBarMiddleMat = new Material();
        player.coinTarget = Go("CoinTarget", ship.transform).transform;

        physics.groundLayerMask = ground;
        physics.g = new PlayerPhysics.Gravity {
            maxGravity = 30, maxGravityDistance = 6, zeroGravityDistance = 2, minGravity = -30, minGravityDistance = 0.5f,
            gravityChangeAccelerationUp = 2, gravityChangeAccelerationDown = 2
        };
        physics.lerpHover = new PlayerPhysics.LerpHover { minLerp = 0.05f, maxLerp = 0.2f, maxLerpVelocity = 20 };
        physics.sensors = new[] { -1f, 1f }.Select(z => new PlayerPhysics.Sensor { groundSensor = Go("GroundSensor", ship.transform, 0, 0, z).transform }).ToArray();

        visuals.reactorMat = new Material();
        visuals.reactorParticlesMat = new Material();
        visuals.trails = new[] { Add<TrailRenderer>("TrailLeft", ship.transform, -1), Add<TrailRenderer>("TrailRight", ship.transform, 1) };
        visuals.snow = Add<ParticleSystem>("Snow", null, 0, 2, 10);
        visuals.snow.shape.scale = new Vector3(30, 30, 30);
        visuals.reactorBoostParticles = Add<ParticleSystem>("ReactorBoostParticles", ship.transform, 0, 0, -1);
        visuals.vcam = Add<CinemachineVirtualCamera>("VirtualCamera", null, 0, 5, -10);
        visuals.vcam.gameObject.AddComponent<CinemachineBasicMultiChannelPerlin>();
        var snowSpace = Add<SnowSpace>("SnowSpace");
        snowSpace.player = ship.transform;
        visuals.snowDirectionEffect = snowSpace.gameObject.AddComponent<WindZone>();

        // Triggers fire when centers are closer than the sum of radii: the ship's radius 1 plus
        // this 3 gives 4, so on the line x = 0, y = 2 the crystal is reached between z 36 and 44.
        var crystal = Add<Crystal>("Crystal", null, 0, 2, 40);
        var crystalSphere = crystal.gameObject.AddComponent<SphereCollider>();
        crystalSphere.isTrigger = true;
        crystalSphere.radius = 3;

        // Coins at z 80 and 120 with radius-10 triggers are reached within 11 units of the ship's
        // center; objectPhysics keeps each hovering over the same ground layer.
        foreach (var z in new[] { 80, 120 }) {
            var coin = Add<Coin>("Coin", null, 0, 2, z);
            var g = coin.gameObject;
            coin.animator = g.AddComponent<Animator>();
            coin.bodyMeshRenderer = g.AddComponent<MeshRenderer>();
            coin.rb = g.AddComponent<Rigidbody>();
            var sphere = g.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 10;
            coin.sphereCollider = sphere;
            coin.op = g.AddComponent<objectPhysics>();
            coin.op.rb = coin.rb;
            coin.op.groundLayerMask = ground;
            coin.trail = g.AddComponent<TrailRenderer>();
            coin.coinPickupSound = Sound("CoinSound", g.transform);
        }

        var prompt = Add<TextManager>("Prompt", hud.transform);
        prompt.text = Text("PromptText", prompt.transform);
        prompt.text.color = new Color(1, 1, 1, 0);
        // Checkpoints at z 200, 400 and 600 share one prompt; index 1 gives "Destination2" and
        // "Checkpoint 2 / 3", and radius 5 plus the ship's 1 reaches them within 6 units.
        var destinations = new[] { 200, 400, 600 }.Select((z, i) => {
            var destination = Add<Destination>("Destination" + (i + 1), null, 0, 2, z);
            var sphere = destination.gameObject.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 5;
            destination.sphereCollider = sphere;
            destination.animator = destination.gameObject.AddComponent<Animator>();
            destination.body = Go("Body", destination.transform);
            destination.particles = destination.gameObject.AddComponent<ParticleSystem>();
            destination.promptText = prompt;
            destination.promptMessage = "Checkpoint " + (i + 1) + " / 3";
            destination.checkpointPassedSound = Sound("CheckpointSound", destination.transform);
            return destination;
        }).ToArray();

        var pause = MenuWithSettings("PauseMenu", "Pause");
        var gameManager = Add<GameManager>("GameManager");
        buttons["Resume"] = (pause.firstPanelActive, () => gameManager.UnPause(true));
        buttons["Restart"] = (pause.firstPanelActive, gameManager.Restart);
        buttons["MainMenu"] = (pause.firstPanelActive, gameManager.BackToMainMenu);
        gameManager.timerText = Text("Timer", hud.transform);
        gameManager.timerSound = Sound("TimerSound", gameManager.transform);
        gameManager.timerSound.volume = 0.2f;
        gameManager.selectSound = Sound("SelectSound", gameManager.transform);
        gameManager.arrow = Go("Arrow", ship.transform, 0, 1.5f);
        gameManager.coinsCollectedText = Text("Coins", hud.transform);
        gameManager.coinAnimator = Add<Animator>("CoinIcon", hud.transform);
        gameManager.destinations = destinations;
        gameManager.pauseMenu = pause.gameObject;
        gameManager.toDisableOnPause = new[] { hud };
        gameManager.debugFPSText = Text("FPS", hud.transform);
        // Disabled, so the report leaves the FPS text out.
        gameManager.debugFPSText.enabled = false;
        ContextMenu(gameManager, "AutoFill Coins");
    }
}
