using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#if !DISABLESTEAMWORKS
using Steamworks;
#endif
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Facepunch.Steamworks;

/// <summary>
/// Manages lobbies on facepunch
/// Steam dependencies are determined by the instance of Client.
/// </summary>
public class FacePunchLobbyManager : MonoBehaviour
{
	public NetworkController networkController;
	private Client client;
	private Server server;
	public GameObject joinableGamePrefab;
	public Transform joinableLobbiesParent;
	public static FacePunchLobbyManager instance;
	List<LobbyList.Lobby> joinableLobbiesList = new List<LobbyList.Lobby>();

	private string selectedCharacter;
	private int amountOfGrannies; //there better come a maximum of two
	private int amountOfGrandsons;
	private bool selectedGranny; //bool to check if this player selected to be a granny (to stop from spamming)
	private bool selectedGrandson;

	private int readyPlayers; //how many players are ready to play in this lobby
	private bool isReady; //bool to make sure we cant spam ready buttons

	public bool rematch;
	private ulong RematchPlayerID;

	public void LoadSinglePlayerLevel(int index)
	{
		SceneManagerScript.instance.LoadSinglePlayerLevel(index);
	}

	public void ExitToMainMenu()
	{
		SceneManagerScript.instance.LeaveGame();
	}

	public void ReturnToLobbyButtonClick()
	{
		if (isReady == false)
		{
			isReady = true;
			client.Lobby.SendChatMessage("Rematch");
		}
		else if (isReady == true)
		{
			isReady = false;
			client.Lobby.SendChatMessage("unRematch");
		}

	}
	public void ReturnToLobby(string message)
	{
		if (message == "Rematch")
		{
			readyPlayers += 1;
		}
		else if (message == "unRematch")
		{
			readyPlayers -= 1;
		}

		var rematchText = transform.Find("Canvas").Find("EndScreen").Find("RematchButton").GetComponentInChildren<Text>();
		rematchText.text = "Rematch " + readyPlayers + "/2";

		if (readyPlayers >= 2)
		{
			client.Lobby.Leave();
			ResetLobby();
			rematch = true;
			transform.Find("Canvas").Find("LobbyMenuHolder").gameObject.SetActive(false);
			transform.Find("Canvas").Find("EndScreen").gameObject.SetActive(false);

			if (RematchPlayerID == client.SteamId)
			{
				transform.Find("Canvas").Find("HostGameHolder").gameObject.SetActive(true);
				client.Lobby.Create(Lobby.Type.Public, 2);
			}
			else
			{
				//we are not the owner, so await an invitation from them
				StartCoroutine(WaitForRematchLobby());
			}
		}
	}

	IEnumerator WaitForRematchLobby()
	{
		while (true)
		{
			//ask for the lobbies anew, the owner's new one shows up in them
			client.LobbyList.Refresh();
			yield return new WaitForSeconds(1);
			foreach (var item in joinableLobbiesList)
			{
				if (item.Owner == RematchPlayerID)
				{
					client.Lobby.Join(item.LobbyID);
					yield break;
				}
			}
		}
	}

	public void InviteFriends()
	{
		client.Lobby.OpenFriendInviteOverlay();
	}

