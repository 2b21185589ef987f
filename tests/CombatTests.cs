/*
 * Drives whole matches through scripted input and checks the fights between the granny and her
 * grandsons by the game state and the screen text that follows. Each test starts a match with
 * MatchTests.Start (host picks a role) or MatchTests.Hosted (the local player is the grandson),
 * then feeds Play.Run steps such as "wait", "frames", "down"/"up"/"key", "goto" and "face" in
 * order. Run returns the Play, so steps chain and each assertion reads the state left by every
 * step before it. The helpers find the local and the other player and set up a kick or a rock hit
 * that several tests share. GameManager's lists and PlayerPrefs are global state that the tests
 * read after play.
 */
using RootMotion;
using RootMotion.Dynamics;
using UnityEngine;
using Xunit;

// The fights between the granny and her grandsons, in a match from the lobby, as the players fight them.
public class CombatTests
{
    /// <summary>
    /// The player this process controls: the granny after Start with "Granny", the grandson after
    /// Hosted.
    /// </summary>
    static ItemManagerScript Local { get { return GameManager.FindLocalPlayer(); } }

    static ItemManagerScript Other(string role)
    {
        // The search runs from the world origin, so with one player per tag the tag alone picks
        // who is returned.
        return GameManager.FindClosestPlayerByTag(Vector3.zero, role);
    }

    // the host plays the granny; she walks up to the toddler who joined
    static Play GrannyBesideToddler(int level, out ItemManagerScript toddler)
    {
        // Every match test here begins with the same 9-second wait before any input.
        Play play = MatchTests.Start(level, "Granny", "toddler", "wait 9");
        toddler = Other("Toddler");
        // "face /" plus a name turns toward that root object by path; holding W for half a second
        // walks her up to him.
        return play.Run("face /" + toddler.name, "down W", "wait 0.5", "up W");
    }

    [Fact]
    public void GrannyKicksTheToddlerFlying()
    {
        ItemManagerScript toddler;
        Play play = GrannyBesideToddler(1, out toddler);
        ItemManagerScript granny = Local;
        // 20 energy is below the kick's cost, so the prompt must say she needs more.
        granny.energy = 20;
        play.Run("frames 2");
        Assert.Contains(granny.name + "/Canvas/NotEnoughEnergyText: Need more energy to kick", play.Screen);
        Assert.DoesNotContain("KickText", play.Screen);

        // 2.5 more seconds of regeneration lift her energy enough for the kick prompt to replace
        // the warning.
        play.Run("wait 2.5");
        Assert.Contains(granny.name + "/Canvas/KickText: Press E to kick", play.Screen);
        play.Run("key E");
        // The kick turns her to face the way he faces, within 5 degrees.
        Assert.True(Quaternion.Angle(granny.transform.rotation, toddler.transform.rotation) < 5);
        // While he is kicked, his camera controller is off and the camera sits at his
        // KickingCameraPosition.
        Assert.False(toddler.cam.GetComponent<CameraController>().enabled);
        Assert.Equal(toddler.transform.Find("KickingCameraPosition").position, toddler.cam.transform.position);
        play.Run("wait 0.8");
        Assert.Equal(BehaviourPuppet.State.Unpinned, toddler.Puppet.state);
        Assert.False(toddler.isStanding);
        // 0.8 seconds after the kick his hips must be more than 3 units up, so he is really
        // airborne.
        Assert.True(toddler.HipRagdoll.transform.position.y > 3, "hips at " + toddler.HipRagdoll.transform.position);
        // Kept so the steel-toe kick below can be compared with this plain one.
        Vector3 kicked = toddler.HipRagdoll.rigidbody.velocity;

        // he gets up where he landed, and his camera follows him again
        play.Run("wait 3");
        Assert.True(toddler.isStanding);
        Assert.True(toddler.cam.GetComponent<CameraController>().enabled);

        // in steel toes she kicks harder
        play.Run("wait 3", "goto SpawnManager/BuffedItemsSpawnLocations/Point0", "key E", "goto /" + toddler.name, "down W", "wait 0.5", "up W", "key E", "wait 0.8");
        Assert.True(granny.transform.Find("GrannySkinnedMeshRenderer/BootLeft").gameObject.activeSelf);
        Vector3 flight = toddler.HipRagdoll.rigidbody.velocity;
        // Only horizontal speed is compared: the boosted kick must be more than ten times the
        // plain one.
        Assert.True(new Vector2(flight.x, flight.z).magnitude > 10 * new Vector2(kicked.x, kicked.z).magnitude, kicked + " then " + flight);
    }

