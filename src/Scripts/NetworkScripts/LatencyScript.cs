using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// This class is to be attached on player prefab (player's ui.)
public class LatencyScript : NetworkBehaviour {

    public Text pingText;
    float pingTimer;
    
    [SerializeField]
    private UNETServerController UNETServerController;

    void Start()
    {
        // Since it is a network behaviour, Start also gets called on the server.
        if (isServer)
        {
            pingText.transform.parent.gameObject.SetActive(false);
            enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Only the owning client's copy keeps running. Other players' copies switch themselves off
        // on their first frame.
        if (!isLocalPlayer)
        {
            enabled = false;
            return;
        }

        pingTimer -= Time.deltaTime;
        // pingTimer starts at 0, so the first RTT read happens on the first local frame.
        if (pingTimer <= 0)
        {
            // For some reason I decided that ping should be checked every 2 sec.
            pingTimer = 2f;

            // To get ping, I have to get RTT from NetworkClient class.
            GetPing();
        }
    }

    void GetPing()
    {
        if (isServer)
            return;

        if (UNETServerController == null)
        {
            enabled = false;
            return;
        }

        int ping = UNETServerController.myClient.GetRTT();
		// The red check runs after the if/else, so it overrides yellow. For example, 150 shows
		// yellow and 250 shows yellow and then red, leaving it red.
		if (ping < 100)
		{
			pingText.color = Color.white;
        }
		else if (ping >= 100)
		{
			pingText.color = Color.yellow;
		}
        if (ping > 200)
		{
			pingText.color = Color.red;
        }
		pingText.text = ping.ToString();
    }
}