	public void ChooseCharacter(Transform characterSelectButton)
	{
		//get the gameobject that was clicked, and check if its granny or grandson
		selectedCharacter = characterSelectButton.name;

		if (selectedCharacter == "Granny")
		{
			if (selectedGranny == false)
			{
				if (selectedGrandson == true)
				{
					client.Lobby.SendChatMessage("deselectGrandson");
				}
				selectedGranny = true;
				selectedGrandson = false;
				client.Lobby.SendChatMessage("Granny");

				FindObjectOfType<NetworkController>().playerPrefabIndex = 1;
			}
		}
		else if (selectedCharacter == "Grandson")
		{
			if (selectedGrandson == false)
			{
				if (selectedGranny == true)
				{
					client.Lobby.SendChatMessage("deselectGranny");
				}
				selectedGrandson = true;
				selectedGranny = false;
				client.Lobby.SendChatMessage("Grandson");

				FindObjectOfType<NetworkController>().playerPrefabIndex = 0;
			}
		}
	}
	private Text GetCorrectGrannyTextReference()
	{
		Text grannyText;
		if (client.Lobby.IsOwner)
		{
			grannyText = transform.Find("Canvas").Find("HostGameHolder").Find( "CharacterSelect").Find("Granny").GetComponentInChildren<Text>(true);
		}
		else
		{
			grannyText = transform.Find("Canvas").Find("JoinedLobby").Find("CharacterSelect").Find("Granny").GetComponentInChildren<Text>(true);
		}
		return grannyText;
	}
	private Text GetCorrectGrandsonTextReference()
	{
		Text grandsonText;
		if (client.Lobby.IsOwner)
		{
			grandsonText = transform.Find("Canvas").Find("HostGameHolder").Find("CharacterSelect").Find("Grandson").GetComponentInChildren<Text>(true);
		}
		else
		{
			grandsonText = transform.Find("Canvas").Find("JoinedLobby").Find("CharacterSelect").Find("Grandson").GetComponentInChildren<Text>(true);
		}
		return grandsonText;
	}

	void UpdateCharacterSelectButtons()
	{
		Text grannyText = GetCorrectGrannyTextReference();
		Text grandsonText = GetCorrectGrandsonTextReference();
		grannyText.text = "Granny 0/1";
		grandsonText.text = "Grandson 0/1";

		grannyText.text = "Granny " + amountOfGrannies + "/1";
		grandsonText.text = "Grandson " + amountOfGrandsons + "/1";
	}

	public void ChooseLevel(int value)
	{
		client.Lobby.CurrentLobbyData.SetData("selectedlevel", value.ToString());
		UpdateChosenLevelButtons();
	}

	void UpdateChosenLevelButtons()
	{
		//if we are the host, use the other chosen level array, else other one
		int whichLevel = int.Parse(client.Lobby.CurrentLobbyData.GetData("selectedlevel"));
		Transform levelSelectTransform;

		if (client.Lobby.IsOwner)
		{
			levelSelectTransform = transform.Find("Canvas").Find("HostGameHolder").Find("LevelSelectText");
		}
		else
		{
			levelSelectTransform = transform.Find("Canvas").Find("JoinedLobby").Find("LevelSelectText");
		}

		//get the correct summary and apply the light on the selected level based on the NetworkData value
		for (int i = 0; i < levelSelectTransform.childCount; i++)
		{
			if (i == whichLevel)
			{
				levelSelectTransform.GetChild(i).Find("Index").gameObject.SetActive(true);
			}
			else
			{
				levelSelectTransform.GetChild(i).Find("Index").gameObject.SetActive(false);
			}
		}
	}

	public void SetGameName(Transform gameNameTr)
	{
		//rename our current lobby
		string stringToParse = gameNameTr.GetComponent<Text>().text;

		if (stringToParse == "")
		{
			client.Lobby.Name = client.Username + "'s Lobby";
		}
		else
		{
			client.Lobby.Name = stringToParse;
		}
	}


	public void LeaveLobby()
	{
		if (client.Lobby.IsOwner)
		{
			client.Lobby.SendChatMessage("hostLeft");
		}
		else
		{
			client.Lobby.Leave();
		}

		StartCoroutine(TryLeaveLobby());
	}

	IEnumerator TryLeaveLobby()
	{
		while (client.Lobby.IsValid)
		{
			client.Lobby.Leave();
			SteamNetworkManager.Instance.Disconnect();
			yield return null;
		}
		yield return null;
	}

