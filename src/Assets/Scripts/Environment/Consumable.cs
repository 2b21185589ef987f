/*
 * Registers each consumable with GameManager when it starts and unregisters it when it is
 * destroyed. It hides the consumable's light beam on a client whose local player is a Toddler, and
 * plays a pickup sound that outlives the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Consumable : NetworkBehaviour
{
    public float health;
    public AudioClip audioClip;

    private AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        RegisterConsumable();

        // Requires a child named "AudioSource". Without it, Find returns null and GetComponent
        // throws.
        audioSource = transform.Find("AudioSource").GetComponent<AudioSource>();
    }

    public override void OnStartClient()
    {
        // Runs two seconds after the client starts, so GameManager.playersList must already hold
        // the local player for the beam to be hidden.
        Invoke("DisableLightBeamForToddler", 2);
    }

    void DisableLightBeamForToddler()
    {
        // If a certain client is a toddler, call local function to disable this object's light beam
        foreach (KeyValuePair<string, ItemManagerScript> entry in GameManager.playersList)
        {
            if (entry.Value.isLocalPlayer && entry.Value.tag == "Toddler")
            {
                transform.Find("LightBeam").gameObject.SetActive(false);
            }
        }
    }



    void RegisterConsumable()
    {
        string _consumableID = GetComponent<NetworkIdentity>().netId.ToString();
        Consumable _consumable = GetComponent<Consumable>();

        GameManager.RegisterConsumable(_consumableID, _consumable);
    }

    void OnDestroy()
    {
        GameManager.UnRegisterConsumable(transform.name);
    }

    public void PlayAudioClip()
    {
        // Detaching first keeps the sound playing if the consumable is destroyed, because Unity
        // destroys children with their parent. The detached source removes itself after two
        // seconds.
        audioSource.transform.SetParent(null);
        audioSource.PlayOneShot(audioClip);
        Destroy(audioSource.gameObject, 2);
    }

    private void UNetVersion()
    {
    }
}
