/*
 * Checks that the scooter item is cloned from the Scout and registered when a Stats Manager
 * starts. It also checks the error paths: a missing Scout is waited for quietly, a broken one
 * fails once and is never retried, and the Scout item itself is left unchanged. Count reads the
 * number of matching log lines.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace ZalveRel.LootScooter.Tests;

public class RegistrationTests {
    static int Count(string pattern) => Regex.Matches(Host.Log.ToString(), pattern).Count;

    [Fact]
    public void StatsManagerStartRegistersScooterClonedFromScout() {
        var plugin = Host.LoadPlugin();
        var stats = Host.BootGame();
        var item = stats.itemDictionary["Item ZalveRel Loot Scooter"];
        Assert.Same(plugin.Scooter, item);
        // A maxAmountInShop of 0 keeps the scooter out of the shop.
        Assert.Equal(("Loot Scooter", 0), (item.itemName, item.maxAmountInShop));
        var template = item.prefab.Prefab;
        // Active itself but under an inactive parent, so the template never runs as a live object.
        Assert.True(template.activeSelf && !template.activeInHierarchy);
        Assert.NotNull(template.GetComponent<ScooterRide>());
        var vehicle = template.GetComponent<ItemVehicle>();
        // The forward acceleration is the Scout's 5 raised by 12%, giving 5.6.
        Assert.Equal((8.5f, 2.8f, 5f * 1.12f), (vehicle.maxForwardSpeed, vehicle.maxReverseSpeed, vehicle.forwardAcceleration));
        Assert.False(vehicle.frontLight.enabled || vehicle.backLight.enabled);
        // The battery's own drain is off here.
        Assert.Equal(0f, template.GetComponent<ItemBattery>().batteryDrainRate);
        // The deck and stem colliders (not the trigger), grown by the model around the chassis.
        var chassis = template.transform.InverseTransformPoint(Host.Find<Transform>(template.transform, "Loot Scooter chassis").position);
        Assert.Equal(0.05f, chassis.y, 4);
        var bounds = plugin.PlacementBounds;
        // This gives 0.54 m of width, 1.12 m of height and 1.32 m of length, and min.y equals the
        // chassis offset of 0.05 checked just above.
        Assert.Equal([-0.27f, 0.05f, -0.66f, 0.27f, 1.17f, 0.66f], new[] { bounds.min.x, bounds.min.y, bounds.min.z, bounds.max.x, bounds.max.y, bounds.max.z }, (a, b) => Mathf.Abs(a - b) < 1e-4f);
        Assert.Equal(1, Count(@"\[Info   :Loot Scooter\] Registered Loot Scooter using Item Vehicle Semiscooter Small\."));
    }

    [Fact]
    public void MissingScoutReturnsQuietlyAndALaterCallRegisters() {
        var plugin = Host.LoadPlugin();
        Host.BootGame(shipScout: false);
        Assert.Null(plugin.Scooter);
        Assert.Equal(0, Count("failed"));
        // This boot ships a Scout, so the registration that waited now succeeds.
        var stats = Host.BootGame();
        Assert.NotNull(plugin.Scooter);
        Assert.Same(plugin.Scooter, stats.itemDictionary["Item ZalveRel Loot Scooter"]);
    }

    [Fact]
    public void BrokenScoutFailsOnceAndLeavesNothingBehind() {
        var plugin = Host.LoadPlugin();
        // The Scout's battery is removed so that cloning it fails.
        Object.Destroy(GameContent.ShipScout().prefab.Prefab.GetComponent<ItemBattery>());
        Host.BootGame(shipScout: false);
        Assert.Equal(1, Count(@"\[Error  :Loot Scooter\] Loot Scooter registration failed\."));
        Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<GameObject>(), o => o.name is "Loot Scooter prefab holder" or "Item ZalveRel Loot Scooter");
        // A whole Scout later is not tried again.
        var stats = Host.BootGame();
        Assert.Null(plugin.Scooter);
        Assert.False(stats.itemDictionary.ContainsKey("Item ZalveRel Loot Scooter"));
        Assert.Equal(1, Count("failed"));
    }

    [Fact]
    public void LaterStatsManagerOnlyGetsTheItemAndScoutKeepsItsOwn() {
        var plugin = Host.LoadPlugin();
        var scout = GameContent.ShipScout();
        var scoutPrefab = scout.prefab.Prefab;
        Host.BootGame(shipScout: false);
        // A second Stats Manager only gets the existing item added, so "Registered" still appears
        // once.
        var later = Host.BootGame(shipScout: false);
        Assert.Same(plugin.Scooter, later.itemDictionary["Item ZalveRel Loot Scooter"]);
        Assert.Equal(1, Count("Registered"));
        Assert.Equal(("Item Vehicle Semiscooter Small", "Scout", 2), (scout.name, scout.itemName, scout.maxAmountInShop));
        Assert.Same(scoutPrefab, scout.prefab.Prefab);
        Assert.Same(scout, scoutPrefab.GetComponent<ItemAttributes>().item);
        // The Scout keeps 6, while the clone is set to 8.5.
        Assert.Equal(6f, scoutPrefab.GetComponent<ItemVehicle>().maxForwardSpeed);
        Assert.Null(scoutPrefab.GetComponent<ScooterRide>());
    }
}
