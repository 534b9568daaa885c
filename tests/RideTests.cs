/*
 * Checks riding on a parked scooter, with Engine.Run measuring time in seconds. One test shows
 * charge draining at a rate that empties 95 points in 48 s of full input down to a 5-point
 * reserve. Others cover engine noise, brake and headlights, and the five-cell gauge. BalanceRules
 * pins the pure ScooterBalance formulas with worked numbers, and the last test drives
 * ScooterVisuals directly without a plug-in.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ZalveRel.LootScooter.Tests;

public class RideTests {
    /// <summary>
    /// These are the material names a gauge cell can show.
    /// </summary>
    const string Blank = "Blank charge segment", On = "Charged segment", Low = "Low charge segment";

    [Fact]
    public void RideDrainsBatteryReachesSpeedAndLightsFollowTheCharge() {
        var (_, scooter) = Host.Park();
        var battery = scooter.GetComponent<ItemBattery>();
        var found = battery.batteryLife;
        var headlight = Host.Find<Light>(scooter, "Headlight beam");
        scooter.Driver = new GameObject("Player").AddComponent<PlayerAvatar>();
        scooter.Driver.InputDirectionRaw = Vector3.forward;
        Engine.Run(4f);
        // 48 s of full input empties 95 points of charge.
        Assert.InRange(battery.batteryLife, found - 95f * 4f / 48f - 0.1f, found - 95f * 4f / 48f + 0.1f);
        Assert.Equal(8.5f, scooter.rb.linearVelocity.magnitude, 3);
        Assert.True(headlight.enabled);
        // Lit cells equal ceil((life - 5) / 95 × 5). For example, a life of 42 gives ceil(1.95) =
        // 2.
        var lit = Mathf.CeilToInt((battery.batteryLife - 5f) / 95f * 5f);
        Assert.Equal(Enumerable.Range(0, 5).Select(i => i < lit ? On : Blank), Host.Gauge(scooter));
        // The Scout's own front and back lights stay off, and the scooter's own lights are used
        // instead.
        Assert.False(scooter.frontLight.enabled || scooter.backLight.enabled);
        // At reserve the power is cut and the lights go dark.
        Engine.Run((battery.batteryLife - 5f) * 48f / 95f + 1f);
        Assert.Equal(5f, battery.batteryLife);
        Assert.InRange(scooter.rb.linearVelocity.magnitude, 0f, 8f);
        Assert.False(headlight.enabled || Host.Find<Light>(scooter, "Tail light").enabled);
        Assert.All(Host.Gauge(scooter), cell => Assert.Equal(Blank, cell));
    }

    [Fact]
    public void EngineNoiseComesEveryThreeSecondsWithinItsRadiusAndBrakingIsFree() {
        var (plugin, scooter) = Host.Park();
        var director = new GameObject("Enemy Director").AddComponent<EnemyDirector>();
        var rider = scooter.Driver = new GameObject("Player").AddComponent<PlayerAvatar>();
        rider.InputDirectionRaw = Vector3.forward;
        Engine.Run(4f);
        // Two noise events, each with the 5 m default radius, come in four seconds of riding.
        Assert.Equal([5f, 5f], director.investigations.Select(heard => heard.range));
        var charge = scooter.GetComponent<ItemBattery>().batteryLife;
        rider.InputDirectionRaw = -Vector3.forward;
        Engine.Run(1f);
        // Reverse input leaves the charge exactly as it was.
        Assert.Equal(charge, scooter.GetComponent<ItemBattery>().batteryLife);
        Assert.Equal(1.8f, Host.Find<Light>(scooter, "Tail light").intensity);
        plugin.EngineNoiseRadius.Value = 0f;
        rider.InputDirectionRaw = Vector3.forward;
        Engine.Run(5f);
        // With the radius at 0, five more seconds add no noise events.
        Assert.Equal(2, director.investigations.Count);
    }

    [Fact]
    public void BalanceRules() {
        // Input at or under 0.05 and a battery at reserve cost nothing; the charge never drops below reserve.
        Assert.Equal(50f, ScooterBalance.Drain(50f, 0.05f, 1f, 48f));
        Assert.Equal(5f, ScooterBalance.Drain(5f, 1f, 1f, 48f));
        // Ten seconds would take off about 19.8 points, but the charge is held at 5.
        Assert.Equal(5f, ScooterBalance.Drain(6f, 1f, 10f, 48f));
        // The input's size counts, so -0.5 drains like 0.5: 95 × 0.5 × 0.02 / 48 ≈ 0.0099.
        Assert.Equal(100f - 95f * 0.5f * 0.02f / 48f, ScooterBalance.Drain(100f, -0.5f, 0.02f, 48f), 5);
        // Braking passes even when empty; power ramps from 55% at 6 to 100% at 25 and is cut at reserve.
        Assert.Equal(-1f, ScooterBalance.LimitThrottle(-1f, 5f, 3f));
        Assert.Equal(0f, ScooterBalance.LimitThrottle(1f, 5f, 3f));
        // At a charge of 15.5 the ramp gives 0.55 + 0.45 × 9.5 / 19 = 0.775, and with a third
        // argument of 0.3 even the -1 is scaled by it.
        Assert.Equal(-0.775f, ScooterBalance.LimitThrottle(-1f, 15.5f, 0.3f), 5);
        Assert.Equal(0.55f, ScooterBalance.LimitThrottle(1f, 6f, 0f), 5);
        Assert.Equal(1f, ScooterBalance.LimitThrottle(1f, 40f, 0f), 5);
        // (52.5 - 5) / 95 = 0.5.
        Assert.Equal(0.5f, ScooterBalance.ChargeFraction(52.5f), 5);
        // The spawn roll: 100 always spawns, even on a roll of exactly 100.
        Assert.True(ScooterBalance.ShouldSpawn(100, 100f));
        Assert.False(ScooterBalance.ShouldSpawn(0, 0f));
        // A roll equal to the chance fails; only a lower roll spawns.
        Assert.False(ScooterBalance.ShouldSpawn(75, 75f));
        Assert.True(ScooterBalance.ShouldSpawn(75, 74.9f));
    }

    [Fact]
    public void VisualStateFollowsChargeBrakeAndWheels() {
        // Only the visuals are built here, with no plug-in or level.
        Engine.Reset();
        var root = new GameObject("Chassis").transform;
        var visuals = ScooterVisuals.Create(root);
        var (headlight, taillight) = (Host.Find<Light>(root, "Headlight beam"), Host.Find<Light>(root, "Tail light"));
        // With no charge both lights stay dark whatever the flags say.
        visuals.SetState(true, true, 0f, 0f);
        Assert.False(headlight.enabled || taillight.enabled);
        Assert.All(Host.Gauge(root), cell => Assert.Equal(Blank, cell));
        visuals.SetState(true, false, 0.5f, 0f);
        Assert.True(headlight.enabled && taillight.enabled);
        Assert.Equal(0.55f, taillight.intensity);
        visuals.SetState(false, true, 0.5f, 0f);
        Assert.True(!headlight.enabled && taillight.enabled);
        Assert.Equal((1.8f, "Brake light"), (taillight.intensity, Host.Find<MeshRenderer>(root, "Tail light lens").sharedMaterial.name));
        // The gauge rounds up, and a single lit cell takes the low colour.
        visuals.SetState(false, false, 0.2f, 0f);
        Assert.Equal([Low, Blank, Blank, Blank, Blank], Host.Gauge(root));
        visuals.SetState(false, false, 0.21f, 0f);
        Assert.Equal([On, On, Blank, Blank, Blank], Host.Gauge(root));
        // Both wheels share one angle about x, wrapped into [0, 360).
        visuals.SetState(false, false, 0f, 400f);
        visuals.SetState(false, false, 0f, 0f);
        foreach (var wheel in new[] { "Front wheel", "Rear wheel" }) {
            var turn = Host.Find<Transform>(root, wheel).localRotation;
            // x = sin 20° and w = cos 20° mean a 40° turn. So 400 wrapped to 40, and the second
            // call's 0 added nothing, which shows the last argument adds to the angle rather than
            // setting it.
            Assert.Equal(Mathf.Sin(20f * Mathf.Deg2Rad), turn.x, 5);
            Assert.Equal(Mathf.Cos(20f * Mathf.Deg2Rad), turn.w, 5);
        }
    }
}
