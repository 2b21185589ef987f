/*
 * Acts as a collectable task that toggles an animated door's Open state. Collecting it detaches
 * the object, plays the opening or closing clip for the current state, flips Open and unregisters
 * the task object.
 */
using Pathfinding;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class UnlockDoorTask : TaskItem
{
    public AudioClip openingClip;
    public AudioClip closingClip;
    protected Animator _animator;
    public Animator _Animator
    {
        get
        {
            // Fetches the Animator on first use and caches it.
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
                return _animator;
            }
            else
            {
                return _animator;
            }
        }
    }
    protected override void Start()
    {
        // Sets up audio and registers the item, while the Animator is fetched lazily.
        audioSource = GetComponent<AudioSource>();
        RegisterItem();
    }

    public override void OnItemCollected()
    {
        transform.SetParent(null);
        // Audio plays before the flip because PlayTaskAudioClip reads Open: a closed door plays
        // openingClip and is then set open.
        PlayTaskAudioClip();
        PlayAnimation();
        GameManager.UnRegisterTaskObject(transform.name);
    }

    private void PlayAnimation()
    {
        if (_Animator.GetBool("Open"))
        {
            _Animator.SetBool("Open", false);
        }
        else
        {
            _Animator.SetBool("Open", true);
        }
    }

    public override void PlayTaskAudioClip()
    {
        if (_Animator.GetBool("Open"))
        {
            audioSource.PlayOneShot(closingClip);
        }
        else
        {
            audioSource.PlayOneShot(openingClip);
        }
    }

    public override void EnableItem()
    {
        // Expects a child named LightBeam. The colliders are touched only when they are present.
        transform.Find("LightBeam").gameObject.SetActive(true);

        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = true;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = true;
    }

    public override bool DisableItem()
    {
        // Always returns false after turning off the LightBeam child and any mesh or box collider.
        bool finish = false;
        transform.Find("LightBeam").gameObject.SetActive(false);

        if (GetComponent<MeshCollider>() != null)
            GetComponent<MeshCollider>().enabled = false;
        if (GetComponent<BoxCollider>() != null)
            GetComponent<BoxCollider>().enabled = false;

        return finish;
    }

    #region UNet
    void UNetVersion() { }

    /// <summary>
    /// Adds no state of its own and leaves serialization to the base.
    /// </summary>
    public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
    {
        return base.OnSerialize(writer, forceAll);
    }

    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
    #endregion
}
