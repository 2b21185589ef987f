/*
 * Shatters an object into prepared pieces, either on a collision while IsBreakAble is set or on
 * demand through ForceBreakObject. Both routes run BreakObject, hide the intact object, then push
 * the pieces away from the player recorded on the attached SPThrowableObject or ThrowableObject.
 * BreakObject fires breakEvent, detaches and shows the pieces holder, plays a pitched sound and
 * schedules destruction. Start must run first, because it caches the AudioSource and the
 * ObjectPiecesHolder child that every later step uses.
 */
using UnityEngine;
using UnityEngine.Events;

public class BreakableObject : MonoBehaviour, IBreakable
{

    public AudioSource AudioSource { get; private set; }
    public AudioClip AudioClip;
    public GameObject ObjectPiecesHolder { get; private set; }
    public GameObject objectThatBrokeUs;
    public bool IsBreakAble { get; set; }
    public bool IsBroken { get; set; }
    public UnityEvent breakEvent;

    private void Start()
    {
        AudioSource = GetComponent<AudioSource>();
        ObjectPiecesHolder = transform.Find("ObjectPiecesHolder").gameObject;
    }

    void OnBreak(GameObject g)
    {

    }

    void OnCollisionEnter(Collision coll)
    {
        if (IsBreakAble)
        {
            BreakObject(coll.gameObject);
            DisableUnBreakableObject();
            AddVelocityToObjectPieces();
        }
        // This flag is cleared on every collision, so only the first hit after it is set can break
        // the object.
        IsBreakAble = false;
    }

    public void ForceBreakObject(GameObject hitObject)
    {
        objectThatBrokeUs = hitObject;
        BreakObject(hitObject);
        DisableUnBreakableObject();
        AddVelocityToObjectPieces();
    }

    public void BreakObject(GameObject hitObject)
    {
        foreach (Collider collider in GetComponents<Collider>())
        {
            collider.enabled = false;
        }
        objectThatBrokeUs = hitObject;

       
        // This runs before IsBroken is set, because AddExtraForce only acts while the object is
        // not yet broken; a repeated break call on the same object adds no force.
        AddExtraForce(hitObject);
        IsBroken = true;

        breakEvent.Invoke();

        ObjectPiecesHolder.gameObject.SetActive(true);
        // Unparenting the holder lets the pieces move independently of this object's transform.
        ObjectPiecesHolder.transform.SetParent(null);

        PlayAudioClip();
        CleanUpBrokenPieces();
    }
    float hitForce;
    private void AddExtraForce(GameObject hitObject)
    {
        // This sets the struck rigidbody's velocity toward the recorded thrower, scaled by damage,
        // plus 50 upward. For example, damage 10 with the thrower 3 units along x and 4 along z
        // gives (6, 50, 8). The SP branch finds the thrower by tag, the other by ID.
        if (!IsBroken)
        {
            if (hitObject.GetComponent<Rigidbody>() != null)
            {

                Vector3 playerPos = Vector3.zero;
                if ( GetComponent<SPThrowableObject>() != null )
                {
                    hitForce = GetComponent<SPThrowableObject>().damage;
                    playerPos = SPGameManager.FindPlayerWithTag(GetComponent<SPThrowableObject>().lastKnownPlayerTag).transform.position;

                    Vector3 playerDirection = playerPos - transform.position;
                    hitObject.GetComponent<Rigidbody>().velocity = playerDirection.normalized * hitForce + new Vector3( 0, 50f, 0 );
                }
                else
                {
                    hitForce = GetComponent<ThrowableObject>().damage;
                    playerPos = GameManager.FindPlayerByID(GetComponent<ThrowableObject>().lastKnownPlayerID).transform.position;

                    Vector3 playerDirection = playerPos - transform.position;
                    hitObject.GetComponent<Rigidbody>().velocity = playerDirection.normalized * hitForce + new Vector3( 0, 50f, 0 );

                }             
            }
        }

       
    }

    public void PlayAudioClip()
    {
        // The float overload gives a pitch anywhere from 1 to 2 on each play.
        float setPitch = Random.Range(1f, 2f);
        AudioSource.pitch = setPitch;
        AudioSource.clip = AudioClip;

        AudioSource.Play();
    }
    

    void AddVelocityToObjectPieces()
    {
        ThrowableObject throwableObject = GetComponent<ThrowableObject>();
        // When the ThrowableObject's lastKnownPlayerID is empty, the method stops before any
        // player lookup and the pieces get no impulse.
        if ( throwableObject != null && throwableObject.lastKnownPlayerID == "" )
        {
            return;
        }

        Transform playerTransform = null;
        float force = 0;
        if (GetComponent<SPThrowableObject>())
        {
            playerTransform = SPGameManager.FindPlayerWithTag(GetComponent<SPThrowableObject>().lastKnownPlayerTag).transform;
            force = GetComponent<SPThrowableObject>().damage * 10;
        }
        else
        {
            playerTransform = GameManager.FindPlayerByID(GetComponent<ThrowableObject>().lastKnownPlayerID).transform;
            force = GetComponent<ThrowableObject>().damage * 10;
        }
        

        // This direction points from the player to this object, so the pieces fly away from the
        // thrower.
        Vector3 direction = transform.position - playerTransform.transform.position;
        foreach (Transform child in ObjectPiecesHolder.transform)
        {
            // The integer overload makes each offset -2, -1, 0 or 1, added to the unit direction
            // before renormalising. The impulse is damage times 10, so damage 5 gives 50.
            float randomX = Random.Range(-2, 2);
            float randomY = Random.Range(-2, 2);
            float randomZ = Random.Range(-2, 2);


            Vector3 dir = new Vector3(direction.normalized.x + randomX, direction.normalized.y + randomY, direction.normalized.z + randomZ);
            child.GetComponent<Rigidbody>().AddForce(dir.normalized * force, ForceMode.Impulse);
        }
    }

    void DisableUnBreakableObject()
    {
        GetComponent<Collider>().enabled = false;
        GetComponent<MeshRenderer>().enabled = false;
    }

    public void CleanUpBrokenPieces()
    {
        foreach (Transform child in ObjectPiecesHolder.transform)
        {
            // The pieces, the detached holder and this object are each destroyed five seconds
            // after the break.
            Destroy(child.gameObject, 5f);
        }

        Destroy(ObjectPiecesHolder.gameObject, 5f);
        Destroy(this.gameObject, 5f);
    }
}
