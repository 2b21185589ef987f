using System.Collections.Generic;
using RootMotion;
using RootMotion.Demos;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// What a match needs from the persistent NetworkController: the level canvas and the player prefabs.
public static class MatchObjects
{
    // LevelManager, the level scripts, HealthScript, LobbyManager and EscapeMenu look these up by path.
    public static void BuildLevelCanvas(Transform networkController)
    {
        Transform canvas = Ui.Node(networkController, "LevelCanvas").transform;
        // Matches get EscapeMenu; single-player passes SPEscapeMenu to BuildLevelUI.
        BuildLevelUI(canvas, typeof(EscapeMenu));
        // one bar for each granny (HealthScript takes the first free "HealthBar" and renames it to its player)
        for (int i = 0; i < 2; i++)
        {
            // Both bars start inactive under the same name.
            Transform bar = Ui.Node(canvas, "HealthBar", false).transform;
            Transform inner = Ui.Node(bar, "Bar").transform;
            Ui.Label(inner, "HealthText", "");
            Ui.Picture(inner, "GreenHealthBar");
            Ui.Label(inner, "HealthTitleText", "");
            Ui.Label(bar, "HealthDropDownText", "");
            Ui.Label(bar, "HealthDropDownStartPosition", "");
        }
    }

    // The level's texts (LevelManager and SPLevelManager look them up by path) and its escape menu.
    public static Transform BuildLevelUI(Transform canvas, System.Type escapeMenu)
    {
        Transform levelUI = Ui.Node(canvas, "LevelUI").transform;
        Ui.Label(Ui.Node(levelUI, "TaskInfo", false).transform, "MissionText", "");
        Ui.Label(Ui.Node(levelUI, "TaskProgress").transform, "Text", ""); // the task's "n/m" (PickUpItemsTask.UpdateTaskUI)
        Ui.Label(Ui.Node(levelUI, "TimerHolder", false).transform, "Timer", "");
        Ui.Label(Ui.Node(levelUI, "EndScreen", false).transform, "EndText", "");
        Ui.Picture(levelUI, "FadeInScreen", false);
        BuildEscapeMenu(canvas, escapeMenu);
        return levelUI;
    }

    // The escape menu of a level: EscapeMenu in a match, SPEscapeMenu in single-player. Both take the same handlers.
    static void BuildEscapeMenu(Transform canvas, System.Type menuType)
    {
        GameObject root = Ui.Node(canvas, "EscapeMenu");
        Transform holder = Ui.Node(root.transform, "EscapeMenuHolder", false).transform;
        // dynamic binds every member below at run time. A menu type without one of these names
        // throws RuntimeBinderException: at the assignments while building, and at the handlers
        // when they fire.
        dynamic menu = root.AddComponent(menuType);
        Ui.Picture(holder, "BackgroundImage");
        Ui.Button(holder, "CloseMenuButton", "Close", () => menu.DisableEscapeMenu());
        Transform buttons = Ui.Node(holder, "ButtonHolder").transform;
        Ui.Label(Ui.Node(buttons, "ExitGameButton").transform, "AreYouSureText", "Are you sure?", false);
        Slider music = Ui.Add<Slider>(Ui.Node(buttons, "MusicAudio").transform, "Slider");
        menu.musicAudioSlider = music;
        music.onValueChanged.AddListener(value => menu.SetBackgroundMusicVolumeLevel());
        Slider master = Ui.Add<Slider>(Ui.Node(buttons, "MasterAudioHolder").transform, "Slider");
        menu.masterAudioSlider = master;
        master.onValueChanged.AddListener(value => menu.SetMasterVolumeLevel());
        Transform mouse = Ui.Node(buttons, "MouseSettings").transform;
        Toggle toggleX = Ui.Add<Toggle>(mouse, "ToggleX");
        // The handlers get the control itself, not the new value.
        toggleX.onValueChanged.AddListener(on => menu.SetMouseX(toggleX));
        Toggle toggleY = Ui.Add<Toggle>(mouse, "ToggleY");
        toggleY.onValueChanged.AddListener(on => menu.SetMouseY(toggleY));
        Slider sensitivity = Ui.Add<Slider>(mouse, "SensitivitySlider");
        sensitivity.maxValue = 5;
        sensitivity.value = 1;
        sensitivity.onValueChanged.AddListener(value => menu.MouseSensitivitySlider(sensitivity));
        Toggle toDefault = Ui.Add<Toggle>(mouse, "SetToDefault");
        // Only switching the toggle on resets the sensitivity; switching it off does nothing.
        toDefault.onValueChanged.AddListener(on => { if (on) menu.SetMouseSensitivityToDefault(sensitivity); });
    }

