using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

// The house of the multiplayer levels, with blank art: the SpawnManager with its spawners and spawn points (rows far from
// the start positions and the tasks) and the prefabs they spawn (furniture, doors and containers, keys, health packs, steel
// toes, the granny's weapons, the toddlers' knives, tools, throwables and breakables), and a window. Level 4 adds the haunted
// doll, the fire extinguisher, the oven's fire (Level4Script.fireConsequence) with the FireManager and the furniture it
// spreads over, the pumpkins, and the crossbow in a chest with its reload hint (LevelManager's Canvas, child 0).
public static class LevelItems
{
    // the project's collision matrix: resting and held items, the fire and what burns
    public const int ItemLayer = 4, HeldItemLayer = 9, FireLayer = 19, FlammableLayer = 20;

    /// <summary>
    /// Builds the level's spawners and the prefabs they use. On level 4 it also adds the Halloween
    /// objects. Levels 3 and 5 get no kitchen. A "Ground" object must exist, and on level 4
    /// levelRoot must carry a Level4Script, or a null reference throws.
    /// </summary>
    public static void Build(int level, GameObject levelRoot)
    {
        // thrown items and bolts fly through the players' capsules and hands into their ragdolls; a fire does not stop anyone
        Physics.IgnoreLayerCollision(MatchObjects.PlayerLayer, HeldItemLayer);
        Physics.IgnoreLayerCollision(MatchObjects.HandLayer, HeldItemLayer);
        Physics.IgnoreLayerCollision(MatchObjects.PlayerLayer, FireLayer);
        // GameObject.Find returns null when no active object is named "Ground", so setting its tag
        // would throw.
        GameObject.Find("Ground").tag = "Grass"; // what the harpoon aims at; bolts hit dirt

        bool halloween = level == 4;
        SpawnManager spawns = new GameObject("SpawnManager").AddComponent<SpawnManager>();
        Transform tr = spawns.transform;
        // These ten slots run from x -16 to x 29. The extinguisher's slot stays reserved on other
        // levels: a null name still advances x, it just makes no list.
        Row(tr, 14, "KeySpawnLocations", 3, "HealthSpawnLocations", 2, "BuffedItemsSpawnLocations", 1, "TikiSpawnLocations", 1,
            "RocksSpawnLocations", 2, halloween ? "FireExtinguisherSpawnLocations" : null, 1);
        Row(tr, 20, "GrannysItemsSpawnLocations", 4);
        Row(tr, 26, "BigChestSpawnLocations", 2, "ChestSpawnLocations", 2, "ClosetSpawnLocations", 1, "LockerSpawnLocations", 1, "ToddlersDoor", 1);
        Row(tr, 32, "DoorSpawnLocations", 2, "WindowSpawnLocations", 1);
        // This needs at least two door points. Find returns null for a missing child, and setting
        // localScale on it throws.
        tr.Find("DoorSpawnLocations/Point1").localScale = new Vector3(0.4f, 1, 1); // SyncDoorScale locks this one
        // Raises the window point from 0.1 m to 1.1 m.
        tr.Find("WindowSpawnLocations/Point0").position += Vector3.up;
        Row(tr, 38, "CabinetSpawnLocations", 1, "ChairSpawnLocations", 1, "OfficeChairSpawnLocations", 1, "LampSpawnLocations", 1,
            "SingleCouchSpawnLocations", 1, "TVSpawnLocations", 1, "SpeakerSpawnLocations", 1);

        spawns.breakableCabinet = Furniture("BreakableCabinet");
        spawns.breakableChair = Furniture("BreakableChair");
        spawns.breakableOfficeChair = Furniture("BreakableOfficeChair");
        spawns.breakableLamp = Furniture("BreakableLamp");
        spawns.breakableSingleCouch = Furniture("BreakableSingleCouch");
        spawns.breakableTV = Furniture("BreakableTV");
        spawns.breakableSpeaker = Furniture("BreakableSpeaker");
        // Each SP array below has the length of its MP array and is left full of nulls. Each spawn
        // amount equals that length.
        spawns.grannysItemsMP = new[] { Bat(), Mace(), Taser(), Harpoon() };
        spawns.grannysItemsSP = new GameObject[4];
        spawns.grannysItemsSpawnAmount = 4;
        spawns.buffedItemsMP = new[] { SteelToes() };
        spawns.buffedItemsSP = new GameObject[1];
        spawns.buffedItemsSpawnAmount = 1;
        spawns.fireExtinguisherMP = FireExtinguisher();
        spawns.windowPrefab = Window();
        spawns.windowSpawnAmount = 1;
        spawns.doorPrefab = Door();
        spawns.lockerPrefab = Container("Locker", false);
        spawns.closetPrefabMP = Container("Closet", false);
        spawns.toddlersClosetPrefabMP = Container("ToddlersCloset", false);
        spawns.chestPrefabMP = Container("Chest", false);
        spawns.bigChestPrefabMP = Container("BigChest", false);
        spawns.keyPrefabMP = Key();
        spawns.keySpawnAmount = 2;
        spawns.healthObjectMP = HealthPack();
        spawns.healthSpawnAmount = 1;
        spawns.tikiPrefabMP = Knife("TikiTorch", true);
        spawns.tikiSpawnAmount = 1;
        // Throwable returns the component; the spawner fields take the GameObject.
        spawns.rockPrefabMP = Throwable<ThrowableObject>("Rock", 0.2f, 20).gameObject;
        spawns.rockSpawnAmount = 2;
        spawns.knifeObjectsMP = new[] { Knife("Shuriken7", false), Knife("Knife", false) }; // a ninja star (its material, SkinEventListener), a kitchen knife
        // On Halloween the crossbow takes the hammer's place. HauntedDoll gives toolObjectsMP[0]
        // as its top tier, so the doll's best item is the crossbow.
        spawns.toolObjectsMP = new[] { halloween ? Crossbow() : Throwable<ThrowableObject>("Hammer", 0.3f, 25).gameObject };
        spawns.molotovPrefabMP = Molotov();
        spawns.molotovAmount = 1;
        spawns.grenadePrefabMP = Grenade();
        spawns.grenadeAmount = 1;

        Breakables(tr);
        // Only levels 3 and 5 have no kitchen.
        if (level != 3 && level != 5)
        {
            Kitchen(tr);
        }
        if (halloween)
        {
            HalloweenSpawner dolls = Ui.Add<HalloweenSpawner>(tr, "HalloweenSpawner");
            // The ten empty slots push the doll point to x 34 (-16 + 10 × 5). It shares z 14 with
            // the SpawnManager's first row, which ends at x 29, so the two do not overlap.
            Row(dolls.transform, 14, null, 10, "HauntedDollsSpawnLocations", 1);
            // HauntedDoll reads the rock, knife, molotov, grenade and tool prefabs from spawns, so
            // it must run after those are assigned above.
            dolls.hauntedDolls = new[] { HauntedDoll(spawns) };
            Fire(levelRoot.GetComponent<Level4Script>());
            Pumpkins();
            // Transform.Find returns null when there is no Canvas child, and one is made then.
            Transform canvas = levelRoot.transform.Find("Canvas") ?? Ui.Node(levelRoot.transform, "Canvas").transform;
            // Sibling index 0 makes the reload hint the canvas's first child.
            Ui.Label(canvas, "ReloadText", "", false).transform.SetSiblingIndex(0);
        }
    }

