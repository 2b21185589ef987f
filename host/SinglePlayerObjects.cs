using RootMotion;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;

// The single-player prefabs and characters: what SPSpawnManager, SPGrannyTaskManager and the SP scripts look up and set.
public static class SinglePlayerObjects
{
    // The project's layers: thrown items rest on 4 ("wall") and are held on 9 (SPThrowableObject, SPKnifeScript);
    // the players' capsules walk on PlayerLayer and their ragdolls take the hits on RagdollLayer.
    public const int ItemLayer = 4, HeldItemLayer = 9, PlayerLayer = 8, RagdollLayer = 11, FireLayer = 19;
    /// <summary>
    /// Every layer but 8 and 11. (1 &lt;&lt; 8) | (1 &lt;&lt; 11) is 2304, and its complement
    /// clears those two bits, so rays and hits pass through the characters' own capsules and
    /// ragdolls.
    /// </summary>
    public const int NotPlayers = ~((1 << PlayerLayer) | (1 << RagdollLayer));

    // Unity's layer collision matrix: items and ragdolls pass through the capsules that carry the characters.
    public static void LayerCollisions()
    {
        Physics.IgnoreLayerCollision(PlayerLayer, RagdollLayer);
        Physics.IgnoreLayerCollision(PlayerLayer, ItemLayer);
        Physics.IgnoreLayerCollision(PlayerLayer, HeldItemLayer);
    }

    #region Characters
    // The player: the toddler, who walks, throws and opens with the keys.
    public static SPIMS Toddler(Vector3 position)
    {
        SPIMS ims = Character("Toddler", "NewToddlerSkinMesh", position, Quaternion.identity);
        Transform cam = ims.transform.Find("3rdPersonCamera");
        // Only the toddler's camera gets this tag; the granny's camera, built the same way, stays
        // untagged.
        cam.tag = "MainCamera";
        cam.GetComponent<CameraController>().lockCursor = true;
        ims.listOfInteractableTags.AddRange(new[] { "Interactable", "Door", "Key", "HauntedDoll" });
        // Interaction rays skip the player and ragdoll layers, so the toddler's own body never
        // blocks what it reaches for.
        ims.interactableLayerMask = NotPlayers;
        // Activated last, after every field above is set, since the root was built inactive.
        ims.gameObject.SetActive(true);
        return ims;
    }

    // The AI granny (SPIMS with disableOnStart: no keys, her weapon's DetectMouseInput only), her pathfinder and her fighting scripts.
    public static SPIMS Granny(Vector3 position, SPIMS toddler)
    {
        SPIMS ims = Character("Granny", "GrannySkinnedMeshRenderer", position, Quaternion.Euler(0, 180, 0));
        ims.disableOnStart = true;
        GameObject root = ims.gameObject;
        root.GetComponent<SPThirdPersonUserControl>().aiControlled = true;
        // Set by its field name, so the string must match the field in SPThirdPersonCharacter.
        MainMenuScene.Set(root.GetComponent<SPThirdPersonCharacter>(), "m_RunSpeed", 1f); // an old lady's walk; her sprint quickens it

        Pathfinding.AIPath path = root.AddComponent<Pathfinding.AIPath>();
        path.maxSpeed = 0.2f; // the character walks itself (autoWalk); the path only edges her the last steps (GrannyFollowAI's speed)
        root.AddComponent<Pathfinding.Seeker>();
        root.AddComponent<SPHealthScript>();
        root.AddComponent<SPConsciousScript>();
        SPGrannyKickingScript kick = root.AddComponent<SPGrannyKickingScript>();
        // Kicking and sprinting each cost 20, a fifth of the maxEnergy of 100 set in Character.
        kick.kickingEnergyCost = 20;
        kick.kickingPower = 20;
        // ~0 sets every bit, so her kick reaches every layer, players and ragdolls included.
        kick.kickingLayerMask = ~0;
        SPGrannySprintScript sprint = root.AddComponent<SPGrannySprintScript>();
        MainMenuScene.Set(sprint, "sprintEnergyCost", 20f);
        SPGrannyAI ai = root.AddComponent<SPGrannyAI>();
        ai.toddler = toddler.gameObject;
        ai.granny = root;
        ai.taskRaycastLayerMask = NotPlayers;

        // what she notices around her: weapons, and health packs when hurt
        SphereCollider near = Ui.Add<SphereCollider>(root.transform, "DetectObjects");
        near.isTrigger = true;
        near.radius = 8;
        near.gameObject.AddComponent<GrannyDetectObjects>();
        CapsuleCollider heat = Ui.Add<CapsuleCollider>(root.transform, "FireDetector");
        heat.isTrigger = true;
        // Same height and centre as the body capsule in Character: from her feet to 1.8 up.
        heat.height = 1.8f;
        heat.center = new Vector3(0, 0.9f, 0);
        heat.gameObject.AddComponent<AudioSource>();
        FireDetector burns = heat.gameObject.AddComponent<FireDetector>();
        burns.isSinglePlayer = true;
        burns.fireDamage = 10;
        burns.fireDamageDelay = 1;
        burns.audioClip = AudioClip.Create("Sizzle", 0.5f);

        // Her scripts were all added to an inactive root; switching it on here lets them wake with
        // every field set.
        root.SetActive(true);
        return ims;
    }

