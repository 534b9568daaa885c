/*
 * Writes a config file before the plug-in loads, then checks what it binds. It checks that the set
 * values are read, that an out-of-range value is clamped, that a missing key takes its default,
 * that Instance is set, that five methods get patched and that exactly one log line is written.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace ZalveRel.LootScooter.Tests;

public class PluginTests {
    [Fact]
    public void LoadBindsClampedSettingsAndAppliesPatches() {
        var path = Path.Combine("BepInEx", "config", "ZalveRel.LootScooter.cfg");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // EngineNoiseRadius is left out, so it must fall back to 5.
        File.WriteAllText(path, "[Salvage]\nSpawnChancePercent = 40\n\n[Battery]\n# Out of range: clamped to 180.\nFullThrottleSeconds = 500\n");
        try {
            var plugin = Host.LoadPlugin();
            Assert.Equal(40, plugin.SpawnChance.Value);
            Assert.Equal(180f, plugin.FullThrottleSeconds.Value);
            Assert.Equal(5f, plugin.EngineNoiseRadius.Value);
            Assert.Same(plugin, Plugin.Instance);
            Assert.Equal(5, new Harmony(Plugin.Id).GetPatchedMethods().Count());
            Assert.Equal("[Info   :Loot Scooter] Loot Scooter loaded.", Host.Log.ToString().Trim());
        } finally {
            File.Delete(path);
        }
    }
}