    // A toddler's limb the granny tears off: the arm and the shoulder are items she carries (found by the mesh they show).
    static GameObject Limb(string name, string mesh)
    {
        // The arm and the shoulder are throwable items. The head (mesh null) is a bare networked
        // body with a sphere collider, no tag and no pick-up.
        if (mesh != null)
        {
            GameObject item = LevelItems.Throwable<ThrowableObject>(name, 0.3f, 20).gameObject;
            // A SkinnedMeshRenderer child named after the mesh, such as "LeftArm".
            Ui.Add<SkinnedMeshRenderer>(item.transform, mesh);
            return item;
        }
        GameObject limb = Engine.CreatePrefab(name);
        limb.AddComponent<Rigidbody>();
        limb.AddComponent<SphereCollider>().radius = 0.12f;
        limb.AddComponent<NetworkIdentity>();
        return limb;
    }

    // The layers of the project's collision matrix: the players' capsules pass through every ragdoll (IMS puts hands and
    // forearms on 10; the heads have their own, which the toddler's punch aims at).
    public const int PlayerLayer = 8, HandLayer = 10, RagdollLayer = 11, HeadLayer = 12;

    // playerPrefabs[playerPrefabIndex]: 0 toddler, 1 granny.
    public static GameObject[] PlayerPrefabs()
    {
        // These calls, like those in LevelItems.Build, set the physics matrix globally, not just
        // for one scene's objects.
        Physics.IgnoreLayerCollision(PlayerLayer, RagdollLayer);
        Physics.IgnoreLayerCollision(PlayerLayer, HandLayer);
        Physics.IgnoreLayerCollision(PlayerLayer, HeadLayer);
        // the head skins PlayerTaskController.RpcSyncHeadSkins puts on each player's head
        foreach (string role in new[] { "Toddler", "Granny" })
        {
            GameObject skins = Engine.CreatePrefab(role + "HeadSkins");
            Skins.HeadSkins(skins.transform, role);
            // Registered under "SkinPrefabs/ToddlerHeadSkins" and "SkinPrefabs/GrannyHeadSkins".
            Resources.Register("SkinPrefabs/" + role + "HeadSkins", skins);
        }
        // The array order must stay toddler first, granny second, as playerPrefabIndex expects.
        return new[] { Player("Toddler", "NewToddlerSkinMesh"), Player("Granny", "GrannySkinnedMeshRenderer") };
    }

