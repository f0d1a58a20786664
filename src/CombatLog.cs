using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace CombatStatistics
{
    internal static class CombatLog
    {
        internal const string Player = "PLAYER", Pet = "PET";
        internal sealed class SourceStat { internal string Name, Category; internal int Hits; internal double Damage; }
        private struct Hit { internal float Time; internal double Damage; }
        private static readonly List<Hit> hits = new List<Hit>();
        private static readonly Dictionary<string, SourceStat> sources = new Dictionary<string, SourceStat>();
        internal static double PlayerTotal { get; private set; }
        internal static double PetTotal { get; private set; }
        internal static double IncomingTotal { get; private set; }
        internal static int OutgoingHits { get; private set; }
        internal static int IncomingHits { get; private set; }
        internal static double PeakDps { get; private set; }
        internal static double Dps { get { return Window(Time.realtimeSinceStartup); } }

        private static double Window(float now)
        {
            double sum = 0;
            foreach (Hit hit in hits) if (hit.Time > now - 5f && hit.Time <= now) sum += hit.Damage;
            return sum / 5;
        }

        /// <summary>
        /// Slot 0 runs from the last whole second up to now; slot i is the whole second i seconds
        /// before it.
        /// </summary>
        internal static double GetHistory(int index, float now)
        {
            double start = Math.Floor(now) - index, sum = 0;
            foreach (Hit hit in hits) if (hit.Time >= start && (index == 0 ? hit.Time <= now : hit.Time < start + 1)) sum += hit.Damage;
            return sum;
        }

        internal static IReadOnlyList<SourceStat> GetSources()
        {
            List<SourceStat> list = new List<SourceStat>(sources.Values);
            list.Sort((a, b) => b.Damage.CompareTo(a.Damage));
            return list;
        }

        internal static void AddOutgoing(string name, string category, double damage)
        {
            float now = Time.realtimeSinceStartup;
            hits.Add(new Hit { Time = now, Damage = damage }); OutgoingHits++;
            if (category == Player) PlayerTotal += damage; else PetTotal += damage;
            string key = category + "\n" + name; SourceStat stat;
            if (!sources.TryGetValue(key, out stat)) sources[key] = stat = new SourceStat { Name = name, Category = category };
            stat.Hits++; stat.Damage += damage;
            // Dps only rises when a hit lands, so checking here catches every peak.
            PeakDps = Math.Max(PeakDps, Window(now));
        }

        internal static void AddIncoming(double damage) { IncomingTotal += damage; IncomingHits++; }

        /// <summary>
        /// Hits before the oldest graph slot are dropped; the sources and totals stay until Reset.
        /// </summary>
        internal static void Prune(float now) { double oldest = Math.Floor(now) - 29; hits.RemoveAll(hit => hit.Time < oldest); }

        internal static void Reset()
        {
            hits.Clear(); sources.Clear();
            PlayerTotal = PetTotal = IncomingTotal = PeakDps = 0; OutgoingHits = IncomingHits = 0;
        }

        /// <summary>
        /// Control characters would break a HUD row or a log line, so they are dropped; null or
        /// blank text gets a placeholder.
        /// </summary>
        internal static string SafeName(string text, int max)
        {
            StringBuilder clean = new StringBuilder();
            if (text != null) foreach (char c in text) if (!char.IsControl(c)) clean.Append(c);
            string name = clean.ToString().Trim();
            if (name.Length == 0) return "(unnamed)";
            return name.Length > max ? name.Substring(0, max) : name;
        }
    }

    /// <summary>
    /// Target health and session seen before a hit. Only the health that the call really took away
    /// is counted, and nothing when the world changed in between.
    /// </summary>
    internal struct HitCapture
    {
        private bool active; private float health; private long epoch;
        private static float nextLog;
        internal static HitCapture Take(float health)
        {
            // PrepareCapture may start a new session, so the epoch is read after it.
            try { if (Plugin.Enabled.Value && Plugin.PrepareCapture()) return new HitCapture { active = true, health = health, epoch = Plugin.SessionEpoch }; }
            catch (Exception e) { Plugin.Warn("Hit capture", e); }
            return default(HitCapture);
        }
        internal double Taken(float after) { return active && Plugin.Enabled.Value && Plugin.SameSession(epoch) ? health - after : 0; }
        /// <summary>
        /// At most five hit lines a second, so a fight cannot flood the log.
        /// </summary>
        internal static void Log(string text)
        {
            float now = Time.realtimeSinceStartup;
            if (!Plugin.LogHits.Value || now < nextLog) return;
            nextLog = now + .2f; Plugin.Log.LogInfo(text);
        }
    }

    [HarmonyPatch(typeof(Health), "Attacked")]
    internal static class DamageDealtPatch
    {
        [HarmonyPrefix] private static void Prefix(Health __instance, out HitCapture __state) { __state = HitCapture.Take(__instance.health); }

        [HarmonyPostfix]
        private static void Postfix(Health __instance, GameObject __1, HitCapture __state)
        {
            try
            {
                double taken = __state.Taken(__instance.health);
                if (taken <= 0 || __1 == null) return;
                string category;
                PlayerHealth player = PlayerHealth.Instance; Pet pet = __1.GetComponent<Pet>();
                if (player != null && __1 == player.gameObject) category = CombatLog.Player;
                // In multiplayer another player's pet would look the same, so its owner must be the local player.
                else if (pet != null && Plugin.TrackPets.Value && (!MultiplayerSessionSettings.IsMultiplayer || pet.ownerId == MultiplayerSessionSettings.LocalPlayerId)) category = CombatLog.Pet;
                else return;
                string name = CombatLog.SafeName(__1.name, 40);
                CombatLog.AddOutgoing(name, category, taken);
                HitCapture.Log(string.Format("Hit: {0} {1} -> {2}: {3:N2}", category, name, CombatLog.SafeName(__instance.name, 40), taken));
            }
            catch (Exception e) { Plugin.Warn("Damage dealt", e); }
        }
    }

    [HarmonyPatch(typeof(PlayerHealth), "Attacked")]
    internal static class DamageReceivedPatch
    {
        [HarmonyPrefix] private static void Prefix(PlayerHealth __instance, out HitCapture __state) { __state = HitCapture.Take(__instance.health); }

        [HarmonyPostfix]
        private static void Postfix(PlayerHealth __instance, GameObject __1, HitCapture __state)
        {
            try
            {
                if (!ReferenceEquals(__instance, PlayerHealth.Instance)) return;
                double taken = __state.Taken(__instance.health);
                if (taken <= 0) return;
                CombatLog.AddIncoming(taken);
                HitCapture.Log(string.Format("Hit received: {0} -> player: {1:N2}", CombatLog.SafeName(__1 != null ? __1.name : null, 40), taken));
            }
            catch (Exception e) { Plugin.Warn("Damage received", e); }
        }
    }
}
