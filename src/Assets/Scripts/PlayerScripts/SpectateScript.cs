/*
 * Moves the spectator camera between living players when the bound right or left key is released,
 * and wraps around at either end of the list. Start writes the current key bindings into the
 * spectate canvas hints. Each key release rebuilds the alive-player list from
 * GameManager.playersList and points the shared camera controller at the chosen player.
 */
using System.Collections.Generic;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.UI;
using RootMotion;
public class SpectateScript : MonoBehaviour
{
    private int characterIndex = 0;
    private CameraController cameraController;

    void Start()
    {
        cameraController = GetComponent<ItemManagerScript>().cam.GetComponent<CameraController>();

        var spectateCanvas = transform.Find("SpectateCanvas");

        spectateCanvas.Find("NextPlayerText").GetComponent<Text>().text = "Press \"" + KeyBindings.RightKey + "\" to spectate the next player";
        spectateCanvas.Find("PreviousPlayerText").GetComponent<Text>().text = "Press \"" + KeyBindings.LeftKey + "\" to spectate the previous player";
        spectateCanvas.Find("ScrollToZoomText").GetComponent<Text>().text = "Use the scroll wheel to zoom";
    }
    
    void Update()
    {
        if(Input.GetKeyUp(KeyBindings.RightKey))
        {
            characterIndex++;
            SpectateDifferentCharacter();
        }
        else if(Input.GetKeyUp(KeyBindings.LeftKey))
        {
            characterIndex--;
            SpectateDifferentCharacter();
        }
    }

    /// <summary>
    /// Counts alive players first so the index can wrap. With three alive players, moving left from
    /// 0 gives -1 and wraps to 2, and moving right from 2 gives 3 and wraps to 0.
    /// </summary>
    private void SpectateDifferentCharacter()
    {
        int amountOfCharacters = 0;

        foreach(var player in GameManager.playersList)
        {
            if(!player.Value.PTC.isDead)
            {
                amountOfCharacters++;
            }
        }

        // With no alive players this sets the index to -1, which the lookup below never matches,
        // so the null branch resets it to 0 and the camera stays where it was.
        if(characterIndex < 0 ) characterIndex = amountOfCharacters -1;
        if(characterIndex >= amountOfCharacters) characterIndex = 0;

        List<ItemManagerScript> alivePlayers = new List<ItemManagerScript>();

        foreach(var player in GameManager.playersList)
        {
            if(!player.Value.PTC.isDead)
            {
                alivePlayers.Add(player.Value);
            }
        }

        ItemManagerScript toSpectateItemManager = null;

        for (int i = 0; i < alivePlayers.Count; i++)
        {
            if(characterIndex == i)
            {
                toSpectateItemManager = alivePlayers[i];
                break;
            } 
        }

        if (toSpectateItemManager == null)
        {
            characterIndex = 0;
        }
        else
        {
            // Only the Toddler and Granny tags change the offset; any other tag keeps the offset
            // of the last spectated player.
            if(toSpectateItemManager.tag == "Toddler")
            {
                cameraController.offset = new Vector3(0.3f, 0.73f, 0f);
            }
            else if(toSpectateItemManager.tag == "Granny")
            {
                cameraController.offset = new Vector3(0.7f, 1.5f, 0f);
            }

            cameraController.rotationSpace = toSpectateItemManager.transform;
            cameraController.target = toSpectateItemManager.HipRagdoll.transform;
        }
    }
}
