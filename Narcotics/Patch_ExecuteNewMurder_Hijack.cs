/*
 * Runs before the game's murder-creation method and decides whether the vanilla murder goes ahead
 * or a narcotics case replaces it. Returning false from the Harmony prefix suppresses the original
 * method, and returning true lets the vanilla murder run. Only procedurally generated normal cases
 * are candidates; the configured chance, an active operation and Operation's case-gap check decide
 * the outcome.
 */
using BepInEx.Logging;
using Il2CppTMPro;
using HarmonyLib;
using UnityEngine;

namespace Narcotics
{
    /// <summary>
    /// Priority.First makes this prefix run ahead of other patches' prefixes on the same method.
    /// </summary>
    [HarmonyPatch(typeof(MurderController), nameof(MurderController.ExecuteNewMurder))]
    [HarmonyPriority(Priority.First)]
    internal static class Patch_ExecuteNewMurder_Hijack
    {
        /// <summary>
        /// Time.time of the last throttled skip message; SkipLog prints at most once per 20 seconds
        /// of game time.
        /// </summary>
        private static float _lastSkipLog;
        private static void DbgLog(string why)
        {
            try { if (NarcoticsConfig.EnableDebugKeys) NarcoticsPlugin.Log.LogInfo($"[Narcotics][hijack] {why}"); }
            catch { }
        }
        private static void SkipLog(string why)
        {
            try
            {
                if (!NarcoticsConfig.EnableDebugKeys) return;
                if (Time.time - _lastSkipLog < 20f) return;
                _lastSkipLog = Time.time;
                NarcoticsPlugin.Log.LogInfo($"[Narcotics][hijack] skipping the game's murder ({why}); throttled log.");
            }
            catch { }
        }
        private static bool Prefix(MurderController __instance, MurderPreset preset)
        {
            try
            {
                if (!NarcoticsConfig.Enable) { DbgLog("mod disabled -> vanilla murder."); return true; }
                if (__instance == null) return true;

                bool procGen = false;
                try { procGen = __instance.procGenLoopActive; } catch { }
                if (!procGen) { DbgLog("procGenLoopActive=false (story/intro/direct call) -> vanilla murder."); return true; }

                // While a narcotics case is active, every slot is suppressed, so no vanilla murder
                // starts alongside it.
                if (Operation.Active) { SkipLog("a narcotics case is already active"); return false; }
                bool isNormalCase = true;
                // A null preset or a throwing lookup counts as a normal case.
                try { isNormalCase = preset == null || preset.caseType == MurderPreset.CaseType.normal; } catch { isNormalCase = true; }
                if (!isNormalCase) { DbgLog("this is a sniper/kidnap case -> leaving it to vanilla (not a narcotics slot)."); return true; }

                float chance = NarcoticsConfig.HijackChance;
                // A chance of 0.999 or more means narcotics-only mode: slots that cannot become a
                // narcotics case are suppressed instead of falling back to vanilla.
                bool alwaysHijack = chance >= 0.999f;
                if (chance <= 0f) { DbgLog("HijackChance=0 -> vanilla murder (narcotics only via F5)."); return true; }
                // With chance 0.3, a roll of 0.5 exceeds it and the slot stays a vanilla murder.
                if (chance < 1f && UnityEngine.Random.value > chance) { DbgLog("dice: this slot stays a vanilla murder."); return true; }

                if (Operation.InCaseGap())
                {
                    if (alwaysHijack) { SkipLog("within the 12h grid gap (narcotics-only: no case until the next grid point)"); return false; }
                    DbgLog("within the 12h grid gap -> this slot stays a vanilla murder (mixing mode).");
                    return true;
                }

                if (Operation.Start())
                {
                    NarcoticsPlugin.Log.LogInfo("[Narcotics][hijack] replaced the game's selected murder with a narcotics case (no murder created; 12h-grid cadence).");
                    return false;
                }

                if (alwaysHijack) { SkipLog("Operation.Start() refused (narcotics-only: no vanilla; will retry)"); return false; }
                NarcoticsPlugin.Log.LogInfo("[Narcotics][hijack] Operation.Start() refused; this slot stays a vanilla murder (mixing mode).");
                return true;
            }
            catch (System.Exception e)
            {
                try { NarcoticsPlugin.Log.LogWarning($"[Narcotics][hijack] prefix threw ({e.Message}); vanilla murder proceeds."); } catch { }
                return true; // fail open: never suppress the vanilla system on our own error
            }
        }
    }
}
