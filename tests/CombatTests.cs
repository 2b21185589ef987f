using RootMotion;
using RootMotion.Dynamics;
using UnityEngine;
using Xunit;

// The fights between the granny and her grandsons, in a match from the lobby, as the players fight them.
public class CombatTests
{
    static ItemManagerScript Local { get { return GameManager.FindLocalPlayer(); } }

    static ItemManagerScript Other(string role)
    {
        return GameManager.FindClosestPlayerByTag(Vector3.zero, role);
    }

    // the host plays the granny; she walks up to the toddler who joined
    static Play GrannyBesideToddler(int level, out ItemManagerScript toddler)
    {
        Play play = MatchTests.Start(level, "Granny", "toddler", "wait 9");
        toddler = Other("Toddler");
        return play.Run("face /" + toddler.name, "down W", "wait 0.5", "up W");
    }

    [Fact]
    public void GrannyKicksTheToddlerFlying()
    {
        ItemManagerScript toddler;
        Play play = GrannyBesideToddler(1, out toddler);
        ItemManagerScript granny = Local;
        granny.energy = 20;
        play.Run("frames 2");
        Assert.Contains(granny.name + "/Canvas/NotEnoughEnergyText: Need more energy to kick", play.Screen);
        Assert.DoesNotContain("KickText", play.Screen);

        play.Run("wait 2.5");
        Assert.Contains(granny.name + "/Canvas/KickText: Press E to kick", play.Screen);
        play.Run("key E");
        Assert.True(Quaternion.Angle(granny.transform.rotation, toddler.transform.rotation) < 5);
        Assert.False(toddler.cam.GetComponent<CameraController>().enabled);
        Assert.Equal(toddler.transform.Find("KickingCameraPosition").position, toddler.cam.transform.position);
        play.Run("wait 0.8");
        Assert.Equal(BehaviourPuppet.State.Unpinned, toddler.Puppet.state);
        Assert.False(toddler.isStanding);
        Assert.True(toddler.HipRagdoll.transform.position.y > 3, "hips at " + toddler.HipRagdoll.transform.position);

        // he gets up where he landed, and his camera follows him again
        play.Run("wait 3");
        Assert.True(toddler.isStanding);
        Assert.True(toddler.cam.GetComponent<CameraController>().enabled);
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
        Other("Granny").PlayAnimationEffect(effect, 2, toddler.name);
        play.Run("frames 2");
        Assert.Equal(BehaviourPuppet.State.Unpinned, toddler.Puppet.state);
        Assert.Equal(fall, toddler.fallAnimController.FallBehaviour.stateName);
        Assert.True(toddler.animator.GetCurrentAnimatorStateInfo(0).IsName(fall));
        Assert.Equal(effect == "IsMaced", toddler.transform.Find("Canvas/GreenMaceScreen").gameObject.activeSelf);
        Assert.False(toddler.isStanding);
        Assert.False(toddler.GetComponent<MyThirdPersonUserControl>().enabled);

        play.Run("wait 4.5");
        Assert.Equal(BehaviourPuppet.State.Puppet, toddler.Puppet.state);
        Assert.True(toddler.isStanding);
        Assert.False(toddler.transform.Find("Canvas/GreenMaceScreen").gameObject.activeSelf);
        Vector3 start = toddler.transform.position;
        play.Run("down W", "wait 0.5", "up W");
        Assert.True(Vector3.Distance(start, toddler.transform.position) > 1);
    }

    [Fact]
    public void SprintRunsOutOfEnergyAndRestsForItsCooldown()
    {
        Play play = MatchTests.Start(1, "Granny", "toddler", "wait 9", "down W", "down LeftShift", "wait 2");
        ItemManagerScript granny = Local;
        Assert.True(granny.animator.GetFloat("Sprint") > 0.9f);
        play.Run("wait 5");
        Assert.Equal(1, granny.animator.GetFloat("SprintMultiplyer"));
        Assert.InRange(granny.GetComponent<GrannySprintScript>().sprintCD, 4, 5);
        play.Run("up W", "wait 4.5", "down W", "wait 1");
        Assert.True(granny.animator.GetFloat("Sprint") > 0.9f);
    }

    [Fact]
    public void ToddlerPunchesTheKnockedDownGrannysHead()
    {
        Play play = MatchTests.Hosted(1, "wait 9");
        ItemManagerScript toddler = Local, granny = Other("Granny");
        granny.Puppet.SetState(BehaviourPuppet.State.Unpinned);
        play.Run("face /" + granny.name, "down W", "wait 0.4", "up W");
        Assert.Contains(toddler.name + "/Canvas/PunchText: Press \"E\" to Punch", play.Screen);

        play.Run("key E", "wait 2.5");
        Assert.Equal(BehaviourPuppet.State.Unpinned, granny.Puppet.state);
        Assert.Contains("LevelCanvas/" + granny.name + "/Bar/HealthText: 99", play.Screen);
        play.Run("wait 3");
        Assert.Equal(BehaviourPuppet.State.Puppet, granny.Puppet.state);
    }

