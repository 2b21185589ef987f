/*
 * Sets players on fire when the breakable object it hangs under breaks. Start hooks OnBreakObject
 * to the parent BreakableObject's break event. On a break it shows the fire particles and checks a
 * 5-unit sphere for players tagged Granny or Toddler. Each player caught gets an "OnFire"
 * animation effect, and Granny also gets repeated damage ticks. If both players are caught, a copy
 * of the particles follows the Toddler while this object follows Granny. The object, and any copy,
 * is destroyed after effectDuration, which also ends the damage ticks.
 */
using UnityEngine;

public class SPMolotov : MonoBehaviour
{
    public int damage;
    private GameObject particleHolder, secondParticleHolder;
    private BreakableObject breakableObj;
    private SPHealthScript grannyInstance;

    public float effectDuration, damageTickRate;

    private void Start()
    {
        // A BreakableObject must exist on this object or a parent, and the listener is added once
        // here.
        breakableObj = GetComponentInParent<BreakableObject>();
        breakableObj.breakEvent.AddListener(OnBreakObject);
        // The first child holds the fire particles, which stay hidden until the break.
        particleHolder = transform.GetChild(0).gameObject;
    }

    void OnBreakObject()
    {
        GameObject hitObject = breakableObj.objectThatBrokeUs;

        particleHolder.SetActive(true);
        // The molotov first attaches to whatever broke it; SetEffectOnHitPlayer re-parents it onto
        // a player if one is in range.
        transform.SetParent(hitObject.transform);

        Collider[] colliders;
        colliders = Physics.OverlapSphere(transform.position, 5);
        bool hasHitGranny = false, hasHitToddler = false;
        int hitCount = 0;

        for (int i = 0; i < colliders.Length; i++) {
            string tagCollided = colliders[i].tag;
            // The flags count each tag once, even when one player has several colliders inside the
            // sphere.
            if (!hasHitGranny && colliders[i].tag == "Granny") {
                hasHitGranny = true;
                hitCount += 1;

                SetEffectOnHitPlayer(tagCollided);
                DealDamageOverTime();

            }
            else if (!hasHitToddler && colliders[i].tag == "Toddler") {
                hasHitToddler = true;
                hitCount += 1;

                SetEffectOnHitPlayer(tagCollided);
            }
        }

        // hitCount reaches 2 only when both a Granny and a Toddler collider were found.
        if (hitCount >= 2) {
            IngiteBothPlayers();
        }

        Destroy(gameObject, effectDuration);
        if (secondParticleHolder != null)
            Destroy(secondParticleHolder, effectDuration);
    }

    void SetEffectOnHitPlayer(string playerTag) {
        SPIMS player = SPGameManager.FindPlayerWithTag(playerTag).GetComponent<SPIMS>();
        transform.SetParent(player.transform);
        transform.position = transform.parent.position;
        player.PlayAnimationEffect("OnFire", effectDuration, playerTag);
    }

    void IngiteBothPlayers() {
        SPIMS granny = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPIMS>();
        transform.SetParent(granny.transform);
        transform.position = transform.parent.position;

        // The copy lets both players show fire at once, because the original stays parented to
        // Granny.
        secondParticleHolder = Instantiate(particleHolder);
        SPIMS tod = SPGameManager.FindPlayerWithTag("Toddler").GetComponent<SPIMS>();
        secondParticleHolder.transform.SetParent(tod.transform);
        secondParticleHolder.transform.position = tod.transform.position;

    }

    void DealDamageOverTime()
    {
        if (grannyInstance == null)
        {
            grannyInstance = SPGameManager.FindPlayerWithTag("Granny").GetComponent<SPHealthScript>();
        }

        grannyInstance.TakeDamage(damage, "", "");
        // Cancelling before rescheduling keeps a single pending tick. Each call deals damage, then
        // queues the next call damageTickRate seconds later until the object is destroyed.
        CancelInvoke("DealDamageOverTime");
        Invoke("DealDamageOverTime", damageTickRate);
    }
}
