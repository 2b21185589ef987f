/*
 * Builds each single-player level from code when its scene index loads; RegisterAll ties indices
 * 6, 7 and 8 to Build with level numbers 1, 2 and 4. Build lays out the ground, game manager, a
 * level root with a level-specific SPLevelManager and its canvas, then the granny's task manager
 * and that level's tasks. It then builds the spawn manager, doors and haunted doll, and last the
 * toddler and granny. The levels share doors, doll and spawn layout but differ in their tasks, in
 * dementia pills (levels 1 and 2 only), in level 2's power-cut audio, and in level 4's oven, gate
 * and demon.
 */
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The single-player levels, at the build indices after the five multiplayer ones (LobbyManager.LoadSinglePlayerLevel):
// the toddler against the AI granny, the level's tasks for her, and what SPSpawnManager spreads about.
public static class SinglePlayerScenes
{
    /// <summary>
    /// These build indices follow the five multiplayer scenes. The menu buttons pass them to
    /// LoadSinglePlayerLevel, while Build receives the level numbers.
    /// </summary>
    public const int Level1 = 6, Level2 = 7, Level4 = 8;

    public static void RegisterAll()
    {
        // Each registration pairs an index and scene name with a builder that closes over its
        // level number, so loading index 8 builds level 4.
        SceneManager.RegisterScene(Level1, "SPLevel1", () => Build(1));
        SceneManager.RegisterScene(Level2, "SPLevel2", () => Build(2));
        SceneManager.RegisterScene(Level4, "SPLevel4", () => Build(4));
    }

    static void Build(int level)
    {
        // Layer collision rules are set before any object exists, then the event system for the
        // canvases' buttons is created.
        SinglePlayerObjects.LayerCollisions();
        Ui.EventSystem();
        GameObject ground = new GameObject("Ground");
        ground.tag = "wood"; // the footsteps' sound
        // The ground is a 200 by 200 slab one unit thick, lowered by half its height so its top
        // lies at y 0, where the characters and spawn points are placed.
        ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
        ground.transform.position = new Vector3(0, -0.5f, 0);
        // SPGameManager exists before the players are built; Players.LocalPlayer searches its
        // playersList for the Toddler-tagged player.
        new GameObject("SPGameManager").AddComponent<SPGameManager>();

        // the level's music on the root, its manager and its canvas below
        GameObject root = new GameObject("Level");
        root.AddComponent<AudioSource>().clip = AudioClip.Create("LevelMusic", 120);
        // The manager object is named after the level, for example SPLevel2, and gets a
        // ResetPositions/ResetPosition pair before its script is added.
        GameObject managerObject = Ui.Node(root.transform, "SPLevel" + level);
        Ui.Node(Ui.Node(managerObject.transform, "ResetPositions").transform, "ResetPosition");
        SPLevelManager manager;
        // Level 2 puts a second AudioSource with the PowerCut clip on the manager object before
        // SPLevel2Script is added. Any level other than 1 or 2 falls to the default and gets
        // SPLevel4Script.
        switch (level)
        {
            case 1: manager = managerObject.AddComponent<SPLevel1Script>(); break;
            case 2:
                managerObject.AddComponent<AudioSource>().clip = AudioClip.Create("PowerCut", 5);
                manager = managerObject.AddComponent<SPLevel2Script>();
                break;
            default: manager = managerObject.AddComponent<SPLevel4Script>(); break;
        }
        // Only level 4 uses the returned LevelUI transform, hanging its oven timer under it.
        Transform levelUI = LevelCanvas(root.transform, manager);

        // level != 4 turns the dementia pills on for levels 1 and 2 and sets skipDementia for
        // level 4.
        SPGrannyTaskManager tasks = TaskManager(level != 4);
        switch (level)
        {
            case 1: Level1Tasks(tasks); break;
            case 2: Level2Tasks(tasks); break;
            // The cast holds because the default branch of the first switch added SPLevel4Script
            // for the same level values.
            default: Level4Tasks(tasks, (SPLevel4Script)manager, levelUI); break;
        }
        // The spawn manager is filled before the doll, whose RandomItemGenerator copies the spawn
        // manager's knife, molotov and grenade prefabs.
        SPSpawnManager spawn = SpawnManager(level);
        // Both doors stand at z -28 near the toddler's start, the kitchen door with no lock and
        // the cellar door with one. The two key spawn points at x -2 and 2 lie between them.
        Door("KitchenDoor", new Vector3(6, 0, -28), 0, 0);
        Door("CellarDoor", new Vector3(-6, 0, -28), 0, 1);
        HauntedDoll(new Vector3(0, 0, -34), spawn);

        SPIMS toddler = SinglePlayerObjects.Toddler(new Vector3(0, 0, -30)); // out of the granny's reach at first
        // The granny is built last, with the toddler's SPIMS, 38 units away along z (z 8 against z
        // -30).
        SinglePlayerObjects.Granny(new Vector3(0, 0, 8), toddler);
    }

