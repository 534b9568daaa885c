// Stand-in for the Unity engine's rendering types (UnityEngine): they only hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine;

public sealed class Mesh : Object {
    internal Vector3[] vertices = [], normals = [];
    internal int[][] triangles = [];

    public int subMeshCount { get => triangles.Length; set => Array.Resize(ref triangles, value); }
    public Bounds bounds { get; private set; }
    public void SetVertices(List<Vector3> inVertices) => vertices = [.. inVertices];
    public void SetNormals(List<Vector3> inNormals) => normals = [.. inNormals];

    public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds) {
        triangles[submesh] = [.. inTriangles];
        if (calculateBounds) {
            RecalculateBounds();
        }
    }

    public void RecalculateBounds() {
        var used = triangles.SelectMany(indices => indices).Select(index => vertices[index]).ToArray();
        var box = new Bounds(used.FirstOrDefault(), Vector3.zero);
        foreach (var vertex in used) {
            box.Encapsulate(vertex);
        }
        bounds = box;
    }
}

public sealed class Shader : Object {
    /// <summary>
    /// Returns a new Shader for any name and never null, unlike Unity, which returns null when no
    /// shader has that name.
    /// </summary>
    public static Shader Find(string name) => new() { name = name };
}

public sealed class Material(Shader shader) : Object {
    readonly Dictionary<string, object> properties = [];
    readonly HashSet<string> keywords = [];

    public Shader shader { get; } = shader;
    public bool enableInstancing { get; set; }
    /// <summary>
    /// Kept apart from what SetColor stores, unlike Unity, where color reads and writes the _Color
    /// property.
    /// </summary>
    public Color color { get; set; }
    public void SetFloat(string name, float value) => properties[name] = value;
    public void SetColor(string name, Color value) => properties[name] = value;
    public void EnableKeyword(string keyword) => keywords.Add(keyword);
}

public enum LightType { Spot, Point }

public enum LightShadows { None }

public sealed class Light : Behaviour {
    public LightType type { get; set; } = LightType.Point;
    public Color color { get; set; } = new(1f, 1f, 1f);
    public float range { get; set; } = 10f;
    public float intensity { get; set; } = 1f;
    public float spotAngle { get; set; } = 30f;
    public float innerSpotAngle { get; set; }
    public LightShadows shadows { get; set; }
}

public sealed class MeshFilter : Component {
    public Mesh sharedMesh { get; set; }
}

public sealed class MeshRenderer : Component {
    public Material[] sharedMaterials { get; set; } = [];
    public bool forceRenderingOff { get; set; }
    public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

    public Material sharedMaterial {
        get => sharedMaterials.FirstOrDefault();
        set => sharedMaterials = [value, .. sharedMaterials.Skip(1)];
    }
}
