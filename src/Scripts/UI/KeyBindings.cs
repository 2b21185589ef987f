/*
 * Exposes each player action's key as a static KeyCode property that reads PlayerPrefs on every
 * access, so a binding saved elsewhere takes effect the next time the property is read, with no
 * caching. Each getter looks for a string stored under the action's name. If one exists, it parses
 * that string back into a KeyCode by enum name. Otherwise it returns a hard-coded default. The
 * stored strings are KeyCode names as produced by ToString, which Enum.Parse reverses.
 */
using System;
using UnityEngine;

public class KeyBindings : MonoBehaviour
{


    /// <summary>
    /// This and KickGrandsonKey both default to E, so the two actions share a key until one of them
    /// is rebound.
    /// </summary>
    public static KeyCode InteractKey
    {
        get
        {
            // HasKey only proves an entry exists. Enum.Parse throws if the stored string is not a
            // KeyCode name, and none of these getters catches that.
            if (PlayerPrefs.HasKey("InteractKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("InteractKey"));
            }

            return KeyCode.E;
        }
    }



    /// <summary>
    /// Mouse buttons are KeyCode values too, so Mouse0 works with the same Input calls as keyboard
    /// keys.
    /// </summary>
    public static KeyCode ThrowKey
    {
        get
        {
            if (PlayerPrefs.HasKey("ThrowKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ThrowKey"));
            }

            return KeyCode.Mouse0;
        }
    }

    public static KeyCode ReloadKey
    {
        get
        {
            if (PlayerPrefs.HasKey("ReloadKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ReloadKey"));
            }

            return KeyCode.R;
        }
    }

    /// <summary>
    /// CancelThrowKey and AimWeaponKey both fall back to Mouse1, but each reads its own PlayerPrefs
    /// entry, so rebinding one leaves the other unchanged.
    /// </summary>
    public static KeyCode CancelThrowKey
    {
        get
        {
            if (PlayerPrefs.HasKey("CancelThrowKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CancelThrowKey"));
            }

            return KeyCode.Mouse1;
        }
    }

    public static KeyCode AimWeaponKey
    {
        get
        {
            if (PlayerPrefs.HasKey("AimWeaponKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("AimWeaponKey"));
            }

            return KeyCode.Mouse1;
        }
    }

    public static KeyCode KickGrandsonKey
    {
        get
        {
            if (PlayerPrefs.HasKey("KickGrandsonKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("KickGrandsonKey"));
            }

            return KeyCode.E;
        }
    }

    /// <summary>
    /// These key names must match the names KeyboardEventSystem writes, which come from UI object
    /// names. Renaming either side breaks the link silently, and the getter then returns its
    /// default.
    /// </summary>
    public static KeyCode ForwardKey
    {
        get
        {
            if (PlayerPrefs.HasKey("ForwardKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("ForwardKey"));
            }

            return KeyCode.W;
        }
    }

    public static KeyCode BackwardsKey
    {
        get
        {
            if (PlayerPrefs.HasKey("BackwardsKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("BackwardsKey"));
            }

            return KeyCode.S;
        }
    }

    public static KeyCode RightKey
    {
        get
        {
            if (PlayerPrefs.HasKey("RightKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("RightKey"));
            }

            return KeyCode.D;
        }
    }

    public static KeyCode LeftKey
    {
        get
        {
            if (PlayerPrefs.HasKey("LeftKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("LeftKey"));
            }

            return KeyCode.A;
        }
    }

    public static KeyCode CrouchKey
    {
        get
        {
            if (PlayerPrefs.HasKey("CrouchKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("CrouchKey"));
            }

            return KeyCode.C;
        }
    }

    public static KeyCode JumpKey
    {
        get
        {
            if (PlayerPrefs.HasKey("JumpKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("JumpKey"));
            }

            return KeyCode.Space;
        }
    }

    public static KeyCode SprintKey
    {
        get
        {
            if (PlayerPrefs.HasKey("SprintKey"))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("SprintKey"));
            }

            return KeyCode.LeftShift;
        }
    }
}