    // Spawn-point lists side by side along x at the given z: (name, count) pairs, 5 m apart; a null name leaves room.
    static void Row(Transform parent, float z, params object[] lists)
    {
        // x restarts at -16 on every call, so rows at different z start in line.
        float x = -16;
        for (int i = 0; i < lists.Length; i += 2)
        {
            // Arguments must come in (string or null, int) pairs. An odd count runs past the end
            // of the array, and a count that is not an int throws InvalidCastException on the
            // unboxing. Example: ("A", 2, "B", 1) puts A at x -16 and -11 and B at x -6.
            int count = (int)lists[i + 1];
            Vector3[] points = new Vector3[count];
            for (int p = 0; p < count; p++, x += 5)
            {
                points[p] = new Vector3(x, 0.1f, z);
            }
            // The points of a null name are computed and dropped; only the x advance matters.
            if (lists[i] != null)
            {
                LevelTasks.Points(parent, (string)lists[i], points);
            }
        }
    }

    // BreakablesSpawner: five beer bottles, the glass cups but two, a vase, the plates but one.
    static void Breakables(Transform spawns)
    {
        BreakablesSpawner breakables = Ui.Add<BreakablesSpawner>(spawns, "BreakablesSpawner");
        Row(breakables.transform, 44, "BeerBottlesSpawnLocations", 5, "GlassCupSpawnLocations", 3, "VaseSpawnLocations", 1, "PlateSpawnLocations", 2);
        breakables.beerBottlePrefabMP = Breakable("BeerBottle", 15).gameObject;
        breakables.glassCupPrefabMP = Breakable("GlassCup", 10).gameObject;
        breakables.vasePrefabMP = Breakable("Vase", 20).gameObject;
        breakables.vaseSpawnAmount = 1;
        breakables.platePrefabMP = Breakable("Plate", 10).gameObject;
    }