    // a taser, the mace or fire (the items call PlayAnimationEffect on the player they hit)
    [Theory]
    [InlineData("IsTased", "Tased")]
    [InlineData("IsMaced", "Maced")]
    [InlineData("OnFire", "OnFire")]
    public void FallsUnpinThePlayerWhoGetsUpAndWalksAgain(string effect, string fall)
    {
        Play play = MatchTests.Hosted(1, "wait 9");
        ItemManagerScript toddler = Local;
        // The granny's script applies the effect to the grandson by name, as the hitting items do.
        Other("Granny").PlayAnimationEffect(effect, 2, toddler.name);
        play.Run("frames 2");
        Assert.Equal(BehaviourPuppet.State.Unpinned, toddler.Puppet.state);
        Assert.Equal(fall, toddler.fallAnimController.FallBehaviour.stateName);
        Assert.True(toddler.animator.GetCurrentAnimatorStateInfo(0).IsName(fall));
        // Only the mace shows the green screen; the taser and fire leave it hidden.
        Assert.Equal(effect == "IsMaced", toddler.transform.Find("Canvas/GreenMaceScreen").gameObject.activeSelf);
        Assert.False(toddler.isStanding);
        // His own controls are off while he lies down.
        Assert.False(toddler.GetComponent<MyThirdPersonUserControl>().enabled);

        // After 4.5 seconds the fall is over: pinned again, standing, and the mace screen gone.
        play.Run("wait 4.5");
        Assert.Equal(BehaviourPuppet.State.Puppet, toddler.Puppet.state);
        Assert.True(toddler.isStanding);
        Assert.False(toddler.transform.Find("Canvas/GreenMaceScreen").gameObject.activeSelf);
        Vector3 start = toddler.transform.position;
        play.Run("down W", "wait 0.5", "up W");
        // Walking half a second must move him over a unit, proving his controls came back.
        Assert.True(Vector3.Distance(start, toddler.transform.position) > 1);
    }

    [Fact]
    public void SprintRunsOutOfEnergyAndRestsForItsCooldown()
    {
        Play play = MatchTests.Start(1, "Granny", "toddler", "wait 9", "down W", "down LeftShift", "wait 2");
        ItemManagerScript granny = Local;
        // After 2 seconds of W and Shift the Sprint parameter is nearly full.
        Assert.True(granny.animator.GetFloat("Sprint") > 0.9f);
        play.Run("wait 5");
        // Five seconds later her sprint energy is spent: the multiplier is back to 1 and the
        // cooldown has started.
        Assert.Equal(1, granny.animator.GetFloat("SprintMultiplyer"));
        // The cooldown still left must lie between 4 and 5 seconds.
        Assert.InRange(granny.GetComponent<GrannySprintScript>().sprintCD, 4, 5);
        // Resting 4.5 seconds outlasts the cooldown, so a new sprint reaches full speed within a
        // second.
        play.Run("up W", "wait 4.5", "down W", "wait 1");
        Assert.True(granny.animator.GetFloat("Sprint") > 0.9f);
    }

