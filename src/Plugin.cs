/*
 * Sets up a BepInEx plugin on the host that binds its settings, applies Harmony patches plus a
 * separate noise-setter patch from Hearing, and hooks Hearing.Clear to level build and cleanup.
 * Load must run first, because it assigns the shared logger and config entries that the patches
 * read. Guard runs a patch handler so that an exception is logged instead of spreading.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using BepInEx.Unity.IL2CPP.Utils;
using GTFO.API;
using Harmony = HarmonyLib.Harmony;

namespace OpeningDoorHearing
{
    [BepInPlugin(GUID, "Opening Door Hearing", VERSION)]
    [BepInDependency("dev.gtfomodding.gtfo-api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("DamHell.Fixes", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BasePlugin
    {
        /// <summary>
        /// Serves as the plugin ID, the config section name and the Harmony instance ID.
        /// </summary>
        public const string GUID = "OpeningDoorHearing";
        public const string VERSION = "1.1.0";

        private const string BuiltInCopyGuid = "DamHell.Fixes";

        /// <summary>
        /// Stays null until Load assigns it, so it must not be used before the plugin has loaded.
        /// </summary>
        internal static ManualLogSource L = null!;

        internal static ConfigEntry<bool> Enabled = null!;
        internal static ConfigEntry<bool> HearShots = null!;
        internal static ConfigEntry<bool> WakeOnHit = null!;
        internal static ConfigEntry<float> HitDelay = null!;
        internal static ConfigEntry<float> Range = null!;
        internal static ConfigEntry<bool> WeakDoors = null!;

        /// <summary>
        /// Counts the exceptions Guard has caught, across all handlers, so that logging can be
        /// capped.
        /// </summary>
        private static int _errorsLogged;

        public override void Load()
        {
            L = Log;

            Enabled = Config.Bind(GUID, "Enabled", true,
                "Enemies behind a door can hear gunshots from the moment the door starts opening (host side).");
            HearShots = Config.Bind(GUID, "HearShots", true,
                "Main mechanism: while a door is opening, a player's gunshot wakes sleepers in the areas " +
                "next to that door, within the vanilla weapon detection distance.");
            WakeOnHit = Config.Bind(GUID, "WakeOnHit", true,
                "Safety net: if an enemy next to an opening door is damaged by a player on the other " +
                "side, nearby sleepers are woken the same way. Covers shots the host did not register as noise.");
            HitDelay = Config.Bind(GUID, "HitDelay", 0.25f,
                "Seconds between such a hit and the safety net waking sleepers.");
            Range = Config.Bind(GUID, "Range", 0f,
                "Hearing range in meters from the shooter. 0 = vanilla rule from each enemy's detection " +
                "data (with default data: 30 m when the shooter is in the area right across the door, " +
                "10 m when further away).");
            WeakDoors = Config.Bind(GUID, "WeakDoors", true,
                "Also handle weak (breakable) doors. Security, apex and bulkhead doors are always handled.");

            // The soft dependency makes that plugin load first when it is installed, so this check
            // can see it. The early return skips all patching and event hooks, but the config
            // entries stay bound.
            if (IL2CPPChainloader.Instance.Plugins.ContainsKey(BuiltInCopyGuid))
            {
                L.LogWarning($"{BuiltInCopyGuid} is installed and already contains this fix. This plugin does nothing to avoid applying it twice.");
                return;
            }

            var harmony = new Harmony(GUID);
            harmony.PatchAll();

            Hearing.PatchNoiseSetter(harmony);

            // Clearing at both build start and cleanup keeps Hearing state from carrying over into
            // the next level.
            LevelAPI.OnBuildStart += Hearing.Clear;
            LevelAPI.OnLevelCleanup += Hearing.Clear;

            L.LogInfo($"loaded: enabled={Enabled.Value}, hearShots={HearShots.Value}, wakeOnHit={WakeOnHit.Value}, weakDoors={WeakDoors.Value}");
        }

        // One broken handler must not take the patch calls that follow it down with it.
        internal static void Guard(string where, System.Action body)
        {
            try
            {
                body();
            }
            catch (System.Exception e)
            {
                // With the post-increment, counts 0 to 19 are logged, so only the first 20 errors
                // appear. Every later exception is still caught, but not logged.
                if (_errorsLogged++ < 20) L.LogError($"{where}: {e}");
            }
        }
    }
}
