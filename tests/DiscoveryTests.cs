/*
 * Checks how the plug-in picks a parking spot once a level is generated. Each test builds a level
 * with Host, calls GenerateDoneApply and runs Engine for half a second, then reads the result from
 * two places: how many live scooters exist and the lines written to Host.Log. The "skipped"
 * message shows that a parking attempt was made and found nothing. Other tests cover the
 * spawn-chance setting, the host and mission checks, and how the charge found in instantiation
 * data is read.
 */
using System.Linq;
using System.Text.RegularExpressions;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

namespace ZalveRel.LootScooter.Tests;

public class DiscoveryTests {
    const string Skipped = "Loot Scooter skipped this mission because no clear parking spot was found.";

    /// <summary>
    /// The registered template also carries a ScooterRide, but it sits under an inactive holder, so
    /// only the activeInHierarchy filter keeps it out of this count.
    /// </summary>
    static int Parked() => Resources.FindObjectsOfTypeAll<ScooterRide>().Count(ride => ride.gameObject.activeInHierarchy);

    [Fact]
    public void GeneratedMissionParksOneScooterOnTheFloorWithTheLoggedCharge() {
        var (plugin, scooter) = Host.Park();
        Assert.Equal(1, Parked());
        // Captures the whole-number percent from the log line, so batteryLife must equal that
        // integer exactly.
        var charge = Regex.Match(Host.Log.ToString(), @"\[Info   :Loot Scooter\] Loot Scooter parked in the mission with (\d+)% charge\.").Groups[1].Value;
        Assert.Equal(float.Parse(charge), scooter.GetComponent<ItemBattery>().batteryLife);
        Assert.InRange(float.Parse(charge), 35f, 60f);
        // Its lowest bound stands 0.09 above the floor's top, within 0.8 of the point 10 m from the truck.
        Assert.Equal(0.09f, scooter.transform.position.y + plugin.PlacementBounds.min.y, 4);
        // The scooter's own y is put into the target point, so only the horizontal distance from
        // (10, 0) is measured.
        Assert.InRange((scooter.transform.position - new Vector3(10f, scooter.transform.position.y, 0f)).magnitude, 0f, 0.8f);
    }

    [Fact]
    public void SpawnChanceZeroNeverTriesAndHundredAlwaysTries() {
        var plugin = Host.LoadPlugin();
        Host.BootGame();
        var level = Host.Level(out _);
        plugin.SpawnChance.Value = 0;
        level.GenerateDoneApply();
        Engine.Run(0.5f);
        Assert.DoesNotContain(Skipped, Host.Log.ToString());
        plugin.SpawnChance.Value = 100;
        level.GenerateDoneApply();
        Engine.Run(0.5f);
        Assert.Contains(Skipped, Host.Log.ToString());
    }

    [Fact]
    public void PointsThatAreNotClearAndLevelAwayFromTheTruckAreNeverUsed() {
        Host.LoadPlugin();
        Host.BootGame();
        var level = Host.Level(out var hall);
        // Each point here must be refused: this one is flagged Truck, the next lies in the truck
        // room, and (4, 0, 3) is only 5 m from the truck point.
        Host.Point(level, new(10f, 0f, 0f), hall).Truck = true;
        Host.Point(level, new(-10f, 0f, 0f), level.LevelPathTruck.Room);
        Host.Point(level, new(4f, 0f, 3f), hall);
        // A 30° ramp, a crate with a Rigidbody, and a gap narrower than the scooter.
        Host.Box(new(0f, 0f, 12f), new(4f, 0.2f, 4f), Quaternion.Euler(30f, 0f, 0f));
        Host.Point(level, new(0f, 0.09f, 12.05f), hall);
        Host.Box(new(0f, 0.5f, -12f), new(3f, 1f, 3f), Quaternion.identity).gameObject.AddComponent<Rigidbody>();
        Host.Point(level, new(0f, 1f, -12f), hall);
        // The inner wall faces sit at x = -12.4 and -11.6, which leaves a 0.8 m gap around the
        // point at x = -12.
        Host.Box(new(-12.9f, 1.5f, 10f), new(1f, 3f, 6f), Quaternion.identity);
        Host.Box(new(-11.1f, 1.5f, 10f), new(1f, 3f, 6f), Quaternion.identity);
        Host.Point(level, new(-12f, 0f, 10f), hall);
        level.GenerateDoneApply();
        Engine.Run(0.5f);
        Assert.Contains(Skipped, Host.Log.ToString());
        Assert.Equal(0, Parked());
    }

    [Fact]
    public void OnlyTheHostInAMissionLevelParksAndOnlyOnce() {
        Host.LoadPlugin();
        Host.BootGame();
        var level = Host.Level(out var hall);
        Host.Point(level, new(10f, 0f, 0f), hall);
        // Host only after the call, so the hook itself must have refused.
        SemiFunc.IsHost = false;
        level.GenerateDoneApply();
        SemiFunc.IsHost = true;
        Engine.Run(0.5f);
        // This call comes while the level is still a mission, but InLevel is cleared before its
        // delay ends, so it must not park.
        level.GenerateDoneApply();
        // The level stops being a mission during the delay.
        SemiFunc.InLevel = false;
        Engine.Run(0.5f);
        Assert.Equal(0, Parked());
        SemiFunc.InLevel = true;
        // Only this third call parks. The fourth finds a scooter already parked, so exactly one
        // parked-or-skipped line appears for the whole test.
        level.GenerateDoneApply();
        Engine.Run(0.5f);
        level.GenerateDoneApply();
        Engine.Run(0.5f);
        Assert.Equal(1, Parked());
        Assert.Single(Regex.Matches(Host.Log.ToString(), "Loot Scooter (parked|skipped)"));
    }

    [Fact]
    public void OnlyOneFloatOfInstantiationDataIsTakenAsTheFoundCharge() {
        var plugin = Host.LoadPlugin();
        Host.BootGame();
        object[][] data = [null, ["40"], [40f, 50f], [40f], [70f]];
        var charges = data.Select(item => NetworkPrefabs.SpawnNetworkPrefab(plugin.Scooter.prefab, Vector3.zero, Quaternion.identity, item).GetComponent<ItemBattery>()).ToArray();
        Engine.Run(0.1f);
        // null, a string, two floats and no data all leave the default 100. A single 40f is taken
        // as given, and 70f comes out as 60, the top of the range the charge is expected to fall
        // in.
        Assert.Equal([100f, 100f, 100f, 40f, 60f], charges.Select(battery => battery.batteryLife));
    }
}