    // LevelCanvas beside the manager: LevelUI (child 0, switched on by SetLevelVariables), the granny's health bar,
    // the escape menu, and the end screen whose button leaves for the main menu.
    static Transform LevelCanvas(Transform root, SPLevelManager manager)
    {
        Transform canvas = Ui.Node(root, "LevelCanvas").transform;
        // BuildLevelUI receives SPEscapeMenu as the escape-menu type and returns LevelUI. The
        // escape menu's ExitGameButton is then found by its full path under the canvas.
        Transform levelUI = MatchObjects.BuildLevelUI(canvas, typeof(SPEscapeMenu));
        Transform bar = Ui.Node(canvas, "HealthBarHolder", false).transform;
        Ui.Picture(bar, "GreenHealthBar");
        Ui.Label(bar, "HealthText", "");
        Ui.Label(canvas, "HealthDropDownText", "");
        Ui.Node(canvas, "HealthDropDownStartPosition");
        Transform exit = canvas.Find("EscapeMenu/EscapeMenuHolder/ButtonHolder/ExitGameButton");
        // That button gets its Button component here, wired to the manager's ExitGame, the same
        // call as the end screen's Main Menu button.
        exit.gameObject.AddComponent<Button>().onClick.AddListener(manager.ExitGame);
        manager.endScreen = Ui.Node(canvas, "EndScreen", false);
        Ui.Button(manager.endScreen.transform, "ExitToMainMenuButton", "Main Menu", manager.ExitGame);
        return levelUI;
    }

    #region Tasks
    // The granny's tasks (SPPickUpItemsTask children of GrannyTaskObjects, in order) and her pill bottles.
    // speedRun: the AI granny goes for the nearest of her items and pills wherever they are (SPGrannyAI).
    static SPGrannyTaskManager TaskManager(bool dementia)
    {
        // GrannyTaskObjects is created here because Task later finds it by name.
        // DementiaSpawnLocations exists even in level 4, where it stays empty.
        GameObject go = new GameObject("GrannyTaskManager");
        Ui.Node(go.transform, "GrannyTaskObjects");
        Transform pills = Ui.Node(go.transform, "DementiaSpawnLocations").transform;
        SPGrannyTaskManager tasks = go.AddComponent<SPGrannyTaskManager>();
        tasks.speedRun = true;
        tasks.skipDementia = !dementia;
        // With dementia on, dementiaSpawnAmount is 3, the same as the number of points: x -6 and 6
        // at z 10, and x 0 at z 14.
        if (dementia)
        {
            tasks.DementiaMedicationPrefab = SinglePlayerObjects.Pills();
            tasks.dementiaSpawnAmount = 3;
            SpawnPoints(pills, new Vector3(6, 0.2f, 10), new Vector3(-6, 0.2f, 10), new Vector3(0, 0.2f, 14));
        }
        return tasks;
    }

    static SPPickUpItemsTask Task(SPGrannyTaskManager tasks, SPTaskItem item, int amount, string taskInfo, string toddlerTaskInfo, params Vector3[] points)
    {
        // Each task is a child of GrannyTaskObjects named after the item's object plus "Task", so
        // the call order sets the task order. Each has a SpawnLocations child with one point per
        // position given.
        GameObject go = Ui.Node(tasks.transform.Find("GrannyTaskObjects"), item.name + "Task");
        SpawnPoints(Ui.Node(go.transform, "SpawnLocations").transform, points);
        SPPickUpItemsTask task = go.AddComponent<SPPickUpItemsTask>();
        // The item becomes the task's only spawnable object. Every call in this class passes as
        // many positions as amountOfItemsToCollect: two for two, one for one.
        task.spawnabletaskObjects.Add(item.gameObject);
        task.amountOfItemsToCollect = amount;
        task.taskInfo = taskInfo;
        task.toddlerTaskInfo = toddlerTaskInfo;
        return task;
    }

