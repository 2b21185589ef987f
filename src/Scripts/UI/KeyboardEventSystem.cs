/*
 * Drives a rebinding menu. A button click arms listening, and the next key pressed is stored in
 * PlayerPrefs under the name of that button's parent and shown as the button's label. The menu
 * sits two levels deep under this object, with each grandchild named after a PlayerPrefs key and
 * its label as first child. Awake caches every KeyCode and fills the labels from saved values.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class KeyboardEventSystem : MonoBehaviour
{
    bool isListening;

    Button selectedButton;
    Array allKeyCodes;

    /// <summary>
    /// Turning listening off also drops the selected button, so any save attempted afterwards finds
    /// null and does nothing.
    /// </summary>
    public bool IsListening
    {
        get
        {
            return isListening;
        }
        private set
        {
            isListening = value;

            if (!isListening)
            {
                selectedButton = null;
            }
        }
    }
    void Awake()
    {
        allKeyCodes = Enum.GetValues(typeof(KeyCode));

        SetButtonTextToCorrespondingKeyBindings();
    }

    void SetButtonTextToCorrespondingKeyBindings()
    {
        // Only grandchildren are matched against PlayerPrefs keys, and a grandchild with no saved
        // entry keeps its current label.
        foreach (Transform child in transform)
        {
            foreach (Transform grandChild in child.transform)
            {
                if (PlayerPrefs.HasKey(grandChild.name))
                {
                    grandChild.GetChild(0).GetComponentInChildren<Text>().text = PlayerPrefs.GetString(grandChild.name);
                }
            }
        }
    }

    private void FirstTimeSetUp()
    {
        // The HasKeyBindings flag makes this run once per PlayerPrefs store; later calls return
        // without touching any binding.
        if (PlayerPrefs.HasKey("HasKeyBindings"))
        {
            return;
        }

        PlayerPrefs.SetInt("HasKeyBindings", 1);
        PlayerPrefs.SetString("ThrowKey", KeyCode.Mouse0.ToString());
        PlayerPrefs.SetString("ReloadKey", KeyCode.R.ToString());
        PlayerPrefs.SetString("CancelThrowKey", KeyCode.Mouse1.ToString());

        PlayerPrefs.SetString("ForwardKey", KeyCode.W.ToString());
        PlayerPrefs.SetString("LeftKey", KeyCode.A.ToString());
        PlayerPrefs.SetString("BackwardsKey", KeyCode.S.ToString());
        PlayerPrefs.SetString("RightKey", KeyCode.D.ToString());
        PlayerPrefs.SetString("SprintKey", KeyCode.LeftShift.ToString());

        PlayerPrefs.SetString("CrouchKey", KeyCode.C.ToString());
        PlayerPrefs.SetString("InteractKey", KeyCode.E.ToString());
        PlayerPrefs.SetString("KickGrandsonKey", KeyCode.E.ToString());
        PlayerPrefs.SetString("JumpKey", KeyCode.Space.ToString());

        PlayerPrefs.Save();
    }

    public void ResetKeyBindings()
    {
        PlayerPrefs.SetString("ThrowKey", KeyCode.Mouse0.ToString());
        PlayerPrefs.SetString("ReloadKey", KeyCode.R.ToString());
        PlayerPrefs.SetString("AimWeaponKey", KeyCode.Mouse1.ToString());
        PlayerPrefs.SetString("CancelThrowKey", KeyCode.Mouse1.ToString());

        PlayerPrefs.SetString("ForwardKey", KeyCode.W.ToString());
        PlayerPrefs.SetString("LeftKey", KeyCode.A.ToString());
        PlayerPrefs.SetString("BackwardsKey", KeyCode.S.ToString());
        PlayerPrefs.SetString("RightKey", KeyCode.D.ToString());
        PlayerPrefs.SetString("SprintKey", KeyCode.LeftShift.ToString());

        PlayerPrefs.SetString("CrouchKey", KeyCode.C.ToString());
        PlayerPrefs.SetString("InteractKey", KeyCode.E.ToString());
        PlayerPrefs.SetString("KickGrandsonKey", KeyCode.E.ToString());
        PlayerPrefs.SetString("JumpKey", KeyCode.Space.ToString());

        PlayerPrefs.Save();

        SetButtonTextToCorrespondingKeyBindings();
    }

    /// <summary>
    /// Clearing here means that closing the menu mid-rebind cancels the rebind instead of capturing
    /// a key once the menu is shown again.
    /// </summary>
    void OnDisable()
    {
        IsListening = false;
    }

    public void SetNewKeyBinding(Button b)
    {
        // Calling this again while already listening simply retargets the pending rebind to the
        // new button.
        IsListening = true;
        selectedButton = b;
    }

    void Update()
    {
        if (!IsListening)
        {
            return;
        }

        // Every KeyCode is polled each frame. If two keys go down in the same frame, the first in
        // enum order is saved. That call stops listening and nulls the button, so later matches
        // reach SaveNewKeyBinding and return early.
        foreach (KeyCode code in allKeyCodes)
        {
            if (Input.GetKeyDown(code))
            {
                TryNewKeyBinding(code);
            }
        }
    }

    void TryNewKeyBinding(KeyCode newKeyBinding)
    {
        SaveNewKeyBinding(newKeyBinding);
        IsListening = false;
    }

    bool IsKeyValid(KeyCode newKeyBinding)
    {
        return true;
    }

    void SaveNewKeyBinding(KeyCode newKeyBinding)
    {
        if (selectedButton == null)
        {
            return;
        }

        // The parent's name is the PlayerPrefs key, the same grandchild name that
        // SetButtonTextToCorrespondingKeyBindings reads. The value is written in KeyCode name form
        // so KeyBindings can parse it back.
        PlayerPrefs.SetString(selectedButton.transform.parent.name, newKeyBinding.ToString());
        selectedButton.GetComponent<Text>().text = newKeyBinding.ToString();
        PlayerPrefs.Save();
    }
}
