using Pathfinding;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// The tasks and events of the multiplayer levels, with blank art: the granny's and the toddlers' task managers with their
// tasks (PickUpItemsTask children, each with its SpawnLocations) and the task items they spawn; Level 3's police, spawn
// points and texts; Level 4's oven timer, pedestal, doors, vertical gate and demon. A task's UnityEvents call the level
// functions (LevelManager.FindServerToCallLevelSpecificFunction and the like), as the scenes' inspector wired them.
public static class LevelTasks
{
    public static void Build(int level, LevelManager manager)
    {
        Transform granny = Manager<GrannyTaskManager>("GrannyTaskManager", "GrannyTaskObjects", level >= 3);
        switch (level)
        {
            case 1:
                Dementia(granny, 2);
                Task(granny, "TaskLaundry", "Put the laundry away.", Item("Laundry", "Granny"), 1, new Vector3(4, 0, 6));
                Task(granny, "TaskPlants", "Water the plants.", Plant("Plant", "Granny", 2), 1, new Vector3(-4, 0, 6));
                break;
            case 2:
                Dementia(granny, 2);
                Task(granny, "TaskLantern", "The power is out. Find your lantern.", Lantern(), 1, new Vector3(-8, 0, 6));
                Task(granny, "TaskGenerator", "Get the power back on.", Plant("Generator", "Granny", 3), 1, new Vector3(-4, 0, 6));
                Transform toddler = Manager<ToddlerTaskManager>("ToddlerTaskManager", "ToddlerTaskObjects", false);
                Task(toddler, "TaskToys", "Find your toys.", Item("Toy", "Toddler"), 2, new Vector3(4, 0, 6), new Vector3(6, 0, 6));
                Task(toddler, "TaskFuseBox", "Pull the lever to open the gate.", Lever(), 1, new Vector3(0, 0, 8));
                break;
            case 3:
                Level3((Level3Script)manager, granny);
                break;
            case 4:
                Level4((Level4Script)manager, granny);
                break;
            case 5:
                // her medication sets off her steroids (Level5Script.GrannyHasTakenSteroids, which also ends the toddlers'
                // first task); then each toddler she puts to sleep counts on "TaskSleepyByTime" (SteroidGrabScript)
                Task(granny, "TaskRoids", "Take your roid medication.", Item("Roids", "Granny"), 1, new Vector3(4, 0, 6))
                    .OnTaskCompletedEvent.AddPersistentListener(manager, "GrannyHasTakenSteroids");
                Task<PickUpToddlerTask>(granny, "TaskSleepyByTime", "Put the kids to sleep.", null, 0);
                Transform toddlers = Manager<ToddlerTaskManager>("ToddlerTaskManager", "ToddlerTaskObjects", false);
                Task(toddlers, "TaskRoids", "Keep granny away from her roids.", null, 0);
                Task(toddlers, "TaskSurvive", "Granny is on roids! Kill her before she gets you.", null, 0);
                break;
        }
    }