    [Fact]
    public void HeldJumpKeyChargesAFartherJumpAndWalkingWorksAfterIt()
    {
        Play play = MatchTests.Hosted(1, "wait 9");
        Transform toddler = Local.transform;
        Vector3 start = toddler.position;
        play.Run("down Space", "wait 0.4", "up Space", "wait 1");
        Assert.True(Vector3.Distance(start, toddler.position) > 0.4f, "jumped " + Vector3.Distance(start, toddler.position));

        start = toddler.position;
        play.Run("down W", "wait 0.5", "up W");
        Assert.True(Vector3.Distance(start, toddler.position) > 1);
    }

    // what hits her (a thrown item, fire, a bolt) deals its damage through her PlayerTaskController
    [Fact]
    public void DamageShowsOnTheHpBarAndAtZeroTheGrannyDiesAndTheToddlersWin()
    {
        Play play = MatchTests.Start(1, "Granny", "toddler", "wait 9");
        ItemManagerScript granny = Local;
        string bar = "NetworkController/LevelCanvas/" + granny.name + "/";
        granny.PTC.DealDamageToGranny(granny.name, 30, "", Other("Toddler").name);
        play.Run("frames 1");
        Assert.Contains(bar + "Bar/HealthText: 70", play.Screen);
        Assert.Contains(bar + "HealthDropDownText: -30HP", play.Screen);
        Transform dropText = GameObject.Find(bar + "HealthDropDownText").transform;
        Vector3 top = dropText.position;
        play.Run("wait 1");
        Assert.True(dropText.position.y < top.y - 1);

        granny.PTC.DealDamageToGranny(granny.name, 80, "", Other("Toddler").name);
        play.Run("frames 1");
        Assert.Contains(bar + "Bar/HealthText: 0", play.Screen);
        Assert.True(dropText.position.y > top.y - 0.1f);
        Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, granny.PM.state);
        Assert.Contains(granny.name + "/SpectateCanvas/NextPlayerText", play.Screen);
        Assert.Contains("EndScreen/EndText: Your grandson killed you!", play.Screen);
    }

    [Fact]
    public void InsaneGrannyTearsOffAnArmThenAShoulderThenTheHead()
    {
        const string Tasks = "GrannyTaskManager/GrannyTaskObjects/";
        Play play = MatchTests.Start(3, "Granny", "toddler", "wait 9").Run(TaskTests.Collect(Tasks + "TaskTea/SpawnLocations/Point0"))
            .Run(TaskTests.Collect(Tasks + "TaskMedicine/SpawnLocations/Point0")).Run("wait 1");
        ItemManagerScript granny = Local, toddler = Other("Toddler");
        Transform skin = toddler.transform.Find("NewToddlerSkinMesh"), bones = skin.Find("Unity_compliant_skeleton_001/hips/chest");
        Transform hand = granny.transform.Find("GrannySkinnedMeshRenderer/Unity_compliant_skeleton/hips/chest/upper_arm_R/forearm_R/hand");

        // she lifts him by his left hand and tears the arm off; the arm is hers to throw
        play.Run("goto /" + toddler.name, "down W", "wait 0.3", "up W", "key E", "wait 1");
        Assert.Equal(toddler.PM.transform.Find("hips/chest/upper_arm_L/forearm_L/hand_L").gameObject,
            granny.PM.transform.Find("hips/chest/upper_arm_R/forearm_R/hand").GetComponent<RootMotion.Demos.Grab>().grabbedObject);
        play.Run("wait 1");
        Assert.False(skin.Find("LeftArm").gameObject.activeSelf);
        Assert.True(bones.Find("upper_arm_L/ArmStump").gameObject.activeSelf);
        Assert.NotNull(hand.GetChild(0).Find("LeftArm"));
        Assert.Contains("Level3/Canvas/BleedOutText: You are bleeding out!", play.Screen);
        play.Run("wait 3");
        Assert.NotNull(granny.equippedItem.Tr.Find("LeftArm"));

        play.Run("wait 11", "goto /" + toddler.name, "down W", "wait 0.3", "up W", "key E", "wait 2");
        Assert.False(skin.Find("Shoulder").gameObject.activeSelf);
        Assert.True(bones.Find("shoulder_L/ShoulderStump").gameObject.activeSelf);
        Assert.NotNull(hand.GetChild(0).Find("Shoulder"));

        // the head: he is dead, and she drops it; three grabs and she is done
        play.Run("wait 14", "goto /" + toddler.name, "down W", "wait 0.3", "up W", "key E", "wait 2");
        Assert.False(skin.Find("Head").gameObject.activeSelf);
        Assert.True(bones.Find("chest1/NeckStump").gameObject.activeSelf);
        Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, toddler.PM.state);
        Transform head = hand.Find("ToddlersHead(Clone)");
        play.Run("wait 6");
        Assert.Null(head.parent);
        Assert.False(granny.GetComponent<GrabToddlerScript>().enabled);
    }
}
