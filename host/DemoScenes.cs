/*
 * Registers the nine demo and test-rig scenes at build indices 9 to 17, the scene name taken from
 * the method that builds each one. Each builder creates GameObjects, adds the demo's components
 * and fills their fields directly. Objects whose scripts need wired fields when they wake are
 * built inactive with Asleep. The builder then calls SetActive(true) as its final step.
 */
using System;
using Dalberel.SpiderwebGeneratorExtension;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityStandardAssets.Characters.ThirdPerson;
using VolumetricFogAndMist;

// The bundled scripts outside the match (asset demos and test rigs), each in a scene of its own from build index 9 on,
// holding only what its scripts look up, with blank art.
public static class DemoScenes
{
    /// <summary>
    /// The array's order gives the build index: FogWalk gets 9 and AICharacter, ninth, gets 17.
    /// </summary>
    public const int First = 9;

    static readonly Action[] Scenes = { FogWalk, FogDepthBlur, FogLights, FogAreas, RigDemo, Spiderweb, Panorama, Crossbow, AICharacter };

    public static void RegisterAll()
    {
        for (int i = 0; i < Scenes.Length; i++)
        {
            // The method name is the scene name, so renaming a builder renames its scene; Crossbow
            // registers as "Crossbow" at 16.
            SceneManager.RegisterScene(First + i, Scenes[i].Method.Name, Scenes[i]);
        }
    }

    // Objects are built inactive and woken when whole, as a scene wakes after it is read.
    static GameObject Asleep(Transform parent, string name)
    {
        // The caller owns waking it: RigDemo, Spiderweb, Crossbow and AICharacter each call
        // SetActive(true) once their fields are set.
        return Ui.Node(parent, name, false);
    }

    static Camera MainCamera(Transform parent, Vector3 position)
    {
        // Only Crossbow passes a parent. With no parent the local position is the world position.
        Camera camera = Ui.Add<Camera>(parent, parent == null ? "Main Camera" : "FirstPersonCharacter");
        camera.tag = "MainCamera";
        camera.transform.localPosition = position;
        return camera;
    }

    // The fog on the camera; CameraMove orbits the camera round the origin, where the Elephant stands.
    static VolumetricFog Fog(bool elephant)
    {
        // The fog component sits on the camera object itself, 10 up and 40 back from the origin.
        VolumetricFog fog = MainCamera(null, new Vector3(0, 10, -40)).gameObject.AddComponent<VolumetricFog>();
        // FogLights passes false, so its scene has no Elephant.
        if (elephant)
        {
            Ui.Add<MeshRenderer>(null, "Elephant");
        }
        new GameObject("CameraMove").AddComponent<CameraMove>();
        return fog;
    }

    static void FogWalk()
    {
        Fog(true);
        Ui.Label(Ui.Node(null, "Canvas").transform, "Status", "");
        new GameObject("DemoWalk").AddComponent<DemoWalk>();
    }

    static void FogDepthBlur()
    {
        Fog(true);
        new GameObject("DemoDepthBlur").AddComponent<DemoDepthBlur>();
    }

    // the fairies: six point lights that the fog lights up
    static void FogLights()
    {
        VolumetricFog fog = Fog(false);
        // The loop fills the slots the fog's pointLights array already has and never resizes it.
        for (int i = 0; i < fog.pointLights.Length; i++)
        {
            fog.pointLights[i] = Ui.Add<Light>(null, "Fairy" + i);
            // Lights line up along x from -3 upward, one unit apart: light 0 at -3 and light 5 at
            // 2.
            fog.pointLights[i].transform.position = new Vector3(i - 3, 1, 0);
        }
        new GameObject("DemoXYLights").AddComponent<DemoXYLights>();
    }

    static void FogAreas()
    {
        MainCamera(null, new Vector3(0, 20, -100));
        new GameObject("DemoMultipleFogAreas").AddComponent<DemoMultipleFogAreas>();
    }

    // demoBehaviour's rig (its child 1 and child 2 slide on the keypad), watched by a MouseLook camera
    static void RigDemo()
    {
        MainCamera(null, new Vector3(0, 1, -3)).gameObject.AddComponent<MouseLook>();
        GameObject rig = Asleep(null, "DemoRig");
        rig.AddComponent<Animator>();
        // Creation order fixes the child indices: Model is child 0, FirstTarget child 1 and
        // SecondTarget child 2.
        foreach (string child in new[] { "Model", "FirstTarget", "SecondTarget" })
        {
            Ui.Node(rig.transform, child);
        }
        // demoBehaviour is added only after the children exist, and the rig is still inactive.
        rig.AddComponent<demoBehaviour>();
        rig.SetActive(true);
    }

