using RootMotion;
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
        Transform levelUI = Ui.Node(canvas, "LevelUI").transform;
        Ui.Label(Ui.Node(levelUI, "TaskInfo", false).transform, "MissionText", "");
        Ui.Label(Ui.Node(levelUI, "TimerHolder", false).transform, "Timer", "");
        Ui.Label(Ui.Node(levelUI, "EndScreen", false).transform, "EndText", "");
        Ui.Picture(levelUI, "FadeInScreen", false);
        BuildEscapeMenu(canvas);
        // one bar for each granny (HealthScript takes the first free "HealthBar" and renames it to its player)
        for (int i = 0; i < 2; i++)
        {
            Transform bar = Ui.Node(canvas, "HealthBar", false).transform;
            Transform inner = Ui.Node(bar, "Bar").transform;
            Ui.Label(inner, "HealthText", "");
            Ui.Picture(inner, "GreenHealthBar");
            Ui.Label(inner, "HealthTitleText", "");
            Ui.Label(bar, "HealthDropDownText", "");
            Ui.Label(bar, "HealthDropDownStartPosition", "");
        }
    }

    static void BuildEscapeMenu(Transform canvas)
    {
        GameObject root = Ui.Node(canvas, "EscapeMenu");
        Transform holder = Ui.Node(root.transform, "EscapeMenuHolder", false).transform;
        EscapeMenu menu = root.AddComponent<EscapeMenu>();
        Ui.Picture(holder, "BackgroundImage");
        Ui.Button(holder, "CloseMenuButton", "Close", menu.DisableEscapeMenu);
        Transform buttons = Ui.Node(holder, "ButtonHolder").transform;
        Ui.Label(Ui.Node(buttons, "ExitGameButton").transform, "AreYouSureText", "Are you sure?", false);
        menu.musicAudioSlider = Ui.Add<Slider>(Ui.Node(buttons, "MusicAudio").transform, "Slider");
        menu.musicAudioSlider.onValueChanged.AddListener(value => menu.SetBackgroundMusicVolumeLevel());
        menu.masterAudioSlider = Ui.Add<Slider>(Ui.Node(buttons, "MasterAudioHolder").transform, "Slider");
        menu.masterAudioSlider.onValueChanged.AddListener(value => menu.SetMasterVolumeLevel());
        Transform mouse = Ui.Node(buttons, "MouseSettings").transform;
        Toggle toggleX = Ui.Add<Toggle>(mouse, "ToggleX");
        toggleX.onValueChanged.AddListener(on => menu.SetMouseX(toggleX));
        Toggle toggleY = Ui.Add<Toggle>(mouse, "ToggleY");
        toggleY.onValueChanged.AddListener(on => menu.SetMouseY(toggleY));
        Slider sensitivity = Ui.Add<Slider>(mouse, "SensitivitySlider");
        sensitivity.maxValue = 5;
        sensitivity.value = 1;
        sensitivity.onValueChanged.AddListener(value => menu.MouseSensitivitySlider(sensitivity));
        Toggle toDefault = Ui.Add<Toggle>(mouse, "SetToDefault");
        toDefault.onValueChanged.AddListener(on => { if (on) menu.SetMouseSensitivityToDefault(sensitivity); });
    }

    // playerPrefabs[playerPrefabIndex]: 0 toddler, 1 granny.
    public static GameObject[] PlayerPrefabs()
    {
        // the head skins PlayerTaskController.RpcSyncHeadSkins puts on each player's head
        foreach (string role in new[] { "Toddler", "Granny" })
        {
            GameObject skins = Engine.CreatePrefab(role + "HeadSkins");
            Skins.HeadSkins(skins.transform, role);
            Resources.Register("SkinPrefabs/" + role + "HeadSkins", skins);
        }
        return new[] { Player("Toddler", "NewToddlerSkinMesh"), Player("Granny", "GrannySkinnedMeshRenderer") };
    }

    static GameObject Player(string role, string mesh)
    {
        GameObject root = Engine.CreatePrefab(role);
        root.tag = role;
        Transform tr = root.transform;

        // the animated bones (the muscles' targets; the head skins go under "head")
        Transform hips = Ui.Node(Skins.Meshes(Ui.Node(tr, mesh).transform, role), "hips").transform;
        hips.localPosition = new Vector3(0, 0.5f, 0);
        Ui.Node(hips, "head").transform.localPosition = new Vector3(0, 0.5f, 0);
        Ui.Node(hips, "foot").transform.localPosition = new Vector3(0, -0.5f, 0);

        Transform camera = Ui.Node(tr, "3rdPersonCamera").transform;
        camera.localPosition = new Vector3(0, 1.5f, -3f);
        Camera cam = camera.gameObject.AddComponent<Camera>();
        CameraController cameraController = camera.gameObject.AddComponent<CameraController>();
        cameraController.target = hips;

        Transform canvas = Ui.Node(tr, "Canvas", false).transform;
        GameObject interactText = Ui.Label(canvas, "InteractText", "", false).gameObject;
        GameObject powerBarHolder = Ui.Node(canvas, "PowerBarHolder", false);
        Image greenPowerBar = Ui.Picture(powerBarHolder.transform, "GreenPowerBar");
        Transform energy = Ui.Node(canvas, "EnergyBarHolder").transform;
        Image energyBar = Ui.Picture(energy, "EnergyBar");
        Ui.Label(energy, "EnergyText", "");
        Text pingText = Ui.Label(Ui.Node(canvas, "PingHolder").transform, "PingText", "");

        Transform spectate = Ui.Node(tr, "SpectateCanvas", false).transform;
        Ui.Label(spectate, "NextPlayerText", "");
        Ui.Label(spectate, "PreviousPlayerText", "");
        Ui.Label(spectate, "ScrollToZoomText", "");

        PuppetMaster pm = BuildPuppet(tr, role);

        root.AddComponent<Rigidbody>();
        CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
        capsule.height = 1.8f;
        capsule.center = new Vector3(0, 0.9f, 0);
        Animator animator = root.AddComponent<Animator>();
        root.AddComponent<NetworkIdentity>();
        MyThirdPersonCharacter character = root.AddComponent<MyThirdPersonCharacter>();
        MyThirdPersonUserControl userControl = root.AddComponent<MyThirdPersonUserControl>();

        ItemManagerScript ims = root.AddComponent<ItemManagerScript>();
        ims.PM = pm;
        ims.animator = animator;
        ims.maxEnergy = 100;
        ims.energyRegen = 5;
        ims.interactText = interactText;
        ims.powerBarHolder = powerBarHolder;
        ims.greenPowerBar = greenPowerBar;
        ims.energyBar = energyBar;
        ims.throwingHand = pm.transform.Find("hips");

        root.AddComponent<PlayerTaskController>();
        if (role == "Granny")
        {
            root.AddComponent<HealthScript>();
            // SprintKey while walking: drains energy, and the "SprintMultiplyer" speeds the granny up
            GrannySprintScript sprint = root.AddComponent<GrannySprintScript>();
            MainMenuScene.Set(sprint, "sprintEnergyCost", 10f);
            MainMenuScene.Set(sprint, "sprintSpeed", 2.35f); // GrabToddlerScript's insanity raises it from 2.35
        }
        root.AddComponent<LatencyScript>().pingText = pingText;
        MainMenuScene.Set(root.GetComponent<LatencyScript>(), "UNETServerController", new UNETServerController());
        root.AddComponent<SpectateScript>().enabled = false;

        // what only the local player runs, and what the chat and the escape menu switch off and on
        root.AddComponent<Player_Network>().componentsToDisable = new Behaviour[] { ims, userControl, character, cam, cameraController };
        return root;
    }

    // The ragdoll: hips, head and foot muscles on the animated bones, with the Puppet behaviour IMS finds by path.
    // Only the foot has a collider (IMS turns it off): the others would overlap the player's own capsule.
    static PuppetMaster BuildPuppet(Transform player, string role)
    {
        Transform puppet = Ui.Node(player, "PuppetMaster").transform;
        Ui.Node(Ui.Node(puppet, "Behaviours").transform, "Puppet").AddComponent<BehaviourPuppet>();
        foreach (string muscle in new[] { "hips", "head", "foot" })
        {
            GameObject bone = Ui.Node(puppet, muscle);
            bone.tag = role;
            Rigidbody body = bone.AddComponent<Rigidbody>();
            body.isKinematic = true;
            body.useGravity = false; // the puppet holds its pose (no pinning in the stand-in)
            if (muscle == "foot")
            {
                SphereCollider foot = bone.AddComponent<SphereCollider>(); // IMS switches it off once everyone is in
                foot.radius = 0.1f;
                foot.isTrigger = true; // inside the player's capsule, it must not push it
            }
            bone.AddComponent<ConfigurableJoint>();
        }
        PuppetMaster pm = puppet.gameObject.AddComponent<PuppetMaster>();
        pm.targetRoot = player;
        return pm;
    }
}
