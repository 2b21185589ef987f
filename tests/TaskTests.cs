/*
 * Online matches are started through MatchTests with a level number, the host's pick and the
 * joiner's, and the host's player is then driven with shell commands. Collect turns a spawn point
 * into the commands that walk there and press or hold the interact key. Checks read the mission,
 * progress and end texts under NetworkController's canvas, and scene objects found by path.
 * PoliceOnTheirWay, Baking and TrayInHand each build on the state of the previous step, so a test
 * built on them inherits its waits and its task order.
 */
using UnityEngine;
using Xunit;

// The tasks and level events of a match, played from the host as the players play them.
public class TaskTests
{
    /// <summary>
    /// Online levels put their UI under NetworkController's canvas.
    /// </summary>
    const string LevelUI = "NetworkController/LevelCanvas/LevelUI/";
    const string Mission = LevelUI + "TaskInfo/MissionText: ";
    const string Progress = LevelUI + "TaskProgress/Text: ";
    const string EndText = LevelUI + "EndScreen/EndText: ";
    /// <summary>
    /// Task objects live under each task manager, with spawn points at
    /// "&lt;task&gt;/SpawnLocations/PointN".
    /// </summary>
    const string Toddlers = "ToddlerTaskManager/ToddlerTaskObjects/";
    const string Grannys = "GrannyTaskManager/GrannyTaskObjects/";

    // walk up to a task item's spawn point and press (or hold) the interact key
    internal static string[] Collect(string point, float hold = 0)
    {
        // Example: Collect("X", 2.5f) gives "goto X", "down E", "wait 2.5", "up E". Collect("X")
        // gives "goto X", "key E".
        return hold > 0 ? new[] { "goto " + point, "down E", "wait " + hold, "up E" } : new[] { "goto " + point, "key E" };
    }

    [Fact]
    public void ToddlerCollectsTheTaskItemsTaskAfterTaskAndWins()
    {
        // Level 2 with the host as Grandson, a granny joining, and 9 s for the match to begin.
        Play play = MatchTests.Start(2, "Grandson", "granny", "wait 9");
        Assert.Contains(Mission + "Find your toys.", play.Screen);
        Assert.Contains(Progress + "0/2", play.Screen);
        // A lit beam on a toy marks it as an item to collect for the current task.
        GameObject toy = GameObject.Find(Toddlers + "TaskToys").transform.GetChild(1).gameObject;
        Assert.True(toy.transform.Find("LightBeam").gameObject.activeSelf);

        play.Run(Collect(Toddlers + "TaskToys/SpawnLocations/Point0"));
        Assert.Contains(Progress + "1/2", play.Screen);
        // The extra second lets the next task's mission replace the finished one.
        play.Run(Collect(Toddlers + "TaskToys/SpawnLocations/Point1")).Run("wait 1");
        Assert.Contains(Mission + "Pull the lever to open the gate.", play.Screen);
        Assert.Contains(Progress + "0/1", play.Screen);

        // the lever is held down until its bar is full; then its gate opens and the last task is done
        play.Run(Collect(Toddlers + "TaskFuseBox/SpawnLocations/Point0", 2.5f)).Run("frames 2");
        // Unity's implicit bool makes a failed Find false, so the gate no longer exists.
        Assert.False(GameObject.Find("Gate"));
        Assert.Contains(EndText + "You killed your grandmother!", play.Screen);
    }

