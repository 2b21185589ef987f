/*
 * Holds a player's health and binds it to an on-screen bar taken from the "LevelCanvas" child of
 * the network manager. The local player presses the interact key at a Consumable within 7 units to
 * request healing. The server's CmdAddHealth relays the amount to every client's AddHealth and
 * destroys the consumable. UpdateHealth and RpcUpdateHealthUI set the number, the green bar scale,
 * and a floating "+/-HP" label. DropHPText slides and fades that label each frame until
 * DisableHPDropDownText clears it 3 seconds after the last change. Die turns the puppet into a
 * ragdoll that can never get up, and isDead keeps it from running twice.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using RootMotion.Dynamics;

public class HealthScript : NetworkBehaviour
{
    /// <summary>
    /// AddHealth caps it at MaxHealth. TakeDamage can push it below zero.
    /// </summary>
    public float health;

    public LayerMask consumableLayerMask;

    Camera cam;

    ItemManagerScript IMS;
    GameObject healthBarHolder, greenHealthBar;
    Text healthText, healthDropDownText;

    /// <summary>
    /// addHP picks a green "+" label or a red one. isDropping makes DropHPText animate the label
    /// every frame until it is cleared.
    /// </summary>
    bool addHP, isDropping;
    float dropDownHPAmount;
    Transform dropDownStartPosition;

    bool isDead = false;

    Transform localPlayersCamera;
    /// <summary>
    /// Cached once found. It stays null until playersList has this object's name and a local player
    /// exists, and it retries on each read until then.
    /// </summary>
    Transform LocalPlayersCamera
    {
        get
        {
            if (localPlayersCamera == null)
            {
                if (GameManager.playersList.ContainsKey(name))
                {
                    if (GameManager.FindLocalPlayer() != null)
                    {
                        localPlayersCamera = GameManager.FindLocalPlayer().cam.transform;
                    }
                }
            }
            return localPlayersCamera;
        }
    }

    void Start()
    {
        // MaxHealth must be set first, because health starts at its value.
        MaxHealth = 100.0f;
        health = MaxHealth;

        InitializeVariables();
    }
    
    public float MaxHealth { get; private set; }

    /// <summary>
    /// Only raises the cap used by AddHealth clamping and bar percentages; current health is
    /// unchanged. For example, health 100 with a cap of 200 shows a half-full bar.
    /// </summary>
    public void OnSteroid()
    {
        MaxHealth = 200.0f;
    }

    void InitializeVariables()
    {
        IMS = GetComponent<ItemManagerScript>();

        cam = IMS.cam;

        healthBarHolder = NetworkManager.singleton.transform.Find("LevelCanvas").gameObject;

        // First pass clears the labels on every still-unclaimed "HealthBar" child.
        for (int i = 0; i < healthBarHolder.transform.childCount; i++)
        {
            if (healthBarHolder.transform.GetChild(i).name == "HealthBar")
            {
                healthBarHolder.transform.GetChild(i).Find("HealthDropDownText").GetComponent<Text>().text = "";
                healthBarHolder.transform.GetChild(i).Find("HealthDropDownStartPosition").GetComponent<Text>().text = "";
            }
        }
        Transform healthBar = null;
        // Second pass claims the first "HealthBar" and renames it to this player's name, so a
        // later player's search no longer matches it and takes the next one.
        for (int i = 0; i < healthBarHolder.transform.childCount; i++)
        {
            if (healthBarHolder.transform.GetChild(i).name == "HealthBar")
            {
                healthBar = healthBarHolder.transform.GetChild(i);
                healthBar.name = name;

                healthBar.gameObject.SetActive(true);
                healthBar.GetChild(0).gameObject.SetActive(true);
                healthBar.GetChild(0).Find("HealthText").GetComponent<Text>().text = "100";
                greenHealthBar = healthBar.transform.GetChild(0).Find("GreenHealthBar").gameObject;

                greenHealthBar.transform.localScale = Vector3.one;

                healthText = healthBar.transform.GetChild(0).Find("HealthText").GetComponent<Text>();
                // Two parents up from the green bar is the claimed health bar itself.
                healthDropDownText = greenHealthBar.transform.parent.parent.Find("HealthDropDownText").GetComponent<Text>();
                dropDownStartPosition = greenHealthBar.transform.parent.parent.Find("HealthDropDownStartPosition");
                break;
            }
        }
    }

    void Update()
    {
        // always do
        DropHPText();

        // Only the owning client looks for consumables.
        if (!isLocalPlayer) return;

        RayCastForHealthObjects();
    }

    void DropHPText()
    {
        if (isDropping)
        {
            if (healthDropDownText != null)
            {
                if (!healthDropDownText.gameObject.activeInHierarchy)
                {
                    healthDropDownText.gameObject.SetActive(true);
                    dropDownStartPosition.gameObject.SetActive(true);
                }
                // Slides down 2 world units per second while fading toward transparent over about
                // one second.
                healthDropDownText.transform.position -= new Vector3(0, 2, 0) * Time.deltaTime;
                healthDropDownText.CrossFadeAlpha(0.0f, 1, false);
            }
        }
    }

    void RayCastForHealthObjects()
    {
        RaycastHit hit = default;
        // The ray starts at the centre of the screen.
        var ray = cam.ViewportPointToRay(new Vector3(.5f, .5f, 0));

        if (Input.GetKeyUp(KeyBindings.InteractKey))
        {
            // Triggers are included, so trigger colliders on consumables can be hit.
            if (Physics.Raycast(ray, out hit, 7, Physics.AllLayers, QueryTriggerInteraction.Collide))
            {
                if (hit.collider.tag == "Consumable")
                {
                    if (hit.collider.GetComponent<Consumable>())
                    {
                        float consumableHP = hit.collider.GetComponent<Consumable>().health;

                        // Disabling the collider at once stops a second press from hitting the
                        // same consumable before the server destroys it.
                        hit.collider.enabled = false;

                        hit.collider.GetComponent<Consumable>().PlayAudioClip();

                        // The collider's name is passed as the consumable ID, which CmdAddHealth
                        // resolves through GameManager.GetConsumable.
                        IMS.PTC.HealGranny(name, consumableHP, hit.collider.name);
                    }
                }

            }
        }
    }

    #region only locally
    void AddHealth(float _health, string playerID)
    {
        addHP = true;
        // Label amount is rounded; for example, 12.6 shows as 13.
        dropDownHPAmount = Mathf.RoundToInt(_health);

        health += _health;
        // For example, 95 + 20 gives 115, which is clamped to 100 when MaxHealth is 100.
        if (health > MaxHealth)
        {
            health = MaxHealth;
        }

        IMS.GrannyUpdateHealthBar(health, dropDownHPAmount, addHP, playerID);
    }
    #endregion

    #region RPCs
    /// <summary>
    /// Runs on the server: every client applies the heal through the RPC, then the consumable plays
    /// its sound and is destroyed for everyone.
    /// </summary>
    [Command]
    public void CmdAddHealth(float _health, string consumableID, string playerID)
    {
        // send to everyone
        RpcAddHealth(_health, playerID);

        // remove consumable from all
        GameObject consumable = GameManager.GetConsumable(consumableID).gameObject;
        consumable.GetComponent<Consumable>().PlayAudioClip();
        NetworkServer.Destroy(consumable);
    }
    [ClientRpc]
    void RpcAddHealth(float _health, string playerID)
    {
        AddHealth(_health, playerID);
    }
    #endregion
    #region only locally
    public void TakeDamage(float damage, string playerID)
    {
        addHP = false;
        dropDownHPAmount = Mathf.RoundToInt(damage);

        health -= damage;
        // Rounding decides death; for example, health 0.4 rounds to 0 and Die runs even though
        // health is still positive.
        float newHP = Mathf.RoundToInt(health);

        if (newHP <= 0)
        {
            newHP = 0;
        }

        if (newHP <= 0)
        {
            Die();
        }

        IMS.GrannyUpdateHealthBar(health, dropDownHPAmount, addHP, playerID);
    }

    /// <summary>
    /// This overload only overwrites health with the given value.
    /// </summary>
    public void TakeDamage(float damage, float _health, string playerID)
    {
        health = _health;
    }

    public void UpdateHealth(float _health)
    {
        float previousHealth = health;

        health = _health;

        healthText.text = health.ToString();

        // When health is unchanged, addHP and dropDownHPAmount keep their previous values.
        if (previousHealth < health) // increase
        {
            addHP = true;
            dropDownHPAmount = Mathf.RoundToInt(health - previousHealth);
        }
        else if (previousHealth > health)// decrease
        {
            addHP = false;
            // This value is negative. For example, 80 to 65 gives -15, which the red branch shows
            // as "-15HP" with no extra sign.
            dropDownHPAmount = Mathf.RoundToInt(health - previousHealth);
        }

        // For example, 65 / 100 scales the bar to 0.65 wide. Negative health shows an empty bar.
        float healthPercent = health / MaxHealth;
        if (healthPercent <= 0)
        {
            healthPercent = 0;
        }
        greenHealthBar.transform.localScale = new Vector3(healthPercent, 1, 1);

        healthDropDownText.transform.position = dropDownStartPosition.position;
        isDropping = true;

        if (addHP)
        {
            healthDropDownText.color = Color.green;
            healthDropDownText.text = "+" + dropDownHPAmount + "HP";
        }
        else
        {
            healthDropDownText.color = Color.red;
            healthDropDownText.text = dropDownHPAmount + "HP";
        }

        // A zero-duration cross-fade restores full opacity at once. Cancelling before re-invoking
        // restarts the 3-second timer, so rapid changes keep the label up until 3 seconds after
        // the last one.
        healthDropDownText.CrossFadeAlpha(1.0f, 0, false);
        CancelInvoke("DisableHPDropDownText");
        Invoke("DisableHPDropDownText", 3);


        // Checks the unrounded value, reports the kill, then runs Die.
        if (_health <= 0)
        {
            IMS.PTC.OnPlayerKilled();
            Die();
        }      
    }
    #endregion
    #region RPC
    [Command]
    public void CmdUpdateHealthUI(float _health, float dropDownHP, bool isHPPositive, string playerID)
    {
        RpcUpdateHealthUI(_health, dropDownHP, isHPPositive);
    }

    [ClientRpc]
    void RpcUpdateHealthUI(float _health, float dropDownHP, bool isHPPositive)
    {
        // Rounding can trigger death; for example, 0.3 becomes 0 and Die runs.
        float updatedHealth = Mathf.RoundToInt(_health);
        if (updatedHealth <= 0)
        {
            updatedHealth = 0;
            Die();
        }

        healthText.text = updatedHealth.ToString();

        float healthPercent = updatedHealth / MaxHealth;
        if (healthPercent <= 0)
        {
            healthPercent = 0;
        }
        greenHealthBar.transform.localScale = new Vector3(healthPercent, 1, 1);

        healthDropDownText.transform.position = dropDownStartPosition.position;
        isDropping = true;

        addHP = isHPPositive;
        dropDownHPAmount = dropDownHP;
        if (addHP)
        {
            healthDropDownText.color = Color.green;
            healthDropDownText.text = "+" + dropDownHPAmount + "HP";
        }
        else
        {
            healthDropDownText.color = Color.red;
            // The "-" is added here, so callers pass the drop as a positive amount.
            healthDropDownText.text = "-" + dropDownHPAmount + "HP";
        }

        // The displayed value is rounded, but the stored value stays unrounded and is only floored
        // at 0.
        health = Mathf.Max(_health, 0);

        healthDropDownText.CrossFadeAlpha(1.0f, 0, false);
        CancelInvoke("DisableHPDropDownText");
        Invoke("DisableHPDropDownText", 3);
    }
    #endregion

    void DisableHPDropDownText()
    {
        isDropping = false;
        healthDropDownText.text = "";
    }

    void Die()
    {
        if (isDead)
        {
            return;
        }

        ItemManagerScript granny = GameManager.FindPlayerByID(name);

        // Unpinning, the Dead state, endless concussion, no getting up and zero unpinned muscle
        // weight together leave a limp ragdoll.
        IMS.Puppet.SetState(BehaviourPuppet.State.Unpinned);
        IMS.PM.state = PuppetMaster.State.Dead;

        IMS.GetComponent<ConsciousScript>().OnConcussed(float.PositiveInfinity);
        IMS.Puppet.canGetUp = false;
        IMS.Puppet.unpinnedMuscleWeightMlp = 0;

        isDead = true;
    }

    #region RPC
    [Command]
    void CmdOnDeath()
    {
        RpcOnDeath();
    }

    [ClientRpc]
    void RpcOnDeath()
    {
        if (isDead)
        {
            return;
        }
        // Acts on the Granny-tagged player closest to this object, not necessarily this one, then
        // declares the toddler the winner. It shares the isDead guard with Die.
        ItemManagerScript granny = GameManager.FindClosestPlayerByTag(transform.position, "Granny");

        granny.Puppet.SetState(BehaviourPuppet.State.Unpinned);
        granny.PM.state = PuppetMaster.State.Dead;

        granny.GetComponent<ConsciousScript>().OnConcussed(float.PositiveInfinity);
        granny.Puppet.canGetUp = false;
        granny.Puppet.unpinnedMuscleWeightMlp = 0;

        LevelManager.instance.ToddlerWon();

        isDead = true;
    }
    #endregion
}
