// Stand-in for REPOLib, the game's modding library: item registration and network prefab spawning.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace REPOLib.Modules;

public static class Items {
    public static PrefabRef RegisterItem(ItemAttributes itemAttributes) {
        var item = itemAttributes.item;
        if (!item) {
            return null;
        }
        item.prefab = NetworkPrefabs.Register(itemAttributes.gameObject);
        return item.prefab;
    }
}

public static class NetworkPrefabs {
    static readonly HashSet<GameObject> prefabs = new(ReferenceEqualityComparer.Instance);

    internal static PrefabRef Register(GameObject prefab) {
        prefabs.Add(prefab);
        return new PrefabRef { Prefab = prefab };
    }

    // Every client instantiates the prefab and hands the data to its callbacks.
    public static GameObject SpawnNetworkPrefab(PrefabRef prefabRef, Vector3 position, Quaternion rotation, object[] data = null) {
        if (prefabRef == null || !prefabs.Contains(prefabRef.Prefab)) {
            return null;
        }
        var spawned = Object.Instantiate(prefabRef.Prefab, position, rotation);
        // Unlike Photon, which needs the prefab to carry its own PhotonView, this stub adds one to
        // the single local copy.
        var view = spawned.AddComponent<PhotonView>();
        view.InstantiationData = data;
        foreach (var callback in spawned.GetComponents<IPunInstantiateMagicCallback>()) {
            callback.OnPhotonInstantiate(new PhotonMessageInfo(view));
        }
        return spawned;
    }
}