    // Two webs as the generator's editor left them: the second a copy of the first (SpiderWeb.Clone), each generated.
    static void Spiderweb()
    {
        WindZone wind = Ui.Add<WindZone>(null, "WindZone");
        wind.transform.rotation = Quaternion.Euler(0, 90, 0);
        GameObject go = Asleep(null, "SpiderwebGenerator");
        go.transform.position = new Vector3(0, 2, 0);
        SpiderwebGenerator generator = go.AddComponent<SpiderwebGenerator>();
        generator.m_LockTransform = true;
        generator.m_windZone = wind;
        generator.m_spiderwebProceduralMaterial = new Material { name = "SpiderwebProcedural" };
        generator.m_spiderwebProceduralShadowsMaterial = new Material { name = "SpiderwebProceduralShadows" };
        SpiderwebGenerator.SpiderWeb first = new SpiderwebGenerator.SpiderWeb(go);
        first.m_shaderParams = new SpiderwebGenerator.SpiderWeb.ShaderParams();
        SpiderwebGenerator.SpiderWeb second = first.Clone();
        // The second web is offset 3 along x so the two webs do not overlap.
        second.m_center = new Vector3(3, 0, 0);
        generator.m_spiderWebLst.Add(first);
        generator.m_spiderWebLst.Add(second);
        // Both webs are in the list before any is generated, and each receives its list index.
        for (int i = 0; i < generator.m_spiderWebLst.Count; i++)
        {
            generator.m_spiderWebLst[i].GenerateRenderer(generator, i);
        }
        go.SetActive(true);
    }

    // the panorama test: `test` copies the main camera under the pivot
    static void Panorama()
    {
        MainCamera(null, Vector3.zero).gameObject.AddComponent<AudioListener>();
        Ui.Add<test>(null, "PanoramaTest").pivot = Ui.Node(null, "Pivot");
    }

    // The first-person crossbow: aim, shoot an arrow that sticks in the target, reload.
    static void Crossbow()
    {
        BoxCollider target = Ui.Add<BoxCollider>(null, "Target");
        // The target's centre is 10 m ahead at 1.5 m, the same height as the camera set below.
        target.transform.position = new Vector3(0, 1.5f, 10);
        target.size = new Vector3(4, 4, 0.2f);

        GameObject player = Asleep(null, "FirstPersonPlayer");
        Ui.Node(player.transform, "CharacterPivot");
        Transform eye = MainCamera(player.transform, new Vector3(0, 1.5f, 0)).transform;
        Transform hold = Ui.Node(eye, "WeaponHold").transform;
        Animation animation = Ui.Add<Animation>(hold, "Crossbow");
        foreach (string clip in new[] { "Idle_loaded", "Shoot", "Reload" })
        {
            animation.AddClip(AnimationClip.Create(clip, 1f), clip);
        }
        Transform spawn = Ui.Add<MeshRenderer>(animation.transform, "ArrowSpawn").transform;
        spawn.localPosition = new Vector3(0, 0, 0.5f);

        CrossbowShoot crossbow = player.AddComponent<CrossbowShoot>();
        player.AddComponent<AudioSource>();
        player.AddComponent<CharacterStats>();
        crossbow.crossbow = animation.transform;
        crossbow.weaponHold = hold;
        crossbow.arrowSpawn = spawn;
        crossbow.startPos = Ui.Node(eye, "StartPos").transform;
        // The resting weapon spot sits low and to the right of the eye, while AimPos is centred
        // and only slightly lower.
        crossbow.startPos.localPosition = new Vector3(0.3f, -0.3f, 0.5f);
        crossbow.aimPos = Ui.Node(eye, "AimPos").transform;
        crossbow.aimPos.localPosition = new Vector3(0, -0.1f, 0.5f);
        crossbow.drawSound = AudioClip.Create("Draw", 0.5f);
        crossbow.shootSound = AudioClip.Create("Shoot", 0.5f);
        // ~0 sets every bit, so the mask covers every layer.
        crossbow.layerMask = ~0;
        crossbow.projectile = Arrow();
        player.SetActive(true);
    }

    static Transform Arrow()
    {
        GameObject arrow = Engine.CreatePrefab("Arrow");
        arrow.AddComponent<Rigidbody>();
        // The collider is long on z, along the arrow's length.
        arrow.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.05f, 0.5f);
        arrow.AddComponent<AudioSource>();
        ArrowStuck stuck = arrow.AddComponent<ArrowStuck>();
        stuck.hitSound = AudioClip.Create("ArrowHit", 0.3f);
        // The stuck arrow, like the shooter, tests against every layer.
        stuck.layerMask = ~0;
        return arrow.transform;
    }

    // AICharacterControl walks its character to the target over the ground.
    static void AICharacter()
    {
        BoxCollider ground = Ui.Add<BoxCollider>(null, "Ground");
        ground.size = new Vector3(50, 1, 50);
        // A 1 m thick box centred at -0.5 puts its top face at y = 0.
        ground.transform.position = new Vector3(0, -0.5f, 0);
        Transform target = Ui.Node(null, "Target").transform;
        // The target stands on the ground's top face, inside its 50 by 50 area.
        target.position = new Vector3(5, 0, 6);

        GameObject character = Asleep(null, "AIThirdPersonController");
        character.AddComponent<Rigidbody>();
        CapsuleCollider capsule = character.AddComponent<CapsuleCollider>();
        capsule.height = 1.6f;
        // The centre at half the height puts the capsule's bottom at the character's feet, on y =
        // 0.
        capsule.center = new Vector3(0, 0.8f, 0);
        character.AddComponent<Animator>();
        character.AddComponent<MyThirdPersonCharacter>();
        // The agent stops half a metre short of the target.
        character.AddComponent<NavMeshAgent>().stoppingDistance = 0.5f;
        character.AddComponent<AICharacterControl>().target = target;
        // Activation comes last, after the target and all components are set.
        character.SetActive(true);
    }
}
