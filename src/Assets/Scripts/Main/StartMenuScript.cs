using System.Collections.Generic;
using UnityEngine;

// The main menu's scene: the menu granny and toddler (StartGranny/StartToddler), the things thrown at the granny
// when a game starts, the menu camera that moves between its positions, and the head-skin choice of each character.
// Only the main menu has one, so "StartMenuScript.instance == null" means "not in the main menu".
public class StartMenuScript : MonoBehaviour
{
    public static StartMenuScript instance;

    public Transform StartGranny;
    public Transform StartToddler;

    public bool areSkinsEnable;
    public bool wasThrown;

    [Header("Throwing at granny")]
    public List<StartMenuAudioController> throwableObjects = new List<StartMenuAudioController>();
    public float throwDuration = 0.5f;

    [Header("Menu camera")]
    public Transform menuCamera;
    public Transform[] cameraPositions;
    public float cameraLerpSpeed = 3f;
    int cameraPositionIndex;

    const string grannyHeadSkinKey = "GrannyHeadSkin";
    const string toddlerHeadSkinKey = "ToddlerHeadSkin";

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // the characters wear the head skins chosen before
        ShowHeadSkin(StartGranny, PlayerPrefs.GetInt(grannyHeadSkinKey));
        ShowHeadSkin(StartToddler, PlayerPrefs.GetInt(toddlerHeadSkinKey));
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        LerpCamera();
    }

    #region Throwing
    public void ThrowAtGranny()
    {
        if (wasThrown)
        {
            return;
        }
        wasThrown = true;

        Vector3 target = GrannyTargetPosition();

        foreach (StartMenuAudioController throwable in throwableObjects)
        {
            Rigidbody rb = throwable.GetComponent<Rigidbody>();
            rb.isKinematic = false;
            rb.useGravity = true;
            throwable.transform.LookAt(target);
            rb.velocity = VelocityToHit(throwable.transform.position, target, throwDuration);
        }
    }

    // the middle of the granny's body collider (the one StartMenuAudioController reacts to)
    Vector3 GrannyTargetPosition()
    {
        foreach (Collider col in StartGranny.root.GetComponentsInChildren<Collider>())
        {
            if (col.tag == "Granny")
            {
                return col.bounds.center;
            }
        }
        return StartGranny.position;
    }

    // the start velocity of a throw that falls onto the target after the given time
    Vector3 VelocityToHit(Vector3 from, Vector3 to, float time)
    {
        return (to - from) / time - Physics.gravity * (0.5f * time);
    }
    #endregion

    #region Camera
    public void CameraLerpToPostition(int i)
    {
        if (cameraPositions == null || i < 0 || i >= cameraPositions.Length)
        {
            Debug.LogError("No menu camera position " + i);
            return;
        }
        cameraPositionIndex = i;
    }

    void LerpCamera()
    {
        if (menuCamera == null || cameraPositions == null || cameraPositions.Length == 0)
        {
            return;
        }

        Transform target = cameraPositions[cameraPositionIndex];
        float t = Time.deltaTime * cameraLerpSpeed;

        menuCamera.position = Vector3.Lerp(menuCamera.position, target.position, t);
        menuCamera.rotation = Quaternion.Slerp(menuCamera.rotation, target.rotation, t);
    }
    #endregion

    #region Skins
    // The skins screen shows the character nearest to the camera position it moved to;
    // next/previous unlocked head skin of that character, saved for the levels (PlayerTaskController, SPIMS).
    public void HeadSkin(bool next)
    {
        Transform character = CharacterOnSkinsScreen();
        string key = character == StartGranny ? grannyHeadSkinKey : toddlerHeadSkinKey;

        Transform skinHolder = HeadSkinHolder(character);
        if (skinHolder == null || skinHolder.childCount == 0)
        {
            Debug.LogError("The character on the skins screen has no head skins");
            return;
        }

        int count = skinHolder.childCount;
        int index = Mathf.Clamp(PlayerPrefs.GetInt(key), 0, count - 1);

        for (int step = 0; step < count; step++)
        {
            index = next ? (index + 1) % count : (index - 1 + count) % count;

            if (IsUnlocked(skinHolder.GetChild(index)))
            {
                break;
            }
        }

        PlayerPrefs.SetInt(key, index);
        PlayerPrefs.Save();

        ShowHeadSkin(character, index);
    }

    Transform CharacterOnSkinsScreen()
    {
        Vector3 viewPosition = menuCamera != null ? menuCamera.position : transform.position;

        if (cameraPositions != null && cameraPositions.Length > 0)
        {
            viewPosition = cameraPositions[cameraPositionIndex].position;
        }

        float toGranny = Vector3.Distance(viewPosition, StartGranny.position);
        float toToddler = Vector3.Distance(viewPosition, StartToddler.position);

        return toGranny <= toToddler ? StartGranny : StartToddler;
    }

    // The skins hang under one holder inside the character (at its head bone), each with a SkinScript,
    // in the order of the level prefabs (Resources/SkinPrefabs/GrannyHeadSkins, ToddlerHeadSkins).
    Transform HeadSkinHolder(Transform character)
    {
        if (character == null)
        {
            return null;
        }

        SkinScript skin = character.GetComponentInChildren<SkinScript>(true);
        return skin != null ? skin.transform.parent : null;
    }

    // A skin that tells how to unlock it is locked until its achievement saved it (SkinEventListener).
    bool IsUnlocked(Transform skin)
    {
        SkinScript skinScript = skin.GetComponent<SkinScript>();

        if (skinScript == null || string.IsNullOrEmpty(skinScript.howToUnlockString))
        {
            return true;
        }
        return skinScript.HasPlayerUnlockedThisSkin;
    }

    void ShowHeadSkin(Transform character, int index)
    {
        Transform skinHolder = HeadSkinHolder(character);

        if (skinHolder == null)
        {
            return;
        }

        // off first, so the chosen skin's SkinScript.OnEnable dresses the character last
        for (int i = 0; i < skinHolder.childCount; i++)
        {
            if (i != index)
            {
                skinHolder.GetChild(i).gameObject.SetActive(false);
            }
        }

        if (index < 0 || index >= skinHolder.childCount)
        {
            return;
        }

        GameObject chosen = skinHolder.GetChild(index).gameObject;
        if (chosen.activeSelf)
        {
            chosen.GetComponent<SkinScript>().EquipSkin();
        }
        else
        {
            chosen.SetActive(true);
        }
    }
    #endregion
}