    static GameObject Player(string role, string mesh)
    {
        GameObject root = Engine.CreatePrefab(role);
        root.tag = role;
        root.layer = PlayerLayer;
        Transform tr = root.transform;

        // the animated bones (the muscles' targets; the head skins go under "head")
        Transform skeleton = Skins.Meshes(Ui.Node(tr, mesh).transform, role);
        // Only the toddler's skeleton gets the stumps.
        Bones(skeleton, role == "Toddler");

        Transform camera = Ui.Node(tr, "3rdPersonCamera").transform;
        camera.localPosition = new Vector3(0, 1.5f, -3f);
        Camera cam = camera.gameObject.AddComponent<Camera>();
        CameraController cameraController = camera.gameObject.AddComponent<CameraController>();
        // The path depends on the bone names in Bones; Find returns null if one changes.
        cameraController.target = skeleton.Find("hips");
        if (role == "Toddler")
        {
            cameraController.distance = 2; // a small player's view, close behind him (StabbingScript's ray reaches 5 m)
        }

        Transform canvas = Ui.Node(tr, "Canvas", false).transform;
        GameObject interactText = Ui.Label(canvas, "InteractText", "", false).gameObject;
        GameObject powerBarHolder = Ui.Node(canvas, "PowerBarHolder", false);
        Image greenPowerBar = Ui.Picture(powerBarHolder.transform, "GreenPowerBar");
        Transform energy = Ui.Node(canvas, "EnergyBarHolder").transform;
        Image energyBar = Ui.Picture(energy, "EnergyBar");
        Ui.Label(energy, "EnergyText", "");
        Text pingText = Ui.Label(Ui.Node(canvas, "PingHolder").transform, "PingText", "");
        Ui.Label(canvas, "CurrentKeysText", "");
        Ui.Label(canvas, "GrabbingText", "", false);

        Transform spectate = Ui.Node(tr, "SpectateCanvas", false).transform;
        Ui.Label(spectate, "NextPlayerText", "");
        Ui.Label(spectate, "PreviousPlayerText", "");
        Ui.Label(spectate, "ScrollToZoomText", "");

        PuppetMaster pm = BuildPuppet(tr, role);

        root.AddComponent<Rigidbody>();
        // Height 1.8 with centre 0.9 puts the capsule from the feet at y 0 to 1.8.
        CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
        capsule.height = 1.8f;
        capsule.center = new Vector3(0, 0.9f, 0);
        Animator animator = Animate(root, role);
        root.AddComponent<NetworkIdentity>();
        MyThirdPersonCharacter character = root.AddComponent<MyThirdPersonCharacter>();
        MyThirdPersonUserControl userControl = root.AddComponent<MyThirdPersonUserControl>();
        AudioSource audio = root.AddComponent<AudioSource>();
        AudioController sounds = root.AddComponent<AudioController>();
        sounds.audioSource = audio;
        sounds.damageClips = new[] { AudioClip.Create("TakeDamage", 0.5f) };
        sounds.fireSoundClip = AudioClip.Create("Burning", 2f);
        root.AddComponent<LimbDetection>();

        ItemManagerScript ims = root.AddComponent<ItemManagerScript>();
        ims.PM = pm;
        ims.animator = animator;
        ims.maxEnergy = 100;
        ims.energyRegen = 5;
        // Everything but the player and held-item layers: ~(256 | 512). The player's own capsule
        // and items in a hand are never targets.
        ims.interactableLayerMask = ~(1 << PlayerLayer | 1 << LevelItems.HeldItemLayer);
        ims.listOfInteractableTags.AddRange(new[] { "Interactable", "Door", "TaskObject", "BuffItem", "Key", "HauntedDoll" });
        ims.interactText = interactText;
        ims.powerBarHolder = powerBarHolder;
        ims.greenPowerBar = greenPowerBar;
        ims.energyBar = energyBar;
        // This hand is in the puppet's bones, not the animated skeleton's.
        ims.throwingHand = pm.transform.Find("hips/chest/upper_arm_R/forearm_R/hand");
        ims.maxThrowPower = 300; // a full throw flies 10 m/s (IMS.ThrowItem: power / 30)
        ims.throwPowerMultiplier = 300;

        // the falls of tasers, mace and fire; the puppet's fall hands back to this at its end
        FallAnimationController falls = root.AddComponent<FallAnimationController>();
        falls.effectAudioClips.Add(AudioClip.Create("TaserSoundEffect", 1f));
        falls.effectAudioClips.Add(AudioClip.Create("FireSoundEffect", 1f));
        falls.muscleWeightDefaultValue = 0.5f;
        falls.fireMuscleSpring = falls.tasedMuscleSpring = falls.macedMuscleSpring = 20;
        ims.fallAnimController = falls;
        // The listener is stored on the event, not added as a runtime callback.
        pm.transform.Find("Behaviours/Fall").GetComponent<BehaviourFall>().onEnd.unityEvent.AddPersistentListener(falls, "ResetFallAnimation");
        BehaviourPuppet puppet = pm.transform.Find("Behaviours/Puppet").GetComponent<BehaviourPuppet>();
        puppet.onLoseBalance.unityEvent.AddPersistentListener(ims, "CheckIfStanding", false);
        // The same method runs with false on losing balance and true on regaining it.
        puppet.onRegainBalance.unityEvent.AddPersistentListener(ims, "CheckIfStanding", true);

        root.AddComponent<PlayerTaskController>();
        if (role == "Granny")
        {
            Granny(root, skeleton, puppet);
        }
        else
        {
            Toddler(root, canvas);
        }
        root.AddComponent<LatencyScript>().pingText = pingText;
        MainMenuScene.Set(root.GetComponent<LatencyScript>(), "UNETServerController", new UNETServerController());
        root.AddComponent<SpectateScript>().enabled = false;

        // what only the local player runs, and what the chat and the escape menu switch off and on
        List<Behaviour> localOnly = new List<Behaviour> { ims, userControl, character, cam, cameraController };
        if (role == "Toddler")
        {
            localOnly.Add(root.GetComponent<ClimbingScript>());
        }
        root.AddComponent<Player_Network>().componentsToDisable = localOnly.ToArray();
        return root;
    }

