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
        return play.Run("face " + toddler.name, "down W", "wait 0.5", "up W");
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
}
