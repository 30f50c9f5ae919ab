/*
 * Builds in code the object hierarchy a loaded scene would provide. BuildPersistent makes the
 * objects kept across level loads. BuildLevel makes a new LevelRoot and hangs under it the camera,
 * player, respawn points, effects, weather and the course pieces laid out along +z. BuildLevel
 * assigns the static root, and Box uses it as the parent, so the piece builders only work after it
 * is set. The host loop reads Player and calls MovePlatform each frame.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds, in code, the objects a scene file would hold: the persistent objects, and one short
/// straight course along +z that every level name gets.
/// </summary>
public static class Course
{
    public static GameObject Player;
    public static GameObject MovingPlatform;

    /// <summary>
    /// Parent of every level object that BuildLevel makes; Box always parents under it, so course
    /// pieces can only be built after BuildLevel assigns it.
    /// </summary>
    static Transform root;

    /// <summary>The objects kept across level loads; the overlay camera first, so the Flash UI updates before the game.</summary>
    public static void BuildPersistent()
    {
        GameObject persistent = new GameObject("Persistent");
        MovieClipOverlayCameraBehaviour.overlayCameraName = "UICamera";
        Child("UICamera", persistent.transform).AddComponent<MovieClipOverlayCameraBehaviour>();
        persistent.AddComponent<TimeManager>();
        persistent.AddComponent<SoundsManager>();

        // These tags are how the host's State finds the interface and the game managers again.
        GameObject ui = Child("Interface", persistent.transform, "Interface");
        ui.AddComponent<FR2_Interface>();
        Sounds(ui.AddComponent<FR2_OffgameSoundsManager>());
        ui.AddComponent<UIFader>();

        GameObject managers = Child("GameManagers", persistent.transform, "GameManagers");
        managers.AddComponent<FR2_GameManager>();
        managers.AddComponent<ObstaclesManager>();
        managers.AddComponent<LocalizationUtils>();
        managers.AddComponent<NorronorAPIManager>();
        managers.AddComponent<CheatsManager>();
    }

    /// <summary>The named level: the same course for every name; only the weather differs.</summary>
    public static void BuildLevel(string name)
    {
        // Each call makes a new root and overwrites the field, so the helpers always attach to the
        // latest level.
        root = new GameObject("LevelRoot").transform;
        root.gameObject.AddComponent<LevelRoot>();
        BuildCamera();
        Child("SlideshowRef", root, "SlideshowRef").AddComponent<Animation>();
        BuildPlayer();
        GameObject points = Child("RespawnPoints", root, "RespawnPoints");
        // Respawn points sit on ground tops: groundA's top is y 0, and groundC (z 95 to 180) and
        // groundD (z 189 to 256) both have tops at y -2.
        Child("start", points.transform).transform.position = new Vector3(0, 0, 0);
        Child("after slide", points.transform).transform.position = new Vector3(0, -2, 100);
        Child("before gap", points.transform).transform.position = new Vector3(0, -2, 244);

        EffectsManager effects = Child("EffectsManager", root).AddComponent<EffectsManager>();
        effects.bonusMoney = Engine.Prefab("FxMoney");
        effects.bonusTime = Engine.Prefab("FxTime");
        effects.bonusPack = Engine.Prefab("FxPack");
        effects.bonusTrick = Engine.Prefab("FxTrick");
        effects.bonusMoneyAlternate = Engine.Prefab("FxMoneyAlternate");

        Particles("Particle System 2", root, true);
        Particles("FxSmokePillarRed", root, true);
        GameObject weather;
        // Only the first entry of LevelNames gets snow and the mouth effect; any other name, known
        // or not, gets rain.
        if (name == FR2_Interface.LevelNames[0]) {
            weather = Particles("Snow", root, true).gameObject;
            Particles("SnowLocal", root, true);
            SnowSmokeMouth mouth = Child("SnowSmokeMouth", root).AddComponent<SnowSmokeMouth>();
            mouth.SnowMouthEffect = Particles("SnowMouthEffect", mouth.transform, true);
        } else {
            weather = Particles("Rain", root, true).gameObject;
        }
        BuildPieces(weather);
    }

    /// <summary>Moves the platform as the level's animation would: x = sin(time).</summary>
    public static void MovePlatform()
    {
        // The explicit null check and Unity's object test together skip a platform that was never
        // built or is already destroyed.
        if (MovingPlatform != null && MovingPlatform) {
            // Only x changes, swinging between -1 and 1; y and z repeat the platform's build
            // position in BuildPieces, so both places must change together.
            MovingPlatform.transform.position = new Vector3(Mathf.Sin(Time.time), -1.875f, 170);
        }
    }

    static void BuildCamera()
    {
        GameObject cam = Child("MainCamera", root, "MainCamera");
        cam.AddComponent<Camera>();
        cam.AddComponent<Animation>();
        FiniteStateMachine fsm = cam.AddComponent<FiniteStateMachine>();
        // FiniteStateMachine maps index i to On<name>Enter, Exec and Exit messages, so this order
        // fixes which handlers run for each integer camera state; for example, state 0 runs
        // OnFollowCameraExec.
        fsm.stateNames = new[] { "FollowCamera", "TrickCamera", "HappyCamera", "SlideshowCamera",
            "SlideCamera", "SuperRunCamera", "InterpolateCamera", "RespawnCamera" };
        fsm.startState = (int)FR2_CameraManager.CamStates.slideshow;
        cam.AddComponent<FR2_CameraManager>();
        FR2_CameraStates states = cam.AddComponent<FR2_CameraStates>();
        states.happySourceOffset = new Vector3(3, 1.6f, 3.5f);
        states.happyTargetOffset = new Vector3(0, 1.2f, 0);
        Sounds(cam.AddComponent<FR2_SoundsManager>());
        cam.AddComponent<FollowCharacter>();
        cam.AddComponent<InterpolateState>();
        cam.AddComponent<CameraInterpolator>();
    }

    static void BuildPlayer()
    {
        Player = Child("PlayerGO", root, "Player");
        // Height 1.8 with center y 0.9 puts the capsule's bottom at the object's origin, so the
        // player's position is at its feet.
        CharacterController controller = Player.AddComponent<CharacterController>();
        controller.height = 1.8f;
        controller.radius = 0.4f;
        controller.center = new Vector3(0, 0.9f, 0);
        Player.AddComponent<PlayerInputs>();
        Player.AddComponent<PlayerContactsHandler>();
        Player.AddComponent<PlayerKinematics>();
        PlayerAnimations animations = Player.AddComponent<PlayerAnimations>();
        Player.AddComponent<PlayerSpecialMoves>();
        Sounds(Player.AddComponent<PlayerSounds>());
        PlayerSpecialCostume costume = Player.AddComponent<PlayerSpecialCostume>();
        Player.AddComponent<PlayerObstructionsHandler>();
        animations.playerAnimation = Player.AddComponent<Animation>();

        Transform bone = Player.transform;
        // Each name becomes a child of the previous one, so after the loop bone is the head, where
        // the hat is hung.
        foreach (string name in "player/ROOT/pelvis/spine1/spine2/spine3/neck/head".Split('/')) {
            bone = Child(name, bone).transform;
        }
        costume.swapMaterial = new Material();
        costume.originalTexture = new Texture();
        costume.swapTexture = new Texture();
        // The material starts on the original texture; the swap texture is only stored on the
        // costume component.
        costume.swapMaterial.mainTexture = costume.originalTexture;
        costume.blinkingRender = Child("body", Player.transform).AddComponent<SkinnedMeshRenderer>();
        costume.blinkingRender.material = costume.swapMaterial;
        GameObject hat = Child("hat", bone);
        hat.AddComponent<MeshRenderer>().material = new Material();
        costume.addons = new[] { hat };
        costume.alternateFx = Particles("costumeFx", Player.transform, false);
        costume.alternateFxStart = Particles("costumeFxStart", Player.transform, false);

        GameObject rope = Child("rope", Player.transform);
        // The rope anchor sits 1.6 m up and 0.3 m behind; its links hang below it at -0.2, -0.4
        // and -0.6.
        rope.transform.localPosition = new Vector3(0, 1.6f, -0.3f);
        rope.AddComponent<RopePhysics>();
        for (int i = 1; i <= 3; i++) {
            Child("link" + i, rope.transform).transform.localPosition = new Vector3(0, -0.2f * i, 0);
        }
    }

    static void BuildPieces(GameObject weather)
    {
        // Each ground is an 8 m wide, 1 m thick box centered at z: groundA spans z -5 to 70 with
        // its top at y 0.
        Ground("groundA", -0.5f, 32.5f, 75);
        // Bonuses take their ground's top, here 0, and sit 1 m above it.
        AddBonus("money", Bonus.BonusTypes.money, 0, 6);
        Obstacle vault = Box("vault", new Vector3(0, 0.5f, 14.5f), new Vector3(4, 1, 1)).AddComponent<Obstacle>();
        vault.validVaults = PlayerSpecialMoves.VaultType.Vault1 | PlayerSpecialMoves.VaultType.VaultLong1;
        vault.IsGrab = false;
        Box("ledge", new Vector3(0, 1.25f, 35), new Vector3(8, 2.5f, 10)).AddComponent<Obstacle>();
        AddBonus("time", Bonus.BonusTypes.time, 0, 52);
        AddBonus("trick", Bonus.BonusTypes.trick, 0, 60);

        Trigger("slideStart", new Vector3(0, 1, 70), new Vector3(8, 4, 2), "OnSlideTrigger");
        // groundB spans z 70 to 95, one metre lower than groundA.
        Ground("groundB", -1.5f, 82.5f, 25);
        Trigger("slideCrash", new Vector3(0, -0.5f, 83), new Vector3(8, 1, 1), "OnSlideObstacleHit");
        Trigger("slideEnd", new Vector3(0, 0, 95), new Vector3(8, 4, 2), "OnSlideTrigger");

        // groundC spans z 95 to 180 with its top at y -2, hence the -2 passed for the bonuses on
        // it.
        Ground("groundC", -2.5f, 137.5f, 85);
        AddBonus("pack_1", Bonus.BonusTypes.pack, -2, 100);
        AddBonus("money_2", Bonus.BonusTypes.money, -2, 103);
        Trigger("superRun", new Vector3(0, -1, 105), new Vector3(8, 4, 2), "OnSuperRunTrigger");
        Trigger("superJump", new Vector3(0, -1, 115), new Vector3(8, 4, 2), "OnSuperJumpTrigger");
        AddBonus("pack_2", Bonus.BonusTypes.pack, -2, 140);
        // The platform's top is y -1.75, a quarter metre above groundC; MovePlatform keeps this y
        // and z.
        MovingPlatform = Box("platform", new Vector3(0, -1.875f, 170), new Vector3(3, 0.25f, 3));
        MovingPlatform.AddComponent<Platform>();

        // Three tiles of depth 3 at z 181.5, 184.5 and 187.5 fill the 180 to 189 hole between
        // groundC and groundD; the trigger box just before them holds their schedule with delays
        // of 0, 0.3 and 0.6.
        FallingObstacles falls = Box("fallTrigger", new Vector3(0, -1, 178.9f), new Vector3(8, 4, 1.8f), true)
            .AddComponent<FallingObstacles>();
        falls.scheduledFalls = new List<FallingObstacles.ScheduledFall>();
        for (int i = 0; i < 3; i++) {
            GameObject tile = Box("tile" + (i + 1), new Vector3(0, -2.5f, 181.5f + 3 * i), new Vector3(8, 1, 3));
            tile.AddComponent<Animation>();
            Obstacle obstacle = tile.AddComponent<Obstacle>();
            obstacle.IsGrab = false;
            obstacle.fallLoopClip = "FallLoop";
            obstacle.fallEndClip = "FallEnd";
            FallingObstacles.ScheduledFall fall = new FallingObstacles.ScheduledFall();
            fall.obstacle = tile;
            fall.delay = 0.3f * i;
            fall.fallInSeconds = 1;
            falls.scheduledFalls.Add(fall);
        }
        // The pit box spans z 178.5 to 190.5 below the tiles and is set to send OnRespawnTrigger.
        Trigger("pit", new Vector3(0, -6, 184.5f), new Vector3(12, 2, 12), "OnRespawnTrigger");

        // groundD spans z 189 to 256 and carries its own camera offsets.
        GroundProperties view = Ground("groundD", -2.5f, 222.5f, 67);
        view.changeCameraProperties = true;
        view.cameraSource = new Vector3(0, 3, -6);
        view.cameraTarget = new Vector3(0, 1, 4);
        AddBonus("pack_3", Bonus.BonusTypes.pack, -2, 195);
        BuildGlass();
        Box("roof", new Vector3(0, 0, 215), new Vector3(8, 6, 10), true).AddComponent<RainCollider>();
        RainIndoorController indoor = Child("indoor", root).AddComponent<RainIndoorController>();
        indoor.rainObject = weather;
        // Both triggers send PlayerCollided to the indoor object, at z 230 and 240.
        indoor.enteringCollider = Trigger("indoorIn", new Vector3(0, 0, 230), new Vector3(8, 6, 0.5f), "PlayerCollided", indoor.gameObject);
        indoor.exitCollider = Trigger("indoorOut", new Vector3(0, 0, 240), new Vector3(8, 6, 0.5f), "PlayerCollided", indoor.gameObject);
        // The barrel is off the running line at x 2; its 1.2 m height centered at -1.4 puts its
        // bottom on groundD's top at -2.
        GameObject barrel = Box("barrel", new Vector3(2, -1.4f, 250), new Vector3(1, 1.2f, 1));
        barrel.AddComponent<MeshRenderer>();
        barrel.AddComponent<Rigidbody>();
        barrel.AddComponent<PhysicsRespondingObstacle>().playerSlowDownFactor = 0.25f;
        Obstacle barrelObstacle = barrel.AddComponent<Obstacle>();
        barrelObstacle.IsGrab = false;
        barrelObstacle.collapseClip = new AudioClip("barrel", 1f);

        // The gap box spans z 254 to 264, covering the end of groundD and the start of groundE.
        Trigger("gap", new Vector3(0, -5, 259), new Vector3(12, 2, 10), "OnRespawnTrigger");
        // groundE spans z 262 to 300; the finish plane at z 290 lies on it.
        Ground("groundE", -2.5f, 281, 38).metallicGround = true;
        Box("finish_plane", new Vector3(0, -1, 290), new Vector3(8, 4, 1), true).AddComponent<EndGameBehaviour>();
    }

    static void BuildGlass()
    {
        // The pane is a trigger 4 m wide and 3 m tall at z 200, over groundD.
        GameObject glass = Box("glass", new Vector3(0, -0.5f, 200), new Vector3(4, 3, 0.2f), true);
        GlassesBehaviour behaviour = glass.AddComponent<GlassesBehaviour>();
        Obstacle obstacle = glass.AddComponent<Obstacle>();
        obstacle.IsGrab = false;
        obstacle.collapseClip = new AudioClip("glass", 1f);
        behaviour.pieces = Child("pieces", glass.transform);
        for (int i = 1; i <= 4; i++) {
            // Piece i sits at x i - 2.5, spreading the four across the pane: -1.5, -0.5, 0.5, 1.5.
            Child("Piece_" + i, behaviour.pieces.transform).transform.localPosition = new Vector3(i - 2.5f, 0, 0);
        }
    }

    /// <summary>A bonus about 1 m above the ground top, on the running line (x = 0).</summary>
    static void AddBonus(string name, Bonus.BonusTypes type, float groundTop, float z)
    {
        GameObject go = Box(name, new Vector3(0, groundTop + 1, z), Vector3.one, true);
        Bonus bonus = go.AddComponent<Bonus>();
        bonus.bonusType = type;
        bonus.originalTexture = new Texture();
        bonus.alternateTexture = new Texture();
        bonus.bonusGO = Child("mesh", go.transform);
        bonus.bonusGO.AddComponent<MeshRenderer>().material = new Material();
        // The mesh starts on the original texture; the alternate is only stored on the bonus.
        bonus.bonusGO.renderer.material.mainTexture = bonus.originalTexture;
        bonus.loopParticles = Particles("loop", go.transform, true);
        bonus.changeParticles = Particles("change", go.transform, false);
        bonus.changeBackParticles = Particles("changeBack", go.transform, false);
    }

    static GroundProperties Ground(string name, float y, float z, float length)
    {
        // The top of each ground is y + 0.5, which the bonus and respawn heights rely on.
        return Box(name, new Vector3(0, y, z), new Vector3(8, 1, length)).AddComponent<GroundProperties>();
    }

    static GameObject Trigger(string name, Vector3 position, Vector3 size, string message, GameObject target = null)
    {
        LevelTrigger trigger = Box(name, position, size, true).AddComponent<LevelTrigger>();
        trigger.message = message;
        trigger.target = target;
        return trigger.gameObject;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size, bool trigger = false)
    {
        // Child zeroes the local position under root, then this sets the world position, so the
        // position given is in world space.
        GameObject go = Child(name, root);
        go.transform.position = position;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }

    static ParticleSystem Particles(string name, Transform parent, bool playOnAwake)
    {
        ParticleSystem particles = Child(name, parent).AddComponent<ParticleSystem>();
        particles.playOnAwake = playOnAwake;
        return particles;
    }

    static GameObject Child(string name, Transform parent, string tag = null)
    {
        GameObject go = new GameObject(name);
        if (tag != null) {
            go.tag = tag;
        }
        // The parent is set before localPosition is zeroed, so the new object starts at its
        // parent's origin.
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    /// <summary>Blank placeholder clips for every public AudioClip field of a script.</summary>
    static void Sounds(MonoBehaviour script)
    {
        // GetFields with no flags returns public fields only; an AudioClip field gets one clip
        // named after the field, an array gets two suffixed 1 and 2, and other fields are left
        // alone.
        foreach (FieldInfo field in script.GetType().GetFields()) {
            if (field.FieldType == typeof(AudioClip)) {
                field.SetValue(script, new AudioClip(field.Name, 0.5f));
            } else if (field.FieldType == typeof(AudioClip[])) {
                field.SetValue(script, new[] { new AudioClip(field.Name + "1", 0.5f), new AudioClip(field.Name + "2", 0.5f) });
            }
        }
    }
}