    // KitchenSpawner: cupboards (the single one holds a knife), the freezer's and the oven's top and bottom doors, a pan.
    static void Kitchen(Transform spawns)
    {
        KitchenSpawner kitchen = Ui.Add<KitchenSpawner>(spawns, "KitchenSpawner");
        Row(kitchen.transform, 50, "CupboardDoorSpawnLocations", 1, "SingleCupboardsSpawnLocations", 1, "DoubleCupboardsSpawnLocations", 1,
            "FreezerDoorSpawnLocations", 2, "OvenDoorSpawnLocations", 2, "KitchenSpawnPoints", 2);
        // Both door lists were given two points above; GetChild(1) throws with fewer.
        foreach (string doors in new[] { "FreezerDoorSpawnLocations", "OvenDoorSpawnLocations" })
        {
            kitchen.transform.Find(doors).GetChild(0).name = "Top";
            kitchen.transform.Find(doors).GetChild(1).name = "Bottom";
        }
        kitchen.cupboardDoorPrefabMP = Container("CupboardDoor", false);
        kitchen.singleCupboardDoorPrefabMP = Container("SingleCupboard", false);
        kitchen.doubleCupboardDoorPrefabMP = Container("DoubleCupboard", false);
        kitchen.topFreezerDoorPrefabMP = Container("TopFreezerDoor", false);
        kitchen.botFreezerDoorPrefabMP = Container("BottomFreezerDoor", false);
        kitchen.topOvenDoorPrefabMP = Container("TopOvenDoor", false);
        kitchen.botOvenDoorPrefabMP = Container("BottomOvenDoor", false);
        kitchen.kitchenObjectsMP = new[] { Throwable<ThrowableObject>("FryingPan", 0.3f, 25).gameObject };
        kitchen.kitchenObjectsSP = new GameObject[1];
    }

    static AudioClip[] Clips(string name)
    {
        return new[] { AudioClip.Create(name, 0.5f) };
    }

    // A network object of the level: a prefab with its collider.
    static GameObject Networked(string name, string tag, Vector3 size)
    {
        // Every networked item gets exactly one BoxCollider here. Harpoon replaces it, and
        // DoorRoot turns it into a trigger.
        GameObject go = Engine.CreatePrefab(name);
        go.tag = tag;
        go.AddComponent<BoxCollider>().size = size;
        go.AddComponent<NetworkIdentity>();
        return go;
    }

    // What a player picks up: a body, its synced transform, a sound, and the light beam that shows it until first touched.
    static GameObject Holdable(string name, float size)
    {
        // The "Interactable" tag is one of the tags the player's ItemManagerScript accepts
        // (MatchObjects.Player).
        GameObject go = Networked(name, "Interactable", Vector3.one * size);
        go.layer = ItemLayer;
        go.AddComponent<Rigidbody>();
        go.AddComponent<NetworkTransform>();
        go.AddComponent<AudioSource>();
        // Each item gets its own material named after it, not a shared one.
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
        Ui.Node(go.transform, "LightBeam");
        return go;
    }

