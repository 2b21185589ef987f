/*
 * Each test boots a fresh Play, clicks a single-player level button on the menu, and drives the
 * toddler with typed shell commands ("goto", "face", "down"/"up", "key", "wait", "click"). It then
 * checks scene objects directly, or the Screen text, whose lines read "path: text". Start loads a
 * level, and AtTheOven adds the wait that brings level 4 to its oven scene. Item finds a
 * holdable's registered name, Player gets the tagged player's SPIMS, and Until polls frames in 0.1
 * s steps. Waits add up across a test, so changing one shifts where the granny is when later
 * commands run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SinglePlayerTests
{
    /// <summary>
    /// Appending a level name gives the path of that level's button, which "click" takes and
    /// EndScreenThenMenu looks up.
    /// </summary>
    const string Menu = "LobbyManager/Canvas/LobbyMenuHolder/SinglePlayer/";
    /// <summary>
    /// Level canvas elements show on Screen under this prefix, e.g. LevelUI + "TimerHolder/Timer:
    /// 11:00am".
    /// </summary>
    const string LevelUI = "Level/LevelCanvas/LevelUI/";
    /// <summary>
    /// The toddler's object name; its Canvas lines appear on Screen only once the fade is over.
    /// </summary>
    const string Toddler = "Player 0";

    // The menu's single-player button, then the 2 s of the throw at the menu granny: the level is loaded.
    static Play Start(string level, params string[] then)
    {
        // The extra 0.1 s carries the test just past the 2 s throw. The commands in `then` run
        // after that, so each caller's waits count from the moment the level is in.
        return new Play().Run("click " + Menu + level, "wait 2.1").Run(then);
    }

    static SPIMS Player(string tag)
    {
        // The lookup is repeated on each call, so it always reads the player object of the current
        // scene.
        return SPGameManager.FindPlayerWithTag(tag).GetComponent<SPIMS>();
    }

    /// <summary>
    /// Each row gives the menu button, the build index its scene must have, and the mission and
    /// clock texts shown during the fade.
    /// </summary>
    [Theory]
    [InlineData("Level1", 6, "Kill your grandmother.", "11:00am")]
    [InlineData("Level2", 7, "I cut the power, Now's the time to strike. Kill your grandmother.", "11:00am")]
    [InlineData("Level4", 8, "Granny is baking cookies.", "10:00pm")]
    public void TheMenuButtonThrowsAtGrannyThenTheLevelFadesInAndTheToddlerWalks(string button, int index, string mission, string clock)
    {
        // One second in, the throw has started but the level has not yet loaded.
        Play play = new Play().Run("click " + Menu + button, "wait 1");
        Assert.True(StartMenuScript.instance.wasThrown);
        // The two waits bring the total to 3.6 s after the click, past the 2 s throw and the scene
        // load.
        play.Run("wait 1.1", "wait 1.5");
        Assert.Equal(index, SceneManager.GetActiveScene().buildIndex);
        // Both networking singletons are null, so the level runs without them.
        Assert.True(NetworkController.instance == null && LobbyManager.instance == null);
        Assert.Contains(LevelUI + "TaskInfo/MissionText: " + mission, play.Screen);
        Assert.Contains(LevelUI + "TimerHolder/Timer: " + clock, play.Screen);
        // The toddler's own canvas is hidden while the level fades in.
        Assert.DoesNotContain(Toddler + "/Canvas", play.Screen);

        // the fade is over: the toddler's own screen
        play.Run("wait 6");
        // The level's health text starts at 250. The knife test later sees this text drop when the
        // granny is hit.
        Assert.Contains(Toddler + "/Canvas/CurrentKeysText: Keys: 0", play.Screen);
        Assert.Contains("Level/LevelCanvas/HealthBarHolder/HealthText: 250", play.Screen);
        // The position is read after the fade because the toddler cannot move before it ends.
        Vector3 start = Player("Toddler").transform.position;
        play.Run("down W", "wait 1", "up W");
        // Holding W for 1 s must cover more than 2 units.
        Assert.True(Vector3.Distance(start, Player("Toddler").transform.position) > 2);
    }

    // The name an item got when it registered ("Item N"): the one with that part (a knife's blade, a torch's "Tiki") or that mesh.
    static string Item(string partOrMesh)
    {
        // The first match in FindObjectsOfType's order is returned, so the part or mesh name must
        // be unique to one item.
        foreach (SPHoldableObject item in Object.FindObjectsOfType<SPHoldableObject>())
        {
            // A child with that name marks the item, or a material name that begins with it.
            // StartsWith also matches the " (Instance)" suffix Unity adds to material copies.
            if (item.transform.Find(partOrMesh) != null || item.GetComponent<MeshRenderer>().material.name.StartsWith(partOrMesh))
            {
                return item.name;
            }
        }
        // Failing here stops the test at the lookup rather than at a later "goto" with a wrong
        // name.
        throw new System.ArgumentException("no " + partOrMesh);
    }

    [Fact]
    public void TheToddlerWalksWhereHeLooksAndJumps()
    {
        // After Start's 2.1 s, 7 more seconds put the test past the fade, and "face" turns the
        // toddler toward the doll.
        Play play = Start("Level1", "wait 7", "face HauntedDoll");
        Transform toddler = Player("Toddler").transform;
        Vector3 start = toddler.position;
        play.Run("down W", "wait 1", "up W");
        Vector3 walked = toddler.position - start;
        Vector3 toDoll = GameObject.Find("HauntedDoll").transform.position - start;
        // The walk must cover over 2 units and point within 10° of the doll. The failure message
        // prints the walked vector.
        Assert.True(walked.magnitude > 2 && Vector3.Angle(walked, toDoll) < 10, "walked " + walked);

        // Right after Space, the toddler's Rigidbody must be rising.
        play.Run("key Space");
        Assert.True(toddler.GetComponent<Rigidbody>().velocity.y > 0);
    }

    [Fact]
    public void TheToddlerPicksUpAndSwapsItemsOpensDoorsWithKeysAndTradesAKeyWithTheDoll()
    {
        Play play = Start("Level1", "wait 7");
        SPIMS toddler = Player("Toddler");
        // The knife is the item with a "Blade" child and the wrench the one with a "Handle" child.
        string knife = Item("Blade"), wrench = Item("Handle");
        play.Run("goto " + knife, "key E");
        Assert.Equal(knife, toddler.equippedItem.Tr.name);
        // An equipped item is parented to the hand it is thrown from.
        Assert.Equal(toddler.throwingHand, GameObject.Find(knife).transform.parent);
        // Any third holdable works; it is only there to put a second object in the hand.
        Transform third = Object.FindObjectsOfType<SPHoldableObject>().First(i => i.name != knife && i.name != wrench).transform;
        third.SetParent(toddler.throwingHand); // a hand holding two: the swap drops both
        play.Run("goto " + wrench, "key E");
        Assert.Equal(wrench, toddler.equippedItem.Tr.name);
        // Swapping to the wrench unparents the knife as well as the third item.
        Assert.Null(GameObject.Find(knife).transform.parent);
        Assert.Null(third.parent);

        // no key: the locked door stays shut, the doll asks for one
        play.Run("goto CellarDoor", "key E", "goto HauntedDoll", "key E");
        Assert.False(GameObject.Find("CellarDoor").GetComponent<Animator>().GetBool("Open"));
        Assert.Contains("HauntedDoll/WorldSpaceCanvas/DisplayText: Bring me a key...", play.Screen);

        // The first SPTaskItem tagged "Key" is picked up. After this one pickup the key text reads
        // 3.
        play.Run("goto " + Object.FindObjectsOfType<SPTaskItem>().First(k => k.tag == "Key").name, "key E");
        Assert.Contains(Toddler + "/Canvas/CurrentKeysText: Keys: 3", play.Screen);
        play.Run("goto CellarDoor", "key E", "goto KitchenDoor", "key E");
        Assert.True(GameObject.Find("CellarDoor").GetComponent<Animator>().GetBool("Open"));
        Assert.True(GameObject.Find("KitchenDoor").GetComponent<Animator>().GetBool("Open"));
        // Opening the two doors takes one key each time they are used, 3 → 2, checked after both
        // doors show as open.
        Assert.Contains(Toddler + "/Canvas/CurrentKeysText: Keys: 2", play.Screen);

        // The item count is taken before the trade so the doll's reward can be counted.
        int items = SPGameManager.itemsList.Count;
        play.Run("goto HauntedDoll", "key E", "wait 3");
        Assert.Contains(Toddler + "/Canvas/CurrentKeysText: Keys: 1", play.Screen);
        // The doll takes a key (2 → 1). Three seconds later exactly one item has joined itemsList.
        Assert.Equal(items + 1, SPGameManager.itemsList.Count);
    }

    /// <summary>
    /// The granny is "Player 1". Tests face her hips bone to aim, and append "/head" for head
    /// shots.
    /// </summary>
    const string GrannysHips = "Player 1/GrannySkinnedMeshRenderer/Unity_compliant_skeleton/hips";

    // Level 4 after 9 s: the granny waits by the oven for her cookies; the toddler throws from beside the health pack as she comes at him.
    static Play AtTheOven()
    {
        // With Start's 2.1 s, 10.5 s pass after the click before a test goes on.
        return Start("Level4", "wait 8.4");
    }

    [Fact]
    public void AChargedKnifeSticksInTheGrannyAndAPlateToHerHeadShattersAndKnocksHerOut()
    {
        Play play = AtTheOven();
        SPIMS toddler = Player("Toddler"), granny = Player("Granny");
        string knife = Item("Blade"), plate = Item("Plate");
        // "goto Consumable 0" puts the toddler at the health pack. Holding Mouse0 for 0.5 s fills
        // the power bar past 0.4.
        play.Run("goto " + knife, "key E", "goto Consumable 0", "face " + GrannysHips, "down Mouse0", "wait 0.5");
        Assert.True(toddler.greenPowerBar.transform.localScale.x > 0.4f);
        // The aim is taken again because she kept moving during the charge.
        play.Run("face " + GrannysHips, "up Mouse0", "wait 0.3");
        // The knife hurts her without killing her: her health stays between 1 and 249.
        Assert.InRange(granny.GetComponent<SPHealthScript>().health, 1, 249);
        Assert.DoesNotContain("HealthText: 250", play.Screen);
        // A stuck knife is reparented to the granny's hip target.
        Assert.Equal(granny.hipTarget, GameObject.Find(knife).transform.parent);

        // The extra 1.5 s at the pack lets the granny close in before the longer 0.7 s charge at
        // her head.
        play.Run("goto " + plate, "key E", "goto Consumable 0", "wait 1.5", "face " + GrannysHips + "/head", "down Mouse0", "wait 0.7",
            "face " + GrannysHips + "/head", "up Mouse0", "wait 0.3");
        // The shattered plate's pieces are released to the scene root.
        Assert.Null(GameObject.Find("ObjectPiecesHolder").transform.parent);
        // PuppetMaster's Dead state is her knock-out. The assertion three seconds later shows it
        // wears off.
        Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, granny.PM.state);
        play.Run("wait 3");
        Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Alive, granny.PM.state);
    }

    [Fact]
    public void AMolotovSetsTheGrannyOnFireAndAGrenadeExplodesWhereItLands()
    {
        Play play = AtTheOven();
        SPIMS granny = Player("Granny");
        SPHealthScript health = granny.GetComponent<SPHealthScript>();
        string molotov = Item("Molotov"), grenade = Item("Explosion");
        Vector3 stood = granny.transform.position;
        play.Run("goto " + molotov, "key E", "goto Consumable 0", "face " + GrannysHips, "down Mouse0", "wait 0.7", "face " + GrannysHips, "up Mouse0", "wait 0.5");
        // The molotov's hit switches her fall behaviour to the "OnFire" state.
        Assert.Equal("OnFire", granny.fallAnimController.FallBehaviour.stateName);
        float burnt = health.health;
        play.Run("wait 2");
        // Two seconds of burning must take at least 10 health.
        Assert.True(health.health <= burnt - 10, "burns " + burnt + " to " + health.health);

        // the grenade lay in its chest since the start, unexploded; thrown at her, its blast reaches her where she lies
        burnt = health.health;
        // No second "face" before release: she lies where the fire dropped her, so the first aim
        // still holds.
        play.Run("goto " + grenade, "key E", "goto Consumable 0", "face " + GrannysHips, "down Mouse0", "wait 0.5", "up Mouse0", "wait 0.5");
        GameObject blast = GameObject.Find("Explosion");
        // The blast object stands at the scene root, detached from the grenade.
        Assert.True(blast != null && blast.transform.parent == null);
        Assert.True(health.health < burnt - 20, "blast " + burnt + " to " + health.health);
        play.Run("wait 1");
        // The grenade object itself is gone within a second of the blast.
        Assert.Null(GameObject.Find(grenade));
        play.Run("wait 6"); // the fire is out: she is up again, a few metres from where the blasts threw her
        // She is back in BehaviourPuppet's Puppet state, on her feet.
        Assert.Equal(RootMotion.Dynamics.BehaviourPuppet.State.Puppet, granny.Puppet.state);
        Assert.True(Vector3.Distance(stood, granny.transform.position) < 10, "up at " + granny.transform.position);
    }

    // Runs frames until the condition holds (at most the given seconds): the player waits for it.
    static bool Until(Play play, float seconds, System.Func<bool> condition)
    {
        // Each step runs 0.1 s of frames, so seconds = 15 allows about 150 steps. Float rounding
        // in t can add one step.
        for (float t = 0; t < seconds; t += 0.1f)
        {
            if (condition())
            {
                return true;
            }
            play.Run("wait 0.1");
        }
        // The condition is checked once more after the last wait, so a state reached on that final
        // step still counts.
        return condition();
    }

    [Fact]
    public void TheGrannyTakesHerPillsThenGoesForHerLanternOpeningTheDoorInHerWay()
    {
        // No toddler input: the granny acts alone from the level's start.
        Play play = Start("Level2");
        SPGrannyTaskManager tasks = SPGrannyTaskManager.instance;
        Animator door = GameObject.Find("PantryDoor").GetComponent<Animator>();
        // She opens the pantry door on her way within 15 s.
        Assert.True(Until(play, 15, () => door.GetBool("Open")));
        // By then both of her pills have been spawned.
        Assert.Equal(2, tasks.spawnedDementiaList.Count);
        play.Run("wait 2");
        // Two seconds later the door has closed again behind her.
        Assert.False(door.GetBool("Open"));
        Assert.Equal("hand_L", Object.FindObjectOfType<SPLanternTask>().transform.parent.name);
        Assert.True(Player("Granny").animator.GetBool("IsHoldingLantern"));
    }

    [Fact]
    public void TheGrannyChargesAndKicksTheToddlerThenFetchesAHealthPackWhenHurt()
    {
        Play play = AtTheOven();
        SPIMS toddler = Player("Toddler");
        SPHealthScript health = Player("Granny").GetComponent<SPHealthScript>();
        // A full 1 s charge is released. Since the command list ends at the release, Until watches
        // her reaction frame by frame.
        play.Run("goto " + Item("Blade"), "key E", "goto Consumable 0", "face " + GrannysHips, "down Mouse0", "wait 1", "face " + GrannysHips, "up Mouse0");
        // Unpinned is the state her kick puts the toddler in.
        Assert.True(Until(play, 5, () => toddler.Puppet.state == RootMotion.Dynamics.BehaviourPuppet.State.Unpinned));
        Assert.True(toddler.hipRagdoll.GetComponent<Rigidbody>().velocity.y > 20); // the kick's animation event launches him
        float hurt = health.health;
        // The knife must have taken her below 200, hurt enough to send her for the pack.
        Assert.True(hurt < 200);
        // The pack at "Consumable 0" vanishes once she uses it, and it heals exactly 50.
        Assert.True(Until(play, 15, () => GameObject.Find("Consumable 0") == null));
        Assert.Equal(hurt + 50, health.health);
    }

    /// <summary>
    /// Each row gives the level, the fall-behaviour state its granny weapon causes, and how long
    /// that effect lasts in seconds.
    /// </summary>
    [Theory]
    [InlineData("Level1", "Maced", 5)]
    [InlineData("Level2", "Tased", 15)]
    public void TheGrannysWeaponKnocksTheToddlerDownUntilTheEffectEnds(string level, string effect, float duration)
    {
        Play play = Start(level, "wait 5");
        // The toddler waits where the granny will pass: a plant on level 1, the health pack on
        // level 2.
        play.Run("goto " + (level == "Level1" ? Object.FindObjectOfType<SPPlantTaskItem>().name : "Consumable 0")); // on her way
        SPIMS toddler = Player("Toddler");
        Assert.True(Until(play, 20, () => toddler.fallAnimController.FallBehaviour.stateName == effect));
        // His character controller stays off while he is down.
        Assert.False(toddler.characterController.enabled);
        // Only the mace puts the green screen on the toddler's canvas.
        Assert.Equal(effect == "Maced", GameObject.Find(Toddler + "/Canvas/GreenMaceScreen") != null);
        // The effect's duration plus 3 s of slack, so a later kick does not knock him down again
        // first.
        Assert.True(Until(play, duration + 3, () => toddler.isStanding)); // up again, before the granny's next kick
        Assert.Null(GameObject.Find(Toddler + "/Canvas/GreenMaceScreen"));
    }

    /// <summary>
    /// Progress lines read "done/total", e.g. "1/2".
    /// </summary>
    const string Progress = LevelUI + "TaskProgress/Text: ";

    [Fact]
    public void TheGrannysTasksShowTheirProgressTheToysThePlantsHerWateringBarAndTheCandlesSheLights()
    {
        Play play = Start("Level1");
        // The toys task: one of its two toys is tidied within 15 s.
        Assert.True(Until(play, 15, () => play.Screen.Contains(Progress + "1/2")));
        Assert.Contains(LevelUI + "TaskInfo/MissionText: Granny is tidying up the toys.", play.Screen);
        SPPlantTaskItem plant = null;
        // The lambda assigns the plant whose progress UI is showing, so the next line can read its
        // timer.
        Assert.True(Until(play, 15, () => (plant = Object.FindObjectsOfType<SPPlantTaskItem>().FirstOrDefault(p => p.progressTaskUIHolder.gameObject.activeSelf)) != null));
        // Midway through: the timer has started and is at least 1 s short of its maximum.
        Assert.InRange(plant.currentPickUpDuration, 0.01f, plant.maxPickUpDuration - 1); // she waters it a while
        Assert.True(Until(play, 20, () => GameObject.Find("CandleLight") != null));
        // A lit candle's light is detached to the scene root.
        Assert.Null(GameObject.Find("CandleLight").transform.parent); // the candle she lit stays lit
    }

    [Fact]
    public void TheCookiesWaitForTheOvenAndTheTrayGoesIntoHerLeftHand()
    {
        Play play = AtTheOven();
        SPTaskOvenDelay cookies = Object.FindObjectOfType<SPTaskOvenDelay>();
        Assert.Contains(LevelUI + "OvenTimerHolder/OvenTimer: ", play.Screen);
        // The cookies cannot be taken (collider off) while they bake.
        Assert.False(cookies.GetComponent<MeshCollider>().enabled);
        // The cookies object is deactivated when she takes them out.
        Assert.True(Until(play, 15, () => !cookies.gameObject.activeSelf));
        Assert.DoesNotContain("OvenTimer", play.Screen); // she turned the oven off
        SPCookingTrayTask tray = Object.FindObjectOfType<SPCookingTrayTask>();
        // The parent is checked for null first because the tray has none until she picks it up.
        Assert.True(Until(play, 15, () => tray.transform.parent != null && tray.transform.parent.name == "hand_L"));
        Assert.True(Player("Granny").animator.GetBool("IsHoldingTray"));

        // a molotov as she comes with it: four of her five cookies fall out
        SPIMS granny = Player("Granny");
        // The toddler waits by the vertical gate, on her route with the tray.
        play.Run("goto " + Item("Molotov"), "key E", "goto VerticalGate");
        // The throw waits until she is within 10 units.
        Assert.True(Until(play, 10, () => Vector3.Distance(granny.transform.position, Player("Toddler").transform.position) < 10));
        play.Run("face " + GrannysHips, "down Mouse0", "wait 0.5", "face " + GrannysHips, "up Mouse0", "wait 0.5");
        // Five cookies less the four that fall out leaves one.
        Assert.Equal(1, tray.CurrentAmountOfCookies);
    }

    static void EndScreenThenMenu(Play play, string endText)
    {
        // Up to 60 s for the ending. The toddler's SPIMS is disabled once the end screen shows.
        Assert.True(Until(play, 60, () => play.Screen.Contains(LevelUI + "EndScreen/EndText: " + endText)));
        Assert.False(Player("Toddler").enabled);
        play.Run("wait 5");
        // After 5 s the end text is gone, leaving only the button.
        Assert.DoesNotContain("EndText", play.Screen);
        // Two frames let the menu scene load before the build index is read.
        play.Run("click Level/LevelCanvas/EndScreen/ExitToMainMenuButton", "frames 2");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        // Unity's implicit bool on a GameObject is true only when the button exists.
        Assert.True(GameObject.Find(Menu + "Level1"));
    }

    [Fact]
    public void TheGrannyWinsWhenHerTasksAreDoneThenTheEndScreenLeadsToTheMenu()
    {
        // Without any toddler input she finishes her level 2 tasks within the 60 s
        // EndScreenThenMenu allows.
        EndScreenThenMenu(Start("Level2"), "You didnt kill your grandmother in time...");
    }

    [Fact]
    public void TheToddlerWinsWhenHerHealthIsGoneThenTheEndScreenLeadsToTheMenu()
    {
        Play play = AtTheOven();
        // A charged knife, then a grenade thrown while she is down, take all her health.
        play.Run("goto " + Item("Blade"), "key E", "goto Consumable 0", "face " + GrannysHips, "down Mouse0", "wait 1", "face " + GrannysHips, "up Mouse0",
            "goto " + Item("Explosion"), "key E", "goto Consumable 0", "face " + GrannysHips, "down Mouse0", "wait 0.5", "up Mouse0");
        EndScreenThenMenu(play, "Yay! The granny died!");
    }

    [Fact]
    public void TheLevelIsFilledFromItsSpawnPointsAndEachPlayerWearsTheHeadSkinPickedInTheMenu()
    {
        // One "next" on the toddler's skins changes his head skin. Back returns to the menu, and 3
        // s cover the throw and load.
        Play play = new Play().Run("click LobbyManager/Canvas/LobbyMenuHolder/SkinsButton", "wait 2", "click StartMenu/SkinsCanvas/ViewToddlerButton",
            "wait 2", "click StartMenu/SkinsCanvas/NextSkinButton", "click StartMenu/SkinsCanvas/BackButton", "click " + Menu + "Level1", "wait 3");
        // a knife and a wrench in the chests, a molotov and a grenade in the big chests, the torch, the bottle, the cup,
        // the vase and the plate, and the granny's mace; two keys and a health pack; every spawn point's marker hidden
        Assert.Equal(10, SPGameManager.itemsList.Count);
        // Keys and the health pack are counted apart from the 10 holdables.
        Assert.Equal(2, Object.FindObjectsOfType<SPTaskItem>().Count(key => key.tag == "Key"));
        Assert.Single(SPGameManager.consumablesList);
        // Each marker is hidden once its spawn point is filled, so none can be found.
        Assert.Null(GameObject.Find("Marker"));

        // The toddler's head wears the skin picked by one "next"; the granny keeps the default.
        Assert.StartsWith("GuestMask", Player("Toddler").transform.Find("NewToddlerSkinMesh/Head").GetComponent<SkinnedMeshRenderer>().material.name);
        Assert.StartsWith("DefaultSkin", Player("Granny").transform.Find("GrannySkinnedMeshRenderer/Head").GetComponent<SkinnedMeshRenderer>().material.name);
    }

    [Fact]
    public void EscapePausesTheLevelItsSettingsAreSavedAndItsExitLeadsToTheMenu()
    {
        const string Buttons = "Level/LevelCanvas/EscapeMenu/EscapeMenuHolder/ButtonHolder/";
        // W is still held, so footsteps can be checked.
        Play play = Start("Level1", "wait 7", "down W", "wait 0.3");
        SPIMS toddler = Player("Toddler");
        Assert.True(toddler.GetComponent<AudioSource>().isPlaying); // footsteps
        play.Run("up W", "key Escape");
        // Escape pauses the game by setting timeScale to 0.
        Assert.Equal(0, Time.timeScale);
        // The toddler's canvas is hidden behind the escape menu.
        Assert.DoesNotContain(Toddler + "/Canvas", play.Screen);
        Vector3 start = toddler.transform.position;
        // W is held while paused to show that movement stops, then the four settings controls are
        // changed.
        play.Run("down W", "wait 0.5", "up W", "toggle " + Buttons + "MouseSettings/ToggleY", "slide " + Buttons + "MouseSettings/SensitivitySlider 2.5",
            "slide " + Buttons + "MasterAudioHolder/Slider 0.3", "slide " + Buttons + "MusicAudio/Slider 0.4");
        // With time stopped he has not moved at all.
        Assert.Equal(start, toddler.transform.position);
        // The Y toggle is stored as an int, 1 when on.
        Assert.Equal(1, PlayerPrefs.GetInt("MouseY"));
        Assert.Equal(2.5f, PlayerPrefs.GetFloat("MouseSensitivity"));
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("MasterVolume"));
        // The master volume is applied to AudioListener as well as saved.
        Assert.Equal(0.3f, AudioListener.volume);
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("BackgroundMusicVolume"));
        // The music volume is applied to the Level object's AudioSource.
        Assert.Equal(0.4f, GameObject.Find("Level").GetComponent<AudioSource>().volume);

        play.Run("key Escape");
        // A second Escape resumes the game and shows the toddler's canvas again.
        Assert.Equal(1, Time.timeScale);
        Assert.Contains(Toddler + "/Canvas/CurrentKeysText", play.Screen);
        play.Run("key Escape", "click " + Buttons + "ExitGameButton", "frames 2");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        // Leaving from the pause menu restores timeScale to 1 in the menu scene.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void WhileAVaseKeepsTheGrannyOutColdTheOvenTimerRunsOutIntoAFire()
    {
        Play play = AtTheOven();
        SPIMS granny = Player("Granny");
        // On level 4 the level manager instance is the SPLevel4Script, which holds the oven timer.
        SPLevel4Script level = (SPLevel4Script)SPLevelManager.instance;
        // A charged vase to the head knocks her out, so nobody takes the cookies out.
        play.Run("goto " + Item("Vase"), "key E", "goto Consumable 0", "face " + GrannysHips + "/head", "down Mouse0", "wait 0.7",
            "face " + GrannysHips + "/head", "up Mouse0", "wait 0.3");
        Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, granny.PM.state);
        // The timer runs out into "Fire 1" within 45 s.
        Assert.True(Until(play, 45, () => GameObject.Find("Fire 1") != null));
        Assert.Equal(Color.red, level.ovenTimer.color);
        // Task index 1 is checked against the mission text below.
        Assert.Equal(1, SPGrannyTaskManager.instance.CurrentTaskIndex); // the fire leaves her cookies to take (FireStarted)
        Assert.Contains(LevelUI + "TaskInfo/MissionText: The cookies are in the oven.", play.Screen);
    }

    [Fact]
    public void TheDemonJudgesTheCookiesBreaksThroughItsDoorAndKillsTheToddler()
    {
        // No toddler input: the granny bakes and offers all her cookies.
        Play play = Start("Level4");
        Animator gate = GameObject.Find("VerticalGate").GetComponent<Animator>();
        // The gate opens once the cookies are judged.
        Assert.True(Until(play, 30, () => gate.GetBool("Open")));
        Assert.Equal(5, Object.FindObjectOfType<SPCookingTrayTask>().CurrentAmountOfCookies); // more than 3: the toddler is the loser
        // The demon breaks "DemonDoor/Door": the object is destroyed.
        Assert.True(Until(play, 10, () => GameObject.Find("DemonDoor/Door") == null));
        // The broken door's pieces are left at the scene root.
        Assert.True(GameObject.Find("ObjectPiecesHolder").transform.parent == null);
        Assert.True(Until(play, 20, () => play.Screen.Contains(LevelUI + "EndScreen/EndText: The demon killed you...")));
        // The demon's kill shows as PuppetMaster's Dead state on the toddler.
        Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, Player("Toddler").PM.state);
    }
}
