/*
 * Seeds the random generator, adds the plug-in, ships the stock Scout for the stats manager to
 * load, lays out a small level and reports it generated, then polls for a vehicle to appear. A
 * player mounts it and holds the throttle second by second, printing position, speed, battery,
 * lights, gauge and new enemy investigations. The ride ends once the battery has read at or under
 * 5% for five seconds, or after 90 seconds. The exit code is 1 when no vehicle appears and 0
 * otherwise.
 */
using System;
using System.Linq;
using UnityEngine;
using ZalveRel.LootScooter;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// Plays the host's part in the game's order: loader, game boot, mission level, then a ride.
Random.InitState(7);
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

GameContent.ShipScout();
new GameObject("Stats Manager").AddComponent<StatsManager>();
// Six frames of 1/60 s; the first one sends Start, so the stats manager's item load already finds
// the Scout registered just above.
Engine.Run(0.1f);

var director = new GameObject("Enemy Director").AddComponent<EnemyDirector>();
var level = new GameObject("Level Generator").AddComponent<LevelGenerator>();
Box("Floor", new(0f, -0.5f, 0f), new(60f, 1f, 60f));
Box("Wall", new(-8f, 1.5f, 0f), new(0.5f, 3f, 20f));
Box("Crate", new(6f, 0.5f, -10f), new(2f, 1f, 2f)).gameObject.AddComponent<Rigidbody>();
var truckRoom = new GameObject("Truck room").AddComponent<RoomVolume>();
truckRoom.Truck = true;
var hall = new GameObject("Hall").AddComponent<RoomVolume>();
// The truck point sits at the origin, so the position magnitude printed below is the scooter's
// distance from the truck.
level.LevelPathTruck = Point(new(0f, 0f, 0f), truckRoom);
level.LevelPathTruck.Truck = true;
level.LevelPathPoints = [level.LevelPathTruck, Point(new(3f, 0f, 2f), hall), Point(new(6f, 1f, -10f), hall), Point(new(-7f, 0f, 4f), hall), Point(new(12f, 0f, 8f), hall)];
level.GenerateDoneApply();

ItemVehicle scooter = null;
// Polls up to 20 times, 0.1 s apart, so it gives the vehicle at most 2 s of game time to appear.
for (var waited = 0; waited < 20 && !scooter; waited++) {
    Engine.Run(0.1f);
    scooter = Object.FindAnyObjectByType<ItemVehicle>();
}
if (!scooter) {
    Console.WriteLine("No scooter was parked in this mission.");
    return 1;
}
Console.WriteLine($"The scooter stands at {scooter.transform.position}, {scooter.transform.position.magnitude:F1} m from the truck.");

var rider = new GameObject("Player").AddComponent<PlayerAvatar>();
scooter.Driver = rider;
var battery = scooter.GetComponent<ItemBattery>();
var lights = scooter.GetComponentsInChildren<Light>();
// First throws if the scooter carries no light with this exact name.
var headlight = lights.First(light => light.name == "Headlight beam");
var taillight = lights.First(light => light.name == "Tail light");
var cells = scooter.GetComponentsInChildren<MeshRenderer>().Where(cell => cell.name == "Battery segment").ToArray();
var heard = 0;
var secondsAtReserve = 0;
// Stops at 90 s, or once five one-second readings have shown the battery at or under 5%.
for (var second = 1; second <= 90 && secondsAtReserve < 5; second++) {
    // Full throttle, with one second of brake on the way.
    rider.InputDirectionRaw = new(0f, 0f, second == 5 ? -1f : 1f);
    Engine.Run(1f);
    var tail = !taillight.enabled ? "off" : taillight.intensity > 1f ? "brake" : "running";
    var lit = cells.Count(cell => cell.sharedMaterial.name != "Blank charge segment");
    Console.WriteLine($"{second,3} s  at {scooter.transform.position}  {scooter.rb.linearVelocity.magnitude,4:F1} m/s  battery {battery.batteryLife,4:F1}%  " +
        $"headlight {(headlight.enabled ? "on" : "off")}  tail light {tail}  gauge {lit}/5");
    // Skip(heard) prints only the investigations added during this second; heard then moves up to
    // the list's new count.
    foreach (var (position, range) in director.investigations.Skip(heard)) {
        Console.WriteLine($"      enemies investigate the engine noise at {position} within {range:F0} m");
    }
    heard = director.investigations.Count;
    secondsAtReserve += battery.batteryLife <= 5f ? 1 : 0;
}
return 0;

static BoxCollider Box(string name, Vector3 center, Vector3 size) {
    var box = new GameObject(name).AddComponent<BoxCollider>();
    box.transform.localPosition = center;
    box.size = size;
    return box;
}

static LevelPoint Point(Vector3 position, RoomVolume room) {
    var point = new GameObject("Level point").AddComponent<LevelPoint>();
    point.transform.localPosition = position;
    point.Room = room;
    return point;
}
