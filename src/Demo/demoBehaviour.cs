/*
 * Moves, turns and pauses the object from the keyboard. Keypad keys slide its second and third
 * children along their local Z axis, arrow keys and WASD rotate and move the object itself, and F8
 * switches the Animator on or off.
 */
using UnityEngine;

public class demoBehaviour : MonoBehaviour {

  Animator animator;
  Transform firstChild = null, secondChild = null;
	// Use this for initialization
	void Start () {
        // GetChild uses zero-based indices, so the object needs at least three children; the first
        // child, index 0, is never moved.
        firstChild = transform.GetChild(1);
        secondChild = transform.GetChild(2);
        animator = GetComponent<Animator>();
	}
	// Update is called once per frame
	void Update () {
        // Steps are per frame and not scaled by deltaTime: 0.02 units each frame, so at 60 frames
        // per second a held key moves 1.2 units per second.
        if (Input.GetKey(KeyCode.Keypad8)) { firstChild.localPosition += new Vector3(0, 0, 0.02f); }
        if (Input.GetKey(KeyCode.Keypad2)) { firstChild.localPosition += new Vector3(0, 0, -0.02f); }

        if (Input.GetKey(KeyCode.Keypad4)) { secondChild.localPosition += new Vector3(0, 0, 0.02f); }
        if (Input.GetKey(KeyCode.Keypad6)) { secondChild.localPosition += new Vector3(0, 0, -0.02f); }

        // Rotation goes through Euler angles at 0.75 degrees per frame. Up and down pitch about X,
        // and left and right yaw about Y.
        if (Input.GetKey(KeyCode.UpArrow)) { Quaternion rot = transform.rotation; rot.eulerAngles += new Vector3(0.75f, 0, 0); transform.rotation = rot; }
          if (Input.GetKey(KeyCode.DownArrow)) { Quaternion rot = transform.rotation; rot.eulerAngles += new Vector3(-0.75f, 0, 0); transform.rotation = rot; }
          if (Input.GetKey(KeyCode.LeftArrow)) { Quaternion rot = transform.rotation; rot.eulerAngles += new Vector3(0, 0.75f, 0); transform.rotation = rot; }
          if (Input.GetKey(KeyCode.RightArrow)) { Quaternion rot = transform.rotation; rot.eulerAngles += new Vector3(0, -0.75f, 0); transform.rotation = rot; }

          if (Input.GetKey(KeyCode.W)) { transform.localPosition += new Vector3(0, 0.02f, 0); }
          if (Input.GetKey(KeyCode.S)) { transform.localPosition += new Vector3(0, -0.02f, 0); }
          if (Input.GetKey(KeyCode.A)) { transform.localPosition += new Vector3(-0.02f, 0, 0); }
          if (Input.GetKey(KeyCode.D)) { transform.localPosition += new Vector3(0.02f, 0, 0); }

          // Disabling the Animator freezes the object's animation in its current pose until F8 is
          // pressed again.
          if (Input.GetKeyDown(KeyCode.F8)) { if (animator.enabled) { animator.enabled = false; } else { animator.enabled = true; } }

    }
}