    static void Granny(GameObject root, Transform skeleton, BehaviourPuppet puppet)
    {
        Transform canvas = root.transform.Find("Canvas");
        // The right hand; the left one is named "hand_L".
        Transform hand = skeleton.Find("hips/chest/upper_arm_R/forearm_R/hand");
        root.AddComponent<HealthScript>();
        root.AddComponent<ConsciousScript>();
        puppet.collisionResistance.floatValue = 5; // a full throw (10 m/s) knocks her down

        // SprintKey while walking: drains energy, and the "SprintMultiplyer" speeds the granny up
        GrannySprintScript sprint = root.AddComponent<GrannySprintScript>();
        MainMenuScene.Set(sprint, "sprintEnergyCost", 10f);
        MainMenuScene.Set(sprint, "sprintSpeed", 2.35f); // GrabToddlerScript's insanity raises it from 2.35

        // KickGrandsonKey near a toddler in front of her: the kick, or the grab with the bat
        GrannyKickingScript kick = root.AddComponent<GrannyKickingScript>();
        // Default, hands, ragdoll and heads: 1 + 1024 + 2048 + 4096 = 7169.
        kick.kickingLayerMask = kick.battingLayerMask = 1 | 1 << HandLayer | 1 << RagdollLayer | 1 << HeadLayer;
        kick.canKickPopUpText = Ui.Label(canvas, "KickText", "", false);
        kick.notEnoughEnergyText = Ui.Label(canvas, "NotEnoughEnergyText", "Need more energy to kick", false);
        MainMenuScene.Set(kick, "kickingEnergyCost", 30f);
        MainMenuScene.Set(kick, "grannysHandTr", hand);
        MainMenuScene.Set(kick, "batGrabDurationBeforeDropping", 2f);
        kick.kickingPower = 15;
        kick.battingPower = 30;
        kick.batSwingAudioClip = AudioClip.Create("BatSwing", 0.5f);

        // Level 3's insanity: she grabs a toddler and tears off an arm, a shoulder, then the head
        GrabToddlerScript grab = root.AddComponent<GrabToddlerScript>();
        grab.toddlersArmPrefab = Limb("ToddlersArm", "LeftArm");
        grab.toddlersShoulderPrefab = Limb("ToddlersShoulder", "Shoulder");
        grab.toddlersHeadPrefab = Limb("ToddlersHead", null);
        puppet.onLoseBalance.unityEvent.AddPersistentListener(grab, "OnUnpinned"); // knocked over, she lets go
        MainMenuScene.Set(grab, "grannysHandTr", hand);
        MainMenuScene.Set(grab, "grannysHead", skeleton.Find("hips/chest/head"));
        grab.neckCrackingAudioClips = new[] { AudioClip.Create("NeckCrack", 0.5f) };
        grab.boneSnappingClip = AudioClip.Create("BoneSnap", 0.5f);
        grab.chompingAudio = new[] { AudioClip.Create("Chomp", 0.5f) };
        grab.creepyBackgroundMusic = AudioClip.Create("CreepyMusic", 60f);
        grab.ambientDarknessColor = Color.black;
        grab.insanityEyeMat = new Material { name = "InsanityEyes" };
        MainMenuScene.Set(grab, "grabHeight", 1f);
        MainMenuScene.Set(grab, "maxGrabDistance", 3f);
        MainMenuScene.Set(grab, "grabAngle", 0.5f); // cos 60°: the widest angle off her facing
        MainMenuScene.Set(grab, "secondsUntilInsane", 5f);

        // Level 5's roids: she grabs a toddler with both hands and tears him in half
        SteroidGrabScript roids = root.AddComponent<SteroidGrabScript>();
        roids.steroidAnimController = new RuntimeAnimatorController { name = "SteroidGranny" };
        // the tear comes after the toddler's camera is handed back (SteroidGrabScript invokes that 2 s after the grab)
        roids.steroidAnimController.AddClip(AnimationClip.Create("GrabToddler", 3, new AnimationEvent(0.3f, "GrabToddler"),
            new AnimationEvent(2.5f, "RipInHalf")), "GrabToddler");
        // The same head prefab object as GrabToddlerScript's, not a copy.
        roids.toddlersHeadPrefab = grab.toddlersHeadPrefab;
        MainMenuScene.Set(roids, "grannysLeftHandTr", skeleton.Find("hips/chest/upper_arm_L/forearm_L/hand_L"));
        MainMenuScene.Set(roids, "grannysRightHandTr", hand);
        MainMenuScene.Set(roids, "grannysHead", skeleton.Find("hips/chest/head"));
        roids.boneSnappingClip = grab.boneSnappingClip;
        MainMenuScene.Set(roids, "grabHeight", 1f);
        MainMenuScene.Set(roids, "maxGrabDistance", 3f);
        MainMenuScene.Set(roids, "grabAngle", 0.5f);

        // what a burning floor does to her (FallAnimationController switches it off and on after a fall)
        GameObject fire = Ui.Node(root.transform, "FireDetector");
        fire.layer = 2; // Ignore Raycast
        CapsuleCollider detector = fire.AddComponent<CapsuleCollider>();
        detector.isTrigger = true;
        // Same height and centre as the player's capsule, so the detector covers the whole body.
        detector.height = 1.8f;
        detector.center = new Vector3(0, 0.9f, 0);
        fire.AddComponent<AudioSource>();
        FireDetector burns = fire.AddComponent<FireDetector>();
        burns.audioClip = AudioClip.Create("FireDamage", 0.5f);
        burns.fireDamage = 10;
        burns.fireDamageDelay = 1;
    }

