/*
 * Builds the game state the tests run against. LoadPlugin must come first: it resets Engine,
 * removes earlier patches, sets the host and level flags, seeds Random and sends console output to
 * a fresh Log. BootGame then ships the Scout and starts a Stats Manager. Level, Point and Box lay
 * out floors, rooms and points, and Park chains all of these into one parked mission. Log and the
 * engine state are static and shared, so tests cannot run side by side.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalveRel.LootScooter.Tests;

// Plays the host as a fresh game process would: an empty scene, no patches, the plug-in loaded as BepInEx does.
static class Host {
    /// <summary>
    /// Replaced on each LoadPlugin, so it holds only the current test's output, which the tests
    /// match with regexes.
    /// </summary>
    internal static StringWriter Log;

    internal static Plugin LoadPlugin() {
        Engine.Reset();
        // Harmony patches stay in place for the whole process, so without this PluginTests would
        // count patches left by earlier tests as well as its 5.
        new Harmony(Plugin.Id).UnpatchAll(Plugin.Id);
        (SemiFunc.IsHost, SemiFunc.InLevel) = (true, true);
        // A fixed seed makes the spawn roll and the found charge repeat from run to run.
        UnityEngine.Random.InitState(1);
        Console.SetOut(Log = new StringWriter());
        return new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>
    /// Passing false lets a test ship a broken Scout first, or none at all. The short run gives the
    /// new Stats Manager a frame to start, which is when registration happens.
    /// </summary>
    internal static StatsManager BootGame(bool shipScout = true) {
        if (shipScout) {
            GameContent.ShipScout();
        }
        var stats = new GameObject("Stats Manager").AddComponent<StatsManager>();
        Engine.Run(0.05f);
        return stats;
    }

    // A floor around the truck point at the origin; each test adds its own points.
    internal static LevelGenerator Level(out RoomVolume hall) {
        var level = new GameObject("Level Generator").AddComponent<LevelGenerator>();
        // 60 × 1 × 60 and centred at y = -0.5, so the floor's top is at y = 0 and it spans ±30 on
        // x and z.
        Box(new(0f, -0.5f, 0f), new(60f, 1f, 60f), Quaternion.identity);
        var truckRoom = new GameObject("Truck room").AddComponent<RoomVolume>();
        truckRoom.Truck = true;
        hall = new GameObject("Hall").AddComponent<RoomVolume>();
        level.LevelPathTruck = Point(level, Vector3.zero, truckRoom);
        level.LevelPathTruck.Truck = true;
        return level;
    }

    internal static LevelPoint Point(LevelGenerator level, Vector3 position, RoomVolume room) {
        var point = new GameObject("Level point").AddComponent<LevelPoint>();
        // A new object has no parent, so this local position is also its world position.
        point.transform.localPosition = position;
        point.Room = room;
        level.LevelPathPoints.Add(point);
        return point;
    }

    internal static BoxCollider Box(Vector3 center, Vector3 size, Quaternion rotation) {
        var box = new GameObject("Box").AddComponent<BoxCollider>();
        // The collider's centre stays zero, so the transform alone places the box.
        box.transform.SetPositionAndRotation(center, rotation);
        box.size = size;
        return box;
    }

    // A mission with one clear point 10 m from the truck, where the plug-in parks its scooter.
    internal static (Plugin, ItemVehicle) Park() {
        var plugin = LoadPlugin();
        BootGame();
        var level = Level(out var hall);
        Point(level, new(10f, 0f, 0f), hall);
        level.GenerateDoneApply();
        Engine.Run(0.5f);
        // Gives null when nothing was parked.
        return (plugin, UnityEngine.Object.FindAnyObjectByType<ItemVehicle>());
    }

    /// <summary>
    /// Searches inactive objects too, and throws unless exactly one component has the name.
    /// </summary>
    internal static T Find<T>(Component root, string name) where T : Component =>
        root.GetComponentsInChildren<T>(true).Single(component => component.name == name);

    /// <summary>
    /// Returns the material name of each gauge cell in hierarchy order, for comparison with the
    /// segment names in RideTests.
    /// </summary>
    internal static string[] Gauge(Component root) =>
        root.GetComponentsInChildren<MeshRenderer>(true).Where(cell => cell.name == "Battery segment").Select(cell => cell.sharedMaterial.name).ToArray();
}
