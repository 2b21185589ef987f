/*
 * Plays full matches from the host through MatchTests.Start with "wait 9", taking the granny's or
 * the grandson's side, and checks how items, doors, windows, fire and the house behave during
 * play. Helpers turn spawn points, items and bones into the goto, face and key commands that
 * Play.Run carries out; Held, Local and Other look the players up again on every call. The results
 * are read back from GameManager's static lists, components and play.Screen. Each test starts its
 * own match, but the static event FireManager.FireEvent must be unsubscribed by any test that adds
 * a handler to it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The items and the house in a match, played from the host as the players play them.
public class ItemTests
{
    /// <summary>
    /// Spawn points are found under this root by name.
    /// </summary>
    const string Spawns = "SpawnManager/";

    /// <summary>
    /// Looked up on every use rather than cached, so each read reflects the current match.
    /// </summary>
    static ItemManagerScript Local { get { return GameManager.FindLocalPlayer(); } }

    static ItemManagerScript Other(string role)
    {
        // Finds the player with that tag nearest the world origin; with one opponent in the match
        // that is simply that player.
        return GameManager.FindClosestPlayerByTag(Vector3.zero, role);
    }

    // the host plays the granny, or the grandson, against one who joined, once everyone is in
    static Play Granny(int level, params string[] then)
    {
        // The host plays the granny and the other player comes in as "toddler"; after the "wait
        // 9", the extra commands run in the same Play.
        return MatchTests.Start(level, "Granny", "toddler", "wait 9").Run(then);
    }

    static Play Grandson(int level, params string[] then)
    {
        return MatchTests.Start(level, "Grandson", "granny", "wait 9").Run(then);
    }

    // walk up to what lies at a spawn point and press the interact key
    static string[] Take(string point)
    {
        // The two commands go to the spawn point itself, so whatever item lies there must be in
        // view for E to pick it up.
        return new[] { "goto " + Spawns + point, "key E" };
    }

    /// <summary>
    /// Null when nothing is equipped, which is how the tests check that a throw or a drop emptied
    /// the hand.
    /// </summary>
    static Transform Held { get { return Local.equippedItem == null ? null : Local.equippedItem.Tr; } }

    [Fact]
    public void LevelStartSpawnsTheHouseAsItsSpawnManagerSays()
    {
        Granny(1);
        // Level 1 must spawn 7 big throwables, 2 keys, one consumable, one optional item, which
        // must be SteelToes, and one window.
        Assert.Equal(7, GameManager.itemsList.Values.Count(i => i.Tr.GetComponent<BigThrowableObject>() != null));
        Assert.Equal(2, GameManager.taskObjects.Values.Count(o => o.tag == "Key"));
        Assert.Single(GameManager.consumablesList);
        Assert.IsType<SteelToes>(GameManager.optionalItemsList.Values.Single().GetComponent<BuffItem>());
        Assert.Single(GameManager.windowList);
        // No marker may remain at key point 0 once the level has started.
        Assert.False(GameObject.Find(Spawns + "KeySpawnLocations/Point0/Marker"));

        // the house door at the narrow spawn point is locked; the chests hold their loot until opened
        DoorScript locked = GameManager.doorObjectList[1].GetComponent<DoorScript>();
        Assert.True(locked.isLocked);
        // The locked door is the second door object and must stand at door spawn Point1; the first
        // door is left unlocked.
        Assert.Equal(GameObject.Find(Spawns + "DoorSpawnLocations/Point1").transform.position, locked.transform.position);
        Assert.False(GameManager.doorObjectList[0].GetComponent<DoorScript>().isLocked);
    }

    [Fact]
    public void PlayerPicksUpAnItemSwapsItAndTheFirstFallsToTheFloor()
    {
        Play play = Grandson(1, "goto " + Spawns + "RocksSpawnLocations/Point0", "frames 1");
        // The interact prompt shows once the rock at Point0 is in reach, before E is pressed.
        Assert.Contains(Local.name + "/Canvas/InteractText: Press E to interact", play.Screen);
        play.Run("key E", "wait 0.5");
        Transform first = Held;
        Assert.Same(Local.throwingHand, first.parent);
        // The held rock is in the throwing hand with its LightBeam child switched off.
        Assert.False(first.Find("LightBeam").gameObject.activeSelf);

        // The third item is any throwable other than the held rock and the rock at Point1; First
        // throws if the level has no such item.
        Transform third = GameManager.itemsList.Values.First(i => i.Tr != first && i.Tr != Loot("RocksSpawnLocations/Point1") && i.Tr.GetComponent<ThrowableObject>() != null).Tr;
        third.SetParent(Local.throwingHand); // a hand holding two: the swap drops both
        play.Run(Take("RocksSpawnLocations/Point1")).Run("wait 1");
        Assert.Same(Local.throwingHand, Held.parent);
        Assert.NotSame(first, Held);
        // After the swap both earlier items are unparented and the new rock is held.
        Assert.Null(first.parent);
        Assert.Null(third.parent);
        // The dropped rock ended up lying on the floor, between 0 and 0.2 in height.
        Assert.InRange(first.position.y, 0, 0.2f);
    }

    // the bone of the other player's animated skeleton that the view is turned to
    static string Bone(ItemManagerScript player, string path)
    {
        // The skeleton root is chosen by the player's tag: any tag other than Granny takes the
        // toddler's mesh path, and a missing bone makes Find return null.
        Transform skeleton = player.transform.Find(player.tag == "Granny" ? "GrannySkinnedMeshRenderer/Unity_compliant_skeleton" : "NewToddlerSkinMesh/Unity_compliant_skeleton_001");
        return Shell.PathOf(skeleton.Find(path));
    }

    [Fact]
    public void ThrowChargesTheBarCancelsAndAFullThrowAtTheGrannysHeadKnocksHerOut()
    {
        Play play = Grandson(1, Take("RocksSpawnLocations/Point0"));
        ItemManagerScript granny = Other("Granny");
        // W is held for one second to close in, and the view turns to the granny's head before the
        // charge begins.
        play.Run("goto " + granny.name, "down W", "wait 1", "up W", "face " + Bone(granny, "hips/chest/head"), "down Mouse0", "wait 0.5");
        // Half a second of charging fills the green bar to between 0.4 and 0.6 of its length.
        Assert.InRange(Local.greenPowerBar.transform.localScale.x, 0.4f, 0.6f);
        // Pressing the right button while charging cancels the throw: the item stays held and the
        // power bar hides.
        play.Run("down Mouse1", "up Mouse0", "up Mouse1");
        Assert.NotNull(Held);
        Assert.False(Local.powerBarHolder.activeSelf);

        // A full second of charge throws the rock; the hit takes 20 from 100, which leaves 80.
        play.Run("down Mouse0", "wait 1", "up Mouse0", "wait 0.5");
        Assert.Null(Held);
        Assert.Contains(granny.name + "/Bar/HealthText: 80", play.Screen);
        Assert.Contains(granny.name + "/HealthDropDownText: -20HP", play.Screen);
        // The full throw also knocks her out for 4, and her puppet waits the same 4 before getting
        // up.
        Assert.Equal(4, granny.GetComponent<ConsciousScript>().KnockOutDuration);
        Assert.Equal(4, granny.Puppet.getUpDelay);
    }

    [Fact]
    public void BottleThrownThroughAWindowBreaksItAndShattersOnTheGround()
    {
        const string Window = Spawns + "WindowSpawnLocations/Point0/Window 0";
        Play play = Grandson(2, Take("BreakablesSpawner/BeerBottlesSpawnLocations/Point0"));
        BreakableObject bottle = Held.GetComponent<BreakableObject>();
        // The bottle is thrown at full charge toward the window, and a second passes for it to
        // land.
        play.Run("goto " + Window, "wait 0.5", "face " + Window, "down Mouse0", "wait 1", "up Mouse0", "wait 1");
        Transform window = GameObject.Find(Window).transform;
        Assert.False(window.Find("NonBrokenWindow").gameObject.activeSelf);
        Assert.True(window.Find("BrokenGlassHolder").gameObject.activeSelf);
        // The window swaps its whole pane for the broken glass and plays its sound.
        Assert.True(window.GetComponent<AudioSource>().isPlaying);

        Assert.True(bottle.IsBroken);
        // The pieces are unparented so they stay when the bottle itself is destroyed.
        Assert.Null(bottle.ObjectPiecesHolder.transform.parent);
        Assert.True(bottle.ObjectPiecesHolder.activeSelf);
        Assert.False(bottle.GetComponent<MeshRenderer>().enabled);
        // The broken bottle is hidden and loses its collider.
        Assert.False(bottle.GetComponent<Collider>().enabled); // nor is it an invisible obstacle
        Assert.True(bottle.AudioSource.isPlaying);
        play.Run("wait 5");
        // After 5 more the bottle object has been destroyed; Unity's == null reports that for a
        // destroyed object.
        Assert.True(bottle == null);
    }

    // the spawned item with this script (not a subclass of it)
    static T Item<T>() where T : Component
    {
        // Searches every spawned item in itemsList order; First throws if the level spawned none
        // of that exact type.
        return GameManager.itemsList.Values.Select(i => i.Tr.GetComponent<T>()).First(c => c != null && c.GetType() == typeof(T));
    }

    [Fact]
    public void GrannyMacesThenTasesTheToddlerUntilTheTaserIsEmptyAndDropped()
    {
        Play play = Granny(1);
        ItemManagerScript toddler = Other("Toddler");
        ShootableObject mace = Item<ShootableObject>();
        // Right then left is held: the granny aims and sprays the mace at the toddler's head for
        // 0.2.
        play.Run("goto " + mace.name, "key E", "goto " + toddler.name, "face " + Bone(toddler, "hips/chest/head"), "down Mouse1", "down Mouse0", "wait 0.2");
        // The maced toddler is unpinned and plays Maced.
        Assert.Equal(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned, toddler.Puppet.state);
        Assert.True(toddler.animator.GetCurrentAnimatorStateInfo(0).IsName("Maced"));
        Assert.True(mace.audioSource.isPlaying); // the shooting clip's event
        play.Run("up Mouse0", "up Mouse1", "wait 5");
        // Five after release the toddler must be standing again; the message shows the puppet
        // state if not.
        Assert.True(toddler.isStanding, "got up " + toddler.Puppet.state);

        // two shots: the second empties it, and the granny drops it
        Taser taser = Item<Taser>();
        // One click tases once; the taser stays in her hand after this first shot.
        play.Run("goto " + taser.name, "key E", "goto " + toddler.name, "face " + Bone(toddler, "hips/chest/head"), "down Mouse1", "key Mouse0", "wait 0.2");
        Assert.True(toddler.animator.GetCurrentAnimatorStateInfo(0).IsName("Tased"), "tased");
        Assert.Same(Local.throwingHand, taser.transform.parent);
        // The second shot empties it: after 0.5 it has dropped, and one more second later it has
        // been destroyed.
        play.Run("key Mouse0", "wait 0.5");
        Assert.Null(taser.transform.parent);
        play.Run("wait 1");
        Assert.True(taser == null);
    }

    [Fact]
    public void GrannysHarpoonBoltFliesToTheGrassAndPinsTheToddlerItPasses()
    {
        Play play = Granny(1);
        ItemManagerScript toddler = Other("Toddler");
        HarpoonGun gun = Item<HarpoonGun>();
        HarpoonBolt bolt = gun.harpoonBolt.GetComponent<HarpoonBolt>();
        // Aimed at the toddler's hips, the bolt pins him: unpinned, unable to get up, and joined
        // to his hip rigidbody; the gun has already dropped.
        play.Run("goto " + gun.name, "key E", "goto " + toddler.name, "face " + Bone(toddler, "hips"), "down Mouse1", "key Mouse0", "wait 0.5");
        Assert.Equal(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned, toddler.Puppet.state);
        Assert.False(toddler.Puppet.canGetUp);
        Assert.Same(toddler.HipRagdoll.rigidbody, bolt.GetComponent<ConfigurableJoint>().connectedBody);
        Assert.Null(gun.transform.parent);

        // the bolt stops at its hit point; two seconds on, the toddler is let go
        play.Run("wait 2");
        // The bolt ends between 0.01 and 0.1 from its recorded hit point, so it did not stop short
        // at the toddler.
        Assert.InRange(Vector3.Distance(bolt.transform.position, bolt.hitPoint), 0.01f, 0.1f);
        // Two later the joint has let go and the toddler may get up again.
        Assert.Null(bolt.GetComponent<ConfigurableJoint>().connectedBody);
        Assert.True(toddler.Puppet.canGetUp);
    }

    [Fact]
    public void AHarpoonBoltThatHitsNoPlayerFliesToTheGrass()
    {
        Play play = Granny(1);
        HarpoonGun gun = Item<HarpoonGun>();
        HarpoonBolt bolt = gun.harpoonBolt.GetComponent<HarpoonBolt>();
        play.Run("goto " + gun.name, "key E", "face StartPosition0", "down Mouse1", "key Mouse0", "wait 2");
        // Shot away from the toddler at StartPosition0, the bolt leaves him in the normal Puppet
        // state and holds no body.
        Assert.Equal(RootMotion.Dynamics.BehaviourPuppet.State.Puppet, Other("Toddler").Puppet.state);
        Assert.InRange(Vector3.Distance(bolt.transform.position, bolt.hitPoint), 0.01f, 0.1f);
        Assert.Null(bolt.GetComponent<ConfigurableJoint>().connectedBody);

        // the empty gun, laid before her and taken up again, drops and is gone
        play.Run("up Mouse1", "goto StartPosition0");
        // The empty gun is placed 3 ahead of the granny and 0.2 up, where facing it brings it
        // within reach.
        gun.transform.position = Local.transform.position + Local.transform.forward * 3 + Vector3.up * 0.2f;
        play.Run("face " + gun.name, "key E", "frames 1");
        Assert.Same(Local.throwingHand, gun.transform.parent);
        play.Run("wait 1.5");
        // Once picked up again it drops and is destroyed within 1.5.
        Assert.True(gun == null);
    }

    // the door, cupboard or chest spawned at a spawn point
    static DoorScript DoorAt(string point)
    {
        Vector3 at = GameObject.Find(Spawns + point).transform.position;
        // A door counts as at the point when it lies within 0.01 of it; First throws when none
        // does.
        return GameManager.doorList.Values.First(d => Vector3.Distance(d.transform.position, at) < 0.01f);
    }

    // a door opens when its door part is used (Hinge/Door)
    static string[] Use(DoorScript door)
    {
        // E is pressed while standing at the door's Hinge/Door child, so that the door part is
        // what is in view.
        return new[] { "goto " + door.name + "/Hinge/Door", "key E" };
    }

    [Fact]
    public void ToddlerShootsTheCrossbowFromTheChestReloadsAndTheBoltsStickInTheGranny()
    {
        Play play = Grandson(4);
        ItemManagerScript granny = Other("Granny");
        // The chest at Point1 is opened and given 0.5 to swing before the crossbow inside it is
        // fetched.
        play.Run(Use(DoorAt("ChestSpawnLocations/Point1"))).Run("wait 0.5");
        Crossbow crossbow = Item<Crossbow>();
        play.Run("goto " + crossbow.name, "key E", "goto " + granny.name, "down W", "wait 1", "up W", "face " + Bone(granny, "hips/chest"), "down Mouse1", "key Mouse0", "wait 0.5");
        // Aimed at the chest, the bolt takes 25 from 100, and the stuck bolt ends up under the
        // head bone.
        Assert.Contains(granny.name + "/Bar/HealthText: 75", play.Screen);
        Assert.Equal("head", Object.FindObjectOfType<BoltStickScript>().transform.parent.name);
        Assert.Contains("Level4/Canvas/ReloadText: Press R to reload", play.Screen);

        // unloaded it does not shoot; reloaded, it shoots again once the reload is over
        play.Run("key Mouse0", "wait 0.5", "key R");
        Assert.Single(Object.FindObjectsOfType<BoltStickScript>());
        Assert.DoesNotContain("ReloadText", play.Screen);
        // After 0.3 the reload is over, and the next shot sticks a second bolt and takes another
        // 25, which leaves 50.
        play.Run("wait 0.3", "key Mouse0", "wait 0.5");
        Assert.Equal(2, Object.FindObjectsOfType<BoltStickScript>().Length);
        Assert.Contains(granny.name + "/Bar/HealthText: 50", play.Screen);
    }

    // the toddler takes what the chest at the point holds
    internal static Play ToddlerTakesFromChest(int level, string chest)
    {
        Play play = Grandson(level);
        // The chest is opened first because its loot stays kinematic with its collider off until
        // then.
        play.Run(Use(DoorAt(chest))).Run("wait 0.5");
        // The loot is the item nearest the chest point, picked up by its name.
        return play.Run("goto " + Loot(chest).name, "key E");
    }

    // the item that lies nearest to a spawn point
    static Transform Loot(string point)
    {
        Vector3 at = GameObject.Find(Spawns + point).transform.position;
        // Sorts every item by distance to the point and takes the closest, so an item carried
        // elsewhere no longer counts.
        return GameManager.itemsList.Values.Select(i => i.Tr).OrderBy(t => Vector3.Distance(t.position, at)).First();
    }

    // ... walks up to the granny and throws it at her
    static Play ThrowAtGranny(Play play, string bone, out ItemManagerScript granny)
    {
        granny = Other("Granny");
        // The approach is the same as in the rock throw: one second of W, then face the bone, then
        // the full-charge throw.
        return play.Run("goto " + granny.name, "down W", "wait 1", "up W", "face " + Bone(granny, bone)).Run(FullThrow);
    }

    /// <summary>
    /// A full second of charge, then 0.5 for the throw to land.
    /// </summary>
    static readonly string[] FullThrow = { "down Mouse0", "wait 1", "up Mouse0", "wait 0.5" };

    [Fact]
    public void ThrownKnifeSticksInTheLimbItHitsAndHurtsTheGranny()
    {
        Play play = ToddlerTakesFromChest(1, "ChestSpawnLocations/Point0");
        KnifeScript knife = Held.GetComponent<KnifeScript>();
        ItemManagerScript granny;
        ThrowAtGranny(play, "hips/chest", out granny);
        Assert.Same(granny.transform, knife.transform.root);
        // The knife sits under a bone that is one of the granny's puppet muscle targets, and it is
        // frozen there.
        Assert.Contains(granny.PM.muscles, m => m.target == knife.transform.parent);
        Assert.True(knife.GetComponent<Rigidbody>().isKinematic);
        // A thrown knife takes 35, bringing 100 down to 65.
        Assert.Contains(granny.name + "/Bar/HealthText: 65", play.Screen);
    }

    [Fact]
    public void GrenadeExplodesOnItsFirstHitAndThrowsAndHurtsWhoeverIsNear()
    {
        Play play = ToddlerTakesFromChest(1, "BigChestSpawnLocations/Point1");
        Grenade grenade = Held.GetComponent<Grenade>();
        ItemManagerScript granny;
        ThrowAtGranny(play, "hips/chest", out granny);
        Assert.Contains(granny.name + "/Bar/HealthText: 50", play.Screen); // 10 for the hit, 40 for the blast
        Assert.Equal(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned, granny.Puppet.state);
        // The blast knocks over the toddler who threw it as well as the granny.
        Assert.Equal(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned, Local.Puppet.state);
        // The effect holder is unparented so its particles and sound outlive the grenade, which is
        // destroyed one second later.
        Assert.Null(grenade.particleEffectHolder.transform.parent);
        Assert.True(grenade.particleEffectHolder.GetComponent<AudioSource>().isPlaying);
        play.Run("wait 1");
        Assert.True(grenade == null);
    }

    [Fact]
    public void MolotovBreaksIntoFireThatSetsThePlayersAlightAndBurnsTheGranny()
    {
        // thrown at the granny: its flames, parented to the bone it broke on, are the first of her colliders that the fire finds
        Play play = ToddlerTakesFromChest(1, "BigChestSpawnLocations/Point0");
        Molotov molotov = Held.GetComponentInChildren<Molotov>();
        ItemManagerScript granny;
        ThrowAtGranny(play, "hips/chest", out granny);
        foreach (ItemManagerScript player in new[] { granny, Local })
        {
            // Both the granny and the toddler standing near her must be playing OnFire.
            Assert.True(player.animator.GetCurrentAnimatorStateInfo(0).IsName("OnFire"));
        }
        // The molotov ends up under the granny's puppet hierarchy, and her Flames clone is active.
        Assert.Same(granny.PM.transform, molotov.transform.root);
        Assert.True(granny.transform.Find("Flames(Clone)").gameObject.activeSelf);
        Assert.Contains(granny.name + "/Bar/HealthText: 65", play.Screen); // 30 for the hit, 5 for the first burn
        play.Run("wait 2.5");
        // After 2.5 more of burning her health has fallen from 65 to 55.
        Assert.Contains(granny.name + "/Bar/HealthText: 55", play.Screen);
    }

    [Fact]
    public void GrannyHealsWithAHealthPackAndPutsOnSteelToes()
    {
        Play play = Granny(1);
        ItemManagerScript granny = Local;
        // Damage is dealt directly to set her health to 50 before the pack is taken.
        granny.PTC.DealDamageToGranny(granny.name, 50, "", "");
        Consumable pack = GameManager.consumablesList.Values.Single();
        AudioSource packSound = pack.transform.Find("AudioSource").GetComponent<AudioSource>();
        play.Run("goto " + pack.name, "key E");
        // The pack adds 25: 100 - 50 + 25 = 75, shown with a +25HP drop-down.
        Assert.Contains(granny.name + "/Bar/HealthText: 75", play.Screen);
        Assert.Contains(granny.name + "/HealthDropDownText: +25HP", play.Screen);
        Assert.True(packSound.isPlaying);
        play.Run("frames 1");
        // The pack is destroyed one frame after use.
        Assert.True(pack == null);

        GameObject toes = GameManager.optionalItemsList.Values.Single();
        play.Run("goto " + toes.name, "key E");
        Transform body = granny.transform.Find("GrannySkinnedMeshRenderer");
        // Steel toes switch both boots on and the ordinary shoes off, play a sound, and the pickup
        // is destroyed.
        Assert.True(body.Find("BootLeft").gameObject.activeSelf && body.Find("BootRight").gameObject.activeSelf);
        Assert.False(body.Find("shoes01Mesh").gameObject.activeSelf);
        Assert.True(granny.GetComponent<AudioSource>().isPlaying);
        Assert.True(toes == null);
    }

    static Animator AnimatorOf(DoorScript door)
    {
        return door.GetComponent<Animator>();
    }

    [Fact]
    public void DoorsOpenAndCloseALockedOneTakesAToddlersKeyAndAChestReleasesItsLoot()
    {
        Play play = Grandson(1);
        DoorScript door = GameManager.doorObjectList[0].GetComponent<DoorScript>(), locked = GameManager.doorObjectList[1].GetComponent<DoorScript>();
        play.Run(Use(door));
        Assert.True(AnimatorOf(door).GetBool("Open"));
        Assert.True(door.GetComponent<AudioSource>().isPlaying);
        // The 2-second wait lets the opening finish before the door is used again, and that second
        // use closes it.
        play.Run("wait 2").Run(Use(door));
        Assert.False(AnimatorOf(door).GetBool("Open"));

        // Without a key the locked door stays shut.
        play.Run(Use(locked));
        Assert.False(AnimatorOf(locked).GetBool("Open"));
        GameObject key = GameManager.taskObjects.Values.First(o => o.tag == "Key");
        play.Run("goto " + key.name, "key E");
        Assert.Contains(Local.name + "/Canvas/CurrentKeysText: Keys: 1", play.Screen);
        Assert.True(key == null);
        // With one key the locked door opens, unlocks for good, and uses the key up, so the count
        // goes from 1 back to 0.
        play.Run("wait 2").Run(Use(locked));
        Assert.True(AnimatorOf(locked).GetBool("Open"));
        Assert.False(locked.isLocked);
        Assert.Contains(Local.name + "/Canvas/CurrentKeysText: Keys: 0", play.Screen);

        // the knife in the chest lies still, out of reach, until the chest is opened
        DoorScript chest = DoorAt("ChestSpawnLocations/Point0");
        Rigidbody knife = Loot("ChestSpawnLocations/Point0").GetComponent<Rigidbody>();
        Assert.True(knife.isKinematic);
        Assert.False(knife.GetComponent<Collider>().enabled);
        play.Run(Use(chest));
        Assert.False(knife.isKinematic);
        Assert.True(knife.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void ToddlerKickedIntoADoorBurstsIt()
    {
        Play play = Granny(1);
        ItemManagerScript toddler = Other("Toddler");
        BreakableDoor door = GameManager.doorObjectList[0].GetComponent<BreakableDoor>();
        // The toddler is moved 0.75 behind the door along its forward axis, so that walking
        // forward brings him into the doorway.
        toddler.transform.position = door.transform.position - door.transform.forward * 0.75f; // he walks into the doorway
        // The granny walks up to the toddler and presses E, which kicks him into the door.
        play.Run("goto " + toddler.name, "down W", "wait 0.5", "up W", "key E", "wait 0.8");
        Assert.False(door.originalDoor.activeSelf);
        Assert.True(door.ObjectPiecesHolder.activeSelf);
        // The door's original leaves are hidden and their pieces unparented, with a sound playing.
        Assert.Null(door.ObjectPiecesHolder.transform.parent);
        Assert.True(door.ObjectPiecesHolder.GetComponent<AudioSource>().isPlaying);
        Transform pieces = door.ObjectPiecesHolder.transform; // every piece of both leaves flies off
        // Zero children left under both leaves means every piece was detached from them.
        Assert.Equal(0, pieces.Find("LeftDoor").childCount + pieces.Find("RightDoor").childCount);
    }

    [Fact]
    public void HauntedDollRefusesAToddlerWithoutAKeyAndGivesARandomItemForOne()
    {
        Play play = Grandson(4);
        HauntedDollScript doll = GameManager.hauntedDollList.Values.Single();
        play.Run("goto " + doll.name, "key E");
        // Without a key the doll shows its refusal, which clears after 3.
        Assert.Contains(doll.name + "/WorldSpaceCanvas/DisplayText: You need a key!", play.Screen);
        play.Run("wait 3");
        Assert.DoesNotContain("DisplayText", play.Screen);

        // The item count is taken before the key is given, so the doll's gift must raise it by
        // exactly one.
        int items = GameManager.itemsList.Count;
        play.Run("goto " + GameManager.taskObjects.Values.First(o => o.tag == "Key").name, "key E", "goto " + doll.name, "key E");
        Assert.Contains(Local.name + "/Canvas/CurrentKeysText: Keys: 0", play.Screen);
        // While the doll is busy giving, its box collider is off; 2.5 later it is back on.
        Assert.False(doll.GetComponent<BoxCollider>().enabled);
        play.Run("wait 2.5");
        Assert.Equal(items + 1, GameManager.itemsList.Count);
        // The gift is taken as the last item in itemsList, which is the newest entry.
        IHoldable gift = GameManager.itemsList.Values.Last();
        Vector3 offset = gift.Tr.position - doll.transform.Find("LerpToPos").position;
        // Exactly zero x and z with a negative y offset means the gift started straight above
        // where it lies, below LerpToPos.
        Assert.True(offset.x == 0 && offset.z == 0 && offset.y < 0, "spawned in front of the doll, then fell: " + offset);
        Assert.True(doll.GetComponent<BoxCollider>().enabled);
    }

    // the oven's fire breaks out (Level4Script.StartFireConsequence, when its timer runs out)
    static void OvenCatchesFire()
    {
        // Calling it starts the fire at once instead of waiting for the oven's timer.
        LevelManager.instance.GetComponent<Level4Script>().StartFireConsequence();
    }

    static FireConsequence FireOnFurniture()
    {
        // Fires that have a parent are the ones that caught on furniture, as opposed to a
        // free-standing fire.
        return FireManager.fireList.Values.First(f => f.transform.parent != null);
    }

    [Fact]
    public void ExtinguisherPutsOutTheOvensFireOnceAndItsSprayStopsWithTheKey()
    {
        Play play = Granny(4, "goto " + Spawns + "FireExtinguisherSpawnLocations/Point0", "key E", "goto FlammableFurniture/Furniture");
        FireExtinguisher extinguisher = Held.GetComponent<FireExtinguisher>();
        int extinguished = 0;
        // Only FireExtinguished events are counted; any other event adds 0.
        System.Action<string> onFire = e => extinguished += e == "FireExtinguished" ? 1 : 0;
        FireManager.FireEvent += onFire;
        OvenCatchesFire();
        play.Run("frames 1");
        FireConsequence fire = FireManager.fireList.Values.Single();
        play.Run("face " + fire.name, "down Mouse1", "down Mouse0", "wait 0.3");
        // The handler is taken off before the asserts so that a failing assert cannot leave it
        // attached to the static event for later tests.
        FireManager.FireEvent -= onFire;
        Assert.True(fire == null);
        Assert.Equal(0, FireManager.currentAmountOfFires);
        // The fire must be destroyed, the fire count back at 0, and exactly one extinguish event
        // raised.
        Assert.Equal(1, extinguished);
        Assert.True(extinguisher.isEmitting);
        Assert.True(extinguisher.audioSource.isPlaying);

        // Releasing the left button stops both the spray and its sound.
        play.Run("up Mouse0");
        Assert.False(extinguisher.isEmitting);
        Assert.False(extinguisher.audioSource.isPlaying);
    }

    [Fact]
    public void FireSpreadsOverTheFurnitureBurnsTheGrannyInItAndBurnsTheHouseDown()
    {
        Play play = Granny(4);
        OvenCatchesFire();
        play.Run("wait 2.5");
        // After 2.5 the oven's fire has spread to a second fire.
        Assert.Equal(2, FireManager.currentAmountOfFires);
        // Walking into the furniture fire costs the granny 10.
        play.Run("goto " + FireOnFurniture().name, "down W", "wait 1", "up W");
        Assert.Contains(Local.name + "/HealthDropDownText: -10HP", play.Screen);
        play.Run("goto StartPosition0");
        // Waits one second at a time until the fire count reaches the threshold, for at most 30,
        // and then expects the toddler's win.
        for (int second = 0; second < 30 && FireManager.currentAmountOfFires < FireManager.fireAmountThreshhold; second++)
        {
            play.Run("wait 1");
        }
        Assert.Contains("EndScreen/EndText: Oh no! Your house burned down! Toddler wins", play.Screen);
    }

    [Fact]
    public void ItemsSoundOnPickUpAndHitAndThePumpkinsGlowPulses()
    {
        Play play = Grandson(4);
        TaskItem key = GameManager.taskObjects.Values.First(o => o.tag == "Key").GetComponent<TaskItem>();
        AudioSource keySound = key.transform.Find("AudioSource").GetComponent<AudioSource>();
        play.Run("goto " + key.name, "key E");
        Assert.True(keySound.isPlaying);

        play.Run(Take("RocksSpawnLocations/Point0"));
        AudioSource rockSound = Held.GetComponent<AudioSource>();
        ItemManagerScript granny;
        ThrowAtGranny(play, "hips/chest", out granny);
        // The hit plays the rock's own sound and the granny's audio source.
        Assert.True(rockSound.isPlaying);
        Assert.True(granny.GetComponent<AudioController>().audioSource.isPlaying);

        PumpkinEmissionLerpScript pumpkins = Object.FindObjectOfType<PumpkinEmissionLerpScript>();
        Color glow = pumpkins.orangePumpkinMat.GetColor("_EmissionColor");
        play.Run("wait 0.3");
        // The emission color changes within 0.3, and the timer stays between the pumpkins' minimum
        // and maximum emission.
        Assert.NotEqual(glow, pumpkins.orangePumpkinMat.GetColor("_EmissionColor"));
        Assert.InRange(pumpkins.timer, pumpkins.minEmission, pumpkins.maxEmission);
    }

    [Fact]
    public void TheGrannysWeaponsAreNotForTheToddler()
    {
        Play play = Grandson(1);
        ShootableObject mace = Item<ShootableObject>();
        play.Run("goto " + mace.name, "frames 1");
        RaycastHit seen;
        // The mace is in the interact ray's reach: the center of the view hits its collider within
        // 7.
        Assert.True(Physics.Raycast(Local.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)), out seen, 7, Local.interactableLayerMask));
        Assert.Same(mace.gameObject, seen.collider.gameObject);
        // No prompt is shown, and E picks nothing up, because the toddler may not take the
        // granny's weapon.
        Assert.DoesNotContain("InteractText", play.Screen);
        play.Run("key E");
        Assert.Null(Held);
    }

    [Fact]
    public void AWeakThrowLeavesABottleWhole()
    {
        Play play = Grandson(1, Take("BreakablesSpawner/BeerBottlesSpawnLocations/Point0"));
        BreakableObject bottle = Held.GetComponent<BreakableObject>();
        // A half-second charge at StartPosition1 throws the bottle too weakly to break it.
        play.Run("goto StartPosition1", "down Mouse0", "wait 0.5", "up Mouse0", "wait 1");
        Assert.Null(bottle.transform.parent);
        Assert.False(bottle.IsBroken);
        // It lands on the floor, unparented and still whole.
        Assert.InRange(bottle.transform.position.y, 0, 0.2f);
    }
}