    static void Toddler(GameObject root, Transform canvas)
    {
        // 2.5 m in front of the toddler and 1.5 m up. Turned 180° and pitched 20° down, it looks
        // back at him.
        Ui.Node(root.transform, "KickingCameraPosition").transform.localPosition = new Vector3(0, 1.5f, 2.5f);
        root.transform.Find("KickingCameraPosition").localRotation = Quaternion.Euler(20, 180, 0);
        Ui.Picture(canvas, "GreenMaceScreen", false);

        // a knocked-down granny's head in reach: the interact key punches it
        ToddlerPunchScript punch = root.AddComponent<ToddlerPunchScript>();
        // Default plus the head layer: 1 + 4096 = 4097.
        punch.HeadLayerMask = 1 | 1 << HeadLayer;
        punch.interactText = Ui.Label(canvas, "PunchText", "Press \"E\" to Punch", false);
        punch.toddlerPunchingAudioClip = AudioClip.Create("Punch", 0.3f);
        punch.punchingRange = 3;

        // holding a knife above the granny's back: the interact key stabs her
        StabbingScript stab = root.AddComponent<StabbingScript>();
        stab.groundLayer = 1;
        stab.stabbingText = Ui.Label(canvas, "StabbingText", "", false);
        stab.stabbingDamage = 25;
        stab.energyCost = 40;
        stab.maxStabbingCD = 2;

        // the jump key held charges a jump farther ahead
        root.AddComponent<ClimbingScript>().maxJumpRange = 5;
    }

    // The animated skeleton and the ragdoll share these bones; the toddler's arm, shoulder and neck carry the stumps
    // that GrabToddlerScript shows when it tears a limb off.
    static void Bones(Transform skeleton, bool stumps)
    {
        Transform hips = Bone(skeleton, "hips", 0, 0.6f);
        Transform chest = Bone(hips, "chest", 0, 0.35f);
        if (stumps)
        {
            // The stump bones chest1 and shoulder_L exist only on the toddler's animated skeleton,
            // never on the puppet or the granny.
            Ui.Node(Bone(chest, "chest1", 0, 0.25f), "NeckStump", false);
            Ui.Node(Bone(chest, "shoulder_L", -0.15f, 0.2f), "ShoulderStump", false);
        }
        Bone(chest, "head", 0, 0.35f);
        foreach (string side in new[] { "L", "R" })
        {
            Transform upper = Bone(chest, "upper_arm_" + side, side == "L" ? -0.2f : 0.2f, 0.2f);
            if (stumps && side == "L")
            {
                Ui.Node(upper, "ArmStump", false);
            }
            // The left hand is "hand_L" and the right is just "hand". The hand paths in Player and
            // Granny depend on this.
            Bone(Bone(upper, "forearm_" + side, 0, -0.25f), side == "L" ? "hand_L" : "hand", 0, -0.25f);
        }
        // One leg, centred under the hips.
        Bone(Bone(hips, "shin", 0, -0.3f), "foot", 0, -0.3f);
    }

