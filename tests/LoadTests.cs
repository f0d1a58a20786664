/*
 * Checks that loading the plugin in a fresh Session patches Health.Attacked under the plugin's id
 * and writes a config with default settings. It also checks that quitting removes that patch, the
 * added keybinding rows, the HUD object and the collected totals. Each test disposes its Session
 * to restore the console.
 */
using CombatStatistics;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoadTests
    {
        /// <summary>
        /// GetPatchInfo gives null when the method has no patches at all, so that case counts as
        /// unpatched, as does patching by other owners only.
        /// </summary>
        private static bool Patched() { Patches info = Harmony.GetPatchInfo(AccessTools.Method(typeof(Health), "Attacked")); return info != null && info.Owners.Contains(Plugin.Guid); }

        [Fact]
        public void LoadPatchesAndWritesDefaults()
        {
            using (Session s = new Session())
            {
                Assert.Contains("Combat Statistics 1.0.0 loaded", s.Log);
                Assert.True(Patched());
                foreach (string line in new[] { "[General]", "Enabled = true", "DetailedHitLogging = false", "TrackPets = true", "[Controls]", "UseNativeBindings = true", "[HUD]", "UseNativeHud = true", "ToggleKey = F6", "ResetKey = F8", "EditKey = F7", "X = -1", "Y = 28", "## Toggle HUD visibility." })
                    Assert.Contains(line, s.Config);
            }
        }

        [Fact]
        public void UnloadRemovesPatchesRowsHudAndStatistics()
        {
            using (Session s = new Session())
            {
                // The hit gives the statistics a nonzero total, so the zero check after quit shows
                // that unloading cleared it.
                s.Do("controls", "close", "key F6", "hit player Wolf 10", "controls");
                Assert.Equal(4, Resources.FindObjectsOfTypeAll<KeybindingEntry>().Length);
                s.Do("quit");
                Assert.False(Patched());
                // One entry remains after quit, so three of the four rows counted before belonged
                // to the plugin.
                Assert.Single(Resources.FindObjectsOfTypeAll<KeybindingEntry>());
                Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<GameObject>(), o => o.name == "CombatStatistics.NativeHUD");
                Assert.Equal(0, CombatLog.PlayerTotal);
                Assert.Contains("0. Jump: [Space] []", s.Do("controls"));
                Assert.Contains("HUD hidden", s.Do("show"));
            }
        }
    }
}
