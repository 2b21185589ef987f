/*
 * Lets a player holding a knife stab a Granny-tagged player from behind while airborne, which
 * costs energy and starts a cooldown. Every frame, Update checks in order: the cooldown, an
 * equipped knife, the ragdoll state, the height above ground, a screen-centre raycast that must
 * land on the Granny's hips or chest, and whether the camera is behind her. It then shows either
 * the prompt or the energy warning. Pressing E only arms canStab; the damage comes from the next
 * collision with a Granny-tagged collider, which disarms it again.
 */
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class StabbingScript : NetworkBehaviour
{
    private ItemManagerScript IMS;
    public LayerMask groundLayer;
    private ItemManagerScript grannyInstance;

    public Text stabbingText;
    public float stabbingDamage;
    public float energyCost;
    public float stabbingCD;
    public float maxStabbingCD;

    /// <summary>
    /// StabGranny sets this, and the first Granny collision or coming within 2 units of the ground
    /// clears it, so each stab deals damage at most once.
    /// </summary>
    private bool canStab = false;

    private void Start()
    {
        InitializeComponents();
    }

    void InitializeComponents()
    {
        IMS = GetComponent<ItemManagerScript>();
    }

    //For collisions
    private void OnCollisionEnter(Collision collision)
    {
        if(canStab)
        {
            if(collision.collider.tag == "Granny")
            {
                canStab = false;
                grannyInstance.PTC.DealDamageToGranny(grannyInstance.name, stabbingDamage, IMS.equippedItem.Tr.name, name);
            }
        } 
    }
    
    void Update()
    {
        stabbingCD -= Time.deltaTime;
        if(stabbingCD <= 0)
        {
            if(CheckIfWeHaveAKnife())
            {
                if(CheckIfWeCanStab())
                {
                    if(IMS.energy >= energyCost)
                    {
                        EnableStabbingText(true);

                        // GetKeyUp is true only on the release frame, so holding E stabs once.
                        if(Input.GetKeyUp(KeyCode.E))
                        {
                            StabGranny();
                        }
                    }
                    else
                    {
                        NotEnoughtEnergyText();
                    }
                }
                else
                {
                    EnableStabbingText(false);
                }
            }
            else
            {
                EnableStabbingText(false);
            }
        }
        else
        {
            EnableStabbingText(false);
        }
    }

    bool CheckIfWeHaveAKnife()
    {
        bool value = false;
        if(IMS.equippedItem != null)
        {
            if(IMS.equippedItem.Tr.GetComponent<KnifeScript>() != null)
            {
                value = true;
            }
        }

        return value;
    }

    bool CheckIfWeCanStab()
    {
        bool value = false;

        if(IMS.Puppet.state == BehaviourPuppet.State.Puppet)
        {
            if(!CheckIfGrounded())
            {
                if(CheckRayCastToGranny())
                {
                    if(CheckIfWeAreBehindTheGranny())
                    {
                         value = true;
                    }
                   
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Casts down from just above the player's origin. Ground more than 2 units away returns false
    /// and counts as airborne. Nearer ground returns true and also disarms a pending stab. If the
    /// ray hits nothing on groundLayer, the result stays true.
    /// </summary>
    bool CheckIfGrounded()
    {
        bool value = true;
        RaycastHit hit;
        if(Physics.Raycast(transform.position + Vector3.up * 0.1f, Vector3.down, out hit, Mathf.Infinity, groundLayer))
        {
            if(hit.distance > 2)
            {
                value = false;
            }
            else
            {
                canStab = false;
            }
        }
        return value;
    }

    bool CheckRayCastToGranny()
    {
        bool value = false;
        RaycastHit hit;

        Ray ray = IMS.cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        if(Physics.Raycast(ray, out hit, 5f, IMS.interactableLayerMask, QueryTriggerInteraction.Ignore))
        {
            if(hit.collider.tag == "Granny")
            {
                // The first Granny hit only caches the nearest Granny-tagged player and reports
                // false; later hits pass only on the collider named hips or chest.
                if(grannyInstance == null)
                {
                    grannyInstance = GameManager.FindClosestPlayerByTag(transform.position, "Granny").GetComponent<ItemManagerScript>();
                }
                else
                {
                    var colliderName = hit.collider.name;
                    if( colliderName == "hips" || colliderName == "chest" )
                    {
                        value = true;
                    }
                }
            }
        }

        return value;
    }

    bool CheckIfWeAreBehindTheGranny()
    {
        bool value = false;

        // Projects the camera's offset from the Granny onto her forward axis. A camera 2 units
        // directly behind her gives -2 and passes the -1.8 limit, while one 1 unit behind gives -1
        // and fails.
        float dotProduct = Vector3.Dot(grannyInstance.transform.forward, IMS.cam.transform.position - grannyInstance.transform.position);

        if(dotProduct < -1.8f)
        {
            value = true;
        }

        return value;
    }

    void EnableStabbingText(bool isEnabled)
    {
        stabbingText.gameObject.SetActive(isEnabled);
        // Text and colour are reset even when hiding, so a red energy warning does not carry over
        // when the prompt is next shown.
        stabbingText.text = "Press \"E\" to Stab";
        stabbingText.color = Color.white; 
    }

    void NotEnoughtEnergyText()
    {
        stabbingText.gameObject.SetActive(true);
        stabbingText.text = "Need more energy to stab";
        stabbingText.color = Color.red; 
    }

    void StabGranny()
    {
        canStab = true;
        stabbingCD = maxStabbingCD;
        IMS.energy -= energyCost;
    }

    void TeleportOnGrannysBack()
    {
    }
    
	#region #Unet Stuff
	void UNetVersion()
	{
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		return false;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{

	}
	#endregion
}
