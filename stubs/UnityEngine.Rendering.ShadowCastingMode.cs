// Stand-in for the Unity engine's UnityEngine.Rendering namespace: the renderer's shadow mode.
namespace UnityEngine.Rendering;

public enum ShadowCastingMode { Off, On }