    // The toddlers call the police, who come after a minute; they open the gate for them, and the police go after the
    // granny. Her tasks drive her insane (the granny's level function), then she hunts him: each limb she tears off is
    // a task done (GrabToddlerScript). He bleeds out unless he finds bandages in time.
    static void Level3(Level3Script level, Transform granny)
    {
        Transform canvas = Ui.Node(level.transform, "Canvas").transform;
        Ui.Label(canvas, "PressCToCrouchText", "", false);
        level.bleedOutTimerText = Ui.Label(canvas, "BleedOutTimer", "", false);
        Ui.Label(canvas, "BleedOutText", "You are bleeding out!", false);
        Ui.Label(canvas, "PoliceEta", "The police arrive in", false);
        level.policeTimerText = Ui.Label(canvas, "Timer", "", false);
        level.policeTimer = 60;
        MainMenuScene.Set(level, "bleedOutTimer", 90f); // time for her third grab: the second takes 30 s off
        // the lights that fade as she turns insane (GrabToddlerScript)
        Ui.Add<Light>(null, "Directional Light");
        Ui.Add<Light>(null, "Point Light").transform.position = new Vector3(0, 3, 0);
        level.policePrefab = Police();
        Points(level.transform, "PoliceSpawnPoints", new Vector3(-20, 0, 20), new Vector3(-18, 0, 20));
        BreakableDoor("GardenDoor", new Vector3(-9, 0, 10), -45); // in the police's way to the granny

        Wire(Task(granny, "TaskTea", "Make your tea.", Item("Tea", "Granny"), 1, new Vector3(4, 0, 6)), level, "Granny");
        Wire(Task(granny, "TaskMedicine", "Take your medicine.", Item("Medicine", "Granny"), 1, new Vector3(-4, 0, 6)), level, "Granny");
        foreach (string limb in new[] { "Arm", "Shoulder", "Head" })
        {
            Task(granny, "Task" + limb, "Tear your grandson apart.", null, 0);
        }

        Transform toddler = Manager<ToddlerTaskManager>("ToddlerTaskManager", "ToddlerTaskObjects", false);
        Wire(Task(toddler, "TaskCallPolice", "Call the police.", Item("Phone", "Toddler"), 1, new Vector3(4, 0, -6)), level, "Toddler");
        Task(toddler, "TaskBackDoor", "Unlock the back door.", Door(), 1, new Vector3(-6, 0, -6));
        Wire(Task(toddler, "TaskOpenGate", "Open the gate for the police.", Gate(), 1, new Vector3(-19, 0, 12)), level, "Toddler");
        Task(toddler, "TaskSurvive", "Stay away from granny until the police get her.", null, 0);
        Task(toddler, "TaskBandages", "Find bandages before you bleed out.", Item("Bandage", "Toddler"), 2, new Vector3(6, 0, -6), new Vector3(8, 0, -6));
    }

