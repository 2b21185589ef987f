/*
 * Lets the local player grab the nearest "Toddler"-tagged player, tear off an arm, then a
 * shoulder, then the head over repeated grabs, and separately runs a timed "insanity" effect that
 * darkens the scene. Update on the local player checks standing state, the nearest toddler,
 * height, distance, line of sight and facing to set CanGrab, which shows or hides the prompt. On a
 * key press it records both player IDs and starts a 15-second cooldown. Command/ClientRpc pairs
 * then make every client turn the toddler, fire the animation trigger and switch PuppetMaster
 * mode. GrabToddler attaches the toddler to the hand; ReleaseToddler picks what to remove from
 * grabAmount. Delayed steps use Invoke by method name, so those methods must keep their names.
 */
using System.Collections;
using System.Collections.Generic;
using RootMotion.Demos;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GrabToddlerScript : NetworkBehaviour
{
	/// <summary>
	/// Gates both GrabToddler and Update; while false, Update only hides the prompt.
	/// </summary>
	public bool isEnabled;
	public GameObject toddlersHeadPrefab;
	public GameObject toddlersArmPrefab;
	public GameObject toddlersShoulderPrefab;
	private GameObject toddlersArmInstance;
	[SerializeField]
	private Transform grannysHandTr;
	[SerializeField]
	private Transform grannysHead;
	public AudioClip[] neckCrackingAudioClips;
	public AudioClip boneSnappingClip;
	public AudioClip[] chompingAudio;
	public AudioClip creepyBackgroundMusic;
	public Color ambientDarknessColor;
	public Material insanityEyeMat;
	private ItemManagerScript IMS;
	[SerializeField]
	private Text grabText;
	[SerializeField]
	private float grabHeight;
	[SerializeField]
	private float maxGrabDistance;
	[SerializeField]
	private float grabAngle;
	/// <summary>
	/// Seconds left before another grab may start; set to 15 per grab and counted down only while
	/// isEnabled is true.
	/// </summary>
	private float grabbingCD;
	/// <summary>
	/// Count of completed releases: ReleaseToddler treats 0 as arm, 1 as shoulder and 2 as head,
	/// then increments it; DropToddlersLimb disables this component once it reaches 3.
	/// </summary>
	private float grabAmount;
	[SerializeField]
	private ItemManagerScript toddler;
	private Transform toddlerHips;
	private bool canGrab;
	private bool isHoldingToddler;
	private bool isThrowing;
	private PlayerTaskController PTC;
	[SerializeField]
	private float maxSprintSpeed;
	[SerializeField]
	private float secondsUntilInsane;
	private AudioSource audioSource;
	/// <summary>
	/// Filled by Update on the grabbing client and by RpcGrabToddler on every client, so release,
	/// sprint reset and camera reset can look the pair up anywhere.
	/// </summary>
	private string grannyToResetID;
	private string toddlerToResetID;
	/// <summary>
	/// Stays non-null once started, so BeginInsanity takes effect only once.
	/// </summary>
	private Coroutine InsanityCoroutine;

	/// <summary>
	/// Assigning shows or hides the prompt; Update checks canGrab before clearing it to skip
	/// redundant calls.
	/// </summary>
	public bool CanGrab
	{
		get
		{
			return canGrab;
		}
		set
		{
			canGrab = value;
			if (canGrab)
			{
				EnableGrabText();
			}
			else
			{
				DisableGrabText();
			}
		}
	}

	private void EnableGrabText()
	{
		grabText.GetComponent<Text>().text = TextManager.GrabbingText;
		grabText.gameObject.SetActive(true);
	}

	private void DisableGrabText()
	{
		grabText.gameObject.SetActive(false);
	}

	public void NeckCrack(int index)
	{
		// index must fall within neckCrackingAudioClips or the lookup throws.
		audioSource.PlayOneShot(neckCrackingAudioClips[index], 0.35f);
	}

	public void PlayChompingAudio()
	{
		// The integer Random.Range excludes its upper bound, so the index is always a valid clip
		// unless the array is empty.
		int clipIndex = Random.Range(0, chompingAudio.Length);
		audioSource.PlayOneShot(chompingAudio[clipIndex], 1f);
	}

	public void GrabToddler()
	{
		// Only the owning client sends, passing the IDs recorded when the grab started in Update.
		if (isEnabled && isLocalPlayer)
		{
			CmdGrabToddler(transform.forward, grannyToResetID, toddlerToResetID);
		}
	}

	/// <summary>
	/// Runs on the server and fans out to all clients, so each one applies the same ragdoll changes
	/// locally.
	/// </summary>
	[Command]
	private void CmdGrabToddler(Vector3 dir, string grannyThatIsGrabbing, string toddlerToGrab)
	{
		RpcGrabToddler(dir, grannyThatIsGrabbing, toddlerToGrab);
	}

	[ClientRpc]
	private void RpcGrabToddler(Vector3 dir, string grannyThatIsGrabbing, string toddlerToGrab)
	{
		// Stored here so ReleaseToddler works on clients that never ran the grabbing Update.
		grannyToResetID = grannyThatIsGrabbing;
		toddlerToResetID = toddlerToGrab;
		GetComponent<Animator>().speed = 1f;
		GetComponent<Animator>().SetFloat("AnimationSpeed", 1f);
		GetComponent<GrannySprintScript>().sprintCD = 5f;
		GetComponent<GrannySprintScript>().ResetSprint();

		ItemManagerScript toddlerInstance = GameManager.FindPlayerByID(toddlerToGrab);
		ItemManagerScript grannyInstance = GameManager.FindPlayerByID(grannyThatIsGrabbing);
		toddlerInstance.GetComponent<AudioController>().PlayTakeDamageAudioClip();
		// Sets the LimbDetection cooldown to 4 on both players.
		toddlerInstance.GetComponent<LimbDetection>().limbCheckCD = 4f;
		grannyInstance.GetComponent<LimbDetection>().limbCheckCD = 4f;

		Grab grab = null;
		// Both rigs run 100 solver iterations while held; ReleaseToddler restores 12.
		grannyInstance.PM.solverIterationCount = 100;
		// Finds the Grab under forearm_R and disables that muscle's colliders so the hand does not
		// collide with the toddler; if no muscle has that name, grab stays null and ForceGrab
		// throws.
		foreach (Muscle muscle in grannyInstance.PM.muscles)
		{
			if (muscle.name == "forearm_R")
			{
				grab = muscle.transform.GetComponentInChildren<Grab>();
				muscle.DisableColliders();
			}
			muscle.ClearVelocities();
		}

		Transform grabTarget = null;
		toddlerInstance.PM.solverIterationCount = 100;
		foreach (Muscle muscle in toddlerInstance.PM.muscles)
		{
			// The grab target is the grandchild of upper_arm_L; colliders on the muscle, its child
			// and that grandchild are all turned off.
			if (muscle.name == "upper_arm_L")
			{
				muscle.DisableColliders();
				grabTarget = muscle.transform.GetChild(0).GetChild(0);
				muscle.transform.GetChild(0).GetComponent<Collider>().enabled = false;
				muscle.transform.GetChild(0).GetChild(0).GetComponent<Collider>().enabled = false;
			}
			muscle.ClearVelocities();
		}

		// The toddler is teleported to the hand before ForceGrab so the grab closes at the hand;
		// sprinting stays off until ResetSprintingScript runs.
		toddlerInstance.PM.Teleport(grannysHandTr.position, Quaternion.identity, false);
		grannyInstance.GetComponent<GrannySprintScript>().enabled = false;
		grab.ForceGrab(grabTarget);
	}

	/// <summary>
	/// 0 makes every muscle of the player whose ID equals this object's name kinematic; any other
	/// value makes them dynamic.
	/// </summary>
	private void SetMusclesToKinematic(int isKinematic)
	{
		ItemManagerScript player = GameManager.FindPlayerByID(name);
		if (isKinematic == 0)
		{
			foreach (Muscle muscle in player.PM.muscles)
			{
				muscle.rigidbody.isKinematic = true;
			}
		}
		else
		{
			foreach (Muscle muscle in player.PM.muscles)
			{
				muscle.rigidbody.isKinematic = false;
			}
		}
	}

	/// <summary>
	/// Releases whatever this player's forearm_R Grab holds; a missing player logs its name and
	/// returns.
	/// </summary>
	public void OnUnpinned()
	{
		ItemManagerScript player = GameManager.FindPlayerByID(name);
		Grab grab = null;
		if (player == null)
		{
			Debug.LogError(name);
			return;
		}

		foreach (Muscle muscle in player.PM.muscles)
		{
			if (muscle.name == "forearm_R")
			{
				grab = muscle.transform.GetComponentInChildren<Grab>();
				break;
			}
		}
		if (grab.grabbedObject != null)
		{
			grab.ReleaseGrab();
		}
	}

	public void ReleaseToddler()
	{
		// Depends on the IDs set by Update or RpcGrabToddler; if neither has run, these lookups
		// fail.
		ItemManagerScript toddlerInstance = GameManager.FindPlayerByID(toddlerToResetID);
		ItemManagerScript grannyInstance = GameManager.FindPlayerByID(grannyToResetID);
		toddlerInstance.GetComponent<AudioController>().PlayTakeDamageAudioClip();

		Grab grab = null;
		foreach (Muscle muscle in grannyInstance.PM.muscles)
		{
			if (muscle.name == "forearm_R")
			{
				grab = muscle.transform.GetComponentInChildren<Grab>();
				// The forearm's muscle colliders stay disabled but its first child's collider is
				// turned back on; every toddler collider is restored.
				muscle.DisableColliders();
				muscle.transform.GetChild(0).GetComponent<Collider>().enabled = true;
			}
			muscle.ClearVelocities();
		}
		foreach (Muscle muscle in toddlerInstance.PM.muscles)
		{
			muscle.EnableColliders();
			muscle.ClearVelocities();
		}
		grannyInstance.PM.solverIterationCount = 12;
		toddlerInstance.PM.solverIterationCount = 12;

		// Trace: first release (0) removes the arm, second (1) the shoulder, third (2) the head,
		// and a fourth (3) removes nothing.
		if (grabAmount <= 1f)
		{
			RipOffArm(toddlerInstance);
		}
		else if (grabAmount == 2f)
		{
			RipOffHead(toddlerInstance);
		}

		// Restarts the 1.5-second timer that re-enables the sprint script.
		CancelInvoke("ResetSprintingScript");
		Invoke("ResetSprintingScript", 1.5f);
		grab.ReleaseGrab();
		// Only the server's instance reports the task, so it is counted once.
		if (GameManager.FindLocalPlayer().isServer)
		{
			GrannyTaskManager.instance.OnMainTaskCompleted();
		}
		if (isLocalPlayer)
		{
			// Restores the spring from the 1000 set when the grab began.
			IMS.PM.muscleSpring = 100f;
		}
		audioSource.PlayOneShot(boneSnappingClip, 1f);
		// Incremented last so the rip methods see the number of earlier releases.
		grabAmount++;
	}

	private void RipOffArm(ItemManagerScript toddlerInstance)
	{
		// Drops any held item so the limb can take its place in the hand.
		if (IMS.equippedItem != null)
		{
			IMS.equippedItem.DropObject();
			IMS.equippedItem = null;
		}

		// Parts are found by exact name; a missing child makes Find return null and the next call
		// throws.
		Transform skinMesh = toddlerInstance.transform.Find("NewToddlerSkinMesh");
		Transform[] bones = skinMesh.Find("Unity_compliant_skeleton_001").GetComponentsInChildren<Transform>();
		// At 0 the first child of upper_arm_L is shown and the loop stops; at 1 that child is
		// hidden and the first child of shoulder_L is shown, scanning every bone.
		foreach (Transform bone in bones)
		{
			if (grabAmount == 0f)
			{
				if (bone.name == "upper_arm_L")
				{
					bone.GetChild(0).gameObject.SetActive(true);
					break;
				}
			}
			else if (grabAmount == 1f)
			{
				if (bone.name == "upper_arm_L")
				{
					bone.GetChild(0).gameObject.SetActive(false);
				}
				if (bone.name == "shoulder_L")
				{
					bone.GetChild(0).gameObject.SetActive(true);
				}
			}
		}

		if (grabAmount == 0f)
		{
			skinMesh.Find("LeftArm").gameObject.SetActive(false);
			skinMesh.Find("LeftHand").gameObject.SetActive(false);
		}
		else if (grabAmount == 1f)
		{
			skinMesh.Find("Shoulder").gameObject.SetActive(false);
		}

		// Only the server creates and spawns the limb; it is made kinematic, parented to the hand,
		// and given its local pose after spawning.
		if (isServer)
		{
			GameObject limb;
			if (grabAmount == 0f)
			{
				limb = Instantiate(toddlersArmPrefab, grannysHandTr.position, grannysHandTr.rotation, null);
			}
			else
			{
				limb = Instantiate(toddlersShoulderPrefab, grannysHandTr.position, grannysHandTr.rotation, null);
			}
			limb.GetComponent<Rigidbody>().isKinematic = true;
			limb.transform.SetParent(grannysHandTr);
			NetworkServer.Spawn(limb);
			limb.transform.localPosition = new Vector3(-0.76f, 0.39f, 0.31f);
			limb.transform.localEulerAngles = new Vector3(-21.716f, 36.279f, 75.554f);
		}

		// The toddler team's task completes only on the first removal.
		if (isServer && grabAmount == 0f)
		{
			ToddlerTaskManager.instance.OnMainTaskCompleted();
		}

		// Every client except the grabber's plays the "OnFire" effect on the toddler for 3
		// seconds.
		if (!isLocalPlayer)
		{
			toddlerInstance.PlayAnimationEffect("OnFire", 3f, toddlerInstance.name);
		}
		LevelManager.instance.GetComponent<Level3Script>().StartBleedOutTimer();
		// After 3 seconds the limb is picked up as an item by DropToddlersLimb.
		Invoke("DropToddlersLimb", 3f);
	}

	private void RipOffHead(ItemManagerScript toddlerInstance)
	{
		Transform skinMesh = toddlerInstance.transform.Find("NewToddlerSkinMesh");
		skinMesh.Find("Head").gameObject.SetActive(false);
		skinMesh.Find("Eyes").gameObject.SetActive(false);

		// Shows chest1's first child and gives each client its own head in the hand, with the same
		// pose as the limbs and no NetworkServer.Spawn.
		Transform[] bones = skinMesh.Find("Unity_compliant_skeleton_001").GetComponentsInChildren<Transform>();
		foreach (Transform bone in bones)
		{
			if (bone.name == "chest1")
			{
				bone.GetChild(0).gameObject.SetActive(true);
				GameObject head = Instantiate(toddlersHeadPrefab, grannysHandTr.position, grannysHandTr.rotation);
				head.transform.SetParent(grannysHandTr);
				head.transform.localScale = new Vector3(1.238011f, 1.238011f, 1.238011f);
				head.transform.localPosition = new Vector3(-0.76f, 0.39f, 0.31f);
				head.transform.localEulerAngles = new Vector3(-21.716f, 36.279f, 75.554f);
				head.GetComponent<Rigidbody>().isKinematic = true;
				break;
			}
		}

		// Marks the toddler dead and stops it from getting back up.
		toddlerInstance.PM.state = PuppetMaster.State.Dead;
		toddlerInstance.Puppet.canGetUp = false;
		Invoke("DropToddlersLimb", 6f);
	}

	private void ResetSprintingScript()
	{
		// Re-enables the sprint script that RpcGrabToddler turned off.
		ItemManagerScript granny = GameManager.FindPlayerByID(grannyToResetID).GetComponent<ItemManagerScript>();
		granny.GetComponent<GrannySprintScript>().enabled = true;
	}

	private void DropToddlersLimb()
	{
		// Bodies under the hand with a "LeftArm" or "Shoulder" child are equipped and picked up
		// through CmdPickUpObject; anything else, such as the head, is unparented and falls.
		Rigidbody[] bodies = grannysHandTr.GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody body in bodies)
		{
			if (body.transform.Find("LeftArm") != null || body.transform.Find("Shoulder") != null)
			{
				IMS.equippedItem = body.GetComponent<IHoldable>();
				IMS.CmdPickUpObject(body.name, name);
			}
			else
			{
				body.isKinematic = false;
				body.transform.SetParent(null);
			}
		}
		// After the third release the component disables itself, which also stops Update.
		if (grabAmount >= 3f)
		{
			enabled = false;
		}
	}

	private void Start()
	{
		PTC = GetComponent<PlayerTaskController>();
		audioSource = GetComponent<AudioSource>();
		IMS = GetComponent<ItemManagerScript>();
		// Replaces the serialized grabText with the one found under Canvas/GrabbingText.
		grabText = IMS.transform.Find("Canvas").Find("GrabbingText").GetComponent<Text>();
	}

	/// <summary>
	/// Jumps straight to full insanity and a sprint speed of 4.5.
	/// </summary>
	public void HalloweenLevelTest()
	{
		IMS.animator.SetFloat("Insanity", 100f);
		GetComponent<GrannySprintScript>().IncreaseSprintingSpeed(4.5f);
	}

	/// <summary>
	/// The music switch is scheduled one second after the ramp's duration; the head twitch plays on
	/// animator layer 3.
	/// </summary>
	public void BeginInsanity()
	{
		if (InsanityCoroutine == null)
		{
			CancelInvoke("SwitchToCreepyMusic");
			Invoke("SwitchToCreepyMusic", secondsUntilInsane + 1f);
			GetComponent<Animator>().Play("Head Twitch", 3);
			InsanityCoroutine = StartCoroutine(TurningInsane());
			transform.Find("GrannySkinnedMeshRenderer").Find("Eyes").GetComponent<SkinnedMeshRenderer>().material = insanityEyeMat;
		}
	}

	/// <summary>
	/// Ramps Insanity from 0 to 1 over secondsUntilInsane while fading music and lights linearly.
	/// Example with 10 seconds: at 5 seconds Insanity is 0.5, sprint speed is 2.35 + 0.35 = 2.7,
	/// and music and light intensity are at half their start values.
	/// </summary>
	private IEnumerator TurningInsane()
	{
		float elapsed = 0f;
		float remaining = secondsUntilInsane;
		AudioSource music = NetworkController.instance.GetComponent<AudioSource>();
		float startVolume = music.volume;
		Light directionalLight = null;
		float directionalIntensity = 0f;
		Dictionary<string, float> pointLightIntensities = new Dictionary<string, float>();
		Dictionary<string, Light> pointLights = new Dictionary<string, Light>();

		// Lights are matched by exact name; point lights get keys "Point Light0", "Point Light1"
		// and so on, so equal names stay distinct. Without a "Directional Light", directionalLight
		// stays null and the loop throws.
		foreach (Light sceneLight in FindObjectsOfType<Light>())
		{
			if (sceneLight.name == "Directional Light")
			{
				directionalLight = sceneLight;
				directionalIntensity = directionalLight.intensity;
			}
			else if (sceneLight.name == "Point Light")
			{
				string key = sceneLight.name + pointLights.Count;
				pointLightIntensities.Add(key, sceneLight.intensity);
				pointLights.Add(key, sceneLight);
			}
		}

		// Ends once the animator's Insanity reaches 1, which happens when elapsed reaches
		// secondsUntilInsane.
		while (IMS.animator.GetFloat("Insanity") < 1f)
		{
			elapsed += Time.deltaTime;
			float insanity = elapsed / secondsUntilInsane;
			IMS.animator.SetFloat("Insanity", insanity);
			float extraSpeed = 0.7f * insanity;
			GetComponent<GrannySprintScript>().IncreaseSprintingSpeed(2.35f + extraSpeed);

			remaining -= Time.deltaTime;
			music.volume = remaining / secondsUntilInsane * startVolume;
			directionalLight.intensity = remaining / secondsUntilInsane * directionalIntensity;
			foreach (KeyValuePair<string, Light> pointLight in pointLights)
			{
				pointLight.Value.intensity = remaining / secondsUntilInsane * pointLightIntensities[pointLight.Key];
			}

			// Each frame moves the ambient colour a small fraction toward ambientDarknessColor, so
			// it approaches that colour gradually.
			RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, ambientDarknessColor, Time.deltaTime * 2.5f / secondsUntilInsane);
			yield return null;
		}
		yield return null;
	}

	private void SwitchToCreepyMusic()
	{
		AudioSource music = NetworkController.instance.GetComponent<AudioSource>();
		music.Stop();
		music.clip = creepyBackgroundMusic;
		music.Play();
		// Volume comes from the saved preference, or 0.5 when none is saved.
		if (PlayerPrefs.HasKey("BackgroundMusicVolume"))
		{
			music.volume = PlayerPrefs.GetFloat("BackgroundMusicVolume");
		}
		else
		{
			music.volume = 0.5f;
		}
	}

	private void Update()
	{
		if (!isLocalPlayer)
		{
			return;
		}

		// Every early return that fails a check also hides the prompt, except when no toddler
		// exists, which leaves canGrab as it was.
		if (!isEnabled)
		{
			if (canGrab)
			{
				CanGrab = false;
			}
			return;
		}

		grabbingCD -= Time.deltaTime;
		if (!CheckIfGrannyIsStanding())
		{
			if (canGrab)
			{
				CanGrab = false;
			}
			return;
		}

		if (!CheckIfAToddlerIsInTheCurrentGame())
		{
			return;
		}
		CheckIfToddlerIsCloseEnoughToBeGrabbed();

		// The proximity check still runs during cooldown, but the prompt is forced off afterwards.
		if (grabbingCD > 0f)
		{
			if (canGrab)
			{
				CanGrab = false;
			}
		}
		else if (canGrab && Input.GetKeyDown(KeyBindings.KickGrandsonKey))
		{
			// Starts a grab: stores the IDs, sets the cooldown to 15, stiffens the rig, freezes
			// movement for 1 second, turns the toddler, plays the animation, and restores the
			// toddler's camera after 2 seconds; the attach itself happens when GrabToddler is
			// called.
			grannyToResetID = name;
			toddlerToResetID = toddler.name;
			grabbingCD = 15f;
			IMS.PM.muscleSpring = 1000f;
			RestricGrannysMovement();
			CmdRotateToddlerToGranny(grannyToResetID, toddlerToResetID);
			PlayGrabbingAnimation();
			Invoke("ResetToddlersCameraControl", 2f);
		}
	}

	private bool CheckIfGrannyIsStanding()
	{
		return IMS.isStanding && IMS.Puppet.state == BehaviourPuppet.State.Puppet;
	}

	private bool CheckIfAToddlerIsInTheCurrentGame()
	{
		// Follows whichever Toddler is closest, caching its hip transform only when it changes.
		ItemManagerScript closestToddler = GameManager.FindClosestPlayerByTag(transform.position, "Toddler");
		if (closestToddler != null)
		{
			if (toddler != closestToddler)
			{
				toddler = closestToddler;
				toddlerHips = toddler.HipRagdoll.transform;
			}
			return true;
		}
		return false;
	}

	private void CheckIfToddlerIsCloseEnoughToBeGrabbed()
	{
		// Rejects a toddler whose hips sit more than grabHeight above this player; any depth below
		// passes.
		float heightDifference = toddlerHips.transform.position.y - transform.position.y;
		if (heightDifference > grabHeight)
		{
			CanGrab = false;
			return;
		}

		float distance = Vector3.Distance(transform.position, toddlerHips.transform.position);
		if (IsToddlerVisible() && distance <= maxGrabDistance)
		{
			// grabAngle is a cosine threshold on the head-to-toddler direction: 0.7 allows about
			// 45 degrees either side of forward, and 1 allows only straight ahead.
			CanGrab = Vector3.Dot(transform.forward, (toddler.transform.position - grannysHead.position).normalized) >= grabAngle;
		}
		else
		{
			CanGrab = false;
		}
	}

	private bool IsToddlerVisible()
	{
		RaycastHit hit;
		Vector3 direction = toddlerHips.transform.position - grannysHead.position;
		// Casts 6 units from the head toward the hips, ignoring triggers; the toddler counts as
		// visible only if the first hit is tagged Toddler, so anything beyond 6 units fails
		// whatever maxGrabDistance is.
		if (Physics.Raycast(grannysHead.position, direction, out hit, 6f, Physics.AllLayers, QueryTriggerInteraction.Ignore))
		{
			return hit.collider.tag == "Toddler";
		}
		return false;
	}

	private void RestricGrannysMovement()
	{
		// Cancelling first keeps only one pending restore, so movement returns 1 second after the
		// latest call.
		IMS.CanCharacterMove(false);
		CancelInvoke("ResetGrannysMovement");
		Invoke("ResetGrannysMovement", 1f);
	}

	private void ResetGrannysMovement()
	{
		IMS.CanCharacterMove(true);
	}

	[Command]
	private void CmdRotateToddlerToGranny(string grannyID, string toddlerID)
	{
		RpcRotateToddlerToGranny(grannyID, toddlerID);
	}

	[ClientRpc]
	private void RpcRotateToddlerToGranny(string grannyID, string toddlerID)
	{
		ItemManagerScript toddlerInstance = GameManager.FindPlayerByID(toddlerID);
		ItemManagerScript grannyInstance = GameManager.FindPlayerByID(grannyID);
		// Only the toddler's owner loses movement, for 0.85 seconds; on every client the toddler
		// is turned to match the grabber and its camera is fixed at "KickingCameraPosition".
		if (toddlerInstance.isLocalPlayer)
		{
			toddlerInstance.CanCharacterMove(false);
			Invoke("QuickReset", 0.85f);
		}
		toddlerInstance.transform.rotation = grannyInstance.transform.rotation;

		RootMotion.CameraController cameraController = toddlerInstance.GetComponent<ItemManagerScript>().cam.GetComponent<RootMotion.CameraController>();
		cameraController.enabled = false;
		cameraController.rotateAlways = false;
		cameraController.transform.position = toddlerInstance.transform.Find("KickingCameraPosition").position;
		cameraController.transform.rotation = toddlerInstance.transform.Find("KickingCameraPosition").rotation;
	}

	/// <summary>
	/// The toddler field is set only by Update on the grabbing client, so elsewhere this falls back
	/// to re-enabling the camera of every Toddler-tagged player.
	/// </summary>
	private void QuickReset()
	{
		if (toddler != null)
		{
			RootMotion.CameraController cameraController = toddler.cam.GetComponent<RootMotion.CameraController>();
			cameraController.enabled = true;
			toddler.cam.GetComponent<RootMotion.CameraController>().rotateAlways = true;
		}
		else
		{
			foreach (KeyValuePair<string, ItemManagerScript> player in GameManager.playersList)
			{
				if (player.Value.tag == "Toddler")
				{
					ItemManagerScript toddlerInstance = player.Value;
					RootMotion.CameraController cameraController = toddlerInstance.cam.GetComponent<RootMotion.CameraController>();
					cameraController.enabled = true;
					toddlerInstance.cam.GetComponent<RootMotion.CameraController>().rotateAlways = true;
				}
			}
		}
	}

	/// <summary>
	/// Invoked 2 seconds after a grab starts on the grabbing client.
	/// </summary>
	private void ResetToddlersCameraControl()
	{
		CmdResetToddlersCameraControl(grannyToResetID, toddlerToResetID);
	}

	[Command]
	private void CmdResetToddlersCameraControl(string grannyID, string toddlerID)
	{
		RpcResetToddlersCameraControl(grannyID, toddlerID);
	}

	[ClientRpc]
	private void RpcResetToddlersCameraControl(string grannyID, string toddlerID)
	{
		ItemManagerScript toddlerInstance = GameManager.FindPlayerByID(toddlerID);
		// Movement returns only for the toddler's owner; the camera controller is re-enabled on
		// every client.
		if (toddlerInstance.isLocalPlayer)
		{
			toddlerInstance.CanCharacterMove(true);
		}
		RootMotion.CameraController cameraController = toddlerInstance.cam.GetComponent<RootMotion.CameraController>();
		cameraController.enabled = true;
		toddlerInstance.cam.GetComponent<RootMotion.CameraController>().rotateAlways = true;
	}

	/// <summary>
	/// Switches the rig to kinematic, faces the toddler and fires the trigger, then returns it to
	/// active after 2 seconds.
	/// </summary>
	private void PlayGrabbingAnimation()
	{
		SetPuppetMasterMode(true, name);
		RotateTowardsToddler();
		CmdSyncTriggerCall(name);
		Invoke("DisableKinematicMode", 2f);
	}

	[Command]
	private void CmdSyncTriggerCall(string playerID)
	{
		RpcSyncTriggerCall(playerID);
	}

	[ClientRpc]
	private void RpcSyncTriggerCall(string playerID)
	{
		// The trigger is set on the animator held by that player's GrannyKickingScript.
		GrannyKickingScript kickingScript = GameManager.FindPlayerByID(playerID).GetComponent<GrannyKickingScript>();
		kickingScript.animator.SetTrigger("GrabToddler");
	}

	private void DisableKinematicMode()
	{
		SetPuppetMasterMode(false, name);
	}

	private void RotateTowardsToddler()
	{
		Vector3 direction = toddler.transform.position - transform.position;
		Quaternion lookRotation = Quaternion.LookRotation(direction, Vector3.up);
		transform.rotation = lookRotation;
		// Keeps only the yaw so the player turns without tilting.
		transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);
	}

	/// <summary>
	/// Sends the mode through the server so all clients apply it.
	/// </summary>
	private void SetPuppetMasterMode(bool isKinematic, string playerID)
	{
		CmdSyncPuppetMasterMode(isKinematic, playerID);
	}

	[Command]
	private void CmdSyncPuppetMasterMode(bool isKinematic, string playerID)
	{
		RpcSyncPuppetMasterMode(isKinematic, playerID);
	}

	[ClientRpc]
	private void RpcSyncPuppetMasterMode(bool isKinematic, string playerID)
	{
		ItemManagerScript player = GameManager.FindPlayerByID(playerID);
		if (isKinematic)
		{
			player.PM.mode = PuppetMaster.Mode.Kinematic;
		}
		else
		{
			player.PM.mode = PuppetMaster.Mode.Active;
		}
	}
}
