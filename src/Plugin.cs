/*
 * Plugin entry point that binds three config entries, applies every Harmony patch in the assembly
 * and builds the Loot Scooter item. RegisterScooter clones a stock scooter item and its prefab,
 * hands the clone to ScooterRide.ConfigurePrefab and registers it through REPOLib. It is hooked to
 * both StatsManager item loading and StatsManager.Start so the item dictionary gets the entry
 * either way. A level-generation hook starts the Discovery coroutine once the item exists. Other
 * classes reach the config and item through the static Instance set in Awake.
 */
using System;
using HarmonyLib;
using BepInEx;
using BepInEx.Configuration;
using REPOLib.Modules;
using UnityEngine;

namespace ZalveRel.LootScooter;

[BepInPlugin(Id, "Loot Scooter", "1.0.0")]
[BepInDependency("REPOLib", "4.5.1")]
public sealed class Plugin : BaseUnityPlugin {
    internal const string Id = "ZalveRel.LootScooter";
    internal const string AssetName = "Item ZalveRel Loot Scooter";
    const string ScoutAssetName = "Item Vehicle Semiscooter Small";
    const string StockItemFolder = "Items/Items/";
    /// <summary>
    /// Once set, RegisterScooter returns at once, so a failed clone is not retried on every later
    /// hook.
    /// </summary>
    bool registrationFailed;

    internal static Plugin Instance { get; private set; }
    internal ConfigEntry<int> SpawnChance { get; private set; }
    internal ConfigEntry<float> FullThrottleSeconds { get; private set; }
    internal ConfigEntry<float> EngineNoiseRadius { get; private set; }
    internal Item Scooter { get; private set; }
    /// <summary>
    /// Local-space box around the scooter, used by Discovery to probe parking spots; it holds its
    /// default value until registration succeeds.
    /// </summary>
    internal Bounds PlacementBounds { get; private set; }

    void Awake() {
        Instance = this;
        SpawnChance = Config.Bind("Salvage", "SpawnChancePercent", 75,
            new ConfigDescription("Chance of finding a scooter in a mission with suitable parking.", new AcceptableValueRange<int>(0, 100)));
        FullThrottleSeconds = Config.Bind("Battery", "FullThrottleSeconds", 48f,
            new ConfigDescription("Seconds of continuous full input from a full battery.", new AcceptableValueRange<float>(15f, 180f)));
        EngineNoiseRadius = Config.Bind("Handling", "EngineNoiseRadius", 5f,
            new ConfigDescription("Range at which a hard-running motor can draw enemy attention. Set to zero to disable.", new AcceptableValueRange<float>(0f, 15f)));
        new Harmony(Id).PatchAll();
        Logger.LogInfo("Loot Scooter loaded.");
    }

    [HarmonyPatch(typeof(StatsManager), "LoadItemsFromFolder")]
    static class LoadItemsPatch {
        [HarmonyPostfix]
        static void Postfix(StatsManager __instance) {
            // Runs after every folder load; repeat calls only re-add the existing item.
            Instance.RegisterScooter(__instance);
        }
    }

    [HarmonyPatch(typeof(StatsManager), "Start")]
    static class StatsStartPatch {
        [HarmonyPostfix]
        static void Postfix(StatsManager __instance) {
            // Only the active singleton StatsManager receives the item.
            if (__instance == StatsManager.instance) {
                Instance.RegisterScooter(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(LevelGenerator), "GenerateDoneApply")]
    static class GenerationPatch {
        [HarmonyPostfix]
        static void Postfix(LevelGenerator __instance) {
            // Skipped until Scooter exists; TrySpawn repeats the host and level checks after its
            // delay.
            if (SemiFunc.IsMasterClientOrSingleplayer() && SemiFunc.RunIsLevel() && Instance.Scooter) {
                __instance.StartCoroutine(Discovery.TrySpawn(__instance));
            }
        }
    }

    internal void RegisterScooter(StatsManager stats) {
        if (registrationFailed) {
            return;
        }
        if (Scooter) {
            // TryAdd leaves an existing entry for the same name untouched.
            stats.itemDictionary.TryAdd(AssetName, Scooter);
            return;
        }

        GameObject holder = null;
        Item item = null;
        try {
            // The dictionary is tried first, then the stock Resources path built from the folder
            // and asset name.
            if (!stats.itemDictionary.TryGetValue(ScoutAssetName, out var sourceItem)) {
                sourceItem = Resources.Load<Item>(StockItemFolder + ScoutAssetName);
            }
            if (!sourceItem) {
                // A missing source item returns without setting registrationFailed, so a later
                // hook can try again.
                return;
            }
            var source = sourceItem.prefab?.Prefab;
            // Covers both a null reference and a destroyed Unity object.
            if (source == null || !source) {
                throw new InvalidOperationException("The native Scout prefab could not be loaded.");
            }
            // The clone sits under an inactive holder that survives scene loads, so it stays inert
            // in the scene and serves only as a template; activating the clone itself only affects
            // the copies spawned from it.
            holder = new GameObject("Loot Scooter prefab holder");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            var prefab = UnityEngine.Object.Instantiate(source, holder.transform);
            prefab.name = AssetName;
            prefab.SetActive(true);
            var vehicle = prefab.GetComponent<ItemVehicle>();
            var attributes = prefab.GetComponent<ItemAttributes>();
            var battery = prefab.GetComponent<ItemBattery>();
            if (!vehicle || !attributes || !battery || !vehicle.meshTransform) {
                throw new InvalidOperationException("The native Scout is missing a required component.");
            }

            // The item asset is copied rather than edited, so the stock scooter keeps its own
            // settings.
            item = UnityEngine.Object.Instantiate(sourceItem);
            item.name = AssetName;
            item.itemName = "Loot Scooter";
            item.description = "A field scooter with a rechargeable traction battery.";
            item.itemNameLocalized = null;
            item.prefab = new PrefabRef();
            item.maxAmountInShop = 0;
            // Pointing the clone's attributes at the new item makes registration use the copy.
            attributes.item = item;
            // Must run before RegisterItem so the registered prefab already carries ScooterRide
            // and the tuned vehicle values.
            PlacementBounds = ScooterRide.ConfigurePrefab(prefab, vehicle, battery);
            if (Items.RegisterItem(attributes) == null) {
                throw new InvalidOperationException("REPOLib did not register the item.");
            }
            // Set only after REPOLib accepts the item; everything that checks Scooter sees it from
            // here on.
            Scooter = item;
            stats.itemDictionary.TryAdd(AssetName, item);
            Logger.LogInfo($"Registered Loot Scooter using {sourceItem.name}.");
        } catch (Exception exception) {
            // Destroying the holder also removes the prefab clone under it.
            if (holder) {
                UnityEngine.Object.Destroy(holder);
            }
            if (item) {
                UnityEngine.Object.Destroy(item);
            }
            registrationFailed = true;
            Logger.LogError($"Loot Scooter registration failed. {exception}");
        }
    }

    /// <summary>
    /// Logging wrappers used by Discovery, which has no logger of its own.
    /// </summary>
    internal void LogSpawn(string message) {
        Logger.LogInfo(message);
    }

    internal void LogSpawnFailure(Exception exception) {
        Logger.LogError($"Loot Scooter spawn failed. {exception}");
    }
}
