/*
 * Boost item that, for a Granny-tagged player only, swaps her shoe mesh for boots, raises her kick
 * power and plays a pickup sound. Serialization passes straight to BuffItem, which writes no
 * state.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SteelToes : BuffItem
{

    public AudioClip clip;
    public override void AssignBuffToPlayer(ItemManagerScript playerInstance)
    {
        if (playerInstance.tag == "Granny")
        {
            Transform grannyMesh = playerInstance.transform.Find("GrannySkinnedMeshRenderer");
            grannyMesh.Find("BootLeft").gameObject.SetActive(true);
            grannyMesh.Find("BootRight").gameObject.SetActive(true);
            grannyMesh.Find("shoes01Mesh").gameObject.SetActive(false);

            // This sets a fixed 400 rather than adding to the current power, so picking up a
            // second pair changes nothing.
            playerInstance.GetComponent<GrannyKickingScript>().kickingPower = 400f;
            playerInstance.GetComponent<AudioSource>().PlayOneShot(clip);
        }
    }

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return base.OnSerialize(writer, forceAll);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
