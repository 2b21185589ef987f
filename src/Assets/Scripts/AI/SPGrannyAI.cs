/*
 * Drives a computer-controlled character through a per-frame state machine in Update: walking to
 * task items, chasing and kicking the toddler, shooting an equipped weapon, walking to health
 * pickups, fetching weapons, and freezing in place. Events from the task manager start coroutines
 * that choose currentTaskObject and then call OnPursueTask, which points the AIPath at it.
 * MoveToTarget turns the body along the path and drives the third-person control's forward input.
 * Damage, toddler-hit, kick-finished and lose-balance events from sibling components feed into the
 * same aiState field. Update spots a state change by comparing aiState with oldAIState, and
 * leaving FREEZEMOVEMENT that way restores the animation speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityStandardAssets.Characters.ThirdPerson;

public class SPGrannyAI : MonoBehaviour
{
	public enum AIState
	{
		FINDWEAPON,
		KICK,
		SHOOT,
		THROW,
		PURSUETASK,
		FINDHEALTH,
		FREEZEMOVEMENT
	}

	private SPIMS IMS;

	private Animator animator;

	private Pathfinding.AIPath aIPath;

	/// <summary>
	/// The item being walked to. The search coroutines set it, and ProgressTask clears it when
	/// pills are collected. OnPursueTask copies it into aIPath.target.
	/// </summary>
	public Transform currentTaskObject;

	public GameObject granny;

	public GameObject toddler;

	private Rigidbody rb;

	private SPThirdPersonUserControl userControler;

	private SPHealthScript healthScript;

	private SPGrannyKickingScript kickScript;

	private SPGrannySprintScript sprintScript;

	public LayerMask taskRaycastLayerMask;

	/// <summary>
	/// Door colliders whose collisions with this body are currently ignored.
	/// ResetCollisionWithDoors restores them all together.
	/// </summary>
	private List<Collider> listOfDoors = new List<Collider>();

	/// <summary>
	/// Doors opened by ProgressTask on the way to a task. CloseDoors shuts them shortly afterwards.
	/// </summary>
	private List<SPDoorScript> listOfDoorsToClose = new List<SPDoorScript>();

	/// <summary>
	/// Seconds left before giving up a chase: 4 for KICK and 15 for SHOOT.
	/// </summary>
	private float chaseDuration;

	private bool canRotate;

	/// <summary>
	/// A latch with hysteresis. It is set at energy &gt;= 100 with more than 6 units left, and
	/// cleared at energy &lt;= 5 or under 4 units left. Between those thresholds it keeps its last
	/// value.
	/// </summary>
	private bool sprintUntilNoEnergy;

	public AIState aiState;

	private AIState oldAIState;

	/// <summary>
	/// Update calls this before it copies aiState into oldAIState, so oldAIState still holds the
	/// state being left.
	/// </summary>
	private void OnAIStateChanged()
	{
		if (oldAIState == AIState.FREEZEMOVEMENT)
		{
			OnFreezeEnd();
		}
	}

	private void Awake()
	{
		IMS = GetComponent<SPIMS>();
		animator = GetComponent<Animator>();
		healthScript = GetComponent<SPHealthScript>();
		kickScript = GetComponent<SPGrannyKickingScript>();
		sprintScript = GetComponent<SPGrannySprintScript>();
		aIPath = GetComponent<Pathfinding.AIPath>();
		rb = GetComponent<Rigidbody>();
		userControler = GetComponent<SPThirdPersonUserControl>();
		// currentTaskObject may still be null here. Update returns early while aIPath.target is
		// null, so nothing moves until a task search assigns one.
		OnPursueTask();
	}

	private void Start()
	{
		SPGrannyTaskManager.instance.NewTaskEvent.AddListener(NewTask);
		healthScript.TakeDamageEvent.AddListener(OnTakeDamage);
		kickScript.OnKickingAnimFinished.AddListener(OnKickingAnimFinished);
		IMS.ToddlerAffectedEvent.AddListener(OnToddlerAffected);
		IMS.Puppet.onLoseBalance.unityEvent.AddListener(OnLoseBalance);
		// With skipDementia set, the dementia phase is bypassed and the pick-up task search starts
		// at once. Otherwise the dementia event starts the first search.
		if (!SPGrannyTaskManager.instance.skipDementia)
		{
			SPGrannyTaskManager.instance.DementiaTaskEvent.AddListener(NewDementia);
		}
		else
		{
			NewTask();
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		// An Interactable with a "Tiki" child is made non-kinematic, so the bump can push it
		// physically.
		if (collision.gameObject.tag == "Interactable")
		{
			Transform interactable = collision.transform;
			if (interactable.childCount >= 1 && interactable.Find("Tiki") != null)
			{
				interactable.GetComponent<Rigidbody>().isKinematic = false;
			}
		}
		else
		{
			if (collision.gameObject.tag != "Door")
			{
				return;
			}
			// Any door piece hit is shut if open and then passed through. Its collision is ignored
			// until the shared timer restores it.
			if (collision.transform.root.tag == "Door")
			{
				SPDoorScript door = collision.transform.root.GetComponent<SPDoorScript>();
				if (door.GetComponent<Animator>().GetBool("Open"))
				{
					door.GetComponent<Animator>().SetBool("Open", value: false);
				}
			}
			Physics.IgnoreCollision(GetComponent<Collider>(), collision.collider, ignore: true);
			listOfDoors.Add(collision.collider);
			// Each new door hit restarts the 5 s timer. Doors hit at t=0 and t=3 are both restored
			// together at t=8.
			CancelInvoke("ResetCollisionWithDoors");
			Invoke("ResetCollisionWithDoors", 5f);
		}
	}

	private void ResetCollisionWithDoors()
	{
		foreach (Collider doorCollider in listOfDoors)
		{
			Physics.IgnoreCollision(GetComponent<Collider>(), doorCollider, ignore: false);
		}
		listOfDoors.Clear();
	}

	private void CloseDoors()
	{
		foreach (SPDoorScript door in listOfDoorsToClose)
		{
			// The null check skips door objects that were destroyed while queued.
			if (door != null && door.GetComponent<Animator>().GetBool("Open"))
			{
				door.GetComponent<Animator>().SetBool("Open", value: false);
			}
		}
		listOfDoorsToClose.Clear();
	}

	/// <summary>
	/// When the ragdoll loses balance, any equipped shootable is reset so it does not keep an
	/// aiming or firing state.
	/// </summary>
	private void OnLoseBalance()
	{
		if (IMS.equippedItem != null)
		{
			if (IMS.equippedItem.Tr.GetComponent<SPShootableObject>())
			{
				IMS.equippedItem.Tr.GetComponent<SPShootableObject>().ResetObject();
			}
		}
	}

	private void OnToddlerAffected()
	{
		if (IMS.equippedItem.Tr.GetComponent<SPShootableObject>() != null)
		{
			// Every toddler hit costs half of the weapon's full ammo. With maxAmmo 10, each hit
			// removes 5.
			IMS.equippedItem.Tr.GetComponent<SPShootableObject>().ammo -= IMS.equippedItem.Tr.GetComponent<SPShootableObject>().maxAmmo / 2f;
			if (IMS.equippedItem.Tr.GetComponent<SPTaser>())
			{
				OnFreezeMovement();
				Invoke("EndShooting", 1.5f);
				// A kick is queued only if the cooldown will have run out by the time the freeze
				// ends, that is when kickingCD <= 1.5. EndShooting returns to PURSUETASK, and that
				// state change ends the freeze.
				if (kickScript.kickingCD - 1.5f <= 0f)
				{
					Invoke("SwitchToKickState", 1.5f);
				}
				return;
			}
		}
		if (aiState == AIState.SHOOT)
		{
			EndShooting();
		}
		// A follow-up kick needs zero cooldown and the ordinary locomotion animator state, so it
		// cannot start mid-kick or mid-stagger.
		if (!(kickScript.kickingCD <= 0f) || !animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
		{
			return;
		}
		if (CheckIfToddlerIsKickable() && ToddlerIsVisible())
		{
			SwitchToKickState();
		}
	}

	private void OnKickingAnimFinished()
	{
		OnKickEnd();
	}

	private void OnTakeDamage()
	{
		CheckIfToddlerIsClose();
	}

	/// <summary>
	/// Called when damaged, and each frame in PURSUETASK at full health. It needs her standing, the
	/// kick off cooldown and enough energy. Within 20 units, an armed character tries to shoot and
	/// an unarmed one kicks if the toddler is level. Beyond 20 units, only shooting is tried.
	/// SwitchToKickState still declines beyond 12 units.
	/// </summary>
	private void CheckIfToddlerIsClose()
	{
		float distanceToToddler = Vector3.Distance(toddler.transform.position, transform.position);
		if (IMS.isStanding && !(kickScript.kickingCD > 0f) && !(IMS.energy < kickScript.kickingEnergyCost))
		{
			if (distanceToToddler < 20f)
			{
				if (IMS.equippedItem != null)
				{
					CheckIfWeCanShoot();
					return;
				}
				if (!CheckIfToddlerIsKickable())
				{
					return;
				}
				SwitchToKickState();
			}
			else if (IMS.equippedItem != null)
			{
				CheckIfWeCanShoot();
			}
		}
	}

	private void NewTask()
	{
		// Each new task heals 2 before the search starts.
		healthScript.AddHealth(2f);
		aiState = AIState.PURSUETASK;
		StartCoroutine(SearchForClosestObject());
	}

	private void GetNextTaskTarget()
	{
	}

	/// <summary>
	/// Runs once per frame while fewer items are collected than were spawned. closestDistance
	/// persists across frames, so in speedrun mode only a strictly nearer unclaimed item replaces
	/// the target. Items at 8 then 6 both get taken in turn, but a later 7 does not.
	/// </summary>
	private IEnumerator SearchForClosestObject()
	{
		float closestDistance = Mathf.Infinity;
		SPPickUpItemsTask pickUpTask = SPGrannyTaskManager.instance.GetCurrentTaskObject() as SPPickUpItemsTask;
		while (pickUpTask.spawnedGameObjects.Count - pickUpTask.currentCollectedTaskObjects > 0)
		{
			if (SPGrannyTaskManager.instance.speedRun)
			{
				Debug.LogWarning("Speedrun");
				foreach (GameObject item in pickUpTask.ItemListToFind)
				{
					if (item.GetComponent<SPTaskItem>().onGrannyAI)
					{
						continue;
					}
					float distance = Vector3.Distance(transform.position, item.transform.position);
					if (distance < closestDistance)
					{
						if (currentTaskObject != null)
						{
							currentTaskObject.GetComponent<SPTaskItem>().RemoveTaskFromHUD();
						}
						closestDistance = distance;
						currentTaskObject = item.transform;
						(SPGrannyTaskManager.instance.GetCurrentTaskObject() as SPPickUpItemsTask).ItemListToFind.Remove(currentTaskObject.gameObject);
						pickUpTask.ItemListToFind.Insert(0, currentTaskObject.gameObject);
						currentTaskObject.GetComponent<SPTaskItem>().onGrannyAI = true;
						OnPursueTask();
					}
				}
			}
			else
			{
				// Outside speedrun mode, only the item at the front of the list is considered, and
				// only once she is within 5 units of it.
				float distance = Vector3.Distance(transform.position, pickUpTask.ItemListToFind[0].transform.position);
				if (distance < 5f)
				{
					if (currentTaskObject != null)
					{
						currentTaskObject.GetComponent<SPTaskItem>().RemoveTaskFromHUD();
					}
					closestDistance = distance;
					currentTaskObject = pickUpTask.ItemListToFind[0].transform;
					(SPGrannyTaskManager.instance.GetCurrentTaskObject() as SPPickUpItemsTask).ItemListToFind.Remove(currentTaskObject.gameObject);
					pickUpTask.ItemListToFind.Insert(0, currentTaskObject.gameObject);
					OnPursueTask();
				}
			}
			yield return null;
		}
	}

	private void NewDementia()
	{
		// Each dementia phase heals 5 before the search starts.
		healthScript.AddHealth(5f);
		aiState = AIState.PURSUETASK;
		StartCoroutine(SearchForClosestDementia());
	}

	private void GetDementiaTaskTarget()
	{
	}

	private IEnumerator SearchForClosestDementia()
	{
		float closestDistance = Mathf.Infinity;
		List<GameObject> dementiaList = SPGrannyTaskManager.instance.spawnedDementiaList;
		// Frames are skipped while the front item is already claimed or inactive. It is claimed
		// once she is within 2 units, or at once in speedrun mode.
		while (SPGrannyTaskManager.instance.timeForDementia && dementiaList.Count > 0)
		{
			if (dementiaList[0].GetComponent<SPTaskItem>().onGrannyAI || !dementiaList[0].activeInHierarchy)
			{
				yield return null;
				continue;
			}
			float distance = Vector3.Distance(transform.position, dementiaList[0].transform.position);
			if (distance < 2f || SPGrannyTaskManager.instance.speedRun)
			{
				// Items carrying SPRandomLevelTaskItem keep their HUD entry when replaced.
				if (currentTaskObject != null && currentTaskObject.GetComponent<SPRandomLevelTaskItem>() == null)
				{
					currentTaskObject.GetComponent<SPTaskItem>().RemoveTaskFromHUD();
				}
				closestDistance = distance;
				currentTaskObject = dementiaList[0].transform;
				dementiaList[0].GetComponent<SPTaskItem>().onGrannyAI = true;
				OnPursueTask();
			}
			yield return null;
		}
	}

	private void Update()
	{
		// Rotation is blocked during the kick animation and whenever the puppet is not in its
		// animated Puppet state, for example while ragdolled.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("KickingAnimation") || IMS.Puppet.state != BehaviourPuppet.State.Puppet)
		{
			canRotate = false;
		}
		else
		{
			canRotate = true;
		}
		// The state-change check runs before the early returns, so a state change is seen even
		// while there is no target or the puppet is down.
		if (aiState != oldAIState)
		{
			OnAIStateChanged();
			oldAIState = aiState;
		}
		if (aIPath.target == null)
		{
			return;
		}
		if (IMS.Puppet.state != BehaviourPuppet.State.Puppet)
		{
			return;
		}
		if (aiState != AIState.FREEZEMOVEMENT)
		{
			CheckToddlersDistance();
		}
		switch (aiState)
		{
		case AIState.FINDWEAPON:
			FindWeapon();
			break;
		case AIState.KICK:
			Kick();
			break;
		case AIState.SHOOT:
			Shoot();
			break;
		case AIState.THROW:
			Throw();
			break;
		case AIState.PURSUETASK:
			PursueTask();
			// At full health she also reacts to a nearby toddler while doing tasks, as she would
			// after taking damage.
			if (healthScript.health == healthScript.MaxHealth)
			{
				CheckIfToddlerIsClose();
			}
			break;
		case AIState.FINDHEALTH:
			MoveToHealth();
			break;
		case AIState.FREEZEMOVEMENT:
			FreezeMovement();
			break;
		}
	}

	private void MoveToTarget()
	{
		float turnSpeed = 2.5f;
		if (canRotate)
		{
			// Lerp with deltaTime * 2.5 covers about 4% of the remaining angle per frame at 60
			// fps. The next line then drops pitch and roll and keeps only the yaw.
			Quaternion targetRotation = Quaternion.LookRotation(aIPath.targetDirection);
			transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * turnSpeed);
			transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);
		}
		// She walks forward only while more than 3 units of path remain. Inside that distance the
		// forward input is released.
		if (aIPath.remainingDistance > 3f)
		{
			userControler.v = 1f;
			userControler.autoWalk = true;
		}
		else
		{
			userControler.v = 0f;
			userControler.autoWalk = false;
		}
	}

	private void OnPursueTask()
	{
		// Paths to task items are recalculated every 0.5 s. Toddler chases use 0.1 s.
		aIPath.repathRate = 0.5f;
		aIPath.target = currentTaskObject;
		aIPath.SearchPath();
		aiState = AIState.PURSUETASK;
	}

	private void PursueTask()
	{
		// While a path is pending, remainingDistance may belong to the old path, so decisions
		// wait.
		if (aIPath.pathPending)
		{
			return;
		}
		if (IMS.energy >= 100f && aIPath.remainingDistance > 6f)
		{
			sprintUntilNoEnergy = true;
		}
		if (IMS.energy <= 5f || aIPath.remainingDistance < 4f)
		{
			sprintUntilNoEnergy = false;
		}
		if (sprintUntilNoEnergy)
		{
			sprintScript.AISprint = true;
		}
		if (aIPath.remainingDistance < 3f)
		{
			userControler.v = 0f;
			userControler.autoWalk = false;
			// A target without SPTaskItem is only logged, so the task does not advance.
			if (aIPath.target.GetComponent<SPTaskItem>() == null || aIPath.pathPending)
			{
				Debug.LogError("Caught");
			}
			else
			{
				ProgressTask();
			}
		}
		else
		{
			MoveToTarget();
		}
	}

	public void ProgressTask()
	{
		if (!(currentTaskObject == null) && currentTaskObject.gameObject.activeInHierarchy)
		{
			Vector3 toTask = currentTaskObject.position - IMS.hipTarget.position;
			// A 10-unit ray from the hip toward the task checks for a door in the way. A closed
			// one is opened and queued to close 0.5 s later; each newly opened door restarts that
			// delay.
			if (Physics.Raycast(IMS.hipTarget.position, toTask, out var hitInfo, 10f, taskRaycastLayerMask) && hitInfo.collider.transform.root.tag == "Door")
			{
				SPDoorScript door = hitInfo.collider.transform.root.GetComponent<SPDoorScript>();
				if (!door.GetComponent<Animator>().GetBool("Open"))
				{
					door.GetComponent<Animator>().SetBool("Open", value: true);
					listOfDoorsToClose.Add(door);
					CancelInvoke("CloseDoors");
					Invoke("CloseDoors", 0.5f);
				}
			}
			// A BoxCollider on the task object is what routes it to the dementia-medication path
			// instead of the pick-up path.
			if (currentTaskObject.GetComponent<BoxCollider>() != null)
			{
				string pills = currentTaskObject.name;
				currentTaskObject = null; // before the next task's search sets it
				SPGrannyTaskManager.instance.OnDementiaMedicationCollected(pills, tag);
				return;
			}
			float requiredDistance = 5f;
			// The MeshCollider's enabled flag acts as a one-shot guard. Disabling it makes
			// OnItemCollected fire only once per item.
			if (currentTaskObject.GetComponent<SPTaskItem>().PickingUpTaskItem(requiredDistance, transform) && currentTaskObject.GetComponent<MeshCollider>().enabled)
			{
				currentTaskObject.GetComponent<MeshCollider>().enabled = false;
				SPGrannyTaskManager.instance.OnItemCollected(currentTaskObject.name);
			}
		}
	}

	private void OnFindHealth()
	{
		aiState = AIState.FINDHEALTH;
		sprintScript.AISprint = true;
		// The health search starts only if the current target is not already a consumable. This
		// assumes aIPath.target is non-null.
		if (aIPath.target.GetComponent<SPConsumable>() == null)
		{
			StopCoroutine(SearchForHealth());
			StartCoroutine(SearchForHealth());
		}
	}

	/// <summary>
	/// A linear minimum over SPGameManager.consumablesList, with the first entry as the starting
	/// best. For distances 8, 3 and 5 the one at 3 wins. With an empty list the target is left
	/// unchanged.
	/// </summary>
	private IEnumerator SearchForHealth()
	{
		Dictionary<string, SPConsumable>.Enumerator enumerator = SPGameManager.consumablesList.GetEnumerator();
		if (enumerator.MoveNext())
		{
			KeyValuePair<string, SPConsumable> current = enumerator.Current;
			float closestDistance = Vector3.Distance(current.Value.transform.position, transform.position);
			SPConsumable closestConsumable = current.Value;
			while (enumerator.MoveNext())
			{
				current = enumerator.Current;
				if (Vector3.Distance(current.Value.transform.position, transform.position) < closestDistance)
				{
					closestDistance = Vector3.Distance(current.Value.transform.position, transform.position);
					closestConsumable = current.Value;
				}
			}
			aIPath.target = closestConsumable.transform;
			aIPath.SearchPath(); // not OnPursueTask: that puts her task back as the target
		}
		yield return null;
	}

	private void MoveToHealth()
	{
		MoveToTarget();
		// Height is zeroed on both points, so arrival is judged on horizontal distance alone,
		// within 2 units.
		Vector3 destination = new Vector3(aIPath.destination.x, 0f, aIPath.destination.z);
		Vector3 position = new Vector3(transform.position.x, 0f, transform.position.z);
		if (Vector3.Distance(destination, position) < 2f)
		{
			OnHealthFound();
		}
	}

	private void OnHealthFound()
	{
		// Reaching the pickup heals 50 and destroys the pickup object. Then the task is resumed.
		healthScript.AddHealth(50f);
		UnityEngine.Object.Destroy(aIPath.target.gameObject);
		OnPursueTask();
	}

	/// <summary>
	/// Sets the target and state without calling SearchPath, so the path changes only when the
	/// AIPath next recalculates.
	/// </summary>
	public void DetectedNearbyHealth(Transform hp)
	{
		aIPath.target = hp;
		aiState = AIState.FINDHEALTH;
	}

	private void FindWeapon()
	{
		MoveToTarget();
		// Within 3 units, a shootable with ammo is picked up. She returns to the task either way.
		if (aIPath.remainingDistance <= 3f)
		{
			Transform target = aIPath.target;
			if (target.GetComponent<SPShootableObject>() != null && target.GetComponent<SPShootableObject>().ammo > 0f)
			{
				IMS.PickUpObject(target.name, tag);
			}
			OnPursueTask();
		}
	}

	public void FoundShootable(Transform shootable)
	{
		// Accepts a target that either has no SPShootableObject or has ammo above zero. An empty
		// weapon is ignored.
		if (!(shootable.GetComponent<SPShootableObject>() != null) || !(shootable.GetComponent<SPShootableObject>().ammo <= 0f))
		{
			aIPath.target = shootable;
			aiState = AIState.FINDWEAPON;
		}
	}

	private bool ToddlerIsVisible()
	{
		bool result = false;
		Vector3 to = new Vector3(toddler.transform.position.x, toddler.transform.position.y + 1f, toddler.transform.position.z);
		// A ray from the hip to a point 1 unit above the toddler's feet, on all layers and up to
		// 100 units. The toddler counts as visible only if the first thing hit is tagged Toddler.
		if (Physics.Raycast(IMS.hipTarget.position, to - IMS.hipTarget.position, out var hitInfo, 100f, Physics.AllLayers) && hitInfo.collider.tag == "Toddler")
		{
			result = true;
		}
		return result;
	}

	private bool CheckIfToddlerIsKickable()
	{
		bool isKickable = true;
		// The bounds are inclusive. With her at y=0, a toddler at y=2.5 is kickable and one at
		// y=2.6 is not.
		if (toddler.transform.position.y > transform.position.y + 2.5f)
		{
			isKickable = false;
		}
		if (toddler.transform.position.y < transform.position.y - 2.5f)
		{
			isKickable = false;
		}
		return isKickable;
	}

	private void SwitchToKickState()
	{
		float distanceToToddler = Vector3.Distance(toddler.transform.position, transform.position);
		// Beyond 12 units a kick is declined, and one task step runs instead.
		if (distanceToToddler > 12f)
		{
			PursueTask();
			return;
		}
		aIPath.repathRate = 0.1f;
		aIPath.target = toddler.transform;
		sprintScript.AISprint = true;
		chaseDuration = 4f;
		aiState = AIState.KICK;
	}

	private void Kick()
	{
		MoveToTarget();
		chaseDuration -= Time.deltaTime;
		float distanceToToddler = Vector3.Distance(toddler.transform.position, transform.position);
		// A running cooldown means the kick has happened, so the chase ends. Entry needs 12 units
		// or less but the chase is dropped only beyond 15, so small retreats do not cancel it.
		if (kickScript.kickingCD > 0f)
		{
			OnKickEnd();
		}
		else if (!(chaseDuration <= 0f) && !(IMS.energy < kickScript.kickingEnergyCost) && IMS.Puppet.state == BehaviourPuppet.State.Puppet)
		{
			if (distanceToToddler > 15f)
			{
				OnKickEnd();
			}
			else if (kickScript.CanKick)
			{
				kickScript.AIKick = true;
			}
		}
		else
		{
			OnKickEnd();
		}
	}

	private void OnKickEnd()
	{
		// The weapon is reset after a kick and dropped once its ammo is spent.
		if (IMS.equippedItem != null && IMS.equippedItem.Tr.GetComponent<SPShootableObject>() != null)
		{
			SPShootableObject shootable = IMS.equippedItem.Tr.GetComponent<SPShootableObject>();
			shootable.AIShoot = false;
			shootable.ResetObject();
			if (shootable.ammo <= 0f)
			{
				shootable.DropObject();
			}
		}
		// She looks for health only when it is more than 50 below the maximum and a consumable
		// exists. With a maximum of 100, health 49 qualifies and 50 does not.
		if (healthScript.health < healthScript.MaxHealth - 50f && SPGameManager.consumablesList.Count > 0)
		{
			OnFindHealth();
		}
		else
		{
			OnPursueTask();
		}
	}

	private void CheckToddlersDistance()
	{
		if (IMS.Puppet.state != BehaviourPuppet.State.Puppet || !IMS.isStanding || !animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
		{
			return;
		}
		// Only task pursuit and weapon fetching can be interrupted this way. A kick needs the
		// toddler within 5 units, level, visible, and energy strictly above the kick cost.
		if (aiState == AIState.PURSUETASK || aiState == AIState.FINDWEAPON)
		{
			float distanceToToddler = Vector3.Distance(toddler.transform.position, transform.position);
			if (CheckIfToddlerIsKickable() && ToddlerIsVisible() && distanceToToddler <= 5f && IMS.energy > kickScript.kickingEnergyCost)
			{
				SwitchToKickState();
			}
			else if (IMS.equippedItem != null)
			{
				CheckIfWeCanShoot();
			}
		}
	}

	private void CheckIfWeCanShoot()
	{
		// When she cannot act, for example ragdolled, dead or mid-animation, the shooting animator
		// flag is cleared.
		if (IMS.Puppet.state != BehaviourPuppet.State.Puppet || IMS.PM.state == PuppetMaster.State.Dead || !animator.GetCurrentAnimatorStateInfo(0).IsName("Grounded Directional"))
		{
			IMS.animator.SetBool("IsShooting", value: false);
			return;
		}
		float distanceToToddler = Vector3.Distance(toddler.transform.position, transform.position);
		if (!(distanceToToddler <= 80f))
		{
			return;
		}
		// Callers check equippedItem first, but the item is assumed to carry an SPShootableObject.
		SPShootableObject shootable = IMS.equippedItem.Tr.GetComponent<SPShootableObject>();
		if (shootable.effectCD > 0f)
		{
			shootable.AIShoot = false;
		}
		else
		{
			if (!ToddlerIsVisible())
			{
				return;
			}
			if (shootable.GetComponent<SPTaser>())
			{
				// The taser fires at up to 30 units. Other weapons need the toddler within 10
				// units and within 2.5 units of height.
				if (distanceToToddler <= 30f)
				{
					shootable.GetComponent<SPTaser>().AIShoot = true;
					SwitchToShootingState();
				}
			}
			else
			{
				if (toddler.transform.position.y > transform.position.y + 2.5f)
				{
					return;
				}
				if (toddler.transform.position.y < transform.position.y - 2.5f)
				{
					return;
				}
				if (distanceToToddler <= 10f)
				{
					shootable.AIShoot = true;
					SwitchToShootingState();
				}
				else
				{
					shootable.AIShoot = false;
				}
			}
		}
	}

	private void SwitchToShootingState()
	{
		aiState = AIState.SHOOT;
		aIPath.repathRate = 0.1f;
		aIPath.target = toddler.transform;
		sprintScript.AISprint = true;
		// She chases for up to 15 s. The shot delay is 1 s for the taser and 0.7 s for other
		// weapons.
		chaseDuration = 15f;
		if (IMS.equippedItem != null)
		{
			SPShootableObject shootable = IMS.equippedItem.Tr.GetComponent<SPShootableObject>();
			if (shootable.GetComponent<SPTaser>())
			{
				shootable.AIDelayShot = 1f;
			}
			else
			{
				shootable.AIDelayShot = 0.7f;
			}
		}
	}

	private void Shoot()
	{
		chaseDuration -= Time.deltaTime;
		if (IMS.Puppet.state != BehaviourPuppet.State.Puppet || IMS.PM.state == PuppetMaster.State.Dead)
		{
			EndShooting();
		}
		else if (chaseDuration <= 0f)
		{
			EndShooting();
		}
		else
		{
			MoveToTarget();
			// If the weapon is gone mid-chase, she drops straight back to the task.
			if (IMS.equippedItem == null)
			{
				OnPursueTask();
				return;
			}
			SPShootableObject shootable = IMS.equippedItem.Tr.GetComponent<SPShootableObject>();
			if (shootable.effectCD <= 0f)
			{
				if (shootable.GetComponent<SPTaser>())
				{
					shootable.AIShoot = true;
					// A successful tase resets the shot delay and freezes her in place.
					if (shootable.GetComponent<SPTaser>().AITasedToddler())
					{
						shootable.GetComponent<SPTaser>().AIDelayShot = 1f;
						OnFreezeMovement();
					}
				}
				else
				{
					shootable.AIShoot = true;
					shootable.AimMace();
				}
			}
		}
	}

	private void EndShooting()
	{
		if (IMS.equippedItem != null)
		{
			IMS.equippedItem.Tr.GetComponent<SPShootableObject>().AIShoot = false;
			IMS.equippedItem.Tr.GetComponent<SPShootableObject>().ResetObject();
		}
		IMS.animator.SetBool("IsShooting", value: false);
		// Returning to PURSUETASK also ends any freeze, because Update's state-change check calls
		// OnFreezeEnd.
		OnPursueTask();
	}

	private void Throw()
	{
	}

	private void OnFreezeMovement()
	{
		aiState = AIState.FREEZEMOVEMENT;
	}

	private void FreezeMovement()
	{
		userControler.v = 0f;
		userControler.autoWalk = false;
		// AnimationSpeed is zeroed every frame while frozen. OnFreezeEnd writes 5 back when the
		// state changes.
		animator.SetFloat("AnimationSpeed", 0f);
	}

	private void OnFreezeEnd()
	{
		animator.SetFloat("AnimationSpeed", 5f);
	}
}