    /// <summary>
    /// Internal so that MatchObjects.Limb can make the torn limbs throwable.
    /// </summary>
    internal static T Throwable<T>(string name, float size, float maxDamage) where T : ThrowableObject
    {
        GameObject go = Holdable(name, size);
        T item = go.AddComponent<T>();
        item.maxDamage = maxDamage;
        item.energyCost = 0.3f;
        item.maxKnockOutTimer = 4;
        item.bloodParticleEffect = Ui.Add<ParticleSystem>(go.transform, "BloodParticleEffect");
        // The blood effect must not play when the item appears.
        item.bloodParticleEffect.playOnAwake = false;
        // A fresh event, so the field is never null when the item is thrown.
        item.OnThrownEvent = new UnityEvent();
        ItemAudioController sounds = go.AddComponent<ItemAudioController>();
        sounds.headImpactClips = Clips("HeadImpact");
        sounds.fleshImpactClips = Clips("FleshImpact");
        sounds.defaultAudioClips = Clips(name + "Impact");
        return item;
    }

    // Pieces that the breaking object leaves (inactive until then), each with its body.
    static GameObject Pieces(Transform parent, string name, int count, float size)
    {
        GameObject holder = Ui.Node(parent, name, false);
        for (int i = 0; i < count; i++)
        {
            GameObject piece = Ui.Node(holder.transform, "Piece" + i);
            // Pieces are spaced one size apart around the parent. With three pieces of 0.06 m they
            // sit at -0.06, 0 and 0.06, which is centred only when there are three.
            piece.transform.localPosition = new Vector3((i - 1) * size, 0, 0);
            piece.AddComponent<BoxCollider>().size = Vector3.one * size;
            piece.AddComponent<Rigidbody>();
        }
        return holder;
    }

    static BreakableObject Breakable(string name, float maxDamage)
    {
        ThrowableObject item = Throwable<ThrowableObject>(name, 0.2f, maxDamage);
        Pieces(item.transform, "ObjectPiecesHolder", 3, 0.06f);
        BreakableObject breakable = item.gameObject.AddComponent<BreakableObject>();
        breakable.AudioClip = AudioClip.Create(name + "Shatter", 1);
        breakable.breakEvent = new UnityEvent();
        return breakable;
    }

    // Big furniture: thrown only by the granny on steroids (SteroidGrabScript tags it and shows its beam).
    static GameObject Furniture(string name)
    {
        GameObject go = Throwable<BigThrowableObject>(name, 0.8f, 40).gameObject;
        // Clearing the Interactable tag takes the furniture out of the player's pick-up tags, so
        // only a script that retags it makes it grabbable.
        go.tag = "Untagged";
        // Its beam starts hidden, unlike other holdables.
        go.transform.Find("LightBeam").gameObject.SetActive(false);
        return go;
    }

    static GameObject Bat()
    {
        GameObject bat = Throwable<ThrowableObject>("BaseballBat", 0.3f, 30).gameObject;
        bat.AddComponent<BaseBallBat>();
        return bat;
    }

    // A knife sticks in what it hits; the tiki torch (child 0 "Tiki") stands still until picked up.
    static GameObject Knife(string name, bool tiki)
    {
        ThrowableObject knife = Throwable<ThrowableObject>(name, 0.25f, 35);
        if (tiki)
        {
            Ui.Node(knife.transform, "Tiki").transform.SetSiblingIndex(0);
        }
        knife.gameObject.AddComponent<KnifeScript>();
        return knife.gameObject;
    }

    // The bottle catches fire where it breaks: child "Molotov" with its flames (child 0, tagged Fire) and their sound.
    static GameObject Molotov()
    {
        BreakableObject bottle = Breakable("MolotovCocktail", 30);
        Molotov molotov = Ui.Add<Molotov>(bottle.transform, "Molotov");
        // The flames start off and are part of the bottle before it breaks.
        Flames(molotov.transform, "Flames", 1.5f).SetActive(false);
        molotov.gameObject.AddComponent<AudioSource>().clip = AudioClip.Create("MolotovBurst", 1);
        molotov.damage = 5;
        molotov.effectDuration = 5;
        molotov.damageTickRate = 1;
        molotov.tickAmount = 3;
        return bottle.gameObject;
    }

