// Stand-in for Photon PUN (the battle server is not rebuilt): PhotonView and RPCs, the [PunRPC]
// attribute, PhotonMessageInfo, PhotonStream, the observed views, and Photon.MonoBehaviour and
// Photon.PunBehaviour. An RPC reaches the [PunRPC] methods of the view's object when its targets
// include the local player (the only player, and master): All, AllBuffered and MasterClient at once,
// AllBufferedViaServer on the next frame, after the server's round trip; Others and OthersBuffered
// reach nobody. OnPhotonSerializeView is never called: with no other client there is nothing to
// send the observed state to.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    int viewIdValue;
    public int ownerId;
    public object[] instantiationData;
    public List<Component> ObservedComponents = new List<Component>();

    /// <summary>Setting the id makes the view known to Find.</summary>
    public int viewID
    {
        get { return viewIdValue; }
        set
        {
            if (PhotonNetwork.views.TryGetValue(viewIdValue, out var old) && ReferenceEquals(old, this)) PhotonNetwork.views.Remove(viewIdValue);
            viewIdValue = value;
            if (value != 0) PhotonNetwork.views[value] = this;
        }
    }

    /// <summary>Owned by the local player, or a scene object (no owner) while the local player is master.</summary>
    public bool isMine
    {
        get { return ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient); }
    }

    public static PhotonView Find(int viewID)
    {
        return PhotonNetwork.views.TryGetValue(viewID, out var view) && view != null ? view : null;
    }

    public void TransferOwnership(PhotonPlayer newOwner)
    {
        ownerId = newOwner.ID;
    }

    /// <summary>Nothing to refresh: every RPC looks at the object's current scripts.</summary>
    public void RefreshRpcMonoBehaviourCache()
    {
    }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        var args = parameters ?? new object[0];
        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
                Execute(methodName, args);
                break;
            case PhotonTargets.MasterClient:
                if (PhotonNetwork.isMasterClient) Execute(methodName, args);
                break;
            case PhotonTargets.AllBufferedViaServer:
                Host.Post(() =>
                {
                    if (this != null) Execute(methodName, args);
                });
                break;
        }
    }

    /// <summary>Calls the [PunRPC] method of that name on each script of the object; one returning IEnumerator runs as a coroutine.</summary>
    void Execute(string methodName, object[] args)
    {
        bool found = false;
        foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
        {
            var method = FindRpc(mb.GetType(), methodName, args);
            if (method == null) continue;
            found = true;
            var callArgs = args;
            if (method.GetParameters().Length == args.Length + 1)
            {
                callArgs = args.Concat(new object[] { new PhotonMessageInfo(PhotonNetwork.player) }).ToArray();
            }
            try
            {
                var result = method.Invoke(mb, callArgs);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
        if (!found)
        {
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] property that takes "
                + args.Length + " argument(s): " + string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)));
        }
    }

    static MethodInfo FindRpc(System.Type type, string name, object[] args)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var m in t.GetMethods(flags))
            {
                if (m.Name != name || !m.IsDefined(typeof(PunRPC), true)) continue;
                var pars = m.GetParameters();
                bool withInfo = pars.Length == args.Length + 1 && pars[pars.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                if (pars.Length != args.Length && !withInfo) continue;
                bool fits = true;
                for (int i = 0; i < args.Length && fits; i++)
                {
                    var p = pars[i].ParameterType;
                    fits = args[i] == null ? !p.IsValueType || System.Nullable.GetUnderlyingType(p) != null : p.IsInstanceOfType(args[i]);
                }
                if (fits) return m;
            }
        }
        return null;
    }
}

public enum PhotonTargets
{
    All,
    OthersBuffered,
    MasterClient,
    AllBuffered,
    AllBufferedViaServer
}

[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute
{
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;

    internal PhotonMessageInfo(PhotonPlayer sender)
    {
        this.sender = sender;
    }
}

/// <summary>The observed state that OnPhotonSerializeView writes or reads, in order.</summary>
public class PhotonStream
{
    readonly List<object> values = new List<object>();
    int readIndex;

    internal PhotonStream(bool write)
    {
        isWriting = write;
    }

    public bool isWriting { get; }

    public bool isReading { get { return !isWriting; } }

    public void SendNext(object obj)
    {
        values.Add(obj);
    }

    public object ReceiveNext()
    {
        return readIndex < values.Count ? values[readIndex++] : null;
    }
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

/// <summary>Sends the transform to other clients; with none, it only takes the values.</summary>
public class PhotonTransformView : MonoBehaviour
{
    public void SetSynchronizedValues(Vector3 speed, float turnSpeed)
    {
    }
}

/// <summary>Sends the animator to other clients; with none, there is no queue to reset.</summary>
public class PhotonAnimatorView : MonoBehaviour
{
    public void ResetStreamQueue()
    {
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    /// <summary>The callbacks as overridable methods; Photon's stand-in calls them by name.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnLeftRoom()
        {
        }

        public virtual void OnDisconnectedFromPhoton()
        {
        }

        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
        }

    }
}
