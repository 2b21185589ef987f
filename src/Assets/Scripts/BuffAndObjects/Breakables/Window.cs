/*
 * A glass pane that breaks on a trigger contact from a loose holdable or from an unpinned player
 * puppet. Breaking hides the intact pane, shows the broken-glass holder, throws the shards in
 * random directions, plays a sound and schedules the shards for destruction.
 */
using UnityEngine;

public class Window : MonoBehaviour, IBreakable
{

    public AudioSource AudioSource { get; private set; }
    public AudioClip AudioClip;
    public GameObject ObjectPiecesHolder { get; private set; }
    public bool IsBreakAble { get; set; }
    public bool IsBroken { get; set; }
    public float MaxVelocityBeforeBreaking { get; set; }

    void Start()
    {
        AudioSource = GetComponentInParent<AudioSource>();

        ObjectPiecesHolder = transform.Find("BrokenGlassHolder").gameObject;

    }

    public void ForceBreakObject(GameObject hitObject)
    {

    }

    void OnTriggerEnter(Collider coll)
    {
        if (coll != null)
        {
            if (coll.GetComponent<IHoldable>() != null )
            {

                // An IHoldable breaks the pane only while its transform has no parent.
                if (coll.transform.parent == null)
                {
                    BreakObject(coll.gameObject);
                }
            }
        }

        if (coll.tag == "Toddler" || coll.tag == "Granny")
        {
            // Player colliders count only under a hierarchy rooted at an object named
            // PuppetMaster. The player is then resolved from that collider and must pass
            // CheckForCollision.
            if (coll.transform.root.name == "PuppetMaster")
            {
                if (CheckForCollision(GameManager.GetPlayerFromPMCollider(coll).name))
                {
                    BreakObject(coll.gameObject);
                }
            }
        }
    }

    bool CheckForCollision(string playerID)
    {
        bool shouldBreak = false;
        ItemManagerScript player = GameManager.FindPlayerByID(playerID);
        // This is true only when the player's puppet is Unpinned; any other puppet state leaves
        // the window intact.
        if (player.Puppet.state == RootMotion.Dynamics.BehaviourPuppet.State.Unpinned)
        {
            shouldBreak = true;
        }
        else
        {
            shouldBreak = false;
        }
        return shouldBreak;
    }

    public void BreakObject(GameObject hitObject)
    {
        IsBroken = true;
        foreach (BoxCollider collider in GetComponents<BoxCollider>())
        {
            collider.enabled = false;
        }
        transform.Find("NonBrokenWindow").gameObject.SetActive(false);
        ObjectPiecesHolder.gameObject.SetActive(true);

        AddVelocityToObjectPieces();
        // This plays whatever clip the AudioSource already holds; only PlayAudioClip assigns
        // AudioClip.
        AudioSource.Play();

        CleanUpBrokenPieces();
    }

    void AddVelocityToObjectPieces()
    {
        foreach (Transform child in ObjectPiecesHolder.transform)
        {
            // The integer overload makes each axis speed a whole number from -5 to 4.
            float randomX = Random.Range(-5, 5);
            float randomY = Random.Range(-5, 5);
            float randomZ = Random.Range(-5, 5);

            child.GetComponent<Rigidbody>().velocity = new Vector3(randomX, randomY, randomZ);
        }
    }

    public void CleanUpBrokenPieces()
    {
        // Only the shards are destroyed after five seconds; the holder and the window object
        // remain.
        foreach (Transform child in ObjectPiecesHolder.transform)
        {
            Destroy(child.gameObject, 5f);
        }
    }

    public void PlayAudioClip()
    {
        AudioSource.clip = AudioClip;
        AudioSource.Play();
    }
}