    // A character: the animated bones (the muscles' targets), the camera, its canvas, the ragdoll, the body that walks.
    static SPIMS Character(string role, string mesh, Vector3 position, Quaternion rotation)
    {
        GameObject root = Ui.Node(null, role, false); // switched on when whole, as a scene object wakes
        root.tag = role;
        root.layer = PlayerLayer;
        Transform tr = root.transform;
        tr.position = position;
        tr.rotation = rotation;

        Transform hips = Ui.Node(Skins.Meshes(Ui.Node(tr, mesh).transform, role), "hips").transform;
        // The hips sit at 0.9, the middle of the 1.8 capsule; the head, 0.65 above them, sits at
        // 1.55.
        hips.localPosition = new Vector3(0, 0.9f, 0);
        Ui.Node(hips, "head").transform.localPosition = new Vector3(0, 0.65f, 0);
        Ui.Node(hips, "hand_L").transform.localPosition = new Vector3(-0.35f, 0.1f, 0.2f);
        Transform hand = Ui.Node(hips, "hand_R").transform;
        hand.localPosition = new Vector3(0.35f, 0.1f, 0.2f);
        hand.tag = role; // held items ask their parent whose hand they are in

        Camera cam = Ui.Add<Camera>(tr, "3rdPersonCamera");
        CameraController orbit = cam.gameObject.AddComponent<CameraController>();
        orbit.target = hips;
        orbit.distance = 2.5f;
        Ui.Node(tr, "KickingCameraPosition").transform.localPosition = new Vector3(1.5f, 1.5f, 1.5f);

        Transform canvas = Ui.Node(tr, "Canvas", false).transform;
        Ui.Label(canvas, "CurrentKeysText", "Keys: 0");
        Ui.Picture(canvas, "GreenMaceScreen", false);
        Transform energy = Ui.Node(canvas, "EnergyBarHolder").transform;
        Ui.Label(energy, "EnergyText", "");

        SPIMS ims = root.AddComponent<SPIMS>();
        ims.interactText = Ui.Label(canvas, "InteractText", "", false).gameObject;
        ims.powerBarHolder = Ui.Node(canvas, "PowerBarHolder", false);
        ims.greenPowerBar = Ui.Picture(ims.powerBarHolder.transform, "GreenPowerBar");
        ims.energyBar = Ui.Picture(energy, "EnergyBar");
        ims.maxEnergy = 100;
        ims.energyRegen = 5;
        ims.maxThrowPower = 1200;
        ims.throwPowerMultiplier = 1200;
        ims.hipTarget = hips;
        ims.throwingHand = hand;
        Ragdoll(ims, role);

        root.AddComponent<Rigidbody>();
        CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
        capsule.height = 1.8f;
        // Centring at half the height puts the capsule's bottom at the root, on the ground.
        capsule.center = new Vector3(0, 0.9f, 0);
        capsule.radius = 0.3f;
        ims.animator = root.AddComponent<Animator>();
        Animations(ims.animator);
        AudioSource audio = root.AddComponent<AudioSource>();
        root.AddComponent<SPThirdPersonCharacter>();
        root.AddComponent<SPThirdPersonUserControl>();

        SPAudioController sounds = root.AddComponent<SPAudioController>();
        sounds.audioSource = audio;
        sounds.woodSteps = new[] { AudioClip.Create("WoodStep", 0.3f) };
        sounds.damageClips = new[] { AudioClip.Create(role + "Hurt", 0.5f) };
        sounds.fireSoundClip = AudioClip.Create("Burning", 2);
        sounds.hitLayer = NotPlayers;
        ims.fallAnimController = root.AddComponent<SPFallAnimationController>();
        ims.fallAnimController.effectAudioClips.Add(AudioClip.Create("TaserSoundEffect", 1));
        ims.fallAnimController.effectAudioClips.Add(AudioClip.Create("FireSoundEffect", 1));
        ims.fallAnimController.muscleWeightDefaultValue = 0.5f;
        ims.fallAnimController.fireMuscleSpring = 10;
        // This comes last because it needs Puppet and PM from Ragdoll and the fall controller made
        // just above.
        WireBalanceEvents(ims);
        return ims;
    }

