// Stand-in for Photon PUN, the networking library: the view that carries instantiation data and its callback.
using UnityEngine;

namespace Photon.Pun;

public interface IPunInstantiateMagicCallback {
    void OnPhotonInstantiate(PhotonMessageInfo info);
}

public readonly struct PhotonMessageInfo(PhotonView view) {
    public PhotonView photonView => view;
}

public sealed class PhotonView : MonoBehaviour {
    public object[] InstantiationData { get; set; }
}