	void Awake()
	{
		if (instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		else
		{
			instance = this;
		}
		DontDestroyOnLoad(this.gameObject);

	}

	// Start is called before the first frame update
	void Start()
	{
		client = Facepunch.Steamworks.Client.Instance;
		RegisterEvents();
	}
	private void RegisterEvents()
	{
		client.Lobby.OnLobbyJoinRequested += OnLobbyJoinRequested;
		client.Lobby.OnLobbyJoined += OnLobbyJoined;
		client.LobbyList.OnLobbiesUpdated += OnLobbiesUpdated;

		client.Lobby.OnLobbyDataUpdated += OnLobbyDataUpdated;
		client.Lobby.OnLobbyMemberDataUpdated += OnLobbyMemberDataUpdated;
		client.Lobby.OnLobbyCreated += OnLobbyCreated;
		client.Lobby.OnChatStringRecieved += OnChatStringRecieved;
		client.Friends.OnInvitedToGame += Friends_OnInvitedToGame;

		SceneManager.sceneLoaded += SceneManager_sceneLoaded;

	}

	void OnChatStringRecieved(ulong memberID, string message)
	{

		Text grannyText = GetCorrectGrannyTextReference();
		Text grandsonText = GetCorrectGrandsonTextReference();

		if (message == "Rematch" || message == "unRematch")
		{
			RematchPlayerID = client.Lobby.Owner;
			ReturnToLobby(message);
		}
		else if (message == "hostLeft")
		{
			//the host has left, which means we need to disconnect
			if (client.Lobby.IsOwner)
			{
				client.Lobby.Leave();
				SteamNetworkManager.Instance.Disconnect();
			}
			else
			{
				client.Lobby.Leave();
			}
			ResetLobby();

		}
		else if (message == "newPlayerJoined")
		{
			OnPlayerLeftOrJoinedLobby();
		}
		else
		{

			//increment the player amount
			if (message == "Granny")
			{
				amountOfGrannies += 1;
			}
			else if (message == "Grandson")
			{
				amountOfGrandsons += 1;
			}
			//do the opposite work when a player deselects
			if (message == "deselectGrandson")
			{
				amountOfGrandsons -= 1;
			}
			if (message == "deselectGranny")
			{
				amountOfGrannies -= 1;
			}
			//update the character characterTextSelect UIs
			UpdateCharacterSelectButtons();
			UpdatePlayersInLobbyUI();
			ReadyUpText().text = "Ready 0/2";
			//update readyUpState
			if (message == "ready")
			{
				readyPlayers += 1;
			}
			else if (message == "unready")
			{
				readyPlayers -= 1;
			}

			ReadyUpText().text = ("Ready " + readyPlayers + "/2");

			if (client.Lobby.IsOwner && readyPlayers >= 2 && amountOfGrannies == 1 && amountOfGrandsons == 1)
			{
				//send the message to everyone that the game should start soon
				client.Lobby.CurrentLobbyData.SetData("startgame", "true");

			}
			else if (!client.Lobby.IsOwner && readyPlayers >= 2 && amountOfGrannies == 1 && amountOfGrandsons == 1)
			{
				Transform canvasTr = transform.Find("Canvas");
				for (int n = 0; n < canvasTr.childCount; n++)
				{
					canvasTr.GetChild(n).gameObject.SetActive(false);
				}
				transform.Find("Canvas").Find("ConnectingText").gameObject.SetActive(true);
			}

				if (amountOfGrannies == 2)
			{
				grannyText.color = Color.red;
				grandsonText.color = Color.white;
			}
			else if (amountOfGrandsons == 2)
			{
				grandsonText.color = Color.red;
				grannyText.color = Color.white;
			}
			else
			{
				grandsonText.color = Color.white;
				grannyText.color = Color.white;
			}


		}
	}

	void OnLobbyDataUpdated()
	{
		//check if we should start the game
		if (client.Lobby.CurrentLobbyData.GetData("startgame") == "true")
		{
			StartMenuScript startMenuScript = FindObjectOfType<StartMenuScript>();
			if (startMenuScript != null)
			{
				startMenuScript.ThrowAtGranny();
			}

			//disable all lobby ui if we are the owner, else show the connecting text only
			if (client.Lobby.IsOwner)
			{
				transform.Find("Canvas").gameObject.SetActive(false);
			}
			else
			{
				Transform canvasTr = transform.Find("Canvas");
				for (int n = 0; n < canvasTr.childCount; n++)
				{
					canvasTr.GetChild(n).gameObject.SetActive(false);
				}
				transform.Find("Canvas").Find("ConnectingText").gameObject.SetActive(true);
			}

			Invoke("BeginGame", 2f);
		}

		UpdateChosenLevelButtons();
		UpdatePlayersInLobbyUI();

	}

	void BeginGame()
	{
		//check what level we should load
		int whichLevel = int.Parse(client.Lobby.CurrentLobbyData.GetData("selectedlevel"));
		FindObjectOfType<NetworkController>().CheckIfWeDestroyedGranny();

		if (whichLevel > 0)
		{
			//load the level already selected
			SceneManager.LoadScene(whichLevel);
		}
		else if (whichLevel == 0)
		{
			//we should start level selection
			if (client.Lobby.IsOwner)
			{
				SteamNetworkManager.Instance.StartHost();
				client.Lobby.CurrentLobbyData.SetData("startgame", "false");
			}
			else
			{
				SteamNetworkManager.Instance.StartClient();
			}
		}
	}

	void SceneManager_sceneLoaded(Scene scene, LoadSceneMode mode)
	{
		//check so we are loading Level selection or not, if we are not, break of this method
		if (scene.buildIndex >= 3 || scene.buildIndex == 0)
		{
			return;
		}

		if (client.Lobby.IsOwner)
		{
			SteamNetworkManager.Instance.StartHost();
			client.Lobby.CurrentLobbyData.SetData("startgame", "false");
		}
		else
		{
			SteamNetworkManager.Instance.StartClient();
		}

	}
	Text ReadyUpText()
	{
		Text readyUpText;
		if (client.Lobby.IsOwner)
		{
			readyUpText = transform.Find("Canvas").Find("HostGameHolder").Find( "ReadyUpButton").GetComponentInChildren<Text>(true);
		}
		else
		{
			readyUpText = transform.Find("Canvas").Find("JoinedLobby").Find( "ReadyUpButton").GetComponentInChildren<Text>(true);
		}
		return readyUpText;
	}
	void ForceStart()
	{
		StartMenuScript startMenuScript = FindObjectOfType<StartMenuScript>();
		if (startMenuScript != null)
		{
			startMenuScript.ThrowAtGranny();
		}

		if (selectedGrandson == true)
		{
			client.Lobby.Owner = client.SteamId;
		}

		//disable all lobby ui if we are the owner, else show the connecting text only
		if (client.Lobby.IsOwner)
		{
			transform.Find("Canvas").gameObject.SetActive(false);
		}
		else
		{
			Transform canvasTr = transform.Find("Canvas");
			for (int n = 0; n < canvasTr.childCount; n++)
			{
				canvasTr.GetChild(n).gameObject.SetActive(false);
			}
			transform.Find("Canvas").Find("ConnectingText").gameObject.SetActive(true);
		}

		Invoke("BeginGame", 2f);
	}
	public void ReadyUp()
	{
		if (isReady == false)
		{
			//mousedown!
			isReady = true;
			
			client.Lobby.SendChatMessage("ready");
		}
		else if (isReady == true)
		{
			//un ReadyUp
			isReady = false;
			
			client.Lobby.SendChatMessage("unready");
		}
	}

	void OnLobbyMemberDataUpdated(ulong memberID)
	{
		//this will be called from the lobby owner when a client changes name
		UpdatePlayersInLobbyUI();
	}

	void OnLobbyCreated(bool success)
	{
		if (!success)
		{
			//problem creating lobby, go back to the menu
			ResetLobby();
			return;
		}

		client.Lobby.CurrentLobbyData.SetData("selectedlevel", "0");
		client.Lobby.CurrentLobbyData.SetData("LobbyOwnersName", client.Username);
		client.Lobby.SetMemberData("userName", client.Username);

		OnPlayerLeftOrJoinedLobby();

		UpdateChosenLevelButtons();
		UpdateCharacterSelectButtons();
	}

	void OnLobbiesUpdated()
	{
		PopulateLobbyUI();
	}
	void PopulateLobbyUI()
	{
		//clear children
		for (int i = 0; i < joinableLobbiesParent.transform.childCount; i++)
		{
			Destroy(joinableLobbiesParent.transform.GetChild(i).gameObject);
		}
		joinableLobbiesList.Clear();
		for (int i = 0; i < client.LobbyList.Lobbies.Count; i++)
		{
			if (client.LobbyList.Lobbies[i].NumMembers < 2)
			{
				GameObject go = Instantiate(joinableGamePrefab, joinableLobbiesParent);
				go.name = "Lobby " + joinableLobbiesList.Count;
				joinableLobbiesList.Add(client.LobbyList.Lobbies[i]);
				go.gameObject.SetActive(true);
				go.transform.Find("GameName").GetComponent<Text>().text = client.LobbyList.Lobbies[i].Name;
			}
		}
	}
	public void SearchForLobbies()
	{
		client.LobbyList.Refresh();
	}
	public void CreateLobby(int value)
	{
		if (client.Lobby.IsValid)
		{
			//we are already in a lobby, leave first
			return;
		}
		else
		{
			switch (value)
			{

				case 0:
					client.Lobby.Create(Lobby.Type.Public, 2);
					break;

				case 1:
					client.Lobby.Create(Lobby.Type.FriendsOnly, 2);
					break;

				default:
					break;
			}
		}
	}
	void OnLobbyJoinRequested(ulong otherLobby)
	{
		NetworkController.instance.StopHost();
		SteamNetworkManager.Instance.Disconnect();
		client.Lobby.Join(otherLobby);
	}
	public void OnLobbyJoined(bool success)
	{
		if (!client.Lobby.IsValid)
		{
			//problem joining lobby, go back to the menu
			ResetLobby();
			return;
		}

		//send a message to the owner that a new user joined
		client.Lobby.SendChatMessage("newPlayerJoined");
		client.Lobby.SetMemberData("userName", client.Username);
		string hostsName = client.Lobby.CurrentLobbyData.GetData("LobbyOwnersName");
		
		if (!client.Lobby.IsOwner)
		{

			//Display our UI
			transform.Find("Canvas").Find("JoinedLobby").Find("LobbyName").GetComponent<Text>().text = hostsName + "'s lobby";

			Transform canvasTr = transform.Find("Canvas");
			for (int n = 0; n < canvasTr.childCount; n++)
			{
				canvasTr.GetChild(n).gameObject.SetActive(false);
			}
			transform.Find("Canvas").Find("JoinedLobby").gameObject.SetActive(true);
		}
	}
	public void JoinLobby(Transform buttonTr)
	{
		//get the index from the clicked lobby. Bad solution but it works!
		int whichLobby = joinableLobbiesParent.Find(buttonTr.name).GetSiblingIndex();

		if (joinableLobbiesList[whichLobby] != null)
		{
			client.Lobby.Join(joinableLobbiesList[whichLobby].LobbyID);
		}
		else
		{
			//reset the lobby, change the UI in a way
			transform.Find("Canvas").Find("LobbyMenuHolder").gameObject.SetActive(true);
			transform.Find("Canvas").Find("JoinGameHolder").gameObject.SetActive(false);
			transform.Find("Canvas").Find("JoinedLobby").gameObject.SetActive(false);
		}
	}

	public void UpdatePlayersInLobbyUI()
	{
		Transform playersInLobbyUI = null;
		if (client.Lobby.IsOwner)
		{
			playersInLobbyUI = transform.Find("Canvas").Find("HostGameHolder").transform.Find("PlayersInLobby");
		}
		else
		{
			playersInLobbyUI = transform.Find("Canvas").Find("JoinedLobby").transform.Find("PlayersInLobby");
		}
		
			playersInLobbyUI.GetChild(0).GetComponent<Text>().text = "";
			playersInLobbyUI.GetChild(1).GetComponent<Text>().text = "";

			//get every player in the lobby
			ulong[] players = client.Lobby.GetMemberIDs();

			for (int i = 0; i < players.Length; i++)
			{
				//add a userName keypair to every player
				string userName = client.Lobby.GetMemberData(players[i], "userName");

				//set the playersName in UI
				playersInLobbyUI.GetChild(i).GetComponent<Text>().text = userName;

			}
	}

	private void Friends_OnInvitedToGame(SteamFriend friend, string connect)
	{
		//as when we join through the joinedlobby ui we dont invoke onjoinedlobby but only instantiate that UI, we need this
		string hostsName = client.Lobby.CurrentLobbyData.GetData("LobbyOwnersName");

		//Display our UI
		transform.Find("Canvas").Find("JoinedLobby").Find("LobbyName").GetComponent<Text>().text = hostsName + "'s lobby";

		Transform canvasTr = transform.Find("Canvas");
		for (int n = 0; n < canvasTr.childCount; n++)
		{
			canvasTr.GetChild(n).gameObject.SetActive(false);
		}
		transform.Find("Canvas").Find("JoinedLobby").gameObject.SetActive(true);
	}

	public void OnGameEnded()
	{
		//dont leave lobby but show lobby ui again
		ResetLobby();

		//show the end screen after four seconds
		Invoke("ShowEndScreen", 4);
	}

	void ShowEndScreen()
	{
		//disable and enable the proper UIs and reset lobby
		NetworkController.instance.transform.Find("LevelCanvas").gameObject.SetActive(false);
		transform.Find("Canvas").gameObject.SetActive(true);
		transform.Find("Canvas").Find("LobbyMenuHolder").gameObject.SetActive(false);
		transform.Find("Canvas").Find("EndScreen").gameObject.SetActive(true);

		//give the player the cursor back
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
	}

	public void ResetLobby()
	{
		amountOfGrandsons = 0;
		amountOfGrannies = 0;

		selectedGrandson = false;
		selectedGranny = false;

		isReady = false;
		readyPlayers = 0;

		Transform canvasTr = transform.Find("Canvas");
		for (int n = 0; n < canvasTr.childCount; n++)
		{
			canvasTr.GetChild(n).gameObject.SetActive(false);
		}
		transform.Find("Canvas").Find("LobbyMenuHolder").gameObject.SetActive(true);

		Transform playersInLobbyUI = null;
		playersInLobbyUI = transform.Find("Canvas").Find("HostGameHolder").transform.Find("PlayersInLobby");
		playersInLobbyUI.GetChild(0).GetComponent<Text>().text = "";
		playersInLobbyUI.GetChild(1).GetComponent<Text>().text = "";

		playersInLobbyUI = transform.Find("Canvas").Find("JoinedLobby").transform.Find("PlayersInLobby");
		playersInLobbyUI.GetChild(0).GetComponent<Text>().text = "";
		playersInLobbyUI.GetChild(1).GetComponent<Text>().text = "";

		Text grannyText = GetCorrectGrannyTextReference();
		Text grandsonText = GetCorrectGrandsonTextReference();
		grannyText.color = Color.white;
		grandsonText.color = Color.white;
		ReadyUpText().text = "Ready 0/2";
	}

	public void OnPlayerLeftOrJoinedLobby()
	{
		//reset all fields and UI as if we just joined, in case any client left.
		amountOfGrandsons = 0;
		amountOfGrannies = 0;

		selectedGrandson = false;
		selectedGranny = false;

		isReady = false;
		readyPlayers = 0;

		Text grannyText = GetCorrectGrannyTextReference();
		Text grandsonText = GetCorrectGrandsonTextReference();
		grannyText.color = Color.white;
		grandsonText.color = Color.white;
		ReadyUpText().text = "Ready 0/2";

		UpdateCharacterSelectButtons();
	}

	public void EnablePlayerLeftUI()
	{
		//leave the lobby that we currently are in
		client.Lobby.Leave();
		//stop the host, just in case we are owner
		NetworkController.instance.StopHost();

		//enable the UI
		GameObject playerLeftUI = NetworkController.instance.transform.Find("PingCanvas").Find("PlayerDisconnectedHolder").gameObject;
		playerLeftUI.gameObject.SetActive(true);

		//reset the lobby
		ResetLobby();

		//then disable this UI after a few seconds
		CancelInvoke("DisablePlayerLeftUI");
		Invoke("DisablePlayerLeftUI", 4);

	}

	void DisablePlayerLeftUI()
	{
		//disable the UI from activity
		GameObject playerLeftUI = NetworkController.instance.transform.Find("PingCanvas").Find("PlayerDisconnectedHolder").gameObject;
		playerLeftUI.gameObject.SetActive(false);
	}

}