    // The locomotion state that the scripts wait for, the falls that BehaviourFall plays, the footsteps and the kick.
    static void Animations(Animator animator)
    {
        // Step events at a quarter and three quarters of the one-second loop give two footsteps
        // per cycle.
        AnimationClip grounded = AnimationClip.Create("Grounded Directional", 1, new AnimationEvent(0.25f, "Step"), new AnimationEvent(0.75f, "Step"));
        grounded.wrapMode = WrapMode.Loop;
        animator.AddClip(grounded);
        foreach (string fall in new[] { "Falling", "Tased", "Maced", "OnFire" })
        {
            animator.AddClip(AnimationClip.Create(fall, 1));
        }
        // Played under the name "KickToddler"; its event fires 0.4 into the 1.2 second clip, a
        // third of the way through.
        animator.AddClip(AnimationClip.Create("KickingAnimation", 1.2f, new AnimationEvent(0.4f, "AddKickingForceToToddler")), "KickToddler");
        animator.defaultState = "Grounded Directional";
    }

    // The PuppetMaster (its root named so, as SPBreakableDoor asks): hips and head muscles that the items hit,
    // the Puppet and Fall behaviours, and the inspector events that end a fall and bring the character back up.
    static void Ragdoll(SPIMS ims, string role)
    {
        Transform puppet = Ui.Node(ims.transform, "PuppetMaster").transform;
        Transform behaviours = Ui.Node(puppet, "Behaviours").transform;
        ims.Puppet = Ui.Add<BehaviourPuppet>(behaviours, "Puppet");
        // The fall behaviour starts disabled; only the Puppet behaviour runs at first.
        Ui.Add<BehaviourFall>(behaviours, "Fall").enabled = false;
        foreach (string muscle in new[] { "hips", "head" })
        {
            GameObject bone = Ui.Node(puppet, muscle);
            // Like the hand, each ragdoll part carries the character's tag, so a hit on it names
            // whose body it is.
            bone.tag = role;
            // On RagdollLayer, the capsule ignores it (LayerCollisions) and the grenade's blast
            // looks only here.
            bone.layer = RagdollLayer;
            bone.AddComponent<Rigidbody>();
            if (muscle == "hips")
            {
                BoxCollider body = bone.AddComponent<BoxCollider>(); // from the legs to the chest
                body.size = new Vector3(0.5f, 1, 0.3f);
                // Height 1 centred 0.15 below the bone makes the box run from 0.65 below it to
                // 0.35 above.
                body.center = new Vector3(0, -0.15f, 0);
                ims.hipRagdoll = bone.transform;
            }
            else
            {
                bone.AddComponent<SphereCollider>().radius = 0.15f;
            }
            bone.AddComponent<ConfigurableJoint>();
        }
        ims.PM = puppet.gameObject.AddComponent<PuppetMaster>();
        ims.PM.targetRoot = ims.transform;
    }

