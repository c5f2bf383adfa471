// Stand-in for Photon PUN (the battle server is not rebuilt): PhotonNetwork, PhotonPlayer, Room and
// the connect and join options, as an offline room on this machine. Connecting and joining always
// succeed; their callbacks (OnConnectedToMaster, OnCreatedRoom, OnJoinedRoom, OnLeftRoom,
// OnDisconnectedFromPhoton, OnPhotonPlayerPropertiesChanged, OnPhotonCustomRoomPropertiesChanged,
// OnMasterClientSwitched) reach every behaviour that is on, on the next frame, as a server's answer
// would. The local player (ID 1) is the only player and the master client.
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork
{
    static PhotonPlayer localPlayer;
    static PhotonPlayer master;
    static Room currentRoom;
    static int lastPlayerSubId;
    static int lastSceneSubId;
    internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();

    static PhotonNetwork()
    {
        Host.ResetHooks += ResetState;
        ResetState();
    }

    /// <summary>Forgets the room, the views and the players' properties (Host.Reset).</summary>
    internal static void ResetState()
    {
        localPlayer = new PhotonPlayer(1);
        master = localPlayer;
        currentRoom = null;
        lastPlayerSubId = 0;
        lastSceneSubId = 0;
        views.Clear();
    }

    public static PhotonPlayer player { get { return localPlayer; } }

    public static PhotonPlayer masterClient { get { return master; } }

    public static bool isMasterClient { get { return master == localPlayer; } }

    /// <summary>Every player in the room: here only the local one.</summary>
    public static PhotonPlayer[] playerList { get { return new[] { localPlayer }; } }

    public static Room room { get { return currentRoom; } }

    public static bool inRoom { get { return currentRoom != null; } }

    /// <summary>The server's clock: the host's frames, unscaled, as a server's clock runs on while the game pauses.</summary>
    public static double time { get { return Time.realtimeSinceStartup; } }

    public static int sendRateOnSerialize { get { return 10; } }

    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    public static bool ConnectUsingSettings(string gameVersion)
    {
        Host.Post(() => Messages.Broadcast("OnConnectedToMaster"));
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        Host.Post(() =>
        {
            currentRoom = new Room();
            Messages.Broadcast("OnCreatedRoom");
            Messages.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    public static void LeaveRoom(bool becomeInactive = true)
    {
        Host.Post(() =>
        {
            if (currentRoom == null) return;
            currentRoom = null;
            Messages.Broadcast("OnLeftRoom");
        });
    }

    public static void Disconnect()
    {
        Host.Post(() =>
        {
            if (currentRoom != null)
            {
                currentRoom = null;
                Messages.Broadcast("OnLeftRoom");
            }
            Messages.Broadcast("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>Hands the master client over; OnMasterClientSwitched follows on the next frame.</summary>
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        Host.Post(() =>
        {
            master = masterClientPlayer;
            Messages.Broadcast("OnMasterClientSwitched", masterClientPlayer);
        });
        return true;
    }

    /// <summary>Nothing waits to be sent: there is no server.</summary>
    public static void SendOutgoingCommands()
    {
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        return Spawn(prefabName, position, rotation, data, localPlayer.ID);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        return Spawn(prefabName, position, rotation, data, 0);
    }

    /// <summary>Builds the prefab registered in Resources, numbers its views before their Awake, then sends OnPhotonInstantiate to the new object's scripts.</summary>
    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerId)
    {
        if (currentRoom == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
            return null;
        }
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        GameObject go;
        Host.BeginBuild();
        try
        {
            go = Object.Instantiate(prefab, position, rotation);
            foreach (var view in go.GetComponentsInChildren<PhotonView>(true))
            {
                view.ownerId = ownerId;
                view.viewID = NextViewId(ownerId);
                view.instantiationData = data;
            }
        }
        finally
        {
            Host.EndBuild();
        }
        var info = new PhotonMessageInfo(localPlayer);
        foreach (var mb in go.GetComponents<MonoBehaviour>())
        {
            if (mb) Messages.Call(mb, "OnPhotonInstantiate", info);
        }
        return go;
    }

    static int NextViewId(int ownerId)
    {
        while (true)
        {
            int id = ownerId == 0 ? ++lastSceneSubId : ownerId * 1000 + ++lastPlayerSubId;
            if (!views.TryGetValue(id, out var used) || used == null) return id;
        }
    }

    public static void Destroy(PhotonView targetView)
    {
        Destroy(targetView.gameObject);
    }

    public static void Destroy(GameObject targetGo)
    {
        foreach (var view in targetGo.GetComponentsInChildren<PhotonView>(true))
        {
            if (views.TryGetValue(view.viewID, out var known) && ReferenceEquals(known, view)) views.Remove(view.viewID);
        }
        Object.Destroy(targetGo);
    }

    /// <summary>Sets custom properties as Photon does: new values replace old ones, a null value removes its key.</summary>
    internal static void Merge(Hashtable target, Hashtable changes)
    {
        foreach (var pair in changes)
        {
            if (pair.Value == null) target.Remove(pair.Key);
            else target[pair.Key] = pair.Value;
        }
    }

    internal static Hashtable Copy(Hashtable source)
    {
        var copy = new Hashtable();
        foreach (var pair in source) copy[pair.Key] = pair.Value;
        return copy;
    }
}

/// <summary>The connection: only its round-trip time is read.</summary>
public class NetworkingPeer
{
    /// <summary>A small fixed ping in milliseconds: the room is on this machine.</summary>
    public int RoundTripTime { get { return 30; } }
}

public class PhotonPlayer
{
    internal PhotonPlayer(int id)
    {
        ID = id;
    }

    public int ID { get; }

    public Hashtable CustomProperties { get; } = new Hashtable();

    public bool IsInactive { get { return false; } }

    public object TagObject { get; set; }

    /// <summary>Merges the properties at once; OnPhotonPlayerPropertiesChanged(new object[] { player, changes }) follows on the next frame.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        var changes = PhotonNetwork.Copy(propertiesToSet);
        PhotonNetwork.Merge(CustomProperties, changes);
        Host.Post(() => Messages.Broadcast("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { this, changes } }));
    }
}

public class Room
{
    internal Room()
    {
    }

    public Hashtable CustomProperties { get; } = new Hashtable();

    public int PlayerCount { get { return PhotonNetwork.playerList.Length; } }

    public int MasterClientId { get { return PhotonNetwork.masterClient.ID; } }

    /// <summary>Merges the properties at once; OnPhotonCustomRoomPropertiesChanged(changes) follows on the next frame.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        var changes = PhotonNetwork.Copy(propertiesToSet);
        PhotonNetwork.Merge(CustomProperties, changes);
        Host.Post(() => Messages.Broadcast("OnPhotonCustomRoomPropertiesChanged", changes));
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}
