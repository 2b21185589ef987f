/*
 * A mystery-box doll spends one of the interacting player's keys to roll a random item, or shows a
 * 3-second message when the player has none. Rolling disables the BoxCollider, then a coroutine
 * toggles the children of randomItemHolder in turn while easing the holder toward lerpToTR. When
 * maxWaitingDuration runs out, OpenMysteryBox spawns the item and the collider is re-enabled half
 * a second later. Single player uses SPGameManager and instantiates locally. Multiplayer looks
 * players up through GameManager, where Start registers the doll by its network id, and spawns
 * through the local player's command.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class HauntedDollScript : NetworkBehaviour
{
    public string displayTextString;
    Text displayText;

    public Transform randomItemHolder;
    int currentItemIndex = 0;

    public float currentWaitingDuration;
    public float maxWaitingDuration;


    public float itemWaitTimer;
    public float maxItemWaitTimer;

    public Transform lerpToTR;

    bool rollingItem;

    public Text DisplayText
    {
        get
        {
            // Looked up once under WorldSpaceCanvas/DisplayText and cached for later calls.
            if(displayText == null)
            {
                displayText = transform.Find("WorldSpaceCanvas").Find("DisplayText").GetComponent<Text>();
            }

            return displayText;
        }
    }

    void Start()
    {
        if(SpawnManager.IsSinglePlayer)
        {
        }
        else
        {
            string hauntedDollID = GetComponent<NetworkIdentity>().netId.ToString();
            GameManager.RegisterDoll(hauntedDollID, this);
        }
    }

    public void OnInteract(string playerID)
    {
        //Give player item
        if (SpawnManager.IsSinglePlayer)
        {
            SPIMS playerIMS = SPGameManager.GetPlayer(playerID).GetComponent<SPIMS>();

            if(playerIMS.KeyAmount > 0)
            {
                RollForRandomItem();
                playerIMS.KeyAmount--;
            }
            else
            {
                PopUpText();
            }
        }
        else
        {
            ItemManagerScript playerIMS = GameManager.FindPlayerByID(playerID);

            if (playerIMS.KeyAmount > 0)
            {
                RollForRandomItem();
                playerIMS.KeyAmount--;
            }
            else
            {
                PopUpText();
            }
        }
    }

    void PopUpText()
    {
        DisplayText.gameObject.SetActive(true);
        // Cancelling first restarts the timer, so repeated interactions keep the text visible for
        // 3 seconds after the last one.
        CancelInvoke("DisablePopUpText");
        Invoke("DisablePopUpText", 3f);
    }
    void DisablePopUpText()
    {
        DisplayText.gameObject.SetActive(false);
    }


    
    //Roll item 


    void RollForRandomItem()
    {
        currentWaitingDuration = maxWaitingDuration;
        rollingItem = true;
        // Disabling the collider blocks further interactions until ActivateBoxCollider runs 0.5 s
        // after the item spawns.
        GetComponent<BoxCollider>().enabled = false;

        StartCoroutine(ItemRollCoroutine());
    }
    void OpenMysteryBox()
    {
        if (SpawnManager.IsSinglePlayer)
        {
            GameObject go = Instantiate(GetComponent<RandomItemGenerator>().GetRandomSPItem(), transform.Find("LerpToPos").position, Quaternion.identity);
        }
        else
        {
            // In multiplayer the spawn goes through the local player's command, passing this
            // doll's name and the LerpToPos position.
            GameManager.FindLocalPlayer().PTC.CmdSpawnRandomItem(name, transform.Find("LerpToPos").position);
        }

        CancelInvoke("ActivateBoxCollider");
        Invoke("ActivateBoxCollider", .5f);     
    }
    void ActivateBoxCollider()
    {
        GetComponent<BoxCollider>().enabled = true;
    }

    

    IEnumerator ItemRollCoroutine()
    {
        while (rollingItem)
        {
            //Move current item rolling
            //Check if has reached wait target threshold
            //If has reached threshold move go to next index
            
            itemWaitTimer -= Time.deltaTime;
            currentWaitingDuration -= Time.deltaTime;
             
            // itemWaitTimer is not reset when a roll starts, so the first swap uses whatever was
            // left from the previous roll. Example: maxItemWaitTimer 0.1 and maxWaitingDuration 3
            // give about 30 swaps, with the index wrapping to 0 after the last child.
            if(itemWaitTimer <= 0)
            {
                itemWaitTimer = maxItemWaitTimer;

                randomItemHolder.GetChild(currentItemIndex).gameObject.SetActive(false);

                currentItemIndex++;
                if (currentItemIndex >= randomItemHolder.childCount)
                    currentItemIndex = 0; //Loop back to first index

                randomItemHolder.GetChild(currentItemIndex).gameObject.SetActive(true);
            }

            if(currentWaitingDuration <= 0)
            {
                rollingItem = false;

                OpenMysteryBox();
                StopAllCoroutines();
                // Hides the child currently shown and snaps the holder back to the
                // ItemHolderStartPosition child, so the next roll starts from the same place.
                randomItemHolder.GetChild(currentItemIndex).gameObject.SetActive(false);

                randomItemHolder.position = transform.Find("ItemHolderStartPosition").position;
            }

            randomItemHolder.position = Vector3.Lerp(randomItemHolder.position, lerpToTR.position, Time.deltaTime/2);
            yield return null;
        }
    }

    #region UNET Needy Stuff
    void UNetVersion()
    {
        //needed for reasons (UNET)
    }

    //Weird unity stuff [Required, even if it looks useless]

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // UNET treats false as nothing changed, so no state is sent for this behaviour;
        // OnDeserialize reads nothing in turn.
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {

    }
    #endregion
}