    // The inspector's puppet events: standing or not (SPIMS.CheckIfStanding), and the fall's end (ResetFallAnimation).
    static void WireBalanceEvents(SPIMS ims)
    {
        ims.Puppet.onLoseBalance.unityEvent.AddPersistentListener(ims, "CheckIfStanding", false);
        ims.Puppet.onRegainBalance.unityEvent.AddPersistentListener(ims, "CheckIfStanding", true);
        // The true also searches inactive children; the fall behaviour itself is disabled at this
        // point.
        ims.PM.GetComponentInChildren<BehaviourFall>(true).onEnd.unityEvent.AddPersistentListener(ims.fallAnimController, "ResetFallAnimation");
    }
    #endregion

    #region Items
    // A prefab lying about: its parts (child 0 first: SPKnifeScript reads it), glow ("LightBeam"), body, sound and blank mesh.
    static GameObject Item(string name, string tag, Vector3 size, params string[] children)
    {
        GameObject go = Engine.CreatePrefab(name);
        go.tag = tag;
        foreach (string child in children)
        {
            Ui.Node(go.transform, child);
        }
        Ui.Node(go.transform, "LightBeam");
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>().size = size;
        go.AddComponent<AudioSource>();
        go.AddComponent<MeshRenderer>().material = new Material { name = name };
        return go;
    }

    // Something the toddler picks up and throws.
    static SPThrowableObject Throwable(string name, float maxDamage, params string[] children)
    {
        GameObject go = Item(name, "Interactable", new Vector3(0.15f, 0.15f, 0.3f), children);
        SPThrowableObject item = go.AddComponent<SPThrowableObject>();
        item.maxDamage = maxDamage;
        item.energyCost = 0.25f;
        // The value is 3 here; the vase raises it to 60 in FillSpawnManager.
        item.maxKnockOutTimer = 3;
        item.bloodParticleEffect = Ui.Add<ParticleSystem>(go.transform, "BloodParticle");
        return item;
    }

    // Knives and tiki torches stick where they land (SPKnifeScript); a child named "Tiki" makes a torch.
    static GameObject Sticking(string name, string child, float maxDamage)
    {
        GameObject go = Throwable(name, maxDamage, child).gameObject;
        go.AddComponent<SPKnifeScript>();
        return go;
    }

    // Plates, vases, bottles and cups shatter on a strong throw (BreakableObject).
    static BreakableObject Breakable(string name, float maxDamage)
    {
        GameObject go = Throwable(name, maxDamage).gameObject;
        // Two pieces are held inactive under the item.
        Transform pieces = Ui.Node(go.transform, "ObjectPiecesHolder", false).transform;
        for (int i = 0; i < 2; i++)
        {
            Ui.Add<Rigidbody>(pieces, "Piece" + i);
        }
        BreakableObject breakable = go.AddComponent<BreakableObject>();
        breakable.AudioClip = AudioClip.Create("Shatter", 0.5f);
        return breakable;
    }

    static GameObject Molotov()
    {
        // A hit of 30, then fire: 5 damage a tick at tick rate 1 over a duration of 5 makes five
        // ticks, or 25 in all.
        BreakableObject bottle = Breakable("Molotov", 30);
        GameObject fire = Ui.Node(bottle.transform, "Fire");
        Ui.Add<ParticleSystem>(fire.transform, "Flames", false);
        SPMolotov molotov = fire.AddComponent<SPMolotov>();
        molotov.damage = 5;
        molotov.effectDuration = 5;
        molotov.damageTickRate = 1;
        return bottle.gameObject;
    }

    // Armed by its throw (OnThrownEvent), it explodes where it lands.
    static GameObject Grenade()
    {
        SPThrowableObject item = Throwable("Grenade", 30);
        GameObject blast = Ui.Add<ParticleSystem>(item.transform, "Explosion", false).gameObject;
        blast.AddComponent<AudioSource>();
        SPGrenade grenade = item.gameObject.AddComponent<SPGrenade>();
        grenade.damage = 125;
        grenade.radius = 5;
        grenade.explosionForce = 20;
        // Only the ragdoll layer, 1 << 11 = 2048, so the blast hurts bodies, not capsules or
        // items.
        grenade.explosionLayerMask = 1 << RagdollLayer;
        grenade.particleEffectHolder = blast;
        return item.gameObject;
    }