    static void Level1Tasks(SPGrannyTaskManager tasks)
    {
        // Level 1 has three tasks of two items each: toys on the +x side, plants on -x, and
        // candles at z 14.
        Task(tasks, SinglePlayerObjects.Pickup<SPTaskItem>("Toy", "TaskObject"), 2, "Pick up the toys.", "Granny is tidying up the toys.",
            new Vector3(10, 0.2f, 4), new Vector3(12, 0.2f, 8));
        SPPlantTaskItem plant = SinglePlayerObjects.Pickup<SPPlantTaskItem>("Plant", "TaskObject");
        // The plant's maxPickUpDuration is 10, and its progress image sits in a ProgressCanvas
        // child of the plant.
        plant.maxPickUpDuration = 10;
        plant.progressTaskUIHolder = Ui.Node(plant.transform, "ProgressCanvas", false).transform;
        plant.taskProgressImage = Ui.Picture(plant.progressTaskUIHolder, "Progress");
        Task(tasks, plant, 2, "Water the plants.", "Granny is watering her plants.", new Vector3(-10, 0.2f, 4), new Vector3(-12, 0.2f, 8));
        Task(tasks, Candle(), 2, "Light the candles.", "Granny is lighting the candles.", new Vector3(10, 0.2f, 14), new Vector3(-10, 0.2f, 14));
    }

    static SPTaskItem Candle()
    {
        // Each call builds a new candle object with its own Light child; levels 1 and 4 both use
        // it.
        SPCandleTask candle = SinglePlayerObjects.Pickup<SPCandleTask>("Candle", "TaskObject");
        Ui.Add<Light>(candle.transform, "CandleLight", false);
        return candle;
    }

    // The power is cut: the granny's lantern (it stays in her left hand), then the fuses.
    static void Level2Tasks(SPGrannyTaskManager tasks)
    {
        SPLanternTask lantern = SinglePlayerObjects.Pickup<SPLanternTask>("Lantern", "TaskObject");
        // The lantern gets a kinematic Rigidbody and a point light. handPosition is its offset in
        // the granny's hand, 0.2 down and 0.1 forward.
        lantern.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        Ui.Add<Light>(lantern.transform, "PointLight");
        lantern.handPosition = new Vector3(0, -0.2f, 0.1f);
        // There is one lantern, at (10, 0.2, 6), just past the pantry door built next at x 9.6,
        // turned 90 degrees and unlocked.
        Task(tasks, lantern, 1, "Find your lantern.", "Granny is looking for her lantern.", new Vector3(10, 0.2f, 6));
        Door("PantryDoor", new Vector3(9.6f, 0, 6), 90, 0); // before the lantern: she opens it to reach it
        Task(tasks, SinglePlayerObjects.Pickup<SPTaskItem>("Fuse", "TaskObject"), 2, "Change the fuses.", "She is trying to get the power back on.",
            new Vector3(-10, 0.2f, 6), new Vector3(-12, 0.2f, 10));
    }

    // Halloween: cookies in the oven (its timer; a fire if she leaves them), the tray in her hand, the offering
    // that the demon judges behind the gate, then the candles.
    static void Level4Tasks(SPGrannyTaskManager tasks, SPLevel4Script level, Transform levelUI)
    {
        // The oven timer label hangs under LevelUI in an OvenTimerHolder, with ovenTimeRemaning
        // set to 10.
        level.ovenTimer = Ui.Label(Ui.Node(levelUI, "OvenTimerHolder", false).transform, "OvenTimer", "");
        level.ovenTimeRemaning = 10;
        level.fireConsequence = SinglePlayerObjects.Fire();
        // FireManager, the gate at z 21 with its Animator and audio, the demon at z 26 and the
        // demon door at z 22 lie beyond the pedestal at z 16.
        new GameObject("FireManager").AddComponent<FireManager>();
        GameObject gate = new GameObject("VerticalGate");
        gate.transform.position = new Vector3(0, 0, 21);
        gate.AddComponent<Animator>();
        gate.AddComponent<AudioSource>();
        level.verticalGate = gate;
        level.demon = SinglePlayerObjects.Demon(new Vector3(0, 0, 26));
        SinglePlayerObjects.DemonDoor(new Vector3(0, 0, 22));

        // Completing the dough task calls the level's LevelSpecificFunction with PlaceInOven. The
        // baked cookies, with a delay of 1, call it with TurnOvenOff when that task completes.
        Task(tasks, SinglePlayerObjects.Pickup<SPTaskItem>("CookieDough", "TaskObject"), 1, "Put the cookies in the oven.", "Granny is baking cookies.",
            new Vector3(8, 0.2f, 4)).OnTaskCompletedEvent.AddPersistentListener(level, "LevelSpecificFunction", "PlaceInOven");
        SPTaskOvenDelay baked = SinglePlayerObjects.Pickup<SPTaskOvenDelay>("BakedCookies", "TaskObject");
        baked.timeDelayToEnableObjects = 1;
        Task(tasks, baked, 1, "Take the cookies out of the oven.", "The cookies are in the oven.",
            new Vector3(9, 0.2f, -7)).OnTaskCompletedEvent.AddPersistentListener(level, "LevelSpecificFunction", "TurnOvenOff");
        Task(tasks, SinglePlayerObjects.CookingTray(), 1, "Put the cookies on the tray.", "Granny is carrying her cookies.", new Vector3(-8, 0.2f, 4));
        SPPickUpItemsTask offering = Task(tasks, SinglePlayerObjects.Pickup<SPTaskItem>("Pedestal", "TaskObject"), 1,
            "Offer your cookies to the demon.", "Granny is offering cookies to the demon.", new Vector3(0, 0.2f, 16));
        // Collecting the offering calls LevelSpecificFunction twice, with PlaceOnPedestal and then
        // JudgeOffering; the listeners are added in that order.
        offering.OnItemCollectedEvent.AddPersistentListener(level, "LevelSpecificFunction", "PlaceOnPedestal");
        offering.OnItemCollectedEvent.AddPersistentListener(level, "LevelSpecificFunction", "JudgeOffering");
        // The final candles stand at z 30, at x -30 and 30, beyond the gate at z 21.
        Task(tasks, Candle(), 2, "Light the candles.", "Granny is lighting the candles.", new Vector3(30, 0.2f, 30), new Vector3(-30, 0.2f, 30));
    }
    #endregion