    // burning flames: a FireDetector that meets them hurts its granny
    static GameObject Flames(Transform parent, string name, float radius)
    {
        GameObject flames = Ui.Node(parent, name);
        flames.tag = "Fire";
        SphereCollider burn = flames.AddComponent<SphereCollider>();
        burn.isTrigger = true;
        burn.radius = radius;
        flames.AddComponent<ParticleSystem>();
        return flames;
    }

    static GameObject Grenade()
    {
        ThrowableObject item = Throwable<ThrowableObject>("Grenade", 0.15f, 10);
        Grenade grenade = item.gameObject.AddComponent<Grenade>();
        grenade.damage = 40;
        grenade.radius = 4;
        grenade.explosionForce = 10;
        // Only ragdoll bones (layer 11, mask 2048) are caught by the blast.
        grenade.explosionLayerMask = 1 << MatchObjects.RagdollLayer;
        grenade.particleEffectHolder = Ui.Node(item.transform, "Explosion", false);
        grenade.particleEffectHolder.AddComponent<ParticleSystem>();
        grenade.particleEffectHolder.AddComponent<AudioSource>().clip = AudioClip.Create("Explosion", 2);
        return item.gameObject;
    }

    // The granny's weapons: their particle (child "ParticleSystem", off) and the world-space ammo bar.
    static T Shootable<T>(string name, float maxAmmo, float effectDuration) where T : ShootableObject
    {
        GameObject go = Holdable(name, 0.3f);
        // The "ParticleSystem" child starts inactive.
        Ui.Add<ParticleSystem>(go.transform, "ParticleSystem", false);
        T weapon = go.AddComponent<T>();
        weapon.ammoUI = Ui.Node(go.transform, "AmmoUI", false).transform;
        weapon.taskProgressImage = Ui.Picture(weapon.ammoUI, "AmmoBar");
        weapon.effectDuration = effectDuration;
        MainMenuScene.Set(weapon, "maxAmmo", maxAmmo);
        // Holdable added exactly one AudioSource to the root, and this is it.
        weapon.audioSource = go.GetComponent<AudioSource>();
        weapon.audioClip = AudioClip.Create(name + "Shot", 0.5f);
        return weapon;
    }

    static GameObject Mace()
    {
        ShootableObject mace = Shootable<ShootableObject>("Mace", 3, 3);
        MainMenuScene.Set(mace, "sprayDistance", 4f);
        mace.sprayAngle = 0.5f;
        return mace.gameObject;
    }

    static GameObject Taser()
    {
        return Shootable<Taser>("Taser", 2, 3).gameObject;
    }

    // Its bolt (a child, its collider off until shot) moves to the grass it is shot at and pins whom it passes.
    static GameObject Harpoon()
    {
        HarpoonGun gun = Shootable<HarpoonGun>("HarpoonGun", 1, 2);
        // DestroyImmediate removes the box at once. Destroy would wait until the end of the frame
        // and leave two colliders on the gun until then.
        Object.DestroyImmediate(gun.GetComponent<BoxCollider>());
        gun.gameObject.AddComponent<MeshCollider>().size = Vector3.one * 0.3f;
        GameObject bolt = Ui.Node(gun.transform, "HarpoonBolt");
        BoxCollider tip = bolt.AddComponent<BoxCollider>();
        tip.isTrigger = true;
        tip.enabled = false;
        tip.size = new Vector3(0.1f, 0.1f, 0.5f);
        // Kinematic, so the bolt stays in the gun until the HarpoonBolt script moves it.
        bolt.AddComponent<Rigidbody>().isKinematic = true;
        bolt.AddComponent<ConfigurableJoint>();
        bolt.AddComponent<HarpoonBolt>().speed = 5;
        gun.harpoonBolt = bolt;
        return gun.gameObject;
    }