    // The granny's weapons: sprayed or fired at the toddler (SPShootableObject, SPTaser).
    static GameObject Shootable<T>(string name, float sprayDistance, float effectDuration) where T : SPShootableObject
    {
        GameObject go = Item(name, "Interactable", new Vector3(0.1f, 0.2f, 0.1f));
        Ui.Add<ParticleSystem>(go.transform, "ParticleSystem", false);
        Transform ammo = Ui.Node(go.transform, "AmmoUI", false).transform;
        T weapon = go.AddComponent<T>();
        weapon.ammoUI = ammo;
        weapon.taskProgressImage = Ui.Picture(ammo, "Ammo");
        weapon.audioSource = go.GetComponent<AudioSource>();
        weapon.audioClip = AudioClip.Create(name + "Sound", 1);
        // Set by field name, like m_RunSpeed.
        MainMenuScene.Set(weapon, "sprayDistance", sprayDistance);
        weapon.effectDuration = effectDuration;
        return go;
    }

    // A key, a task item, a pill: found by its tag and MeshCollider, with an "AudioSource" child that sounds when taken.
    public static T Pickup<T>(string name, string tag) where T : SPTaskItem
    {
        GameObject go = Engine.CreatePrefab(name);
        go.tag = tag;
        Ui.Node(go.transform, "LightBeam", false);
        Ui.Add<AudioSource>(go.transform, "AudioSource");
        go.AddComponent<MeshCollider>().size = new Vector3(0.4f, 0.4f, 0.4f);
        go.GetComponent<MeshCollider>().enabled = tag == "Key"; // a task's items are taken once it begins (EnableItem)
        T item = go.AddComponent<T>();
        item.audioClip = AudioClip.Create(name + "Sound", 0.5f);
        return item;
    }