    #region Level objects
    // Spawn points: each holds its editor marker as child 0 (hidden by the spawners).
    static void SpawnPoints(Transform parent, params Vector3[] positions)
    {
        foreach (Vector3 position in positions)
        {
            // Each point's Marker is created right after the point, so it is always child 0.
            Transform point = Ui.Node(parent, "SpawnPoint").transform;
            point.position = position;
            Ui.Node(point, "Marker");
        }
    }

    static SPSpawnManager SpawnManager(int level)
    {
        GameObject go = new GameObject("SPSpawnManager");
        Transform tr = go.transform;
        // Keys, chests and breakables cluster around the toddler's start between z -28 and z -36,
        // and health sits at (16, 0.3, -2). The cupboard and kitchen holders stay empty.
        SpawnPoints(Ui.Node(tr, "KeySpawnLocations").transform, new Vector3(-2, 0.3f, -28), new Vector3(2, 0.3f, -28));
        SpawnPoints(Ui.Node(tr, "HealthSpawnLocations").transform, new Vector3(16, 0.3f, -2));
        SpawnPoints(Ui.Node(tr, "ChestSpawnLocations").transform, new Vector3(-4, 0.3f, -30), new Vector3(-4, 0.3f, -32));
        SpawnPoints(Ui.Node(tr, "BigChestSpawnLocations").transform, new Vector3(4, 0.3f, -30), new Vector3(4, 0.3f, -32));
        Ui.Node(tr, "SingleCupboardsSpawnLocations");
        Ui.Node(tr, "DoubleCupboardsSpawnLocations");
        Ui.Node(tr, "KitchenSpawnPoints");
        Transform weapons = Ui.Node(tr, "GrannysItemsSpawnLocations").transform;
        // The granny's item spawns: level 2 has one at (12, 0.3, 9), levels 1 and 4 one at (0,
        // 0.3, 19), and level 4 adds a second at (-14, 0.3, 10).
        SpawnPoints(weapons, level == 2 ? new Vector3(12, 0.3f, 9) : new Vector3(0, 0.3f, 19));
        if (level == 4)
        {
            SpawnPoints(weapons, new Vector3(-14, 0.3f, 10));
        }
        SpawnPoints(Ui.Node(tr, "TikiSpawnLocations").transform, new Vector3(-2, 0.3f, -32));
        SpawnPoints(Ui.Node(tr, "BeerBottlesSpawnLocations").transform, new Vector3(2, 0.3f, -32));
        SpawnPoints(Ui.Node(tr, "GlassCupSpawnLocations").transform, new Vector3(-2, 0.3f, -34));
        SpawnPoints(Ui.Node(tr, "VaseSpawnLocations").transform, new Vector3(2, 0.3f, -34));
        SpawnPoints(Ui.Node(tr, "PlateSpawnLocations").transform, new Vector3(0, 0.3f, -36));
        // The component is added after every holder exists, then FillSpawnManager sets its prefabs
        // for the level.
        SPSpawnManager spawn = go.AddComponent<SPSpawnManager>();
        SinglePlayerObjects.FillSpawnManager(spawn, level);
        return spawn;
    }