    // the host's grandson throws a rock at the granny, full power, aiming at a bone
    static Play GrannyHit(string bone, out ItemManagerScript granny)
    {
        // The hosted grandson picks up the rock at RocksSpawnLocations Point0.
        Play play = MatchTests.Hosted(1, "wait 9", "goto SpawnManager/RocksSpawnLocations/Point0", "key E");
        granny = Other("Granny");
        // Shell.PathOf gives the bone's path so "face" can aim at that bone.
        string aim = Shell.PathOf(granny.transform.Find("GrannySkinnedMeshRenderer/Unity_compliant_skeleton/" + bone));
        // Holding Mouse0 for a second charges a full-power throw; the last half second lets the
        // rock reach her.
        return play.Run("goto " + granny.name, "down W", "wait 1", "up W", "face " + aim, "down Mouse0", "wait 1", "up Mouse0", "wait 0.5");
    }

    [Fact]
    public void HeadHitKnocksTheGrannyOutForItsTimeThenSheGetsUp()
    {
        ItemManagerScript granny;
        Play play = GrannyHit("hips/chest/head", out granny);
        Assert.Equal(BehaviourPuppet.State.Unpinned, granny.Puppet.state);
        Assert.False(granny.isStanding);
        // At 3.5 seconds she is still down; by 5.5 she must be up.
        play.Run("wait 3.5");
        Assert.Equal(BehaviourPuppet.State.Unpinned, granny.Puppet.state);
        play.Run("wait 2");
        Assert.Equal(BehaviourPuppet.State.Puppet, granny.Puppet.state);
        Assert.True(granny.isStanding);
        // Once she is up, her get-up delay is 1.
        Assert.Equal(1, granny.Puppet.getUpDelay);
    }

    [Fact]
    public void ToddlerPunchesTheKnockedDownGrannysHead()
    {
        ItemManagerScript granny, toddler = null;
        Play play = GrannyHit("hips/chest", out granny);
        toddler = Local;
        // The chest hit leaves the get-up delay at 1, and he punches while she is down.
        Assert.Equal(1, granny.Puppet.getUpDelay);
        play.Run("face /" + granny.name, "frames 2");
        Assert.Contains(toddler.name + "/Canvas/PunchText: Press \"E\" to Punch", play.Screen);

        play.Run("key E", "wait 2");
        Assert.Equal(BehaviourPuppet.State.Unpinned, granny.Puppet.state);
        // Health 79 is what remains of 100 after the rock and the punch together.
        Assert.Contains("LevelCanvas/" + granny.name + "/Bar/HealthText: 79", play.Screen);
        play.Run("wait 3");
        Assert.Equal(BehaviourPuppet.State.Puppet, granny.Puppet.state);
    }

    [Fact]
    public void HeldJumpKeyChargesAFartherJumpAndWalkingWorksAfterIt()
    {
        Play play = MatchTests.Hosted(1, "wait 9");
        Transform toddler = Local.transform;
        Vector3 start = toddler.position;
        // A 0.4-second press is a plain jump, which must carry him more than 0.4 units.
        play.Run("down Space", "wait 0.4", "up Space", "wait 1");
        Assert.True(Vector3.Distance(start, toddler.position) > 0.4f, "jumped " + Vector3.Distance(start, toddler.position));

        // held past the key's own jump, the full charge is released on the ground: he leaps up to maxJumpRange ahead
        start = toddler.position;
        play.Run("down Space", "wait 1.5", "up Space", "wait 1.5");
        // A 1.5-second hold releases the full charge; the leap must land 4 to 5.2 units away.
        Assert.InRange(Vector3.Distance(start, toddler.position), 4, 5.2f);

        start = toddler.position;
        play.Run("down W", "wait 0.5", "up W");
        // Walking still moves him over a unit, so the jump leaves his controls working.
        Assert.True(Vector3.Distance(start, toddler.position) > 1);
    }

