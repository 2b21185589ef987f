/*
 * Applies a character skin; the tag on this object's parent decides whether it belongs to the
 * granny or the toddler. EquipSkin swaps that character's head and eye materials.
 * CheckForCertainSkinFunction then resets the character's child meshes to the default outfit and
 * shows or hides parts according to this object's name. Renderers are found on each equip by
 * searching the root's hierarchy for known object names. Unlock state is read from PlayerPrefs
 * using the object's name as the key.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SkinScript : MonoBehaviour
{
    public Material grannyskinMat;
    public Material toddlerSkinMat;

    public Material grannyEyeMat;
    public Material ToddlerEyeMat;

    SkinnedMeshRenderer granniesSkinMesh;
    SkinnedMeshRenderer granniesEyesMesh;
    SkinnedMeshRenderer toddlersSkinMesh;
    SkinnedMeshRenderer toddlersEyesMesh;

    public string howToUnlockString;

    bool hasReferences;
    /// <summary>
    /// A parent tagged neither Granny nor Toddler is reported as an error and treated as a toddler
    /// skin.
    /// </summary>
    public bool IsGrannySkin
    {
        get
        {
            if (transform.parent.tag == "Granny")
            {
                return true;
            }
            else if (transform.parent.tag == "Toddler")
            {
                return false;
            }
            else
            {
                Debug.LogError("This parent needs to be ether tagged as Granny or as Toddler");
                return false;
            }
        }
    }

    public bool HasPlayerUnlockedThisSkin
    {
        get
        {
            // True only when the stored value is exactly 1; keys written by SkinEventListener,
            // such as NinjaSkin, match skin object names.
            if (PlayerPrefs.HasKey(name) && PlayerPrefs.GetInt(name) == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Cancelling any pending call means several calls within 0.3 seconds lead to a single
    /// EquipSkin.
    /// </summary>
    public void ActivateSkin()
    {
        //cancel/invoke so we can set prrefab after start() function is run on all scripts
        CancelInvoke("EquipSkin");
        Invoke("EquipSkin", 0.3f);
    }

    private void OnEnable()
    {
        // Enabling the skin object equips it at once, without the delay that ActivateSkin adds.
        EquipSkin();

        if(name == "PumpkinSkin")
        {
            Debug.LogError(1111);
        }
    }

    void EnableAnythingWeDisabled()
    {
        //if we do not know what prefab we need to use, return;
        if (transform.parent == null)
        {
            return;
        }

        // Only active objects under the root are searched; if several share a matching name, the
        // last one in hierarchy order wins.
        Transform[] transforms = transform.root.GetComponentsInChildren<Transform>();

        Transform toddlerTransform = null;
        Transform grannyTransform = null;




        for (int i = 0; i < transforms.Length; i++)
        {
            if (transforms[i].name == "StartToddler" || transforms[i].name == "NewToddlerSkinMesh")
            {
                toddlerTransform = transforms[i];
            }
            else if (transforms[i].name == "GrannySkinnedMeshRenderer")
            {
                grannyTransform = transforms[i];
            }
        }

        if (grannyTransform != null)
        {
            foreach (Transform t in grannyTransform)
            {
                // Boots stay as they are; every other granny part is switched on again.
                if (t.name != "BootRight" && t.name != "BootLeft")
                {
                    t.gameObject.SetActive(true);
                }
            }
        }

        if (toddlerTransform != null)
        {
            foreach (Transform t in toddlerTransform)
            {
                t.gameObject.SetActive(true);
            }
        }
    }

    //this is no longer checked for in Update() as we do not need an update function for this that often
    void GetReferences()
    {
        //if we do not know what prefab we need to use, return;
        if (transform.parent == null)
        {
            return;
        }

        Transform[] transforms = transform.root.GetComponentsInChildren<Transform>();

        Transform toddlerTransform = null;
        Transform grannyTransform = null;




        for (int i = 0; i < transforms.Length; i++)
        {
            if (transforms[i].name == "StartToddler" || transforms[i].name == "NewToddlerSkinMesh")
            {
                toddlerTransform = transforms[i];
            }
            else if (transforms[i].name == "GrannySkinnedMeshRenderer")
            {
                grannyTransform = transforms[i];
            }
        }

        // Head and Eyes are read only from whichever holders were found; a character absent from
        // this hierarchy keeps its earlier reference or null.
        if (grannyTransform != null)
        {
            granniesSkinMesh = grannyTransform.Find("Head").GetComponent<SkinnedMeshRenderer>();
            granniesEyesMesh = grannyTransform.Find("Eyes").GetComponent<SkinnedMeshRenderer>();
        }

        if (toddlerTransform != null)
        {
            toddlersSkinMesh = toddlerTransform.Find("Head").GetComponent<SkinnedMeshRenderer>();
            toddlersEyesMesh = toddlerTransform.Find("Eyes").GetComponent<SkinnedMeshRenderer>();
        }

        // Set even when neither character was found.
        hasReferences = true;
    }

    public void EquipSkin()
    {
        // References are searched again on every equip, so a changed hierarchy is picked up.
        GetReferences();

        //IF is granny
        if (IsGrannySkin)
        {
            //No mesh renderer, stay as your current character
            if (granniesSkinMesh == null)
            {
                // Returning here also skips the mesh toggling below, so the character keeps its
                // current look.
                return;
            }

            //Swap face
            granniesSkinMesh.material = grannyskinMat;
            // The eye renderer is expected to exist whenever the head renderer does, since both
            // come from the same holder.
            granniesEyesMesh.material = grannyEyeMat;

        }

        //IF is toddler
        else if (!IsGrannySkin)
        {
            //No mesh renderer, stay as your current character

            if (toddlersSkinMesh == null)
            {
                return;
            }

            //Swap face
            toddlersSkinMesh.material = toddlerSkinMat;
            toddlersEyesMesh.material = ToddlerEyeMat;
        }

        // Reached only after a successful material swap.
        CheckForCertainSkinFunction();
    }

    void CheckForCertainSkinFunction()
    {
        // Every call first restores the default outfit, so switching away from a skin that hid
        // parts starts from a full character.
        EnableDefaultSkin();
        Transform meshHolder =  GetCurrentSkinnedCharacter();
        if (meshHolder == null)
        {
            return;
        }

        if (name == "GuestMask")
        {
            //disable eyes
            meshHolder.Find("Eyes").gameObject.SetActive(false);
        }
        else if (name == "NinjaSkin")
        {
            // Ninja shows only the eyes, head, hands and its own NinjaSkin mesh.
            DisableEverySkinnedMeshRenderer();
            meshHolder.Find("Eyes").gameObject.SetActive(true);
            meshHolder.Find("Head").gameObject.SetActive(true);
            meshHolder.Find("LeftHand").gameObject.SetActive(true);
            meshHolder.Find("RightHand").gameObject.SetActive(true);
            meshHolder.Find("NinjaSkin").gameObject.SetActive(true);
        }

        else if (name == "VenDollSkin" || name == "BabyDollSkin" || name == "HauntedMonkeyDollSkin")
        {
            // Doll skins hide the whole body and show only the child whose name equals this skin's
            // name, e.g. VenDollSkin shows the VenDollSkin child.
            DisableEverySkinnedMeshRenderer();
            meshHolder.Find(name).gameObject.SetActive(true);
        }

        //pumpkin head
        else if (name == "PumpkinHead")
        {
            //disable eyes
            meshHolder.Find("Eyes").gameObject.SetActive(false);
        }

        else
        {
            //enable eyes
            meshHolder.Find("Eyes").gameObject.SetActive(true);
        }

    }

    Transform GetCurrentSkinnedCharacter()
    {
        Transform meshHolder = null;

        //if is granny
        if (IsGrannySkin)
        {
            // In the start menu the holders come from StartMenuScript; elsewhere they are looked
            // up by name as direct children of the root, so a deeper holder is not found and null
            // is returned.
            if(StartMenuScript.instance == null)
            {
                meshHolder = transform.root.Find("GrannySkinnedMeshRenderer");
            }
            else
            {
                meshHolder = StartMenuScript.instance.StartGranny;
            }
        }
        else
        {
            if(StartMenuScript.instance == null)
            {
                meshHolder = transform.root.Find("NewToddlerSkinMesh");
            }
            else
            {
                meshHolder = StartMenuScript.instance.StartToddler;
            }
        }

        return meshHolder;
    }

    void DisableEverySkinnedMeshRenderer()
    {
        Transform meshHolder = GetCurrentSkinnedCharacter();

        //disable every skinned mesh renderer
        foreach (Transform t in meshHolder)
        {
            // Skeleton objects are left active; every other direct child is hidden.
            if (t.name != "Unity_compliant_skeleton_001" && t.name != "Unity_compliant_skeleton")
            {
                t.gameObject.SetActive(false);
            }
        }
    }

    void EnableDefaultSkin()
    {
        Transform meshHolder = GetCurrentSkinnedCharacter();

        if (meshHolder != null)
        {
            foreach (Transform t in meshHolder)
            {
                if (t.name != "Unity_compliant_skeleton_001" && t.name != "Unity_compliant_skeleton")
                {
                    //put in proper layer
                    t.gameObject.layer = 15;

                    t.gameObject.SetActive(false);
                }
            }
        }

        // A missing holder resets the main menu through LobbyManager and logs an error instead of
        // enabling parts.
        if (meshHolder == null)
        {
            LobbyManager.instance.ResetMainMenu();
            Debug.LogError("meshHolder is null");
        }

        else if (IsGrannySkin)
        {
            //dont forget eyes
            meshHolder.Find("Eyes").gameObject.SetActive(true);

            meshHolder.Find("Head").gameObject.SetActive(true);
            meshHolder.Find("female_elegantsuit01Mesh").gameObject.SetActive(true);
            meshHolder.Find("granny01Mesh").gameObject.SetActive(true);
            meshHolder.Find("Neck").gameObject.SetActive(true);
            meshHolder.Find("shoes01Mesh").gameObject.SetActive(true);
        }

        else
        {
            //dont forget eyes
            meshHolder.Find("Eyes").gameObject.SetActive(true);
            meshHolder.Find("Head").gameObject.SetActive(true);
            meshHolder.Find("Shirt").gameObject.SetActive(true);
            meshHolder.Find("Pants").gameObject.SetActive(true);
            meshHolder.Find("LeftArm").gameObject.SetActive(true);
            meshHolder.Find("LeftHand").gameObject.SetActive(true);
            meshHolder.Find("RightHand").gameObject.SetActive(true);
            meshHolder.Find("shoes02Mesh").gameObject.SetActive(true);
            meshHolder.Find("Shoulder").gameObject.SetActive(true);
            meshHolder.Find("LeftAnkle").gameObject.SetActive(true);
            meshHolder.Find("RightAnkle").gameObject.SetActive(true);
        }
    }
}
