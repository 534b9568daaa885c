// Stand-in for the game itself: its items and stock Scout, stats, level generator, vehicles and the calls the plug-in makes.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Item : ScriptableObject {
    public string itemName, description, itemNameLocalized;
    public PrefabRef prefab;
    public int maxAmountInShop;
}

public class PrefabRef {
    public GameObject Prefab;
}

// The game's shipped content: the stock Scout, served by Resources with its prefab outside the live scene.
public static class GameContent {
    public const string ScoutPath = "Items/Items/Item Vehicle Semiscooter Small";

    public static Item ShipScout() {
        var prefab = new GameObject("Item Vehicle Semiscooter Small") { asset = true };
        var mesh = Child(prefab, "Mesh", new(0f, 0.05f, 0f));
        mesh.localScale = new(1.5f, 1.5f, 1.5f);
        Child(mesh.gameObject, "Deck", Vector3.zero).gameObject.AddComponent<MeshRenderer>();
        Child(mesh.gameObject, "Handlebar", new(0f, 0.6f, 0.3f)).gameObject.AddComponent<MeshRenderer>();
        prefab.AddComponent<Rigidbody>();
        var deck = prefab.AddComponent<BoxCollider>();
        deck.center = new(0f, 0.2f, 0f);
        deck.size = new(0.4f, 0.3f, 1.1f);
        var stem = Child(prefab, "Stem", new(0f, 0.6f, 0.35f)).gameObject.AddComponent<CapsuleCollider>();
        stem.radius = 0.06f;
        stem.height = 0.9f;
        var grab = prefab.AddComponent<BoxCollider>();
        grab.isTrigger = true;
        grab.size = new(1.6f, 1.6f, 2f);
        var vehicle = prefab.AddComponent<ItemVehicle>();
        vehicle.meshTransform = mesh;
        vehicle.vehicleColliders = [deck, stem, grab];
        vehicle.frontLight = Child(prefab, "Front light", new(0f, 0.9f, 0.5f)).gameObject.AddComponent<Light>();
        vehicle.backLight = Child(prefab, "Back light", new(0f, 0.3f, -0.55f)).gameObject.AddComponent<Light>();
        (vehicle.maxForwardSpeed, vehicle.hyperMaxSpeed, vehicle.maxReverseSpeed) = (6f, 7.5f, 2f);
        (vehicle.maxSpeedKmh, vehicle.softMaxSpeedKmh) = (22f, 20f);
        (vehicle.forwardAcceleration, vehicle.hyperAcceleration) = (5f, 6f);
        (vehicle.hasDrifting, vehicle.enableDriftPhysics) = (true, true);
        var item = new Item { name = prefab.name, itemName = "Scout", prefab = new PrefabRef { Prefab = prefab }, maxAmountInShop = 2 };
        prefab.AddComponent<ItemAttributes>().item = item;
        prefab.AddComponent<ItemBattery>().batteryDrainRate = 1.5f;
        Resources.assets[ScoutPath] = item;
        return item;
    }

    static Transform Child(GameObject parent, string name, Vector3 position) {
        var child = new GameObject(name).transform;
        child.SetParent(parent.transform, false);
        child.localPosition = position;
        return child;
    }
}

public class StatsManager : MonoBehaviour {
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = [];

    void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() => LoadItemsFromFolder();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadItemsFromFolder() {
        foreach (var item in Resources.LoadAll<Item>("Items/Items/")) {
            itemDictionary[item.name] = item;
        }
    }
}

public class LevelGenerator : MonoBehaviour {
    public static LevelGenerator Instance;
    public LevelPoint LevelPathTruck;
    public List<LevelPoint> LevelPathPoints = [];

    void Awake() => Instance = this;

    // The host calls it once its level is laid out.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateDoneApply() { }
}

public class LevelPoint : MonoBehaviour {
    public bool Truck;
    public RoomVolume Room;
}

public class RoomVolume : MonoBehaviour {
    public bool Truck;
}

public static class SemiFunc {
    // True unless the host says otherwise.
    public static bool IsHost = true, InLevel = true;

    public static bool IsMasterClientOrSingleplayer() => IsHost;
    public static bool RunIsLevel() => InLevel;

    public static void EnemyInvestigate(Vector3 position, float range, bool pathfindOnly) =>
        EnemyDirector.instance.investigations.Add((position, range));
}

public class EnemyDirector : MonoBehaviour {
    public static EnemyDirector instance;
    public readonly List<(Vector3 position, float range)> investigations = [];

    void Awake() => instance = this;
}

public class PlayerAvatar : MonoBehaviour {
    public Vector3 InputDirectionRaw;
}

public class ItemVehicle : MonoBehaviour {
    public Transform meshTransform;
    public Collider[] vehicleColliders;
    public Light frontLight, backLight;
    public bool hasDrifting, enableDriftPhysics;
    public float maxForwardSpeed, hyperMaxSpeed, maxReverseSpeed, maxSpeedKmh, softMaxSpeedKmh, forwardAcceleration, hyperAcceleration;
    public Rigidbody rb;
    float inputY;

    public PlayerAvatar Driver { get; set; }
    public bool DriverFullyMounted => Driver;

    void Awake() => rb = GetComponent<Rigidbody>();

    void FixedUpdate() {
        UpdatePhysicsState();
        var speed = Vector3.Dot(rb.linearVelocity, transform.forward);
        speed = inputY != 0f ?
            Mathf.Clamp(speed + inputY * forwardAcceleration * Time.fixedDeltaTime, -maxReverseSpeed, maxForwardSpeed) :
            Mathf.MoveTowards(speed, 0f, 2f * Time.fixedDeltaTime);
        rb.linearVelocity = transform.forward * speed;
    }

    void Update() => UpdateLights();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdatePhysicsState() => inputY = DriverFullyMounted ? Driver.InputDirectionRaw.z : 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateLights() => frontLight.enabled = backLight.enabled = DriverFullyMounted;
}

public class ItemAttributes : MonoBehaviour {
    public Item item;
    internal string instanceName;

    void Start() => instanceName = item.itemName;
}

public class ItemBattery : MonoBehaviour {
    public float batteryLife = 100f, batteryDrainRate;

    public void SetBatteryLife(int value) => batteryLife = value;

    void Update() {
        if (TryGetComponent<ItemVehicle>(out var vehicle) && vehicle.DriverFullyMounted) {
            batteryLife = Mathf.Max(0f, batteryLife - batteryDrainRate * Time.deltaTime);
        }
    }
}
