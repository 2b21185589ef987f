/*
 * Turns a breakable object into a fire bomb. When its parent BreakableObject raises breakEvent,
 * the child particles are shown and the object attaches to whatever broke it. Every PuppetMaster
 * collider within a 5-unit sphere then sets a fire effect on its player. On the server, players
 * tagged Granny among them are also queued and damaged on a repeating timer until tickAmount runs
 * out. The object, and secondParticleHolder if set, are destroyed after effectDuration seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class Molotov : MonoBehaviour
{
    ItemManagerScript _localPlayer;
    /// <summary>
    /// Looks the local player up on first read and caches it for later reads.
    /// </summary>
    public ItemManagerScript LocalPlayer
    {
        get
        {
            if (_localPlayer == null)
            {
                _localPlayer = GameManager.FindLocalPlayer();
            }
            return _localPlayer;
        }
    }

    public int damage;
    GameObject particleHolder;
    GameObject secondParticleHolder;

    BreakableObject breakableObj;

    public float effectDuration;

    List<string> playersToDealDamageTo = new List<string>();
    public float damageTickRate;
    public int tickAmount;

    void Start()
    {
        // OnBreakObject reads breakableObj and particleHolder, so this setup must run before the
        // break fires; the first child is taken as the fire particles.
        breakableObj = GetComponentInParent<BreakableObject>();
        breakableObj.breakEvent.AddListener(OnBreakObject);
        particleHolder = transform.GetChild(0).gameObject;
    }

    void OnBreakObject()
    {
        GameObject hitObject = breakableObj.objectThatBrokeUs;
        particleHolder.SetActive(true);
        transform.SetParent(hitObject.transform);

        Collider[] hitColliders = Physics.OverlapSphere(transform.position, 5);
        // Several colliders of one ragdoll can fall inside the sphere, so names already seen are
        // skipped to give each player one effect and at most one damage entry.
        List<string> playersFound = new List<string>();
        for (int i = 0; i < hitColliders.Length; i++)
        {
            if (hitColliders[i].transform.root.name == "PuppetMaster")
            {
                string playerFound = GameManager.GetPlayerFromPMCollider(hitColliders[i]).name;
                if (!playersFound.Contains(playerFound))
                {
                    playersFound.Add(playerFound);
                    SetEffectOnHitPlayer(playerFound);
                    if (GameManager.FindPlayerByID(playerFound).tag == "Granny")
                    {
                        // Damage is only queued on the server; clients still show the fire effect.
                        if (LocalPlayer.isServer)
                        {
                            playersToDealDamageTo.Add(playerFound);
                        }
                    }
                }
            }
        }

        if (LocalPlayer.isServer)
        {
            DealDamageOverTime();
        }

        Destroy(gameObject, effectDuration);
        if (secondParticleHolder != null)
            Destroy(secondParticleHolder, effectDuration);
        GetComponent<AudioSource>().Play();
    }

    void SetEffectOnHitPlayer(string playerName)
    {
        ItemManagerScript player = GameManager.FindPlayerByID(playerName);
        // The particle holder is copied as a child of the player so the fire follows them, and
        // each copy removes itself after effectDuration.
        GameObject fire = Instantiate(particleHolder, player.transform.position, player.transform.rotation, player.transform);
        Destroy(fire, effectDuration);
        player.PlayAnimationEffect("OnFire", effectDuration, playerName);
    }

    /// <summary>
    /// Each call spends one tick: it damages every queued player, then reschedules itself after
    /// damageTickRate seconds. With tickAmount 3 and damageTickRate 1, damage lands at 0, 1 and 2
    /// seconds after the break. The fourth call finds tickAmount 0 and stops. An empty queue stops
    /// it at once.
    /// </summary>
    void DealDamageOverTime()
    {
        if (tickAmount > 0 && playersToDealDamageTo.Count > 0)
        {
            tickAmount--;
            foreach (string playerName in playersToDealDamageTo)
            {
                ItemManagerScript player = GameManager.FindPlayerByID(playerName);
                player.PTC.DealDamageToGranny(player.name, damage, "", "");
            }
            // Cancelling first keeps at most one pending call.
            CancelInvoke("DealDamageOverTime");
            Invoke("DealDamageOverTime", damageTickRate);
        }
    }
}
