/*
 * Each test opens one demo scene with a "scene N" command, drives it through Play.Run with key,
 * mouse, frame and wait commands, and then reads the live Unity objects it reached through
 * Camera.main, VolumetricFog.instance, GameObject.Find or Object.FindObjectsOfType. Several tests
 * call Run again on the same Play to take a snapshot, act, and compare before and after. Near is
 * the shared position check that lets small physics and float drift pass.
 */
using Dalberel.SpiderwebGeneratorExtension;
using UnityEngine;
using VolumetricFogAndMist;
using Xunit;

// The bundled scripts outside the match, each in its scene from build index 9 on, played as the player does.
public class DemoSceneTests
{
    /// <summary>
    /// Passes only when the straight-line distance is strictly below within, which defaults to 0.01
    /// units; both vectors go into the failure message so a miss shows how far off it was.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float within = 0.01f)
    {
        Assert.True(Vector3.Distance(expected, actual) < within, "expected " + expected + ", was " + actual);
    }

    [Fact]
    public void FogWalkCyclesThePresetTogglesTheFogAndOrbitsTheCamera()
    {
        // The two F presses step the preset twice, and the status text must then name GroundFog.
        Play play = new Play().Run("scene 9", "key F", "key F");
        Assert.Contains("Canvas/Status: Current fog preset: GroundFog", play.Screen);
        // The camera position is taken before the toggle so that the orbit can be measured against
        // it.
        Vector3 start = Camera.main.transform.position;

        // T should switch the fog component off, and the one-second wait gives the camera time to
        // move.
        play.Run("key T", "wait 1");

        Assert.False(VolumetricFog.instance.enabled);
        // A move of more than one unit shows that the camera travelled.
        Assert.True(Vector3.Distance(start, Camera.main.transform.position) > 1f);
        // The distance from the world origin must stay the same to two decimals, so the camera
        // circled the origin instead of flying off.
        Assert.Equal(start.magnitude, Camera.main.transform.position.magnitude, 2);
    }

    [Fact]
    public void DepthBlurTogglesTheBlur()
    {
        new Play().Run("scene 10", "key T");

        Assert.True(VolumetricFog.instance.fogBlur);
    }

    [Fact]
    public void TheFairiesWanderTowardTheAttraction()
    {
        Play play = new Play().Run("scene 11");
        // Point light 5 is the fairy being tracked; its x is read before the scene runs on.
        Transform fairy = VolumetricFog.instance.GetPointLight(5).transform;
        float start = fairy.position.x;

        play.Run("wait 0.2");

        // After 0.2 of waiting its x must have dropped, which means it moved toward negative x.
        Assert.True(fairy.position.x < start);
    }

    [Fact]
    public void FogAreasAreCreatedAndRemoved()
    {
        // C and B each add one fog area, and exactly one of the two must be a box area.
        Play play = new Play().Run("scene 12", "key C", "key B");
        VolumetricFog[] areas = Object.FindObjectsOfType<VolumetricFog>();
        Assert.Equal(2, areas.Length);
        Assert.Single(areas, area => area.fogAreaIsBox);

        // X must remove every VolumetricFog in the scene, not only the last area added.
        play.Run("key X");

        Assert.Empty(Object.FindObjectsOfType<VolumetricFog>());
    }

    [Fact]
    public void TheRigMovesOnItsKeysAndTheMouseTurnsTheCamera()
    {
        // Keypad8 and W are held together for 8 frames and then released; LeftArrow, F8 and a
        // mouse move of (2, 1) follow before anything is checked.
        new Play().Run("scene 13", "down Keypad8", "down W", "frames 8", "up Keypad8", "up W", "key LeftArrow",
            "key F8", "mouse 2 1");
        Transform rig = GameObject.Find("DemoRig").transform;

        // After the held keys the rig has risen 0.2 on y, and its second child has moved 0.2
        // forward.
        Near(new Vector3(0, 0.2f, 0), rig.localPosition);
        Near(new Vector3(0, 0, 0.2f), rig.GetChild(1).localPosition);
        // Checked to 3 decimals: the rig has turned by 0.75 degrees about y.
        Assert.Equal(0.75f, rig.eulerAngles.y, 3);
        Assert.False(rig.GetComponent<Animator>().enabled);
        // A local pitch of 345 is 15 degrees up from level (360 - 15), and the yaw is 30.
        Near(new Vector3(345, 30, 0), Camera.main.transform.localEulerAngles);
    }