    // what hits her (a thrown item, fire, a bolt) deals its damage through her PlayerTaskController
    [Fact]
    public void DamageShowsOnTheHpBarAndAtZeroTheGrannyDiesAndTheToddlersWin()
    {
        Play play = MatchTests.Start(1, "Granny", "toddler", "wait 9");
        ItemManagerScript granny = Local;
        string bar = "NetworkController/LevelCanvas/" + granny.name + "/";
        // 30 damage from 100 must show 70 on the bar and "-30HP" in the drop text.
        granny.PTC.DealDamageToGranny(granny.name, 30, "", Other("Toddler").name);
        play.Run("frames 1");
        Assert.Contains(bar + "Bar/HealthText: 70", play.Screen);
        Assert.Contains(bar + "HealthDropDownText: -30HP", play.Screen);
        Transform dropText = GameObject.Find(bar + "HealthDropDownText").transform;
        Vector3 top = dropText.position;
        play.Run("wait 1");
        // Within a second the drop text falls more than a unit below where it started.
        Assert.True(dropText.position.y < top.y - 1);

        // a health pack heals her, its text rising from the start again
        play.Run("goto SpawnManager/HealthSpawnLocations/Point0", "key E");
        // The pack adds 25: 70 becomes 95.
        Assert.Contains(bar + "Bar/HealthText: 95", play.Screen);
        Assert.Contains(bar + "HealthDropDownText: +25HP", play.Screen);
        // The new text restarts at the top, within 0.1 of the first start.
        Assert.True(dropText.position.y > top.y - 0.1f);
        // Taking the pack removes it from the consumables list.
        Assert.Empty(GameManager.consumablesList);

        granny.PTC.DealDamageToGranny(granny.name, 100, "", Other("Toddler").name);
        play.Run("frames 1");
        // 100 damage against 95 health shows 0, not -5.
        Assert.Contains(bar + "Bar/HealthText: 0", play.Screen);
        Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, granny.PM.state);
        // Her death shows the spectate prompt and the grandson's win text.
        Assert.Contains(granny.name + "/SpectateCanvas/NextPlayerText", play.Screen);
        Assert.Contains("EndScreen/EndText: Your grandson killed you!", play.Screen);
    }

    [Fact]
    public void InsaneGrannyTearsOffAnArmThenAShoulderThenTheHead()
    {
        const string Tasks = "GrannyTaskManager/GrannyTaskObjects/";
        // Level 3 with the tea and the medicine tasks collected; the last second lets the tasks
        // take effect.
        Play play = MatchTests.Start(3, "Granny", "toddler", "wait 9").Run(TaskTests.Collect(Tasks + "TaskTea/SpawnLocations/Point0"))
            .Run(TaskTests.Collect(Tasks + "TaskMedicine/SpawnLocations/Point0")).Run("wait 1");
        ItemManagerScript granny = Local, toddler = Other("Toddler");
        // The skin pieces and their stumps are checked under these two transforms.
        Transform skin = toddler.transform.Find("NewToddlerSkinMesh"), bones = skin.Find("Unity_compliant_skeleton_001/hips/chest");
        // Torn parts end up under the first child of her skinned right hand.
        Transform hand = granny.transform.Find("GrannySkinnedMeshRenderer/Unity_compliant_skeleton/hips/chest/upper_arm_R/forearm_R/hand");

        // she lifts him by his left hand and tears the arm off; the arm is hers to throw
        play.Run("goto /" + toddler.name, "down W", "wait 0.3", "up W", "key E", "wait 1");
        // Her right hand's Grab must hold his left hand.
        Assert.Equal(toddler.PM.transform.Find("hips/chest/upper_arm_L/forearm_L/hand_L").gameObject,
            granny.PM.transform.Find("hips/chest/upper_arm_R/forearm_R/hand").GetComponent<RootMotion.Demos.Grab>().grabbedObject);
        play.Run("wait 1");
        Assert.False(skin.Find("LeftArm").gameObject.activeSelf);
        Assert.True(bones.Find("upper_arm_L/ArmStump").gameObject.activeSelf);
        // The torn arm is now a child of what her hand holds.
        Assert.NotNull(hand.GetChild(0).Find("LeftArm"));
        Assert.Contains("Level3/Canvas/BleedOutText: You are bleeding out!", play.Screen);
        play.Run("wait 3");
        // Three seconds on, the arm is her equipped item, ready to throw.
        Assert.NotNull(granny.equippedItem.Tr.Find("LeftArm"));

        // The second grab comes 11 seconds after the first and takes the shoulder.
        play.Run("wait 11", "goto /" + toddler.name, "down W", "wait 0.3", "up W", "key E", "wait 2");
        Assert.False(skin.Find("Shoulder").gameObject.activeSelf);
        Assert.True(bones.Find("shoulder_L/ShoulderStump").gameObject.activeSelf);
        Assert.NotNull(hand.GetChild(0).Find("Shoulder"));

        // the head: he is dead, and she drops it; three grabs and she is done
        play.Run("wait 14", "goto /" + toddler.name, "down W", "wait 0.3", "up W", "key E", "wait 2");
        Assert.False(skin.Find("Head").gameObject.activeSelf);
        Assert.True(bones.Find("chest1/NeckStump").gameObject.activeSelf);
        Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, toddler.PM.state);
        // Kept now, since after she drops it the head is no longer found under her hand.
        Transform head = hand.Find("ToddlersHead(Clone)");
        play.Run("wait 6");
        Assert.Null(head.parent);
        // After three grabs her grab script is switched off.
        Assert.False(granny.GetComponent<GrabToddlerScript>().enabled);
    }

    /// <summary>
    /// Returns a "goto" path to the first item in itemsList.Values that carries a T, or null if
    /// none does.
    /// </summary>
    static string ItemWith<T>() where T : Component
    {
        foreach (IHoldable item in GameManager.itemsList.Values)
        {
            if (item.Tr.GetComponent<T>() != null)
            {
                // The leading slash makes the path start at the scene root.
                return "/" + item.Tr.name;
            }
        }
        return null;
    }

    [Fact]
    public void GrannyGrabsTheToddlerOnHerBatAndBatsHimAway()
    {
        Play play = MatchTests.Start(1, "Granny", "toddler", "wait 9");
        ItemManagerScript granny = Local, toddler = Other("Toddler");
        // Picks up the bat, then walks up to him; with the bat the kick prompt offers a grab.
        play.Run("goto " + ItemWith<BaseBallBat>(), "key E", "goto /" + toddler.name, "down W", "wait 0.5", "up W");
        Assert.Contains(granny.name + "/Canvas/KickText: Press E to grab", play.Screen);

        play.Run("key E", "wait 0.5");
        RootMotion.Demos.Grab hand = granny.PM.transform.Find("hips/chest/upper_arm_L/forearm_L/hand_L").GetComponent<RootMotion.Demos.Grab>();
        // Her left hand's Grab holds his hips ragdoll, at the hand's own position.
        Assert.Same(toddler.HipRagdoll.transform.gameObject, hand.grabbedObject);
        Assert.Equal(hand.transform.position, toddler.HipRagdoll.transform.position);

        play.Run("wait 0.8");
        // After 0.8 seconds the bat swing has thrown him: the hand is empty and he is unpinned.
        Assert.Null(hand.grabbedObject);
        Assert.Equal(BehaviourPuppet.State.Unpinned, toddler.Puppet.state);
        Vector3 flight = toddler.HipRagdoll.rigidbody.velocity, aim = granny.cam.transform.forward;
        // His horizontal flight must be within 30 degrees of her camera's horizontal forward.
        Assert.True(Vector3.Angle(new Vector3(flight.x, 0, flight.z), new Vector3(aim.x, 0, aim.z)) < 30, "flies " + flight);
        Assert.True(toddler.HipRagdoll.transform.position.y > 0, "below the ground"); // the hips' collider is off, his legs' hold him up

        // the grab is over after its time
        play.Run("wait 1");
        // After the swing the animator flags are reset for the next swing.
        Assert.False(granny.animator.GetBool("GrabWithBat"));
        Assert.True(granny.animator.GetBool("ResetBatSwing"));
    }

    // Level 1's perch behind the joining granny: jumps up its step, then off its edge above her back, where the interact
    // key stabs her; his fall onto her deals the knife's damage
    [Fact]
    public void ToddlerWithAKnifeDroppingFromThePerchOntoTheGrannysBackStabsHer()
    {
        // The grandson picks up the item at TikiSpawnLocations Point0, the knife of this test.
        Play play = MatchTests.Hosted(1, "wait 9", "goto SpawnManager/TikiSpawnLocations/Point0", "key E");
        ItemManagerScript toddler = Local, granny = Other("Granny");
        // Two jumps up the step, then W pressed again for 0.4 seconds to drop off the edge while
        // facing her hips; W stays held at the end.
        string[] offThePerch = { "goto Step", "down W", "wait 0.3", "key Space", "wait 1", "key Space", "wait 1", "up W", "down W", "wait 0.4",
            "face " + Shell.PathOf(granny.transform.Find("GrannySkinnedMeshRenderer/Unity_compliant_skeleton/hips")) };
        // 20 energy is below the stab's cost, so the first drop only shows the warning.
        toddler.energy = 20;
        play.Run(offThePerch).Run("frames 1");
        Assert.Contains(toddler.name + "/Canvas/StabbingText: Need more energy to stab", play.Screen);

        // Releases the W left held, waits, and drops again with regenerated energy.
        play.Run("wait 1", "up W").Run(offThePerch);
        Assert.Contains(toddler.name + "/Canvas/StabbingText: Press \"E\" to Stab", play.Screen);
        play.Run("key E", "wait 1", "up W");
        // The stab's damage takes her from 100 to 75.
        Assert.Contains("LevelCanvas/" + granny.name + "/Bar/HealthText: 75", play.Screen);
    }

    [Fact]
    public void GrannyOnRoidsTearsTheToddlerInHalf()
    {
        // Level 5 with the roids task collected gives her the buffs checked below.
        Play play = MatchTests.Start(5, "Granny", "toddler", "wait 9").Run(TaskTests.Collect("GrannyTaskManager/GrannyTaskObjects/TaskRoids/SpawnLocations/Point0")).Run("wait 1");
        ItemManagerScript granny = Local, toddler = Other("Toddler");
        Assert.Contains(granny.name + "/Bar/HealthText: 200", play.Screen);
        // Her energy regeneration must be 11.
        Assert.Equal(11, granny.energyRegen);
        foreach (IHoldable item in GameManager.itemsList.Values)
        {
            if (item.Tr.GetComponent<BigThrowableObject>() != null)
            {
                // Every big throwable becomes Interactable and shows its light beam.
                Assert.Equal("Interactable", item.Tr.tag);
                Assert.True(item.Tr.Find("LightBeam").gameObject.activeSelf);
            }
        }
        Vector3 start = granny.transform.position;
        play.Run("down W", "wait 0.5", "up W");
        // With the buff half a second of walking covers more than 4 units.
        Assert.True(Vector3.Distance(start, granny.transform.position) > 4);

        // both hands on him, then in half; his head stays in her hand a while
        play.Run("goto /" + toddler.name, "key W", "key E", "wait 0.5");
        Transform right = granny.PM.transform.Find("hips/chest/upper_arm_R/forearm_R/hand"), left = granny.PM.transform.Find("hips/chest/upper_arm_L/forearm_L/hand_L");
        // Right hand on his hips, left on his head; 2.2 seconds later he is torn in half and dead.
        Assert.Same(toddler.HipRagdoll.transform.gameObject, right.GetComponent<RootMotion.Demos.Grab>().grabbedObject);
        Assert.Same(toddler.HeadRagdoll.transform.gameObject, left.GetComponent<RootMotion.Demos.Grab>().grabbedObject);
        play.Run("wait 2.2");
        Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, toddler.PM.state);
        Assert.False(toddler.transform.Find("NewToddlerSkinMesh/Head").gameObject.activeSelf);
        Transform hand = granny.transform.Find("GrannySkinnedMeshRenderer/Unity_compliant_skeleton/hips/chest/upper_arm_R/forearm_R/hand");
        // The head he loses is the first child of her skinned right hand.
        Transform head = hand.GetChild(0);
        Assert.Contains("EndScreen/EndText: Yay! You put all of the kids to sleep!", play.Screen);
        play.Run("wait 2");
        Assert.Null(head.parent);
        // After two more seconds the head is dropped with physics on.
        Assert.False(head.GetComponent<Rigidbody>().isKinematic);
    }

    /// <summary>
    /// The start of the skin pop-up's screen line; the unlock text follows it.
    /// </summary>
    const string SkinPopUp = "SkinEventListener/SkinPopUpCanvas/Text: ";

    // the granny killed by the ninja star (a knife with a shuriken's material) from a chest, thrown by the local grandson
    [Fact]
    public void GrannyKilledWithANinjaStarUnlocksTheNinjaSkin()
    {
        Play play = ItemTests.ToddlerTakesFromChest(1, "ChestSpawnLocations/Point0");
        Assert.StartsWith("Shuriken7", Local.equippedItem.Tr.GetComponent<MeshRenderer>().material.name);
        ItemManagerScript granny = Other("Granny");
        // 90 damage leaves her 10, so one star hit on the chest kills her.
        granny.PTC.DealDamageToGranny(granny.name, 90, "", "");
        string chest = Shell.PathOf(granny.transform.Find("GrannySkinnedMeshRenderer/Unity_compliant_skeleton/hips/chest"));
        play.Run("goto " + granny.name, "down W", "wait 1", "up W", "face " + chest, "down Mouse0", "wait 1", "up Mouse0", "wait 0.5");
        Assert.True(granny.PTC.isDead);
        Assert.Contains("EndScreen/EndText: You killed your grandmother!", play.Screen);
        Assert.Contains(SkinPopUp + "Ninja skin Unlocked!", play.Screen);
        // The unlock is saved as 1 under its key.
        Assert.Equal(1, PlayerPrefs.GetInt("NinjaSkin"));
    }

    // what the house burning down or the granny burning to death (FireManager, FireDetector) and the demon's kills (DemonAI) raise
    [Theory]
    [InlineData("UnlockVenDollSkin", "VenDollSkin", "Ventriloquist doll skin Unlocked!")]
    [InlineData("UnlockCreepyDollSkin", "BabyDollSkin", "Creepy doll skin Unlocked!")]
    [InlineData("UnlockPumkinHeadSkin", "PumpkinHead", "Pumpkin head skin Unlocked!")]
    public void SkinUnlockShowsItsPopUpOnceAndSavesItsKey(string unlock, string key, string text)
    {
        // A bare Play with no match: the unlock needs only the listener.
        Play play = new Play();
        // The unlock is a static method named by the data, so it is invoked with no target and no
        // arguments.
        typeof(SkinEventListener).GetMethod(unlock).Invoke(null, null);
        play.Run("frames 1");
        Assert.Contains(SkinPopUp + text, play.Screen);
        Assert.Equal(1, PlayerPrefs.GetInt(key));
        // The pop-up is gone after 11 seconds.
        play.Run("wait 11");
        Assert.DoesNotContain(SkinPopUp, play.Screen);

        // A second unlock with the key already saved shows no pop-up.
        typeof(SkinEventListener).GetMethod(unlock).Invoke(null, null);
        play.Run("frames 1");
        Assert.DoesNotContain(SkinPopUp, play.Screen);
    }
}