    // Halloween: the granny fills the candy bowl, bakes cookies (the oven's timer runs from her putting them in until she
    // turns it off; past -30 the oven burns) and carries the tray to the pedestal, where the demon judges the offering
    // (Level4Script): more than three cookies and it goes after the grandsons, else after her.
    static void Level4(Level4Script level, Transform granny)
    {
        GameObject bowl = Engine.CreatePrefab("CandyBowl");
        bowl.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.3f, 0.5f);
        bowl.AddComponent<NetworkIdentity>();
        level.candyBowl = bowl;
        Transform oven = Ui.Node(null, "Oven").transform;
        oven.position = new Vector3(9.56f, 0, -8);
        oven.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 1, 1);
        Transform timer = Ui.Node(oven, "OvenTimerHolder", false).transform;
        timer.localPosition = new Vector3(0, 2.12f, 0); // where the fire starts (Level4Script.StartFireConsequence)
        level.ovenTimer = Ui.Label(timer, "OvenTimer", "");
        level.ovenTimer.fontSize = 50;
        level.ovenTimeRemaning = 10;
        // the demon's courtyard, far down the garden: the ground reaches it
        GameObject courtyard = Ui.Node(null, "Courtyard");
        courtyard.AddComponent<BoxCollider>().size = new Vector3(60, 1, 130);
        courtyard.transform.position = new Vector3(-40, -0.5f, -110);
        GameObject pedestal = Ui.Node(null, "Pedestal");
        pedestal.transform.position = new Vector3(-57.5f, 0, -147.6f);
        pedestal.AddComponent<BoxCollider>().size = new Vector3(1, 4.5f, 1);
        Transform doors = Ui.Node(null, "DemonDoors").transform;
        doors.position = new Vector3(-57.5f, 0, -150);
        level.leftDoor = Ui.Node(doors, "LeftDoor").transform;
        level.leftDoor.localEulerAngles = new Vector3(0, -90, 0);
        level.rightDoor = Ui.Node(doors, "RightDoor").transform;
        level.rightDoor.localEulerAngles = new Vector3(0, 90, 0);
        level.verticalGate = Ui.Node(doors, "VerticalGate");
        level.verticalGate.AddComponent<Animator>().AddClip(AnimationClip.Create("Open", 2));
        level.verticalGate.AddComponent<AudioSource>().clip = AudioClip.Create("GateRising", 2);
        level.demon = Demon(new Vector3(-57.5f, 0, -155));
        BreakableDoor("CourtyardDoor", new Vector3(-44, 0, -120), 20); // in the demon's way to the house

        Task(granny, "TaskCandy", "Fill the candy bowl for the trick-or-treaters.", Item("Candy", "Granny"), 1, new Vector3(4, 0, 6))
            .OnTaskCompletedEvent.AddPersistentListener(level, "SpawnCandyBowl");
        Wire(Task(granny, "TaskCookieDough", "Put the cookie dough in the oven.", Item("CookieDough", "Granny"), 1, new Vector3(8, 0, -5)), level, "PlaceInOven");
        Wire(Task(granny, "TaskOven", "Take the cookies out of the oven when they are done.", OvenMitt(), 1, new Vector3(11, 0, -5)), level, "TurnOvenOff");
        Wire(Task(granny, "TaskCookieTray", "Take the tray of cookies.", CookieTray(), 1, new Vector3(6, 0, -5)), level, "OpenDoors");
        PickUpItemsTask offering = Task(granny, "TaskOffering", "Offer the cookies to the demon.", Item("Offering", "Granny"), 1, new Vector3(-55, 0, -146));
        offering.OnItemCollectedEvent.AddPersistentListener(level, "FindServerToCallLevelSpecificFunction", "PlaceOnPedestal");
        Wire(offering, level, "JudgeOffering");
    }

    // What the scene wires in a task's inspector: its completion calls the level function for that side.
    static void Wire(PickUpItemsTask task, LevelManager level, string side)
    {
        task.OnTaskCompletedEvent.AddPersistentListener(level, "FindServerToCallLevelSpecificFunction", side);
    }

    // A task manager, built inactive so that its Awake reads the fields set here (GrannyTaskManager.skipDementia).
    static Transform Manager<T>(string name, string tasksName, bool skipDementia) where T : NetworkBehaviour
    {
        GameObject go = Ui.Node(null, name, false);
        go.AddComponent<NetworkIdentity>();
        Transform tasks = Ui.Node(go.transform, tasksName).transform;
        T manager = go.AddComponent<T>();
        GrannyTaskManager grannys = manager as GrannyTaskManager;
        if (grannys != null)
        {
            grannys.skipDementia = skipDementia;
        }
        go.SetActive(true);
        return tasks;
    }

    // The pills that come before each of the granny's main tasks, one on each point of DementiaSpawnLocations.
    static void Dementia(Transform grannyTasks, int amount)
    {
        GrannyTaskManager manager = grannyTasks.parent.GetComponent<GrannyTaskManager>();
        manager.DementiaMedicationPrefab = Item("DementiaPills", "Granny");
        Ui.Node(manager.DementiaMedicationPrefab.transform, "Dementia");
        manager.dementiaSpawnAmount = amount;
        Points(manager.transform, "DementiaSpawnLocations", new Vector3(0, 0, -6), new Vector3(3, 0, -6));
    }

    static PickUpItemsTask Task(Transform tasks, string name, string info, GameObject item, int amount, params Vector3[] points)
    {
        return Task<PickUpItemsTask>(tasks, name, info, item, amount, points);
    }

    static T Task<T>(Transform tasks, string name, string info, GameObject item, int amount, params Vector3[] points) where T : PickUpItemsTask
    {
        GameObject go = Ui.Node(tasks, name);
        go.AddComponent<NetworkIdentity>();
        Points(go.transform, "SpawnLocations", points);
        T task = go.AddComponent<T>();
        task.taskInfo = info;
        task.amountOfItemsToCollect = amount;
        if (item != null)
        {
            task.spawnabletaskObjects.Add(item);
        }
        return task;
    }

    // Spawn points "Point0", "Point1".. each with its marker (child 0, hidden when the tasks spawn).
    public static void Points(Transform parent, string name, params Vector3[] positions)
    {
        Transform holder = Ui.Node(parent, name).transform;
        for (int i = 0; i < positions.Length; i++)
        {
            Transform point = Ui.Node(holder, "Point" + i).transform;
            point.position = positions[i];
            Ui.Node(point, "Marker");
        }
    }

    // A task item: tagged TaskObject, its LightBeam tagged with the side that collects it, its sound on child "AudioSource".
    static GameObject Item(string name, string side)
    {
        return Item<TaskItem>(name, side).gameObject;
    }

    static T Item<T>(string name, string side) where T : TaskItem
    {
        GameObject item = Engine.CreatePrefab(name);
        item.tag = "TaskObject";
        item.AddComponent<NetworkIdentity>();
        item.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        Ui.Node(item.transform, "LightBeam").tag = side;
        Ui.Add<AudioSource>(item.transform, "AudioSource");
        T task = item.AddComponent<T>();
        task.audioClip = AudioClip.Create(name, 0.7f);
        return task;
    }

    // Held for maxPickUpDuration seconds: its world-space bar fills and its looping sound plays.
    static GameObject Plant(string name, string side, float seconds)
    {
        return Holding(Item<PlantTaskItem>(name, side), seconds).gameObject;
    }

    static T Holding<T>(T item, float seconds) where T : PlantTaskItem
    {
        item.maxPickUpDuration = seconds;
        item.transform.Find("AudioSource").GetComponent<AudioSource>().loop = true;
        item.progressTaskUIHolder = Ui.Node(item.transform, "ProgressUI", false).transform;
        item.taskProgressImage = Ui.Picture(item.progressTaskUIHolder, "ProgressBar");
        return item;
    }

    // Taken up when the task is done (LanternTask): it goes to the granny's left hand and lights up.
    static GameObject Lantern()
    {
        LanternTask lantern = Item<LanternTask>("Lantern", "Granny");
        lantern.gameObject.AddComponent<MeshCollider>();
        Ui.Add<Light>(lantern.transform, "PointLight");
        lantern.handPosition = new Vector3(0, -0.1f, 0.1f);
        return lantern.gameObject;
    }

    // The cookies come out when the oven's time is up (TaskOvenDelay), and hide while the oven burns.
    static GameObject OvenMitt()
    {
        TaskOvenDelay mitt = Item<TaskOvenDelay>("OvenMitt", "Granny");
        mitt.gameObject.AddComponent<MeshCollider>();
        mitt.timeDelayToEnableObjects = 1;
        return mitt.gameObject;
    }

    // The tray with its five cookies (CookingTrayTask): in her left hand once taken; two fall off when she loses balance.
    static GameObject CookieTray()
    {
        CookingTrayTask tray = Item<CookingTrayTask>("CookieTray", "Granny");
        tray.gameObject.AddComponent<MeshCollider>();
        tray.gameObject.AddComponent<MeshRenderer>();
        tray.objectsHolder = Ui.Node(tray.transform, "Cookies").transform;
        for (int i = 0; i < 5; i++)
        {
            GameObject cookie = Ui.Node(tray.objectsHolder, "Cookie");
            cookie.transform.localPosition = new Vector3(0.1f * i - 0.2f, 0.05f, 0);
            cookie.AddComponent<BoxCollider>().enabled = false;
            cookie.AddComponent<Rigidbody>().isKinematic = true;
        }
        tray.dropCookiesAmount = 2;
        tray.handPosition = new Vector3(0, -0.1f, 0.2f);
        return tray.gameObject;
    }

    // A door that the task unlocks (UnlockDoorTask: its animator's "Open", its own AudioSource).
    static GameObject Door()
    {
        UnlockDoorTask door = Item<UnlockDoorTask>("BackDoor", "Toddler");
        door.gameObject.AddComponent<AudioSource>();
        door.gameObject.AddComponent<Animator>().AddClip(AnimationClip.Create("Open", 1));
        door.openingClip = AudioClip.Create("DoorOpening", 1);
        door.closingClip = AudioClip.Create("DoorClosing", 1);
        return door.gameObject;
    }

    // Level 3's gate: locked while the police are on their way (GateTask), its blocker hidden once they are here.
    static GameObject Gate()
    {
        GateTask gate = Item<GateTask>("PoliceGate", "Toddler");
        gate.gameObject.AddComponent<MeshCollider>().size = new Vector3(4, 3, 0.2f);
        gate.gameObject.AddComponent<AudioSource>();
        gate.gameObject.AddComponent<Animator>().AddClip(AnimationClip.Create("Open", 1));
        gate.boxCollider = Ui.Node(gate.transform, "Blocker").AddComponent<BoxCollider>();
        gate.boxCollider.size = new Vector3(4, 3, 1);
        gate.currentPickUpDuration = 2;
        gate.maxPickUpDuration = 2;
        gate.openingClip = AudioClip.Create("GateOpening", 2);
        gate.lockedAudioClip = AudioClip.Create("GateLocked", 0.5f);
        return gate.gameObject;
    }

    // A door that a kick breaks (BreakableDoor, on the root tagged Door): the police find it two levels up from the part
    // they kick, the demon at its root. Broken, it is swapped for its pieces, which fly off.
    static void BreakableDoor(string name, Vector3 position, float yaw)
    {
        GameObject root = Ui.Node(null, name);
        root.tag = "Door";
        root.transform.position = position;
        root.transform.eulerAngles = new Vector3(0, yaw, 0);
        BreakableDoor door = root.AddComponent<BreakableDoor>();
        door.originalDoor = Ui.Node(root.transform, "Hinge");
        GameObject panel = Ui.Node(door.originalDoor.transform, "Door");
        panel.tag = "Door";
        BoxCollider collider = panel.AddComponent<BoxCollider>();
        collider.size = new Vector3(6, 2.5f, 0.2f);
        collider.center = new Vector3(0, 1.25f, 0);
        door.ObjectPiecesHolder = Ui.Node(root.transform, "Pieces", false);
        door.ObjectPiecesHolder.AddComponent<AudioSource>();
        door.doorBreakingClip = AudioClip.Create("DoorBreaking", 1);
        for (int i = 0; i < 2; i++)
        {
            GameObject piece = Ui.Node(door.ObjectPiecesHolder.transform, "Piece");
            piece.transform.localPosition = new Vector3(i * 3 - 1.5f, 1.25f, 0);
            piece.AddComponent<BoxCollider>().size = new Vector3(3, 2.5f, 0.2f);
            piece.AddComponent<Rigidbody>().isKinematic = true;
        }
    }

    // The lever and the gate it opens (LeverTask puts the gate where its task index says).
    static GameObject Lever()
    {
        LeverTask lever = Holding(Item<LeverTask>("Lever", "Toddler"), 2);
        lever.gate = Ui.Node(lever.transform, "Gate");
        lever.gate.AddComponent<BoxCollider>().size = new Vector3(4, 3, 0.2f);
        return lever.gameObject;
    }

    // A policeman (PoliceAI): he walks to the granny on A* (MyThirdPersonCharacter with AIPath), kicks doors in his way
    // ("Kick" runs OnKick) and shoots her from close by ("Shoot" runs OnShoot).
    static GameObject Police()
    {
        GameObject cop = AiCharacter("Police", AnimationClip.Create("Kick", 1, new AnimationEvent(0.5f, "OnKick")),
            AnimationClip.Create("Shoot", 0.3f, new AnimationEvent(0.1f, "OnShoot")));
        PoliceAI police = cop.AddComponent<PoliceAI>();
        police.policeLayerMask = 1 | 1 << MatchObjects.RagdollLayer | 1 << MatchObjects.HandLayer;
        police.rayOrigin = cop.transform.Find("RayOrigin");
        police.hipMuscleTarget = cop.transform.Find("hips");
        police.hipMuscle = cop.transform.Find("PuppetMaster/hips");
        police.gunShotAudioClip = AudioClip.Create("GunShot", 0.5f);
        MainMenuScene.Set(police, "bulletDamage", 10f);
        MainMenuScene.Set(police, "maxShootingCD", 1f);
        return cop;
    }

    // The demon (DemonAI) waits behind the vertical gate until the offering is judged; then it runs down its targets on A*,
    // kicks the doors in its way ("Kick" runs OnKick) and bites ("Attack").
    static DemonAI Demon(Vector3 position)
    {
        GameObject body = Object.Instantiate(AiCharacter("Demon", AnimationClip.Create("Kick", 1, new AnimationEvent(0.5f, "OnKick")),
            AnimationClip.Create("Attack", 0.5f)), position, Quaternion.identity);
        DemonAI demon = body.AddComponent<DemonAI>();
        demon.damage = 25;
        demon.maxBiteCD = 1;
        demon.attackAudioCLips = new[] { AudioClip.Create("DemonBite", 0.5f) };
        demon.audioCLips = new[] { AudioClip.Create("DemonGrowl", 1) };
        demon.maxAudioCD = 3;
        demon.demonLayerMask = 1;
        demon.demonAttackingLayerMask = 1 << MatchObjects.RagdollLayer | 1 << MatchObjects.HandLayer;
        demon.rayOrigin = body.transform.Find("RayOrigin");
        demon.hipMuscleTarget = body.transform.Find("hips");
        demon.hipMuscle = body.transform.Find("PuppetMaster/hips");
        demon.checkJumpDist = 0.2f;
        body.GetComponent<MyThirdPersonCharacter>().m_MoveSpeedMultiplier = 2; // it runs
        return demon;
    }

    // An AI character's body: it walks by MyThirdPersonCharacter, driven by the AI and A* (AIPath, off until the AI starts
    // it); its ragdoll is one hips muscle (NetworkPuppetLayers.puppet); its rays leave from RayOrigin, at head height.
    static GameObject AiCharacter(string name, params AnimationClip[] clips)
    {
        GameObject body = Engine.CreatePrefab(name);
        body.AddComponent<NetworkIdentity>();
        body.AddComponent<Rigidbody>().isKinematic = true;
        CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
        capsule.height = 1.8f;
        capsule.center = new Vector3(0, 0.9f, 0);
        Animator animator = body.AddComponent<Animator>();
        foreach (AnimationClip clip in clips)
        {
            animator.AddClip(clip, clip.name == "Kick" ? "IsKicking" : clip.name);
        }
        body.AddComponent<AudioSource>();
        body.AddComponent<MyThirdPersonCharacter>();
        body.AddComponent<MyThirdPersonUserControl>().aiControlled = true;
        AIPath path = body.AddComponent<AIPath>();
        path.enabled = false; // on when the AI sets off: its path gives the way, and the character walks it
        path.maxSpeed = 0;
        body.AddComponent<Seeker>();
        Ui.Node(body.transform, "hips").transform.localPosition = new Vector3(0, 0.9f, 0);
        Ui.Node(body.transform, "RayOrigin").transform.localPosition = new Vector3(0, 1.5f, 0.2f);

        Transform puppet = Ui.Node(body.transform, "PuppetMaster").transform;
        BehaviourPuppet balance = Ui.Node(Ui.Node(puppet, "Behaviours").transform, "Puppet").AddComponent<BehaviourPuppet>();
        GameObject hips = Ui.Node(puppet, "hips");
        hips.AddComponent<Rigidbody>().isKinematic = true;
        hips.AddComponent<ConfigurableJoint>();
        puppet.gameObject.AddComponent<PuppetMaster>().targetRoot = body.transform;
        body.AddComponent<NetworkPuppetLayers>().puppet = balance;
        return body;
    }
}
