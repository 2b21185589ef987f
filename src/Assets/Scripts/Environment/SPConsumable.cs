/*
 * Registers this pickup with SPGameManager on start and unregisters it by name when destroyed. In
 * toddler mode it hides its LightBeam child one second after start. PlayAudioClip plays the pickup
 * sound from the child AudioSource.
 */
using UnityEngine;

public class SPConsumable : MonoBehaviour
{
    public float health;

    public AudioClip audioClip;
    AudioSource audioSource;

    void Start()
    {
        RegisterConsumable();
        audioSource = transform.Find("AudioSource").GetComponent<AudioSource>();

        if (SPLevelManager.instance.isToddler)
        {
            Invoke("DisableLightBeamForToddler", 1f);
        }
        else
        {
            //do nothing
        }
    }

    void DisableLightBeamForToddler()
    {
        transform.Find("LightBeam").gameObject.SetActive(false);
    }

    void RegisterConsumable()
    {
        SPConsumable consumable = GetComponent<SPConsumable>();
        SPGameManager.RegisterConsumable(consumable);
    }

    private void OnDestroy()
    {
        SPGameManager.UnRegisterConsumable(name);
    }

    public void PlayAudioClip()
    {
        // Detaching the source keeps the sound playing even if this object is destroyed right
        // after pickup. The detached source then removes itself after two seconds.
        audioSource.transform.SetParent(null);
        audioSource.PlayOneShot(audioClip);
        Destroy(audioSource.gameObject, 2f);
    }
}
