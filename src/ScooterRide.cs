/*
 * Simulates a scooter battery with a 5 percent reserve and drives a custom visual model on a
 * cloned stock vehicle. ScooterBalance holds the pure math for draining, throttle limiting,
 * display fraction and the spawn roll. ConfigurePrefab measures the colliders, retunes the vehicle
 * and attaches ScooterRide with an anchor for the model. At runtime ScooterRide hides the native
 * meshes and applies the found charge. Each frame it feeds speed, brake and charge to
 * ScooterVisuals. A postfix on UpdatePhysicsState routes throttle input through ConsumeCharge, and
 * a prefix skips the native light update for scooters.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace ZalveRel.LootScooter;

static class ScooterBalance {
    internal const float Reserve = 5f;
    internal const float MinimumThrottle = 0.05f;

    internal static float ChargeFraction(float charge) {
        // Maps the range from reserve to 100 onto 0 to 1: a charge of 52.5 gives 47.5 / 95 = 0.5.
        return Mathf.Clamp((charge - Reserve) / (100f - Reserve), 0f, 1f);
    }

    internal static float Drain(float charge, float throttle, float seconds, float fullThrottleSeconds) {
        // Nothing drains at or below reserve, or with throttle magnitude of 0.05 or less, and the
        // result never goes below reserve. At full throttle with a 48 s setting and a 0.02 s step,
        // each step removes 95 × 0.02 / 48 ≈ 0.04, so a full battery reaches reserve in 48 s.
        var amount = Mathf.Abs(throttle);
        return charge <= Reserve || amount <= MinimumThrottle ? charge :
            Mathf.Max(Reserve, charge - (100f - Reserve) * amount * seconds / fullThrottleSeconds);
    }

    internal static float LimitThrottle(float throttle, float charge, float forwardSpeed) {
        // Input opposing motion faster than 0.45 counts as braking and passes through even with an
        // empty battery.
        if (throttle * forwardSpeed < 0f && Mathf.Abs(forwardSpeed) > 0.45f) {
            return throttle;
        }
        // Power is cut at reserve and otherwise scaled from 0.55 at charge 6 up to 1 at charge 25:
        // a charge of 15.5 gives (15.5 − 6) / 19 = 0.5, so the scale is 0.775.
        return charge <= Reserve ? 0f :
            throttle * Mathf.Lerp(0.55f, 1f, Mathf.Clamp((charge - Reserve - 1f) / 19f, 0f, 1f));
    }

    internal static bool ShouldSpawn(int chance, float roll) {
        return chance >= 100 || roll < chance;
    }
}

sealed class ScooterRide : MonoBehaviour, IPunInstantiateMagicCallback {
    /// <summary>
    /// Accessors to non-public game members, resolved once and reused every frame.
    /// </summary>
    static readonly AccessTools.FieldRef<ItemAttributes, string> InstanceName =
        AccessTools.FieldRefAccess<ItemAttributes, string>("instanceName");
    static readonly System.Func<ItemVehicle, PlayerAvatar> Driver = AccessTools.MethodDelegate<System.Func<ItemVehicle, PlayerAvatar>>(
        AccessTools.PropertyGetter(typeof(ItemVehicle), "Driver"));
    static readonly System.Func<ItemVehicle, bool> DriverMounted = AccessTools.MethodDelegate<System.Func<ItemVehicle, bool>>(
        AccessTools.PropertyGetter(typeof(ItemVehicle), "DriverFullyMounted"));
    static readonly AccessTools.FieldRef<PlayerAvatar, Vector3> InputDirection =
        AccessTools.FieldRefAccess<PlayerAvatar, Vector3>("InputDirectionRaw");

    ItemVehicle vehicle;
    ItemBattery battery;
    ItemAttributes attributes;
    /// <summary>
    /// A value of -1 means no found charge, so the battery is left as it is.
    /// </summary>
    int initialCharge = -1;
    /// <summary>
    /// Serialized so the anchor set on the prefab carries over to every instantiated copy.
    /// </summary>
    [SerializeField] Transform modelRoot;
    ScooterVisuals visuals;
    Vector3 lastPosition;
    float displaySpeed;
    float previousSpeed;
    float nextNoise;
    bool initialChargeSet;
    int initialFrames;

    internal static Bounds ConfigurePrefab(GameObject prefab, ItemVehicle vehicle, ItemBattery battery) {
        // Fallback size, used only when no box or capsule collider is usable.
        var bounds = new Bounds(new Vector3(0f, 0.45f, 0f), new Vector3(0.56f, 1.12f, 1.33f));
        var first = true;
        foreach (var collider in vehicle.vehicleColliders) {
            if (!collider || collider.isTrigger) {
                continue;
            }
            Vector3 center;
            Vector3 extents;
            if (collider is CapsuleCollider capsule) {
                center = capsule.center;
                // Radius on every axis, then half the height along the capsule's axis but never
                // less than the radius: radius 0.2, height 1, direction 2 gives (0.2, 0.2, 0.5).
                extents = Vector3.one * capsule.radius;
                extents[capsule.direction] = Mathf.Max(capsule.radius, capsule.height * 0.5f);
            } else if (collider is BoxCollider box) {
                center = box.center;
                extents = box.size * 0.5f;
            } else {
                continue;
            }
            for (var corner = 0; corner < 8; corner++) {
                // The three low bits pick the sign per axis: corner 5 (binary 101) gives (+1, -1,
                // +1).
                var signs = new Vector3((corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1);
                // Each corner goes from collider space through world space into prefab space, so
                // nested transforms are included.
                var point = prefab.transform.InverseTransformPoint(collider.transform.TransformPoint(center + Vector3.Scale(extents, signs)));
                // The first corner replaces the fallback box instead of enlarging it.
                if (first) {
                    bounds = new Bounds(point, Vector3.zero);
                    first = false;
                } else {
                    bounds.Encapsulate(point);
                }
            }
        }

        if (vehicle.frontLight) {
            vehicle.frontLight.enabled = false;
        }
        if (vehicle.backLight) {
            vehicle.backLight.enabled = false;
        }
        vehicle.hasDrifting = false;
        vehicle.enableDriftPhysics = false;
        vehicle.maxForwardSpeed = 8.5f;
        vehicle.hyperMaxSpeed = 8.5f;
        vehicle.maxReverseSpeed = 2.8f;
        vehicle.maxSpeedKmh = 32f;
        vehicle.softMaxSpeedKmh = 30f;
        vehicle.forwardAcceleration *= 1.12f;
        vehicle.hyperAcceleration = vehicle.forwardAcceleration;
        // The native drain is zeroed because ConsumeCharge does the draining.
        battery.batteryDrainRate = 0f;
        var chassis = new GameObject("Loot Scooter chassis");
        chassis.transform.SetParent(vehicle.meshTransform, false);
        // The chassis anchor sits at the bottom centre of the measured bounds, aligned with the
        // prefab.
        var position = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
        chassis.transform.SetPositionAndRotation(prefab.transform.TransformPoint(position), prefab.transform.rotation);
        var parentScale = vehicle.meshTransform.lossyScale;
        var prefabScale = prefab.transform.lossyScale;
        // Dividing cancels the parent's world scale: a parent at 2 under a prefab at 1 gives a
        // local scale of 0.5.
        chassis.transform.localScale = new Vector3(prefabScale.x / parentScale.x, prefabScale.y / parentScale.y, prefabScale.z / parentScale.z);
        prefab.AddComponent<ScooterRide>().modelRoot = chassis.transform;
        // Ensures the bounds cover at least a 0.54 × 1.12 × 1.32 box standing on the anchor point.
        bounds.Encapsulate(position + new Vector3(-0.27f, 0f, -0.66f));
        bounds.Encapsulate(position + new Vector3(0.27f, 1.12f, 0.66f));
        return bounds;
    }

    void Awake() {
        vehicle = GetComponent<ItemVehicle>();
        battery = GetComponent<ItemBattery>();
        attributes = GetComponent<ItemAttributes>();
        foreach (var renderer in vehicle.meshTransform.GetComponentsInChildren<MeshRenderer>(true)) {
            // The native meshes stay in place but stop rendering; ScooterVisuals draws under
            // modelRoot instead.
            renderer.forceRenderingOff = true;
        }
        visuals = ScooterVisuals.Create(modelRoot);
        lastPosition = transform.position;
    }

    public void OnPhotonInstantiate(PhotonMessageInfo info) {
        // Only matches data that is exactly one float.
        if (info.photonView.InstantiationData is [float charge]) {
            SetFoundCharge(charge);
        }
    }

    internal void SetFoundCharge(float charge) {
        // The charge is clamped to 35–60 and rounded: 47.6 becomes 48.
        initialCharge = Mathf.RoundToInt(Mathf.Clamp(charge, 35f, 60f));
        battery.batteryLife = initialCharge;
    }

    void LateUpdate() {
        // Host only, once. It waits until instanceName is set or the frame counter passes 60; the
        // counter only advances while the name is still empty.
        if (!initialChargeSet && initialCharge >= 0 && SemiFunc.IsMasterClientOrSingleplayer() &&
            (!string.IsNullOrEmpty(InstanceName(attributes)) || ++initialFrames > 60)) {
            battery.SetBatteryLife(initialCharge);
            initialChargeSet = true;
        }

        var delta = Time.deltaTime;
        if (delta <= 0f) {
            return;
        }
        var movement = transform.position - lastPosition;
        lastPosition = transform.position;
        // Speed comes from the change in position, signed along forward; a jump of 2 units or more
        // (squared 4) counts as 0.
        var speed = movement.sqrMagnitude < 4f ? Vector3.Dot(movement / delta, transform.forward) : 0f;
        // Frame-rate independent smoothing: at 60 fps the blend factor is about 1 − e^-0.15 ≈
        // 0.14.
        displaySpeed = Mathf.Lerp(displaySpeed, Mathf.Clamp(speed, -12f, 12f), 1f - Mathf.Exp(-9f * delta));
        var driver = Driver(vehicle);
        var mounted = driver && DriverMounted(vehicle);
        // The brake shows when input opposes motion, or when smoothed speed falls faster than 2.8
        // units per second per second.
        var brake = mounted && (InputDirection(driver).z * displaySpeed < -0.2f || Mathf.Abs(previousSpeed) - Mathf.Abs(displaySpeed) > 2.8f * delta);
        previousSpeed = displaySpeed;
        // The distance covered this frame, divided by the wheel radius and converted to degrees,
        // gives the wheel's turn.
        visuals.SetState(mounted && battery.batteryLife > ScooterBalance.Reserve, brake,
            ScooterBalance.ChargeFraction(battery.batteryLife), displaySpeed * delta * Mathf.Rad2Deg / ScooterVisuals.WheelRadius);
    }

    float ConsumeCharge(float throttle) {
        // Clients and scooters without a mounted driver keep their raw input; the returned value
        // replaces the vehicle's input.
        if (!DriverMounted(vehicle) || !SemiFunc.IsMasterClientOrSingleplayer()) {
            return throttle;
        }

        var forwardSpeed = Vector3.Dot(vehicle.rb.linearVelocity, transform.forward);
        var charge = battery.batteryLife;
        // No charge is drained while braking.
        var braking = throttle * forwardSpeed < 0f && Mathf.Abs(forwardSpeed) > 0.45f;
        if (!braking) {
            var plugin = Plugin.Instance;
            battery.batteryLife = ScooterBalance.Drain(charge, throttle, Time.fixedDeltaTime, plugin.FullThrottleSeconds.Value);
            // Runs once, at the step where charge first drops to reserve.
            if (charge > ScooterBalance.Reserve && battery.batteryLife <= ScooterBalance.Reserve) {
                battery.SetBatteryLife((int)ScooterBalance.Reserve);
            }

            var radius = plugin.EngineNoiseRadius.Value;
            // Noise fires at most once every 3 s, and only with charge above reserve, throttle
            // above 0.55 and speed above 3.8.
            if (radius > 0f && charge > ScooterBalance.Reserve && Mathf.Abs(throttle) > 0.55f && Mathf.Abs(forwardSpeed) > 3.8f &&
                Time.time >= nextNoise && EnemyDirector.instance) {
                nextNoise = Time.time + 3f;
                SemiFunc.EnemyInvestigate(transform.position, radius, false);
            }
        }
        // The limit uses the charge after this step's drain.
        return ScooterBalance.LimitThrottle(throttle, battery.batteryLife, forwardSpeed);
    }

    [HarmonyPatch(typeof(ItemVehicle), "UpdatePhysicsState")]
    static class ThrottlePatch {
        [HarmonyPostfix]
        static void Postfix(ItemVehicle __instance, ref float ___inputY) {
            if (__instance.TryGetComponent<ScooterRide>(out var scooter)) {
                ___inputY = scooter.ConsumeCharge(___inputY);
            }
        }
    }

    [HarmonyPatch(typeof(ItemVehicle), "UpdateLights")]
    static class NativeLightsPatch {
        [HarmonyPrefix]
        static bool Prefix(ItemVehicle __instance) {
            // Returning false skips the native UpdateLights for scooters only.
            return !__instance.TryGetComponent<ScooterRide>(out _);
        }
    }
}
