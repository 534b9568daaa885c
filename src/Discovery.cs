/*
 * Runs on the host after a level finishes generating and may park one Loot Scooter somewhere in
 * it. TrySpawn waits briefly and checks again that the level is still current and that no scooter
 * exists yet. It then rolls the configured chance and asks TryFindParkingSpot for a clear, level
 * spot away from the truck. On success it spawns the network prefab with a random charge between
 * 35 and 60. That charge travels as instantiation data and is also applied directly to the spawned
 * object.
 */
using System;
using System.Collections;
using System.Linq;
using REPOLib.Modules;
using UnityEngine;

namespace ZalveRel.LootScooter;

static class Discovery {
    internal static IEnumerator TrySpawn(LevelGenerator level) {
        // The delay can outlive the level, so every guard is checked again after it; comparing
        // against LevelGenerator.Instance drops a coroutine left over from an older generator.
        yield return new WaitForSeconds(0.2f);
        if (!level || level != LevelGenerator.Instance || !SemiFunc.IsMasterClientOrSingleplayer() || !SemiFunc.RunIsLevel() || UnityEngine.Object.FindAnyObjectByType<ScooterRide>()) {
            yield break;
        }

        var plugin = Plugin.Instance;
        // The roll is in [0, 100): with chance 75, a roll of 74.9 spawns and 75.0 does not, and
        // chance 0 never spawns.
        if (!ScooterBalance.ShouldSpawn(plugin.SpawnChance.Value, UnityEngine.Random.Range(0f, 100f))) {
            yield break;
        }

        try {
            if (TryFindParkingSpot(level, plugin.PlacementBounds, out var position, out var rotation)) {
                var charge = UnityEngine.Random.Range(35f, 60f);
                var spawned = NetworkPrefabs.SpawnNetworkPrefab(plugin.Scooter.prefab, position, rotation, data: [charge]);
                if (spawned) {
                    spawned.GetComponent<ScooterRide>().SetFoundCharge(charge);
                    plugin.LogSpawn($"Loot Scooter parked in the mission with {charge:F0}% charge.");
                }
            } else {
                plugin.LogSpawn("Loot Scooter skipped this mission because no clear parking spot was found.");
            }
        } catch (Exception exception) {
            plugin.LogSpawnFailure(exception);
        }
    }

    static bool TryFindParkingSpot(LevelGenerator level, Bounds bounds, out Vector3 position, out Quaternion rotation) {
        // With no truck path point, the generator's own position serves as the entrance.
        var entrance = level.LevelPathTruck ? level.LevelPathTruck.transform.position : level.transform.position;
        // Truck points and points in truck rooms are dropped, as are points within 6 units of the
        // entrance (36 is 6 squared); the rest are shuffled and capped at 80, so at most 240
        // probes run.
        var candidates = level.LevelPathPoints
            .Where(point => point && !point.Truck && point.Room && !point.Room.Truck &&
                (point.transform.position - entrance).sqrMagnitude >= 36f)
            .OrderBy(_ => UnityEngine.Random.value)
            .Take(80)
            .ToList();

        foreach (var candidate in candidates) {
            for (var attempt = 0; attempt < 3; attempt++) {
                // The ray starts 0.9 above a jittered point and reaches 2.25 down, so it finds
                // floors up to 1.35 below the path point.
                var offset = UnityEngine.Random.insideUnitCircle * 0.8f;
                var start = candidate.transform.position + new Vector3(offset.x, 0.9f, offset.y);
                if (!Physics.Raycast(start, Vector3.down, out var hit, 2.25f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore) ||
                    hit.normal.y < 0.93f || hit.collider.attachedRigidbody) {
                    continue;
                }

                rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
                // The pivot is lifted so the bounds' bottom sits 0.09 above the floor: with
                // bounds.min.y = -0.2 the pivot ends up 0.29 above the hit.
                position = hit.point + Vector3.up * (0.09f - bounds.min.y);
                var center = position + rotation * bounds.center;
                // Padding of 0.14, 0.01 and 0.16 per half-extent keeps a margin to walls; any
                // overlapping non-trigger collider rejects the spot.
                var half = bounds.extents + new Vector3(0.14f, 0.01f, 0.16f);
                if (!Physics.CheckBox(center, half, rotation, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) {
                    return true;
                }
            }
        }

        position = default;
        rotation = default;
        return false;
    }
}