    static Transform Bone(Transform parent, string name, float x, float y)
    {
        Transform bone = Ui.Node(parent, name).transform;
        bone.localPosition = new Vector3(x, y, 0);
        return bone;
    }

    // The clips of the players' animator, with the animation events the scripts expect (the art is missing).
    static Animator Animate(GameObject root, string role)
    {
        Animator animator = root.AddComponent<Animator>();
        animator.applyRootMotion = true;
        animator.defaultState = "Grounded Directional";
        animator.AddClip(AnimationClip.Create("Grounded Directional", 1));
        foreach (string fall in new[] { "Falling", "Tased", "Maced", "OnFire" })
        {
            animator.AddClip(AnimationClip.Create(fall, 1));
        }
        // aiming a mace, taser or extinguisher: its sound (AudioController.AnimationShootingEvent)
        AnimationClip shooting = AnimationClip.Create("Shooting", 0.1f, new AnimationEvent(0.05f, "AnimationShootingEvent"));
        shooting.wrapMode = WrapMode.Loop;
        animator.AddClip(shooting, "IsShooting");
        if (role == "Granny")
        {
            // The bool parameter each clip plays under is named in the second argument.
            animator.AddClip(AnimationClip.Create("KickingAnimation", 1, new AnimationEvent(0.5f, "AddKickingForceToToddler")), "KickToddler");
            animator.AddClip(AnimationClip.Create("GrabWithBat", 1.5f, new AnimationEvent(0.3f, "GrabToddlerWithBat"),
                new AnimationEvent(1.2f, "AddBatSwingForceToToddler")));
            animator.AddClip(AnimationClip.Create("GrabToddler", 2, new AnimationEvent(0.3f, "GrabToddler"), new AnimationEvent(0.8f, "NeckCrack"),
                new AnimationEvent(1.1f, "PlayChompingAudio"), new AnimationEvent(1.5f, "ReleaseToddler")));
        }
        else
        {
            AnimationClip punch = AnimationClip.Create("Punch", 1, new AnimationEvent(0.3f, "PlayToddlersPunchingAudioClip"), new AnimationEvent(0.5f, "DealDamage"));
            punch.wrapMode = WrapMode.Loop;
            animator.AddClip(punch, "PunchBool");
        }
        return animator;
    }

    // The ragdoll: a muscle on each bone, with the behaviours IMS and FallAnimationController find by path, and the hands
    // that grab (Grab). IMS takes it out of the player on start: the game finds a player from a muscle through its root.
    static PuppetMaster BuildPuppet(Transform player, string role)
    {
        Transform puppet = Ui.Node(player, "PuppetMaster").transform;
        Transform behaviours = Ui.Node(puppet, "Behaviours").transform;
        Ui.Node(behaviours, "Puppet").AddComponent<BehaviourPuppet>();
        Ui.Node(behaviours, "Fall").AddComponent<BehaviourFall>().enabled = false;
        // No stumps on the ragdoll, so its bones match the granny's skeleton bone for bone.
        Bones(puppet, false);
        // GetComponentsInChildren includes hips itself. Starting at hips keeps the Behaviours
        // objects out of the muscles.
        foreach (Transform bone in puppet.Find("hips").GetComponentsInChildren<Transform>())
        {
            GameObject muscle = bone.gameObject;
            muscle.tag = role;
            // Only the head is on the head layer, which the toddler's punch mask takes.
            muscle.layer = muscle.name == "head" ? HeadLayer : RagdollLayer;
            Rigidbody body = muscle.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = muscle.name == "hips"; // the limbs hang on the hips (no joints in the stand-in)
            if (muscle.name == "head" || muscle.name == "foot")
            {
                muscle.AddComponent<SphereCollider>().radius = muscle.name == "head" ? 0.12f : 0.1f;
            }
            else
            {
                muscle.AddComponent<BoxCollider>().size = muscle.name == "hips" || muscle.name == "chest" ? new Vector3(0.3f, 0.3f, 0.2f) : new Vector3(0.08f, 0.2f, 0.08f);
            }
            muscle.AddComponent<ConfigurableJoint>();
            if (muscle.name.StartsWith("hand"))
            {
                // StartsWith catches both "hand" and "hand_L".
                muscle.AddComponent<Grab>();
            }
        }
        PuppetMaster pm = puppet.gameObject.AddComponent<PuppetMaster>();
        pm.targetRoot = player;
        return pm;
    }
}