    // the task order shuffled (the managers' randomizeTaskOrder): the mission shown is the task whose items are lit
    [Theory]
    [InlineData(3, "Grandson", "granny", Toddlers, "TaskCallPolice")]
    [InlineData(4, "Granny", "toddler", Grannys, "TaskCandy")]
    public void ShuffledTaskOrderShowsTheTaskWhoseItemsAreLit(int level, string hostPick, string joiner, string tasks, string firstInScene)
    {
        // The handler is subscribed before the level loads, so randomizeTaskOrder is set on
        // whichever manager the new scene has.
        Play play = new Play();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (GrannyTaskManager.instance) GrannyTaskManager.instance.randomizeTaskOrder = true;
            if (ToddlerTaskManager.instance) ToddlerTaskManager.instance.randomizeTaskOrder = true;
        };
        // The match is joined by the other side, then 9 s let the first task start.
        play.Run(MatchTests.ToLevel(level, hostPick, joiner)).Run("join " + joiner, "wait 9");
        // The task that comes first in the scene is no longer the first child.
        Assert.NotEqual(firstInScene, GameObject.Find(tasks).transform.GetChild(0).name);
        int lit = 0;
        foreach (TaskItem item in GameObject.Find(tasks).GetComponentsInChildren<TaskItem>())
        {
            if (item.transform.Find("LightBeam").gameObject.activeSelf)
            {
                lit++;
                // Each lit item's parent task must be the one whose taskInfo is the mission shown.
                Assert.Contains(Mission + item.transform.parent.GetComponent<PickUpItemsTask>().taskInfo, play.Screen);
            }
        }
        // At least one item must be lit, or the loop above would check nothing.
        Assert.True(lit > 0);
    }

    [Fact]
    public void GrannyTakesHerPillsBeforeEachTaskAndWinsWhenAllAreDone()
    {
        const string Pills = "GrannyTaskManager/DementiaSpawnLocations/";
        Play play = MatchTests.Start(1, "Granny", "toddler", "wait 9");
        // She starts with the pills mission, before any task.
        Assert.Contains(Mission + "I can't remember what I have to do. I need my dementia pills.", play.Screen);
        play.Run(Collect(Pills + "Point0"));
        Assert.Contains(Mission + "Put the laundry away.", play.Screen);
        // Finishing the laundry sends her back to the pills mission before the next task.
        play.Run(Collect(Grannys + "TaskLaundry/SpawnLocations/Point0")).Run("wait 1");
        Assert.Contains(Mission + "I can't remember", play.Screen);
        play.Run(Collect(Pills + "Point1"));
        Assert.Contains(Mission + "Water the plants.", play.Screen);

        // watering: the bar fills while the key is held, and the can's sound plays
        PlantTaskItem plant = GameObject.Find(Grannys + "TaskPlants").GetComponentInChildren<PlantTaskItem>();
        // E is held at the plant, without the "up E" that Collect would add, so the bar can be
        // read mid-fill.
        play.Run("goto " + Grannys + "TaskPlants/SpawnLocations/Point0", "down E", "wait 1");
        // After 1 s the bar stands at about half.
        Assert.InRange(plant.taskProgressImage.transform.localScale.x, 0.4f, 0.6f);
        Assert.True(plant.transform.Find("AudioSource").GetComponent<AudioSource>().isPlaying);
        // 1.1 s more fills it. Releasing and two frames let the final task complete.
        play.Run("wait 1.1", "up E", "frames 2");
        Assert.Contains(EndText + "Granny wins! That kid sucks ass!", play.Screen);
    }

    // Level 3, the host's grandson: he calls the police and unlocks the back door; the police are a minute away.
    static Play PoliceOnTheirWay()
    {
        Play play = MatchTests.Start(3, "Grandson", "granny", "wait 9");
        play.Run(Collect(Toddlers + "TaskCallPolice/SpawnLocations/Point0")).Run("wait 1");
        // Calling the police starts their countdown on the level canvas.
        Assert.Contains("Level3/Canvas/PoliceEta: The police arrive in", play.Screen);
        return play;
    }

    [Fact]
    public void DoorUnlocksAndTheGateOpensOnlyOnceThePoliceAreHere()
    {
        Play play = PoliceOnTheirWay();
        UnlockDoorTask door = Object.FindObjectOfType<UnlockDoorTask>();
        // The back door unlocks and opens, and the next mission asks for the gate.
        play.Run(Collect(Toddlers + "TaskBackDoor/SpawnLocations/Point0")).Run("wait 1");
        Assert.True(door.GetComponent<Animator>().GetBool("Open"));
        Assert.Contains(Mission + "Open the gate for the police.", play.Screen);

        GateTask gate = Object.FindObjectOfType<GateTask>();
        // Holding at the gate before the police arrive leaves it shut.
        play.Run(Collect(Toddlers + "TaskOpenGate/SpawnLocations/Point0", 3));
        Assert.False(gate.GetComponent<Animator>().GetBool("Open"));
        Assert.Contains("Level3/Canvas/Timer: 5", play.Screen);

        // 55 s more run the countdown to 0, and two police are then in the scene.
        play.Run("wait 55");
        Assert.Contains("Level3/Canvas/Timer: 0", play.Screen);
        Assert.Equal(2, Object.FindObjectsOfType<PoliceAI>().Length);
        play.Run(Collect(Toddlers + "TaskOpenGate/SpawnLocations/Point0", 3));
        Assert.True(gate.GetComponent<Animator>().GetBool("Open"));
        // Each cop is on layer 16 once the gate opens.
        Assert.All(Object.FindObjectsOfType<PoliceAI>(), police => Assert.Equal(16, police.gameObject.layer)); // each out of the door
        Assert.Contains(Mission + "Stay away from granny until the police get her.", play.Screen);
    }

    [Fact]
    public void PoliceComeThroughTheGateAndShootTheGrannyDead()
    {
        const string Hint = "Level3/Canvas/PressCToCrouchText: Press C to crouch into small places";
        Play play = MatchTests.Start(3, "Grandson", "granny", "wait 9");
        Assert.Contains(Hint, play.Screen);
        // Crouching once hides the hint.
        play.Run("key C");
        Assert.DoesNotContain(Hint, play.Screen);

        // The full chain: the call, the back door, 60 s for the police, then holding the gate
        // open.
        play.Run(Collect(Toddlers + "TaskCallPolice/SpawnLocations/Point0")).Run(Collect(Toddlers + "TaskBackDoor/SpawnLocations/Point0"))
            .Run("wait 60").Run(Collect(Toddlers + "TaskOpenGate/SpawnLocations/Point0", 3));
        // the police walk up to her, kick in the door in their way, stop, aim and shoot, until she is dead
        PoliceAI cop = Object.FindObjectOfType<PoliceAI>();
        GameObject door = GameObject.Find("GardenDoor/Hinge");
        // Searching from the origin finds the only granny.
        Transform granny = GameManager.FindClosestPlayerByTag(Vector3.zero, "Granny").transform;
        play.Run("wait 6");
        Assert.True(cop.IsAiming);
        Assert.False(door.activeSelf);
        // The cop stops 9 to 10 units from her to aim and shoot.
        Assert.InRange(Vector3.Distance(cop.transform.position, granny.position), 9, 10);
        Assert.Contains(granny.name + "/Bar/HealthText: 80", play.Screen);
        // she backs off beyond his gun's 20 m, still in his sight: he stops aiming and comes after her
        Vector3 away = granny.position - cop.transform.position;
        // She is moved 20 units farther along the flat line from the cop, keeping her height.
        granny.position += new Vector3(away.x, 0, away.z).normalized * 20;
        play.Run("wait 1.5");
        Assert.False(cop.IsAiming);
        // 12 s let him catch up and finish her off.
        play.Run("wait 12");
        Assert.Contains(EndText + "Yay! Your grandmother is dead!", play.Screen);
    }

    [Fact]
    public void GrannysTasksDriveHerInsaneAndTheGrandsonSheGrabsBleedsOut()
    {
        // Level 3 with the host as Granny. The tea task is done first.
        Play play = MatchTests.Start(3, "Granny", "toddler", "wait 9").Run(Collect(Grannys + "TaskTea/SpawnLocations/Point0")).Run("wait 1");
        ItemManagerScript granny = GameManager.FindLocalPlayer();
        GrabToddlerScript grab = granny.GetComponent<GrabToddlerScript>();
        // Her Insanity parameter rises after the tea task, but grabbing stays off.
        Assert.True(granny.animator.GetFloat("Insanity") > 0);
        Assert.False(grab.isEnabled);
        play.Run(Collect(Grannys + "TaskMedicine/SpawnLocations/Point0")).Run("wait 1");
        // The medicine task turns on grabbing and turns off her kick.
        Assert.True(grab.isEnabled);
        Assert.False(granny.GetComponent<GrannyKickingScript>().enabled);
        Assert.Contains(Mission + "Tear your grandson apart.", play.Screen);

        // she tears his arm off (GrabToddlerScript): he bleeds out in a minute, and she wins
        ItemManagerScript toddler = GameManager.FindClosestPlayerByTag(Vector3.zero, "Toddler");
        // A leading "/" makes the path absolute, matching the root object. The W press closes the
        // last gap before E grabs him.
        play.Run("goto /" + toddler.name, "down W", "wait 0.5", "up W", "wait 2", "key E", "wait 6");
        Assert.Contains("Level3/Canvas/BleedOutText: You are bleeding out!", play.Screen);
        // The bleed-out timer starts near 85.
        Assert.Contains("Level3/Canvas/BleedOutTimer: 85", play.Screen);
        // 86.5 s covers the timer plus a margin.
        play.Run("wait 86.5");
        Assert.Contains(EndText + "Yay! You killed your grandson!", play.Screen);
    }

    [Fact]
    public void LanternGoesToTheGrannysLeftHandAndLightsUp()
    {
        // Level 2's granny takes her first pills before the lantern task can be done.
        Play play = MatchTests.Start(2, "Granny", "toddler", "wait 9").Run(Collect("GrannyTaskManager/DementiaSpawnLocations/Point0"));
        LanternTask lantern = Object.FindObjectOfType<LanternTask>();
        play.Run(Collect(Grannys + "TaskLantern/SpawnLocations/Point0")).Run("wait 1.5");
        ItemManagerScript granny = GameManager.FindLocalPlayer();
        Assert.Equal("hand_L", lantern.transform.parent.name);
        // The lantern sits in the granny's own hierarchy, not another player's.
        Assert.Equal(granny.transform, lantern.transform.root);
        Assert.True(lantern.transform.Find("PointLight").gameObject.activeSelf);
        Assert.True(granny.animator.GetBool("IsHoldingLantern"));
    }

    // Level 4, the host's granny: she fills the candy bowl, puts the cookies in the oven, and the oven's timer runs.
    static Play Baking()
    {
        // The candy task leaves a spawned CandyBowl before the dough goes in.
        Play play = MatchTests.Start(4, "Granny", "toddler", "wait 9").Run(Collect(Grannys + "TaskCandy/SpawnLocations/Point0"));
        Assert.True(GameObject.Find("CandyBowl(Clone)"));
        return play.Run(Collect(Grannys + "TaskCookieDough/SpawnLocations/Point0"));
    }

    // ... and takes them out when they are done, and the tray of cookies with them: it is in her hand.
    static Play TrayInHand(out CookingTrayTask tray)
    {
        // Right after Baking the timer reads 9.x, so 10.5 s bring the cookies to done before the
        // oven is collected.
        Play play = Baking().Run("wait 10.5").Run(Collect(Grannys + "TaskOven/SpawnLocations/Point0"));
        tray = Object.FindObjectOfType<CookingTrayTask>();
        // The second after the tray pickup lets it reach her hand.
        return play.Run(Collect(Grannys + "TaskCookieTray/SpawnLocations/Point0")).Run("wait 1");
    }

    // (that a fire left burning burns the house down is ItemTests' FireSpreadsOverTheFurnitureBurnsTheGrannyInItAndBurnsTheHouseDown)
    [Fact]
    public void OvenTimerTurnsRedAndPastMinusThirtyTheOvenBurnsUntilPutOut()
    {
        // Each reading of the oven timer appears on Screen under this path.
        const string Timer = "Oven/OvenTimerHolder/OvenTimer: ";
        Play play = Baking();
        Level4Script level = (Level4Script)LevelManager.instance;
        Assert.Contains(Timer + "9.", play.Screen);
        Assert.Equal(Color.white, level.ovenTimer.color);
        TaskOvenDelay cookies = GameObject.Find(Grannys + "TaskOven").GetComponentInChildren<TaskOvenDelay>();
        // The cookies' beam stays off until they are done.
        Assert.False(cookies.transform.Find("LightBeam").gameObject.activeSelf); // until they are done
        // the extinguisher from the kitchen, aimed at the oven
        play.Run(Collect("SpawnManager/FireExtinguisherSpawnLocations/Point0")).Run("goto Oven", "face Oven/OvenTimerHolder", "down Mouse1");
        // The colour moves from white to green, yellow and red, each 10 s apart.
        play.Run("wait 10.5");
        Assert.Equal(Color.green, level.ovenTimer.color);
        Assert.True(cookies.transform.Find("LightBeam").gameObject.activeSelf);
        play.Run("wait 10");
        Assert.Equal(Color.yellow, level.ovenTimer.color);
        play.Run("wait 10");
        Assert.Equal(Color.red, level.ovenTimer.color);

        // InvariantCulture keeps the "." the wait command uses. Example: with 5 s left this waits
        // 35.3 s, to about -30.3.
        play.Run("wait " + (level.ovenTimeRemaning + 30.3f).ToString(System.Globalization.CultureInfo.InvariantCulture));
        Assert.Contains(Mission + "THE OVEN IS ON FIRE! Quick, grab the fire extinguisher from the kitchen!", play.Screen);
        Assert.False(cookies.transform.Find("LightBeam").gameObject.activeSelf);
        // Mouse0 sprays the extinguisher, and 0.3 s put out every fire.
        play.Run("down Mouse0", "wait 0.3");
        Assert.Equal(0, FireManager.currentAmountOfFires);
        Assert.Contains(Mission + "Take the cookies out of the oven when they are done.", play.Screen);
        // The timer holder is gone once the fire is out.
        Assert.False(GameObject.Find("Oven/OvenTimerHolder"));
        Assert.True(cookies.transform.Find("LightBeam").gameObject.activeSelf);

        // the level unloads with the tray of cookies still untaken: each task item leaves the registry
        play.Run("scene 0");
        Assert.Empty(GameManager.taskObjects);
    }

    [Fact]
    public void CookieTrayIsInHerHandAndDropsCookiesWhenSheFallsSoTheDemonComesForHer()
    {
        CookingTrayTask tray;
        Play play = TrayInHand(out tray);
        ItemManagerScript granny = GameManager.FindLocalPlayer();
        Assert.Equal("hand_L", tray.transform.parent.name);
        Assert.Equal(granny.transform, tray.transform.root);
        Assert.True(granny.animator.GetBool("IsHoldingTray"));
        Assert.Equal(5, tray.CurrentAmountOfCookies);
        // Taking the tray turns off the oven, which removes its timer.
        Assert.False(GameObject.Find("Oven/OvenTimerHolder")); // she turned the oven off
        // The demon doors are still closed.
        Assert.Equal(Vector3.zero, GameObject.Find("DemonDoors/LeftDoor").transform.localEulerAngles);

        // a hard hit knocks her over: two cookies fall off the tray
        granny.Puppet.SetState(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned);
        play.Run("wait 3");
        // The fall takes two cookies: 5 → 3.
        Assert.Equal(3, tray.CurrentAmountOfCookies);

        // three cookies on the pedestal are too few: the gate rises and the demon goes for her
        play.Run(Collect(Grannys + "TaskOffering/SpawnLocations/Point0"));
        // The offering moves the tray to the pedestal's fixed position.
        Assert.Equal(new Vector3(-57.497f, 4.584f, -147.6f), tray.transform.position);
        Assert.True(GameObject.Find("DemonDoors/VerticalGate").GetComponent<Animator>().GetBool("Open"));
        // Eight seconds for the demon to reach and kill her.
        play.Run("wait 8");
        Assert.True(granny.PTC.isDead);
        Assert.Contains(EndText + "Toddler wins!", play.Screen);
    }

    [Fact]
    public void DemonGoesForTheGrandsonWhenOfferedMoreThanThreeCookiesAndBreaksTheDoorInItsWay()
    {
        CookingTrayTask tray;
        // All five cookies are offered.
        Play play = TrayInHand(out tray).Run(Collect(Grannys + "TaskOffering/SpawnLocations/Point0"));
        ItemManagerScript toddler = GameManager.FindClosestPlayerByTag(Vector3.zero, "Toddler");
        play.Run("wait 12");
        // The demon has broken the courtyard door on its way after 12 s.
        Assert.False(GameObject.Find("CourtyardDoor/Hinge"));
        // Polls in 1 s steps for up to 30 s, stopping as soon as he is dead.
        for (int i = 0; i < 30 && !toddler.PTC.isDead; i++)
        {
            play.Run("wait 1");
        }
        Assert.True(toddler.PTC.isDead);
        Assert.Contains(EndText + "Granny wins!", play.Screen);
    }

    [Fact]
    public void SteroidGrannyPutsTheKidsToSleepOneByOne()
    {
        // an eight-player lobby: two grandsons join the host's granny
        string[] lobby = MatchTests.ToLevel(5, "Granny", "toddler");
        lobby[1] = "click LobbyManager/Canvas/LobbyMenuHolder/GameModeButtonsHolder/EightPlayersButton";
        // The first two commands and a join run, then the whole lobby list again and two more
        // joins, then 9 s to begin.
        Play play = new Play().Run(lobby[0], lobby[1], "join toddler").Run(lobby).Run("join toddler", "join toddler", "wait 9");
        ItemManagerScript granny = GameManager.FindLocalPlayer();
        Assert.Contains(Mission + "Take your roid medication.", play.Screen);

        play.Run(Collect(Grannys + "TaskRoids/SpawnLocations/Point0")).Run("wait 1");
        Assert.True(granny.GetComponent<SteroidGrabScript>().isEnabled);
        Assert.Contains(granny.name + "/Bar/HealthText: 200", play.Screen);
        // The roids task moves the toddler manager's task index to 1 as well.
        Assert.Equal(1, ToddlerTaskManager.instance.CurrentTaskIndex);
        Assert.Contains(Mission + "Put the kids to sleep.", play.Screen);
        Assert.Contains(Progress + "0/2", play.Screen);

        // she walks up to a grandson and grabs him (SteroidGrabScript): one down, then the other
        for (int left = 2; left > 0; left--)
        {
            // The grandson nearest the granny is the next target.
            ItemManagerScript toddler = GameManager.FindClosestPlayerByTag(granny.transform.position, "Toddler");
            // The 4 s let her reach him first. "key W" steps in, and E grabs him.
            play.Run("wait 4", "goto /" + toddler.name, "key W", "wait 1", "key E", "wait 3");
            Assert.True(toddler.PTC.isDead);
            // The progress reads 1/2 only after the first grandson; the second ends the match.
            if (left == 2)
            {
                Assert.Contains(Progress + "1/2", play.Screen);
            }
        }
        Assert.Contains(EndText + "Yay! You put all of the kids to sleep!", play.Screen);
    }
}