    // The dementia pill bottle: a BoxCollider and a "Dementia" child make it the pill (SPTaskItem, SPGrannyAI).
    public static GameObject Pills()
    {
        GameObject go = Engine.CreatePrefab("DementiaMedication");
        go.tag = "TaskObject";
        Ui.Node(go.transform, "LightBeam");
        Ui.Node(go.transform, "Dementia");
        Ui.Add<AudioSource>(go.transform, "AudioSource");
        go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.3f, 0.2f);
        go.AddComponent<SPTaskItem>().audioClip = AudioClip.Create("PillsSound", 0.5f);
        return go;
    }

    static GameObject HealthPack()
    {
        GameObject go = Engine.CreatePrefab("HealthPack");
        go.tag = "Consumable";
        Ui.Node(go.transform, "LightBeam");
        Ui.Add<AudioSource>(go.transform, "AudioSource");
        go.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.3f, 0.4f);
        SPConsumable health = go.AddComponent<SPConsumable>();
        health.health = 50;
        health.audioClip = AudioClip.Create("Eat", 0.5f);
        return go;
    }

    // What SPSpawnManager puts in the level, each at one of its spawn points.
    public static void FillSpawnManager(SPSpawnManager spawn, int level)
    {
        spawn.keyPrefab = Pickup<SPTaskItem>("Key", "Key").gameObject;
        spawn.keySpawnAmount = 2;
        spawn.healthObject = HealthPack();
        spawn.healthSpawnAmount = 1;
        // the granny's weapons: her mace in level 1, her taser in level 2, both in level 4
        GameObject mace = Shootable<SPShootableObject>("Mace", 10, 5), taser = Shootable<SPTaser>("Taser", 30, 15);
        // Any level but 1 and 2, not only 4, gets both. The amount follows the array, so 1, 1 or 2
        // spawn.
        spawn.grannysItems = level == 1 ? new[] { mace } : level == 2 ? new[] { taser } : new[] { mace, taser };
        spawn.grannysItemsSpawnAmount = spawn.grannysItems.Length;
        spawn.chestPrefab = Engine.CreatePrefab("Chest");
        // The knife and the torch share Sticking; only the child's name, "Blade" or "Tiki", tells
        // them apart.
        spawn.knifeObjects = new[] { Sticking("Knife", "Blade", 125) };
        spawn.toolObjects = new[] { Throwable("Wrench", 40, "Handle").gameObject };
        spawn.bigChestPrefab = Engine.CreatePrefab("BigChest");
        spawn.molotovPrefab = Molotov();
        spawn.molotovAmount = 1;
        spawn.grenadePrefab = Grenade();
        spawn.grenadeAmount = 1;
        spawn.singleCupboardPrefab = Engine.CreatePrefab("SingleCupboard");
        spawn.doubleCupboardPrefab = Engine.CreatePrefab("DoubleCupboard");
        // An empty array, not null: no kitchen objects in single player.
        spawn.kitchenObjects = new GameObject[0];
        spawn.tikiPrefab = Sticking("TikiTorch", "Tiki", 100);
        spawn.tikiSpawnAmount = 1;
        spawn.beerBottlePrefab = Breakable("BeerBottle", 40).gameObject;
        spawn.beerBottleSpawnAmount = 1;
        spawn.glassCupPrefab = Breakable("GlassCup", 30).gameObject;
        spawn.glassCupSpawnAmount = 1;
        spawn.vasePrefab = Breakable("Vase", 50).gameObject;
        spawn.vasePrefab.GetComponent<SPThrowableObject>().maxKnockOutTimer = 60; // heavy: out cold
        spawn.vaseSpawnAmount = 1;
        spawn.platePrefab = Breakable("Plate", 30).gameObject;
        spawn.plateSpawnAmount = 1;
    }
    #endregion

    #region Level 4
    // The tray she carries in her left hand, its cookies falling out when she falls (SPCookingTrayTask).
    public static SPTaskItem CookingTray()
    {
        SPCookingTrayTask tray = Pickup<SPCookingTrayTask>("CookingTray", "TaskObject");
        tray.gameObject.AddComponent<MeshRenderer>();
        tray.objectsHolder = Ui.Node(tray.transform, "Cookies").transform;
        // Five kinematic cookies with their colliders off. The holder is new, so GetChild(i) is
        // the cookie just added.
        for (int i = 0; i < 5; i++)
        {
            Ui.Add<Rigidbody>(tray.objectsHolder, "Cookie").isKinematic = true;
            tray.objectsHolder.GetChild(i).gameObject.AddComponent<BoxCollider>().enabled = false;
        }
        // Four of the five drop.
        tray.dropCookiesAmount = 4;
        return tray;
    }

    // The oven's fire (FireConsequence): it burns the granny through her FireDetector; the fire extinguisher's spray puts it out.
    public static GameObject Fire()
    {
        GameObject fire = Engine.CreatePrefab("FireConsequence");
        fire.tag = "Fire";
        fire.layer = FireLayer;
        SphereCollider heat = fire.AddComponent<SphereCollider>();
        heat.isTrigger = true;
        // Radius 1.5 for the heat and 3 for spreading, with at most one spread, after 5 to 10.
        heat.radius = 1.5f;
        FireConsequence consequence = fire.AddComponent<FireConsequence>();
        consequence.fire = fire;
        consequence.minFireSpreadTimer = 5;
        consequence.maxFireSpreadTimer = 10;
        consequence.fireSpreadRadius = 3;
        consequence.maxSpreadAmount = 1;
        return fire;
    }

    // The demon behind the gate: asleep (its walking parts off) until SPLevel4Script sets its target.
    public static SPDemonAI Demon(Vector3 position)
    {
        // Built inactive and switched on last, like the characters.
        GameObject root = Ui.Node(null, "Demon", false);
        root.layer = PlayerLayer;
        root.transform.position = position;
        root.transform.rotation = Quaternion.Euler(0, 180, 0);
        Ui.Node(root.transform, "hips").transform.localPosition = new Vector3(0, 1, 0);
        Transform puppet = Ui.Node(root.transform, "PuppetMaster").transform;
        BehaviourPuppet behaviour = Ui.Add<BehaviourPuppet>(Ui.Node(puppet, "Behaviours").transform, "Puppet");
        GameObject hips = Ui.Node(puppet, "hips");
        hips.layer = RagdollLayer;
        hips.AddComponent<Rigidbody>();
        hips.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.4f);
        hips.AddComponent<ConfigurableJoint>();
        PuppetMaster pm = puppet.gameObject.AddComponent<PuppetMaster>();
        pm.targetRoot = root.transform;
        Transform rayOrigin = Ui.Node(root.transform, "RayOrigin").transform;
        rayOrigin.localPosition = new Vector3(0, 1, 0.4f);

        // Kinematic, so physics cannot move the sleeping demon; its pathfinder, body and control
        // are all off below.
        root.AddComponent<Rigidbody>().isKinematic = true;
        CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
        capsule.height = 2;
        capsule.center = new Vector3(0, 1, 0);
        capsule.radius = 0.4f;
        Animator animator = root.AddComponent<Animator>();
        // Looped with OnKick at half of the one-second clip: one kick a second while IsKicking
        // plays.
        AnimationClip kick = AnimationClip.Create("KickDoor", 1, new AnimationEvent(0.5f, "OnKick"));
        kick.wrapMode = WrapMode.Loop;
        animator.AddClip(kick, "IsKicking");
        root.AddComponent<AudioSource>();
        Pathfinding.AIPath path = root.AddComponent<Pathfinding.AIPath>();
        path.maxSpeed = 0;
        path.enabled = false;
        root.AddComponent<Pathfinding.Seeker>().enabled = false;
        SPThirdPersonCharacter body = root.AddComponent<SPThirdPersonCharacter>();
        MainMenuScene.Set(body, "m_RunSpeed", 6f); // a demon outruns them
        body.enabled = false;
        SPThirdPersonUserControl walk = root.AddComponent<SPThirdPersonUserControl>();
        walk.aiControlled = true;
        walk.enabled = false;

        SPDemonAI demon = root.AddComponent<SPDemonAI>();
        demon.PM = pm;
        demon.puppet = behaviour;
        demon.rayOrigin = rayOrigin;
        demon.damage = 50;
        demon.maxBiteCD = 1;
        demon.maxAudioCD = 3;
        demon.checkJumpDist = 0.05f;
        demon.audioClips = new[] { AudioClip.Create("DemonGrowl", 1) };
        demon.attackAudioClips = new[] { AudioClip.Create("DemonBite", 0.5f) };
        demon.demonLayerMask = NotPlayers;
        // Its attacks reach every layer, while demonLayerMask skips the player and ragdoll layers.
        demon.demonAttackingLayerMask = ~0;
        root.SetActive(true);
        return demon;
    }

    // The door the demon kicks down (SPBreakableDoor): its whole door, and the pieces that fly.
    public static void DemonDoor(Vector3 position)
    {
        // Made active at once with new GameObject, unlike the characters; the root and its whole
        // door both carry the "Door" tag.
        GameObject root = new GameObject("DemonDoor");
        root.tag = "Door";
        root.transform.position = position;
        GameObject whole = Ui.Node(root.transform, "Door");
        whole.tag = "Door";
        BoxCollider solid = whole.AddComponent<BoxCollider>();
        solid.size = new Vector3(2, 2.5f, 0.2f);
        solid.center = new Vector3(0, 1.25f, 0);
        // The planks start inactive under their holder, which has its own AudioSource.
        GameObject pieces = Ui.Node(root.transform, "ObjectPiecesHolder", false);
        pieces.AddComponent<AudioSource>();
        for (int i = 0; i < 2; i++)
        {
            Ui.Add<Rigidbody>(pieces.transform, "Plank" + i);
        }
        SPBreakableDoor door = root.AddComponent<SPBreakableDoor>();
        door.ObjectPiecesHolder = pieces;
        door.originalDoor = whole;
        door.doorBreakingClip = AudioClip.Create("DoorBreaks", 1);
    }
    #endregion
}
