/*
 * Keeps a set of doors that are currently opening. While a door is in that set, a player's shot,
 * or a player's bullet hitting an enemy across that door, wakes hibernating enemies in either area
 * the door joins. The door postfix fills the set and the noise and hit postfixes read it. Every
 * handler body runs inside Plugin.Guard under a label.
 */
using HarmonyLib;

namespace OpeningDoorHearing
{
    // While a door is opening, sleepers next to it hear a player's shots through it.
    [HarmonyPatch]
    internal static class Hearing
    {
        /// <summary>
        /// A door leaves this set only when a later status change for it arrives or when Clear
        /// runs.
        /// </summary>
        private static readonly HashSet<LG_Door> OpeningDoors = new();

        internal static void Clear() => OpeningDoors.Clear();

        internal static void PatchNoiseSetter(Harmony harmony)
        {
            // Noise is a property, so the postfix is placed on its setter by hand. Until this
            // runs, shots wake nobody.
            harmony.Patch(AccessTools.PropertySetter(typeof(Agent), nameof(Agent.Noise)),
                postfix: new HarmonyMethod(typeof(Hearing), nameof(NoiseChanged)));
        }

        [HarmonyPatch(typeof(LG_Door), nameof(LG_Door.OnSyncDoorStatusChange)), HarmonyPostfix]
        private static void DoorStatusChanged(LG_Door __instance, eDoorStatus status) => Plugin.Guard("door", () =>
        {
            // Any status other than Opening, or a disabled plugin, removes the door. Removing a
            // door that is not in the set does nothing.
            if (Plugin.Enabled.Value && status == eDoorStatus.Opening && (Plugin.WeakDoors.Value || __instance is not LG_WeakDoor))
                OpeningDoors.Add(__instance);
            else
                OpeningDoors.Remove(__instance);
        });

        private static void NoiseChanged(Agent __instance, Agent.NoiseType value) => Plugin.Guard("noise", () =>
        {
            // This fires on every assignment of Shoot, including repeated ones. It scans every
            // opening door, wherever the player stands.
            if (Plugin.HearShots.Value && value == Agent.NoiseType.Shoot && __instance is PlayerAgent)
                foreach (var door in OpeningDoors) Wake(door, __instance);
        });

        [HarmonyPatch(typeof(EnemyAgent), nameof(EnemyAgent.BulletDamage)), HarmonyPostfix]
        private static void Hit(EnemyAgent __instance, Agent sourceAgent) => Plugin.Guard("hit", () =>
        {
            if (!Plugin.WakeOnHit.Value || sourceAgent is not PlayerAgent) return;
            // Only doors whose two areas are exactly the enemy's and the shooter's areas match, in
            // either order. A hit within one area matches no door.
            foreach (var door in OpeningDoors)
                if (door.m_linksFrom == __instance.Area && door.m_linksTo == sourceAgent.Area
                    || door.m_linksTo == __instance.Area && door.m_linksFrom == sourceAgent.Area)
                    Task.Delay((int)(Plugin.HitDelay.Value * 1000))
                        .ContinueWith(_ => Plugin.Guard("hit wake", () => Wake(door, sourceAgent)));
        });

        private static void Wake(LG_Door door, Agent shooter)
        {
            foreach (var area in new[] { door.m_linksFrom, door.m_linksTo })
            {
                var across = area == door.m_linksFrom ? door.m_linksTo : door.m_linksFrom;
                foreach (var enemy in area.Enemies)
                {
                    // A positive Range overrides the per-enemy values. Otherwise HearingAcross
                    // applies when the shooter stands in the other area, else HearingFar. For
                    // example, with Range 0, HearingAcross 30 and the shooter at the origin, an
                    // enemy at 20 m wakes and one at 40 m stays asleep.
                    float limit = Plugin.Range.Value > 0 ? Plugin.Range.Value
                        : shooter.Area == across ? enemy.HearingAcross : enemy.HearingFar;
                    if (enemy.IsHibernating && Vector3.Distance(enemy.Position, shooter.Position) <= limit)
                        enemy.Wakeup();
                }
            }
        }
    }
}