    // A door (SPDoorScript on the root, the collider the players aim at two levels down), its locks and the doorway
    // trigger that catches thrown items.
    static void Door(string name, Vector3 position, float yaw, int locks)
    {
        GameObject root = new GameObject(name);
        root.tag = "Door";
        root.transform.position = position;
        // The root is turned by yaw degrees about y; the pantry door uses 90, the other doors 0.
        root.transform.rotation = Quaternion.Euler(0, yaw, 0);
        root.AddComponent<Animator>();
        root.AddComponent<AudioSource>();
        BoxCollider doorway = root.AddComponent<BoxCollider>();
        doorway.isTrigger = true;
        // The doorway trigger is 1.2 wide, 2 high and 0.6 deep, centred 1 up so it spans y 0 to 2.
        // That is a little wider and deeper than the 1 by 2 panel.
        doorway.size = new Vector3(1.2f, 2, 0.6f);
        doorway.center = new Vector3(0, 1, 0);
        // The solid panel sits under Hinge, two levels below the root, and is tagged Door as well.
        GameObject panel = Ui.Node(Ui.Node(root.transform, "Hinge").transform, "Panel");
        panel.tag = "Door";
        BoxCollider solid = panel.AddComponent<BoxCollider>();
        solid.size = new Vector3(1, 2, 0.1f);
        solid.center = new Vector3(0, 1, 0);
        GameObject lockHolder = Ui.Node(root.transform, "Locks");
        // There is one Lock child per lock, and isLocked is true for one or more. So the cellar
        // door is locked and the kitchen and pantry doors are not.
        for (int i = 0; i < locks; i++)
        {
            Ui.Node(lockHolder.transform, "Lock");
        }
        SPDoorScript door = root.AddComponent<SPDoorScript>();
        door.isLocked = locks > 0;
        // lockHolder is written through Set, which reaches the field by reflection.
        MainMenuScene.Set(door, "lockHolder", lockHolder);
        door.openingClip = AudioClip.Create("DoorOpen", 0.7f);
        door.closingClip = AudioClip.Create("DoorClose", 0.7f);
        door.lockedAudioClip = AudioClip.Create("DoorLocked", 0.5f);
        door.unlockedAudioClip = AudioClip.Create("DoorUnlocked", 0.5f);
    }

    // The haunted doll rolls a random item for a key (HauntedDollScript, RandomItemGenerator).
    static void HauntedDoll(Vector3 position, SPSpawnManager spawn)
    {
        GameObject doll = new GameObject("HauntedDoll");
        doll.tag = "HauntedDoll";
        doll.transform.position = position;
        BoxCollider body = doll.AddComponent<BoxCollider>();
        body.size = new Vector3(0.5f, 1, 0.5f);
        // The doll's 0.5 by 1 by 0.5 collider is centred 0.5 up, so it rests on the ground at y 0.
        body.center = new Vector3(0, 0.5f, 0);
        Ui.Label(Ui.Node(doll.transform, "WorldSpaceCanvas").transform, "DisplayText", "Bring me a key...", false);
        Transform rolling = Ui.Node(doll.transform, "RandomItemHolder").transform;
        // The Knife, Molotov and Grenade nodes go under RandomItemHolder in the same order as the
        // three item tiers below.
        foreach (string item in new[] { "Knife", "Molotov", "Grenade" })
        {
            Ui.Node(rolling, item, false);
        }
        Ui.Node(doll.transform, "ItemHolderStartPosition");
        Transform lerpTo = Ui.Node(doll.transform, "LerpTo").transform;
        // LerpTo is 1.5 above the doll and LerpToPos is 0.3 up and 1 forward, both in the doll's
        // local space.
        lerpTo.localPosition = new Vector3(0, 1.5f, 0);
        Ui.Node(doll.transform, "LerpToPos").transform.localPosition = new Vector3(0, 0.3f, 1);
        RandomItemGenerator items = doll.AddComponent<RandomItemGenerator>();
        // Tier zero takes every knife in the spawn manager, tier one its molotov and tier two its
        // grenade, so FillSpawnManager must have run first.
        items.zerothTierItemsSP.AddRange(spawn.knifeObjects);
        items.firstTierItemsSP.Add(spawn.molotovPrefab);
        items.secondTierItemsSP.Add(spawn.grenadePrefab);
        HauntedDollScript script = doll.AddComponent<HauntedDollScript>();
        script.randomItemHolder = rolling;
        script.lerpToTR = lerpTo;
        // These are the doll's two timings: maxWaitingDuration is 2 and maxItemWaitTimer is 0.25.
        script.maxWaitingDuration = 2;
        script.maxItemWaitTimer = 0.25f;
    }
    #endregion
}
