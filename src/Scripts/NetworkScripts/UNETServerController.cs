using System;
using UnityEngine.Networking;

// The UNet side of the Steam session as LatencyScript sees it (a serialized field there).
// myClient is the NetworkClient that NetworkController (the NetworkManager) made when this
// game started as host or client, so every copy of this class reads the same running client.
[Serializable]
public class UNETServerController
{
    public NetworkClient myClient
    {
        get
        {
            if (NetworkManager.singleton == null)
            {
                return null;
            }
            return NetworkManager.singleton.client;
        }
    }
}
