/*
 * Hides the cursor on Awake and records the player's root and two named child transforms, then
 * holds health, experience, level, attack and armor values.
 */
using UnityEngine;

public class CharacterStats : MonoBehaviour
{
    private void Awake()
    {
        Cursor.visible = false;

        player = transform;
        // The search includes this object and all its descendants, and a later match with the same
        // name replaces an earlier one.
        foreach (Transform child in GetComponentsInChildren<Transform>())
        {
            if (child.name == "CharacterPivot")
            {
                character = child;
            }
            else if (child.name == "FirstPersonCharacter")
            {
                mainCam = child;
            }
        }
    }
    public static Transform player;
    public static Transform character;

    public Transform health;
    public Transform mainCam;

    public int curHealth = 10;
    public int maxHealth = 10;
    public int curExp = 0;
    public int maxExp = 100;
    public int level = 1;

    public int attackDamage = 12;
    public int armorDefense = 7;
}
