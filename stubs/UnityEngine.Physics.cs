// Stand-in for the Unity engine's physics (UnityEngine): bodies, colliders, and queries against the active BoxColliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public sealed class Rigidbody : Component {
    public Vector3 linearVelocity { get; set; }
}

public class Collider : Component {
    public bool isTrigger { get; set; }
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
}

public sealed class BoxCollider : Collider {
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
}

public sealed class CapsuleCollider : Collider {
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    public float height { get; set; } = 2f;
    public int direction { get; set; } = 1;
}

/// <summary>
/// There is no Collide member, unlike Unity's enum, so a query cannot ask for triggers explicitly.
/// </summary>
public enum QueryTriggerInteraction { UseGlobal, Ignore }

public struct RaycastHit {
    public Vector3 point, normal;
    public Collider collider;
}

// Layers are not modelled.
public static class Physics {
    public const int DefaultRaycastLayers = -5;

    static IEnumerable<BoxCollider> Boxes(QueryTriggerInteraction query) =>
        GameObject.Live<BoxCollider>().Where(box => !box.isTrigger || query != QueryTriggerInteraction.Ignore);

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
        hitInfo = default;
        direction = direction.normalized;
        var nearest = maxDistance;
        var found = false;
        foreach (var box in Boxes(queryTriggerInteraction)) {
            // In the box's own space the ray keeps its distance parameter, so slabs give the hit.
            var local = box.transform.InverseTransformPoint(origin);
            var start = local - box.center;
            var step = box.transform.InverseTransformPoint(origin + direction) - local;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            var axis = 0;
            for (var i = 0; i < 3; i++) {
                var half = box.size[i] * 0.5f;
                if (MathF.Abs(step[i]) < 1e-9f) {
                    exit = MathF.Abs(start[i]) > half ? float.NegativeInfinity : exit;
                    continue;
                }
                var near = (-half - start[i]) / step[i];
                var far = (half - start[i]) / step[i];
                if (near > far) {
                    (near, far) = (far, near);
                }
                if (near > enter) {
                    (enter, axis) = (near, i);
                }
                exit = MathF.Min(exit, far);
            }
            // A ray that starts inside a box does not hit it.
            if (enter < 0f || enter > exit || enter > nearest) {
                continue;
            }
            var face = Vector3.zero;
            face[axis] = step[axis] > 0f ? -1f : 1f;
            var scale = box.transform.lossyScale;
            nearest = enter;
            found = true;
            hitInfo = new RaycastHit {
                point = origin + direction * enter,
                normal = (box.transform.rotation * new Vector3(face.x / scale.x, face.y / scale.y, face.z / scale.z)).normalized,
                collider = box,
            };
        }
        return found;
    }

    // A plain overlap test of the world-aligned boxes around the query and each collider.
    public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask, QueryTriggerInteraction queryTriggerInteraction) {
        var query = Around(point => center + orientation * point, Vector3.zero, halfExtents);
        // A rotated box can report an overlap here where Unity, which tests the oriented shapes
        // themselves, reports none.
        return Boxes(queryTriggerInteraction).Any(box => Around(box.transform.TransformPoint, box.center, box.size * 0.5f).Intersects(query));
    }

    static Bounds Around(Func<Vector3, Vector3> toWorld, Vector3 center, Vector3 half) {
        var bounds = new Bounds(toWorld(center), Vector3.zero);
        for (var corner = 0; corner < 8; corner++) {
            bounds.Encapsulate(toWorld(center + Vector3.Scale(half, new((corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1))));
        }
        return bounds;
    }
}
