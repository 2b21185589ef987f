/*
 * Drives a first-person crossbow: holding the right mouse button glides the weapon holder from a
 * rest point to an aim point, and releasing the left button fires a bolt. Firing starts a timed
 * chain. waitTime counts down, and when it runs out the method named in newAction is run through
 * Invoke. Each step (Reload, EnableBolt, CanShootCrossbow) sets the next delay and name, so
 * canShoot stays false until the chain ends. Each frame also turns the static character rotation
 * from CharacterStats toward the main camera's rotation.
 */
using UnityEngine;

public class CrossbowShoot : MonoBehaviour
{
    /// <summary>
    /// Force given to AddForce on each bolt's Rigidbody, along the bolt's forward axis after it has
    /// been aimed.
    /// </summary>
    [Range(500f, 5000f)]
    public float power = 3500f;
    public bool destroyBolts = false;
    public Transform crossbow;
    public Transform weaponHold;
    public Transform arrowSpawn;
    public Transform projectile;

    public AudioClip drawSound;
    public AudioClip shootSound;

    /// <summary>
    /// Seconds before a spawned bolt is destroyed; used only when destroyBolts is true.
    /// </summary>
    public float destroyTime;

    public Transform startPos;
    public Transform aimPos;

    public LayerMask layerMask;
    RaycastHit hit;

    /// <summary>
    /// Cleared on each shot and set again only by CanShootCrossbow at the end of the reload chain,
    /// so left-button releases during the chain do nothing.
    /// </summary>
    bool canShoot = true;

    /// <summary>
    /// Seconds left before newAction is invoked; Update counts it down only while it is positive.
    /// </summary>
    float waitTime;
    string newAction;

    void Start()
    {
        Cursor.visible = false;
        weaponHold.transform.position = startPos.transform.position;
        crossbow.GetComponent<Animation>().Play("Idle_loaded");
        crossbow.GetComponent<Animation>()["Idle_loaded"].speed = 1f;
        crossbow.GetComponent<Animation>()["Idle_loaded"].wrapMode = WrapMode.Loop;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(1))
        {
            // Pressing the right button squares the holder, and releasing it turns the holder 2
            // degrees about local Y for the rest pose.
            weaponHold.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        }
        if (Input.GetMouseButtonUp(1))
        {
            weaponHold.transform.localRotation = Quaternion.Euler(0f, -2f, 0f);
        }

        if (Input.GetMouseButton(1))
        {
            if (weaponHold.transform.position != aimPos.position)
            {
                // Moves at most 3 units per second. Once within 0.1 units it snaps exactly onto
                // the target, so the inequality check stops the approach.
                weaponHold.transform.position = Vector3.MoveTowards(weaponHold.transform.position, aimPos.position, 3f * Time.deltaTime);
                float distanceTo = Vector3.Distance(weaponHold.transform.position, aimPos.position);
                if (distanceTo < 0.1)
                {
                    weaponHold.transform.position = aimPos.position;
                }
            }
        }
        else
        {
            // The same glide, back to the rest point, whenever the right button is up.
            if (weaponHold.transform.position != startPos.transform.position)
            {
                weaponHold.transform.position = Vector3.MoveTowards(weaponHold.transform.position, startPos.position, 3f * Time.deltaTime);
                float distanceTo = Vector3.Distance(weaponHold.transform.position, startPos.position);
                if (distanceTo < 0.1)
                {
                    weaponHold.transform.position = startPos.position;
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (canShoot)
            {
                GetComponent<AudioSource>().Stop();
                GetComponent<AudioSource>().clip = shootSound;
                GetComponent<AudioSource>().Play();

                crossbow.GetComponent<Animation>().Play("Shoot");
                crossbow.GetComponent<Animation>()["Shoot"].speed = 4f;
                crossbow.GetComponent<Animation>()["Shoot"].wrapMode = WrapMode.Once;
                // The reload step starts after 80% of the Shoot clip's length has been counted
                // down.
                waitTime = crossbow.GetComponent<Animation>()["Shoot"].length * 0.8f;
                newAction = "Reload";
                // Hides the loaded bolt model on the crossbow while the fired bolt is in flight.
                arrowSpawn.transform.GetComponent<Renderer>().enabled = false;

                Transform projectileToSpawn = Instantiate(projectile, arrowSpawn.transform.position, arrowSpawn.transform.rotation);

                // Casts a ray from the main camera along its view direction against layerMask. On
                // a hit, the bolt is turned to face the hit point, so it flies toward what the
                // camera looks at rather than straight out of the spawn point. With no hit, it
                // keeps the spawn rotation.
                if (Physics.Raycast(GetComponent<CharacterStats>().mainCam.transform.position, GetComponent<CharacterStats>().mainCam.transform.forward, out hit, Mathf.Infinity, layerMask))
                {
                    projectileToSpawn.transform.LookAt(hit.point);
                }
                projectileToSpawn.transform.GetComponent<Rigidbody>().AddForce(projectileToSpawn.transform.forward * power);

                if (destroyBolts == true)
                {
                    Destroy(projectileToSpawn.gameObject, destroyTime);
                }
                canShoot = false;
            }
        }

        // Counting down by deltaTime and acting only on the frame the timer crosses zero runs each
        // chained step once.
        if (waitTime > 0)
        {
            waitTime -= 1f * Time.deltaTime;
            if (waitTime <= 0)
            {
                if (newAction != "" || newAction != null)
                {
                    Invoke(newAction, 0f);
                }
            }
        }

        // Turns at most 10 degrees per frame, not scaled by deltaTime, so the turn speed follows
        // the frame rate.
        if (CharacterStats.character.rotation != GetComponent<CharacterStats>().mainCam.rotation)
        {
            CharacterStats.character.rotation = Quaternion.RotateTowards(CharacterStats.character.rotation, GetComponent<CharacterStats>().mainCam.rotation, 10f);
        }
    }

    /// <summary>
    /// Plays the draw sound and animation, then schedules EnableBolt after 40% of the Reload clip.
    /// EnableBolt shows the bolt and waits another 40% before CanShootCrossbow runs. Example: a
    /// 2-second Reload clip gives 0.8 s and then 0.8 s, so shooting is possible again 1.6 s after
    /// Reload starts.
    /// </summary>
    void Reload()
    {
        GetComponent<AudioSource>().Stop();
        GetComponent<AudioSource>().clip = drawSound;
        GetComponent<AudioSource>().Play();

        crossbow.GetComponent<Animation>().Play("Reload");
        crossbow.GetComponent<Animation>()["Reload"].speed = 1f;
        crossbow.GetComponent<Animation>()["Reload"].wrapMode = WrapMode.Once;
        waitTime = crossbow.GetComponent<Animation>()["Reload"].length * 0.4f;
        newAction = "EnableBolt";
    }

    void EnableBolt()
    {
        arrowSpawn.transform.GetComponent<Renderer>().enabled = true;
        waitTime = crossbow.GetComponent<Animation>()["Reload"].length * 0.4f;
        newAction = "CanShootCrossbow";
    }

    void CanShootCrossbow()
    {
        canShoot = true;
    }
}
