using UnityEngine;

// Drives MyThirdPersonCharacter: Standard Assets' ThirdPersonUserControl reading the movement keys of KeyBindings,
// relative to the player's camera. The AI characters (DemonAI, PoliceAI) drive it instead: autoWalk walks them
// straight ahead (v = 1), otherwise they go at the v they set; DemonJump makes them jump.
[RequireComponent(typeof(MyThirdPersonCharacter))]
public class MyThirdPersonUserControl : MonoBehaviour
{
    // Ticked on the AI characters: they never read the keyboard.
    public bool aiControlled;

    public bool autoWalk;
    public float v;

    protected MyThirdPersonCharacter m_Character;
    Vector3 m_Move;
    bool m_Jump;

    void Awake()
    {
        m_Character = GetComponent<MyThirdPersonCharacter>();
    }

    void Update()
    {
        if (!m_Jump && !aiControlled && !autoWalk && !IsInputBlocked())
        {
            m_Jump = Input.GetKeyDown(KeyBindings.JumpKey);
        }
    }

    // Fixed update is called in sync with physics
    void FixedUpdate()
    {
        bool crouch = false;

        if (autoWalk)
        {
            v = 1f;
            m_Move = v * transform.forward;
        }
        else if (aiControlled)
        {
            m_Move = v * transform.forward;
        }
        else
        {
            float h = 0f;
            v = 0f;

            if (!IsInputBlocked())
            {
                if (Input.GetKey(KeyBindings.ForwardKey)) v += 1f;
                if (Input.GetKey(KeyBindings.BackwardsKey)) v -= 1f;
                if (Input.GetKey(KeyBindings.RightKey)) h += 1f;
                if (Input.GetKey(KeyBindings.LeftKey)) h -= 1f;
                crouch = Input.GetKey(KeyBindings.CrouchKey);
            }

            // calculate move direction to pass to character
            Transform cam = PlayerCamera();
            if (cam != null)
            {
                // calculate camera relative direction to move:
                Vector3 camForward = Vector3.Scale(cam.forward, new Vector3(1, 0, 1)).normalized;
                m_Move = v * camForward + h * cam.right;
            }
            else
            {
                // we use world-relative directions in the case of no main camera
                m_Move = v * Vector3.forward + h * Vector3.right;
            }
        }

        // pass all parameters to the character control script
        m_Character.Move(m_Move, crouch, m_Jump);
        m_Jump = false;
    }

    public void DemonJump()
    {
        m_Jump = true;
    }

    // the player's own third-person camera (ItemManagerScript.cam), else the main camera
    protected virtual Transform PlayerCamera()
    {
        ItemManagerScript ims = GetComponent<ItemManagerScript>();
        if (ims != null && ims.cam != null)
        {
            return ims.cam.transform;
        }
        return Camera.main != null ? Camera.main.transform : null;
    }

    // the escape menu keeps these behaviours on (EscapeMenu.DisablePlayerBehaviours) but the player stands still
    protected virtual bool IsInputBlocked()
    {
        return EscapeMenu.isEscapeEnabled;
    }
}