    [Fact]
    public void TheSpiderwebStaysLockedAndTheWindReachesEachWeb()
    {
        Play play = new Play().Run("scene 14");
        Transform generator = GameObject.Find("SpiderwebGenerator").transform;
        // Moving the generator one unit right tests that it snaps back; the identity rotation
        // points the wind zone along Vector3.forward.
        generator.position += Vector3.right;
        GameObject.Find("WindZone").transform.rotation = Quaternion.identity;

        play.Run("frames 1");

        // One frame later the generator must be back at (0, 2, 0), whatever it was moved by.
        Near(new Vector3(0, 2, 0), generator.position);
        SpiderwebGenerator.SpiderWeb[] webs = generator.GetComponent<SpiderwebGenerator>().m_spiderWebLst.ToArray();
        foreach (SpiderwebGenerator.SpiderWeb web in webs)
        {
            // Each web's property block must carry the new wind direction after that single frame.
            Near(Vector3.forward, web.m_pb.GetVector("KSWG_windZoneDir"));
            Near(generator.TransformPoint(web.m_anchors[0].m_position), web.m_go.transform.TransformPoint(web.m_mesh.vertices[1])); // the web spans its anchors
        }
        // the second web is the first's copy (SpiderWeb.Clone): its anchors and property block are its own
        Assert.NotSame(webs[0].m_pb, webs[1].m_pb);
        Assert.NotSame(webs[0].m_anchors[0], webs[1].m_anchors[0]);
        Near(webs[0].m_anchors[0].m_position, webs[1].m_anchors[0].m_position);
    }

    [Fact]
    public void ThePanoramaTestCopiesTheMainCameraFiveTimesRoundThePivot()
    {
        new Play().Run("scene 15");
        Transform pivot = GameObject.Find("Pivot").transform;

        // The panorama must have added exactly five cameras under the pivot.
        Assert.Equal(5, pivot.childCount);
        for (int i = 0; i < 5; i++)
        {
            // Camera i is turned 60 * (i + 1) degrees, so the five stand at 60, 120, 180, 240 and
            // 300.
            Assert.Equal(60f * (i + 1), pivot.GetChild(i).eulerAngles.y, 2);
            // The viewport x steps by 0.16, giving 0.16, 0.32, 0.48, 0.64 and 0.8 for the five
            // copies.
            Assert.Equal(0.16f * (i + 1), pivot.GetChild(i).GetComponent<Camera>().rect.x, 4);
            // No copy may keep an AudioListener, so the main camera's listener stays the only one.
            Assert.Null(pivot.GetChild(i).GetComponent<AudioListener>());
        }
    }

    [Fact]
    public void TheCrossbowAimsShootsAnArrowThatSticksAndReloads()
    {
        // Holding the right button for one second aims: the cursor must be hidden and the weapon
        // must sit at the aim position.
        Play play = new Play().Run("scene 16", "down Mouse1", "wait 1");
        Assert.False(Cursor.visible);
        Assert.Equal("CharacterPivot", CharacterStats.character.name);
        Near(GameObject.Find("AimPos").transform.position, GameObject.Find("WeaponHold").transform.position);

        play.Run("up Mouse1", "key Mouse0", "frames 2");
        // The shot arrow is found by its clone name; it must be parented to the target, stopped at
        // z 9.9, and playing its hit clip.
        Transform arrow = GameObject.Find("Arrow(Clone)").transform;
        Assert.Equal("Target", arrow.parent.name);
        Assert.Equal(9.9f, arrow.position.z, 3);
        Assert.Equal("ArrowHit", arrow.GetComponent<AudioSource>().clip.name);

        // A further second lets the reload start: the player's source plays Draw and the Reload
        // animation state is enabled.
        play.Run("wait 1");
        AudioSource crossbow = GameObject.Find("FirstPersonPlayer").GetComponent<AudioSource>();
        Assert.Equal("Draw", crossbow.clip.name);
        Assert.True(GameObject.Find("Crossbow").GetComponent<Animation>()["Reload"].enabled);

        // at a far target the arrow flies where the camera aims, not along the bow's own axis
        GameObject.Find("Target").transform.position = new Vector3(0, 1.5f, 30);
        // The second arrow, shot at the target moved to z 30, must also stick, which gives two
        // ArrowStuck in total.
        play.Run("wait 1", "key Mouse0", "wait 0.5");
        Assert.Equal(2, Object.FindObjectsOfType<ArrowStuck>().Length);
        // Both arrows must lie within 0.1 of x 0.
        Assert.All(Object.FindObjectsOfType<ArrowStuck>(), a => Assert.InRange(a.transform.position.x, -0.1f, 0.1f));
    }

    [Fact]
    public void TheAICharacterWalksToItsTargetAndStopsThere()
    {
        // Six seconds is the time allowed to walk there; the character must end within 0.6 of the
        // target.
        Play play = new Play().Run("scene 17", "wait 6");
        Transform character = GameObject.Find("AIThirdPersonController").transform;
        Vector3 target = GameObject.Find("Target").transform.position;
        Vector3 reached = character.position;
        Assert.True(Vector3.Distance(reached, target) < 0.6f, "at " + reached);
        // Vector3.Angle here compares the forward direction with the target's position vector,
        // that is, the target's direction from the world origin.
        Assert.True(Vector3.Angle(character.forward, target) < 5f);

        play.Run("wait 1");

        // One more second must leave the character where it stopped, within Near's tolerance.
        Near(reached, character.position);
    }
}
