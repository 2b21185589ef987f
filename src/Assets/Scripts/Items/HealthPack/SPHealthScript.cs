/*
 * Tracks a player's health between 0 and a fixed maximum of 250. It applies healing and damage,
 * and shows the value on a canvas health bar and a floating +/-HP label. Start sets the maximum
 * and finds the canvas objects before Update runs. Each frame, Update moves the label and checks
 * for an E-key pickup of a consumable in front of the camera. AddHealth and TakeDamage store the
 * label's amount and sign in shared fields, which UpdateHealth then reads. The hit that kills
 * calls Die, which reports a win to the level manager and keeps the character down.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SPHealthScript : MonoBehaviour
{
	public float health;
	public float MaxHealth { get; private set; }

	public LayerMask consumableLayerMask;

    private Camera cam;

	private SPIMS IMS;

    private GameObject healthBarHolder;
    private GameObject greenHealthBar;

	private Text healthText;

	public UnityEvent TakeDamageEvent;

	private Text healthDropDownText;
	private bool addHP;
	private float dropDownHPAmount;
	private Transform dropDownStartPosition;

    public void OnTakeDamage()
    {
		TakeDamageEvent.Invoke();
    }

	void Start()
	{
		// MaxHealth must be set before health is copied from it. health is the running value that
		// damage and healing change.
		MaxHealth = 250;
		health = MaxHealth;

		healthDropDownText = SPLevelManager.instance.transform.parent.Find("LevelCanvas").Find("HealthDropDownText").GetComponent<Text>();
		dropDownStartPosition = SPLevelManager.instance.transform.parent.Find("LevelCanvas").Find("HealthDropDownStartPosition").transform;

        InitializeVariables();
    }

    void InitializeVariables()
    {
        IMS = GetComponent<SPIMS>();
        cam = IMS.cam;

        healthBarHolder = GameObject.Find("LevelCanvas").transform.Find("HealthBarHolder").gameObject; 
        healthBarHolder.gameObject.SetActive(true);
        greenHealthBar = healthBarHolder.transform.Find("GreenHealthBar").gameObject; 
        healthText = healthBarHolder.transform.Find("HealthText").GetComponent<Text>();
    }
    void Update()
    {
		DropHPText();
        RayCastForHealthObjects();
    }

	void DropHPText()
	{
		// Runs only while a label is showing: it sinks 2 units per second and fades to transparent
		// over 1 s, until DisableHPDropDownText clears the text after 3 s.
		if (healthDropDownText.text != "")
		{
			healthDropDownText.transform.position -= new Vector3(0, 2, 0) * Time.deltaTime;
			healthDropDownText.CrossFadeAlpha(0, 1, false);
		}
	}

    void RayCastForHealthObjects()
    {
        RaycastHit hit;
        // Ray through the screen centre. On E release it looks up to 7 units ahead and ignores
        // trigger colliders; only an object tagged Consumable that has an SPConsumable is eaten
        // and destroyed.
        Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        //pick up
        if (Input.GetKeyUp(KeyCode.E))
        {
            if (Physics.Raycast(ray, out hit, 7, Physics.AllLayers, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.tag == "Consumable" && hit.collider.GetComponent<SPConsumable>())
                {
                    float consumableHP = hit.collider.GetComponent<SPConsumable>().health;
                    hit.collider.GetComponent<SPConsumable>().PlayAudioClip();
                    AddHealth(consumableHP);
                    Destroy(hit.collider.gameObject);
                }
            }
        }

      
    }

    public void AddHealth(float _health)
    {
        addHP = true;
		// The label shows the amount actually gained, measured before health changes. At 200 HP a
		// 100 pack shows min(100, 50) = "+50HP", then health is clamped from 300 to 250.
		dropDownHPAmount = Mathf.RoundToInt(Mathf.Min(_health, MaxHealth - health));
        health += _health;
        if(health > MaxHealth)
        {
            health = MaxHealth;
        }
        UpdateHealth(health);
    }

    public void TakeDamage(float damage, string itemID, string lastKnownPlayerID)
    {
        addHP = false;
        dropDownHPAmount = Mathf.RoundToInt(damage);

        health -= damage;
        float roundedHealth = Mathf.RoundToInt(health);
        if (roundedHealth <= 0) roundedHealth = 0;

        // Compares rounded health before and after this hit, so Die runs once: at 10 HP a
        // 12-damage hit goes to -2 and kills, while a later hit starts from -2 and is skipped.
        if (roundedHealth <= 0 && Mathf.RoundToInt(health + damage) > 0) // the hit that kills her
        {
            SkinEventListener.ListenForDeadGranny(itemID, lastKnownPlayerID);
            Die();
        }

		OnTakeDamage();
        //We update UI AFTER death so that the UI don't go to negative values
        UpdateHealth(health);
    }


    void UpdateHealth(float _health)
    {
        float displayedHealth = Mathf.RoundToInt(_health);
        if (displayedHealth <= 0) displayedHealth = 0;
        
        healthText.text = displayedHealth.ToString();
        // Bar width is the displayed share of the maximum, e.g. 125 / 250 = 0.5 on the x scale.
        float fraction = displayedHealth / MaxHealth;
        if (fraction <= 0) fraction = 0;

        greenHealthBar.transform.localScale = new Vector3(fraction, 1, 1);

		healthDropDownText.transform.position = dropDownStartPosition.position;

		if (addHP)
		{
			healthDropDownText.color = Color.green;
			healthDropDownText.text = "+" + dropDownHPAmount + "HP";
		}
		else
		{
			healthDropDownText.color = Color.red;
			healthDropDownText.text = "-" + dropDownHPAmount + "HP";
		}

		// Restores full alpha at once, undoing the previous fade. It also restarts the 3 s clear
		// timer, so repeated hits keep the newest label up.
		healthDropDownText.CrossFadeAlpha(1, 0, false);

		CancelInvoke("DisableHPDropDownText");
		Invoke("DisableHPDropDownText", 3);
    }

	void DisableHPDropDownText()
	{
		healthDropDownText.text = "";
	}

	void Die()
	{
        SPLevelManager.instance.ToddlerWon();
        // An endless knockout and a disabled get-up keep the character from recovering after Kill.
        GetComponent<SPConsciousScript>().KnockOutDuration = float.PositiveInfinity;

        IMS.PM.Kill();
        IMS.Puppet.canGetUp = false;
	}


}
