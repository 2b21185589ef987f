/*
 * Lets the local granny player detect when the toddler is close, in front of her and in her line
 * of sight, shows a grab prompt, and on a key press starts a cooldown and briefly freezes her.
 * Update runs the checks each frame in a fixed order: enabled, standing, proximity, then cooldown,
 * and clears the prompt whenever one fails. A networked command and client RPC pair turns the
 * toddler to match the granny's heading and parks its camera at a fixed point. QuickReset later
 * gives that camera back.
 */
using System.Collections.Generic;
using RootMotion;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class HWGrabScript : NetworkBehaviour {
	public bool isEnabled;

	/// <summary>
	/// Setting the property shows or hides the prompt text. Update tests the raw canGrab field
	/// first, so it only touches the text when the prompt is currently on.
	/// </summary>
	public bool CanGrab {
		get {
			return canGrab;
		}
		set {
			canGrab = value;
			if(canGrab) {
				EnableGrabText();
			} else {
				DisableGrabText();
			}
		}
	}
	
	[SerializeField] private Transform grannysHandTr;
	[SerializeField] private Transform grannysHead;

	private ItemManagerScript IMS;

	[SerializeField] private Text grabText;

	[SerializeField] private float grabHeight;
	[SerializeField] private float maxGrabDistance;
	[SerializeField] private float grabAngle;
	/// <summary>
	/// Seconds left before another grab is allowed. Update lowers it every frame while isEnabled is
	/// true, and a grab sets it to 15.
	/// </summary>
	private float grabbingCD;
	private float grabAmount;

	//toddler
	[SerializeField] private ItemManagerScript toddler;
	private Transform toddlerHips;
	
	private bool canGrab;
	private bool isHoldingToddler;
	private bool isThrowing;
    private PlayerTaskController PTC;

    [SerializeField]
    private float maxSprintSpeed;

    private void EnableGrabText() {
		grabText.GetComponent<Text>().text = TextManager.GrabbingText;
		grabText.gameObject.SetActive(true);
    }

	private void DisableGrabText() {
		grabText.gameObject.SetActive(false);
    }
    
	public void GrabToddler() {
	}

	void Update () {
		if(!isLocalPlayer) return;

		if(!isEnabled) {
			if(canGrab) CanGrab = false;
			return;
		}

		grabbingCD -= Time.deltaTime;
		
		if(!CheckIfGrannyIsStanding()) {
			if(canGrab) CanGrab = false;
			return;
		}

		
		// The proximity check runs before the cooldown test, so during cooldown it may set CanGrab
		// true and the next step clears it in the same frame.
		CheckIfToddlerIsCloseEnoughToBeGrabbed();

		if(grabbingCD > 0f) {
			if(canGrab) CanGrab = false;
			return;
		}

		if(canGrab && Input.GetKeyDown(KeyBindings.KickGrandsonKey)) {
			grabbingCD = 15f;
			// On a grab the muscle spring is raised to 1000 and the granny is held still for one
			// second.
			IMS.PM.muscleSpring = 1000f;
			RestricGrannysMovement();
			Invoke("ResetToddlersCameraControl", 2f);
			return;
		}
		}

	bool CheckIfGrannyIsStanding() {
		if(IMS.isStanding && IMS.Puppet.state == BehaviourPuppet.State.Puppet) {
			return true;
		} else
			return false;
	}

	void CheckIfToddlerIsCloseEnoughToBeGrabbed() {
		float grabHeightDif = toddlerHips.position.y - transform.position.y;
		// Only a toddler more than grabHeight above the granny is rejected here; any lower one
		// passes this test.
		if(grabHeightDif > grabHeight) {
			CanGrab = false;
			return;
		}

        float dist = Vector3.Distance(transform.position, toddlerHips.position);
		if(IsToddlerVisible() && dist <= maxGrabDistance) {
			// Both vectors are unit length, so the dot product is the cosine of the angle between
			// the granny's facing and the direction to the toddler. With grabAngle 0.5, the
			// toddler must be within 60 degrees of straight ahead.
			if(Vector3.Dot(transform.forward, (toddler.transform.position - grannysHead.position).normalized) >= grabAngle)
				CanGrab = true;
			else
				CanGrab = false;
		} else {
			CanGrab = false;
		}
	}

	bool IsToddlerVisible() {
		RaycastHit hit;
		Vector3 hitDir = toddlerHips.position - grannysHead.position;
		// The ray runs 6 units from the head on all layers and ignores triggers. The first
		// collider it hits must be tagged Toddler, so any wall or object in between hides the
		// toddler.
		if(Physics.Raycast(grannysHead.position, hitDir, out hit, 6, ~0, QueryTriggerInteraction.Ignore)) {
			if(hit.collider.tag == "Toddler") {
				return true;
            } else {
				return false;
            }
        } else {
			return false;
        }
	}
	
	void RestricGrannysMovement() {
		IMS.CanCharacterMove(false);
		// Cancelling first restarts the one-second timer, so repeated calls never release movement
		// early.
		CancelInvoke("ResetGrannysMovement");
		Invoke("ResetGrannysMovement", 1f);
	}

	void ResetGrannysMovement() {
		IMS.CanCharacterMove(true);
    }

	[Command]
	void CmdRotateToddlerToGranny(string grannyID, string toddlerID) {
		// Runs on the server and forwards both IDs to every client.
		RpcRotateToddlerToGranny(grannyID, toddlerID);
    }

	[ClientRpc]
	void RpcRotateToddlerToGranny(string grannyID, string toddlerID) {
		ItemManagerScript toddler = GameManager.FindPlayerByID(toddlerID);
		ItemManagerScript granny = GameManager.FindPlayerByID(grannyID);
		// Only the toddler's own client locks its movement and schedules QuickReset after 0.85
		// seconds. The rotation and camera changes below run on every client.
		if(toddler.isLocalPlayer) {
			toddler.CanCharacterMove(false);
			Invoke("QuickReset", 0.85f);
        }

		toddler.transform.rotation = granny.transform.rotation;
		CameraController camController = toddler.GetComponent<ItemManagerScript>().cam.GetComponent<CameraController>();
		camController.enabled = false;
		camController.rotateAlways = false;
		camController.transform.position = toddler.transform.Find("KickingCameraPosition").position;
		camController.transform.rotation = toddler.transform.Find("KickingCameraPosition").rotation;
	}

	void QuickReset() {
		// Uses the serialized toddler if it is set; otherwise it re-enables the camera controller
		// of every player tagged Toddler in GameManager.playersList.
		if(toddler != null) {
			CameraController cameraController = toddler.cam.GetComponent<CameraController>();
			cameraController.enabled = true;
			toddler.cam.GetComponent<CameraController>().rotateAlways = true;
		}
		else {
			foreach(KeyValuePair<string, ItemManagerScript> player in GameManager.playersList) {
				if(player.Value.tag == "Toddler") {
					ItemManagerScript toddler = player.Value;
					CameraController cameraController = toddler.cam.GetComponent<CameraController>();
					cameraController.enabled = true;
					toddler.cam.GetComponent<CameraController>().rotateAlways = true;
                }
            }
        }
    }
}