    static GameObject Crossbow()
    {
        Crossbow crossbow = Shootable<Crossbow>("Crossbow", 10, 0);
        crossbow.fireTransform = Ui.Node(crossbow.transform, "FireTransform").transform;
        crossbow.boltSpeed = 20;
        crossbow.reloadClip = AudioClip.Create("CrossbowReload", 0.7f);
        GameObject bolt = Engine.CreatePrefab("CrossbowBolt");
        // Build makes the held-item layer ignore the players' capsules and hands, so a bolt hits
        // their ragdolls instead.
        bolt.layer = HeldItemLayer;
        bolt.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.05f, 0.5f);
        bolt.AddComponent<Rigidbody>();
        bolt.AddComponent<AudioSource>();
        BoltStickScript stick = bolt.AddComponent<BoltStickScript>();
        stick.damage = 25;
        stick.maxStickDist = 0.5f;
        stick.fleshImpact = Clips("BoltFlesh");
        stick.woodImpact = Clips("BoltWood");
        stick.dirtImpact = Clips("BoltDirt");
        stick.rockImpact = Clips("BoltRock");
        crossbow.boltPrefab = bolt;
        return crossbow.gameObject;
    }

    // Its spray (FireExtinguisherCollision on the particle) puts out the fire it reaches.
    static GameObject FireExtinguisher()
    {
        FireExtinguisher extinguisher = Shootable<FireExtinguisher>("FireExtinguisher", 1, 0);
        // Default, fire and flammable layers: 1 + 524288 + 1048576 = 1572865.
        extinguisher.fireExtinguisherLayerMask = 1 | 1 << FireLayer | 1 << FlammableLayer;
        extinguisher.emitAmount = 5;
        ParticleSystem spray = Ui.Add<ParticleSystem>(extinguisher.transform, "Fire_Extinguisher_Particle_Effect");
        spray.playOnAwake = false;
        ParticleSystem.MainModule main = spray.main;
        main.startSpeed = 5;
        main.startLifetime = 1;
        ParticleSystem.CollisionModule collision = spray.collision;
        collision.enabled = true;
        // The spray's particles collide only with the fire layer (mask 524288).
        collision.collidesWith = 1 << FireLayer;
        spray.gameObject.AddComponent<FireExtinguisherCollision>().particleLauncher = spray;
        return extinguisher.gameObject;
    }

    static GameObject HealthPack()
    {
        GameObject go = Networked("HealthPack", "Consumable", Vector3.one * 0.3f);
        Ui.Add<AudioSource>(go.transform, "AudioSource");
        Ui.Node(go.transform, "LightBeam");
        Consumable health = go.AddComponent<Consumable>();
        health.health = 25;
        health.audioClip = AudioClip.Create("Heal", 1);
        return go;
    }

    static GameObject SteelToes()
    {
        GameObject go = Networked("SteelToes", "BuffItem", Vector3.one * 0.3f);
        Ui.Node(go.transform, "LightBeam");
        go.AddComponent<SteelToes>().clip = AudioClip.Create("SteelToes", 1);
        return go;
    }

    // A key the toddlers collect: a task item tagged Key (its mesh collider goes off when taken).
    static GameObject Key()
    {
        GameObject go = Engine.CreatePrefab("Key");
        go.tag = "Key";
        go.AddComponent<NetworkIdentity>();
        go.AddComponent<MeshCollider>().size = new Vector3(0.3f, 0.1f, 0.3f);
        Ui.Node(go.transform, "LightBeam").tag = "Toddler";
        Ui.Add<AudioSource>(go.transform, "AudioSource");
        go.AddComponent<TaskItem>().audioClip = AudioClip.Create("KeyPickUp", 1);
        return go;
    }

    // Doors, cupboards, chests, closets: DoorScript on the root, whose trigger takes in what lies inside until opened;
    // the part a player interacts with is tagged Door two levels down ("Hinge/Door", where the police look for the door).
    static DoorScript DoorRoot(string name, Vector3 size, int locks)
    {
        GameObject go = Networked(name, "Door", size);
        BoxCollider inside = go.GetComponent<BoxCollider>();
        inside.isTrigger = true;
        inside.center = new Vector3(0, size.y / 2, 0);
        GameObject door = Ui.Node(Ui.Node(go.transform, "Hinge").transform, "Door");
        door.tag = "Door";
        // For a 0.8 m container the trigger's centre is at y 0.4, with the box resting on the
        // floor from y 0 to 0.8. The door sits at (0, 0.4, 0.4).
        door.transform.localPosition = inside.center + new Vector3(0, 0, size.z / 2); // at the back: what lies inside is in front
        door.AddComponent<BoxCollider>().size = new Vector3(size.x, size.y, 0.1f);
        GameObject lockHolder = Ui.Node(go.transform, "Locks");
        // Children are named Lock0, Lock1 and so on; every container and door here has one.
        for (int i = 0; i < locks; i++)
        {
            Ui.Node(lockHolder.transform, "Lock" + i);
        }
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        DoorScript script = go.AddComponent<DoorScript>();
        MainMenuScene.Set(script, "lockHolder", lockHolder);
        script.openingClip = AudioClip.Create("DoorOpen", 1);
        script.closingClip = AudioClip.Create("DoorClose", 1);
        script.lockedAudioClip = AudioClip.Create("DoorLocked", 0.5f);
        script.unlockedAudioClip = AudioClip.Create("DoorUnlocked", 0.5f);
        script.closeDoorSoundDelay = 0.5f;
        return script;
    }

    static GameObject Container(string name, bool locked)
    {
        // Every container is a 0.8 m cube with one lock. Only the locked argument varies, and all
        // callers pass false.
        DoorScript container = DoorRoot(name, new Vector3(0.8f, 0.8f, 0.8f), 1);
        container.isLocked = locked;
        return container.gameObject;
    }

    // The house's double door ("MyDoor", which SyncDoorScale places): a hard-flying ragdoll bursts its two leaves into their pieces.
    static GameObject Door()
    {
        DoorScript door = DoorRoot("MyDoor", new Vector3(1.2f, 2.2f, 0.6f), 1);
        BreakableDoor breakable = door.gameObject.AddComponent<BreakableDoor>();
        breakable.originalDoor = door.transform.Find("Hinge").gameObject;
        breakable.ObjectPiecesHolder = Ui.Node(door.transform, "ObjectPiecesHolder", false);
        breakable.isDoubleDoor = true;
        // Both leaves are the same Hinge transform.
        breakable.leftDoor = breakable.rightDoor = breakable.originalDoor.transform; // both leaves swing on the hinge
        foreach (string leaf in new[] { "LeftDoor", "RightDoor" })
        {
            // The leaf holders are active, but their parent ObjectPiecesHolder is not, so the
            // pieces show only once the parent is turned on.
            Pieces(breakable.ObjectPiecesHolder.transform, leaf, 3, 0.2f).SetActive(true);
        }
        breakable.ObjectPiecesHolder.AddComponent<AudioSource>();
        breakable.doorBreakingClip = AudioClip.Create("DoorBreak", 1);
        return door.gameObject;
    }

    // A window of the house: what flies into its trigger breaks the pane into shards (local, not networked).
    static GameObject Window()
    {
        // Engine.CreatePrefab without NetworkIdentity or NetworkTransform, unlike Networked.
        GameObject go = Engine.CreatePrefab("Window");
        BoxCollider frame = go.AddComponent<BoxCollider>();
        frame.isTrigger = true;
        frame.size = new Vector3(1.5f, 1.5f, 0.2f);
        go.AddComponent<AudioSource>().clip = AudioClip.Create("GlassBreak", 1);
        Ui.Node(go.transform, "NonBrokenWindow");
        Pieces(go.transform, "BrokenGlassHolder", 3, 0.1f);
        go.AddComponent<Window>();
        return go;
    }

    // The mystery box: a key rolls its items and gives a random one (tiers of RandomItemGenerator); without one, its text.
    static GameObject HauntedDoll(SpawnManager spawns)
    {
        GameObject go = Networked("HauntedDoll", "HauntedDoll", new Vector3(0.5f, 1, 0.5f));
        Ui.Label(Ui.Node(go.transform, "WorldSpaceCanvas").transform, "DisplayText", "You need a key!", false);
        Transform lerpTo = Ui.Node(go.transform, "LerpToPos").transform;
        // Put 1 m up and 1 m in front of the doll.
        lerpTo.localPosition = new Vector3(0, 1, 1);
        Ui.Node(go.transform, "ItemHolderStartPosition").transform.localPosition = new Vector3(0, 1, 0);
        Transform holder = Ui.Node(go.transform, "RandomItemHolder").transform;
        RandomItemGenerator loot = go.AddComponent<RandomItemGenerator>();
        // knifeObjectsMP[0] is the Shuriken7 star, not the kitchen knife.
        loot.zerothTierItemsMP.AddRange(new[] { spawns.rockPrefabMP, spawns.knifeObjectsMP[0] });
        loot.firstTierItemsMP.AddRange(new[] { spawns.molotovPrefabMP, spawns.grenadePrefabMP });
        loot.secondTierItemsMP.Add(spawns.toolObjectsMP[0]);
        // One inactive placeholder for each possible item, named as listed.
        foreach (string item in new[] { "Rock", "Knife", "Molotov", "Grenade", "Crossbow" })
        {
            Ui.Node(holder, item, false);
        }
        HauntedDollScript doll = go.AddComponent<HauntedDollScript>();
        doll.randomItemHolder = holder;
        doll.lerpToTR = lerpTo;
        doll.maxWaitingDuration = 2;
        doll.maxItemWaitTimer = 0.2f;
        return go;
    }

    // The oven's fire, which spreads to the nearest untouched furniture around it; a hundred fires burn the house down.
    static void Fire(Level4Script level)
    {
        // Level4Script must be on levelRoot; a null level throws at the assignment below.
        new GameObject("FireManager").AddComponent<FireManager>();
        GameObject fire = Networked("Fire", "Fire", Vector3.one);
        fire.layer = FireLayer;
        fire.AddComponent<ParticleSystem>();
        FireConsequence spread = fire.AddComponent<FireConsequence>();
        spread.fire = fire;
        spread.flammableLayer = 1 << FlammableLayer;
        spread.minFireSpreadTimer = 1;
        spread.maxFireSpreadTimer = 2;
        // The radius of 3 m reaches the pieces 2 m away in line and 2.83 m away diagonally, but
        // not those 4 m off.
        spread.fireSpreadRadius = 3;
        spread.maxSpreadAmount = 3;
        level.fireConsequence = fire;
        Transform furniture = new GameObject("FlammableFurniture").transform;
        for (int i = 0; i < 100; i++)
        {
            GameObject piece = Ui.Node(furniture, "Furniture");
            piece.layer = FlammableLayer;
            // This is a 10 × 10 grid at 2 m spacing; i / 10 is integer division. For example, i =
            // 23 gives x 16.56 and z -12. The grid spans x 10.56 to 28.56 and z -8 to -26.
            piece.transform.position = new Vector3(10.56f + 2 * (i % 10), 0.3f, -8 - 2 * (i / 10));
            piece.AddComponent<BoxCollider>().size = Vector3.one * 0.6f;
        }
    }

    // Halloween's pumpkins: their glow pulses on the two shared materials.
    static void Pumpkins()
    {
        PumpkinEmissionLerpScript glow = new GameObject("Pumpkins").AddComponent<PumpkinEmissionLerpScript>();
        glow.orangePumpkinMat = new Material { name = "OrangePumpkin" };
        glow.greenPumpkinMat = new Material { name = "GreenPumpkin" };
        glow.orangeNoEmissionColor = new Color32(255, 120, 0, 255);
        glow.greenNoEmissionColor = new Color32(60, 200, 40, 255);
        glow.multiplyer = 1;
        glow.minEmission = 0.2f;
        glow.maxEmission = 1;
        foreach (Material material in new[] { glow.orangePumpkinMat, glow.greenPumpkinMat })
        {
            // One renderer per material, named after it, so each glow material is shown.
            Ui.Add<MeshRenderer>(glow.transform, material.name).sharedMaterial = material;
        }
    }
}
