/*
 * Loads the mod by binding every setting to a BepInEx config entry whose callback copies the value
 * into NarcoticsConfig. It then applies the Harmony patches found in this assembly, adds a log
 * listener for the debug panel and calls Diagnostics.Register. Each BindApply call runs its
 * callback once straight away and records it against the entry, so the SettingChanged handler can
 * run it again when that setting is edited while the game is running. Float entries pass through
 * BackingHolder's two-decimal rounding before their callback sees them. The static Log and the F
 * and Name helpers give other code shared logging and formatting.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using BepInEx.Logging;
using Harmony = HarmonyLib.Harmony;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Narcotics
{
    // NARCOTICS: a household cook makes narcotics, a dealer distributes at dead drops,
    // and sales lead to street overdoses -> enforcers arrest buyers. The player gathers
    // evidence and resolves the case at City Hall to close it.

    [BepInPlugin(Guid, "Narcotics", "0.2.1")]
    public class NarcoticsPlugin : BasePlugin
    {
        /// <summary>
        /// Used both as the BepInPlugin id and as the Harmony instance id, so the two stay the
        /// same.
        /// </summary>
        public const string Guid = "com.normenix.narcotics";
        /// <summary>
        /// Static so that code without a plugin reference can log; it has no initializer and is set
        /// only at the start of Load, so it is null before then.
        /// </summary>
        internal static ManualLogSource Log;

        private Harmony _harmony;
        /// <summary>
        /// Maps each entry bound through BindApply to its Recompute delegate. An entry bound any
        /// other way has no record here, so the SettingChanged handler ignores changes to it.
        /// </summary>
        private readonly Dictionary<ConfigEntryBase, Action> _applyByEntry = new Dictionary<ConfigEntryBase, Action>();

        /// <summary>
        /// Order matters here. Log is assigned before Banner or any warning uses it. Every entry is
        /// bound, and so applied once, before the SettingChanged handler is added, so the startup
        /// values reach NarcoticsConfig through the direct call in BindApply rather than through
        /// the event.
        /// </summary>
        public override void Load()
        {
            Log = base.Log;
            Banner();

            // ---- General ----
            BindApply("General", "EnableNarcotics", true,
                "Master switch for the narcotics layer. Off = the mod loads but runs no drug operation.",
                v => NarcoticsConfig.Enable = v);
            // R01 makes the acceptable values 0 to 1, which BepInEx enforces by clamping, so a
            // stored 1.5 is applied as 1. Because this is a float entry, the value is also rounded
            // to two decimals, so 0.333 is applied as 0.33.
            BindApply("General", "HijackChance", 1f,
                "Share (0.0-1.0) of the game's own cases to replace with a narcotics case. 1.0 = every eligible vanilla murder becomes THE narcotics case of the day (auto-start, no F5 needed); 0.0 = never auto-start (use F5 only).",
                v => NarcoticsConfig.HijackChance = v, R01());

            // ---- Distribution ----
            BindApply("Distribution", "CookDosesPerBatch", 1,
                "How many doses the cook makes per batch.",
                v => NarcoticsConfig.CookStashCap = v);
            BindApply("Distribution", "CookBatchesPerSession", 6,
                "How many doses the cook makes per day (one at a time, on demand). 5 = about 5 sales and so ~5 arrests per day. The cook stays in the lab until all are made, then goes home for the day.",
                v => NarcoticsConfig.CookBatchesPerSession = v);
            BindApply("Distribution", "CookBatchGapHours", 4f,
                "In-game hours the cook waits (in the lab) between batches. 4h = batch 2 is ready ~4h after batch 1.",
                v => NarcoticsConfig.CookBatchGapHours = v);
            BindApply("Distribution", "CookIntervalHours", 12f,
                "In-game hours between the cook's lab SESSIONS (anchored to case init: +12h, +24h...). Mirrors the vanilla ~12h serial re-strike.",
                v => NarcoticsConfig.CookIntervalHours = v);
            BindApply("Distribution", "CookShiftHours", 8f,
                "In-game hours the cook STAYS at the lab each session before going home. Goes home at the shift END regardless of doses made (the per-session dose count is a CEILING, not a requirement), so the lab is a reliable stakeout window.",
                v => NarcoticsConfig.CookShiftHours = v);
            // The key is Dealers, but the field written is DealerCount.
            BindApply("Distribution", "Dealers", 1,
                "How many street dealers (always homeless NPCs) collect from the dead drops. (One distributor always.) 1 = easiest to solve (one person to identify).",
                v => NarcoticsConfig.DealerCount = v);
            // The DosesPerDealer key writes NarcoticsConfig.CarryTarget.
            BindApply("Distribution", "DosesPerDealer", 1,
                "How many doses a distributor leaves at each dealer's dead drop (also the dealer's target hold). 1 = the dealer returns to the drop between every sale.",
                v => NarcoticsConfig.CarryTarget = v);
            BindApply("Distribution", "DealerSellIntervalHours", 2f,
                "In-game hours a dealer waits between sales to passers-by.",
                v => NarcoticsConfig.DealerSellIntervalHours = v);
            BindApply("Distribution", "BuyerSearchRangeM", 12f,
                "How close (metres) a passer-by must be for a dealer to sell to them.",
                v => NarcoticsConfig.BuyerSearchRangeM = v);
            BindApply("Distribution", "DealDwellMinutes", 20f,
                "In-GAME minutes the dealer and buyer stay locked on the meet node during a deal, so a CCTV capture lands while they're in frame (scales with time fast-forward, unlike real seconds).",
                v => NarcoticsConfig.DealDwellMinutes = v);
            BindApply("Distribution", "DealShiftMinutes", 10f,
                "In-GAME minutes into a deal before the pair shift ONCE to a new on-camera spot nearby (so they spend DealShiftMinutes at the first spot, then the remainder at the second). Set >= DealDwellMinutes to never shift.",
                v => NarcoticsConfig.DealShiftMinutes = v);
            BindApply("Distribution", "DropDwellMinutes", 3f,
                "In-GAME minutes the DISTRIBUTOR pauses stashing a dose at the dead drop (held visibly so the player can catch the drop being used on camera).",
                v => NarcoticsConfig.DropDwellMinutes = v);
            BindApply("Distribution", "DropCollectMinutes", 5f,
                "In-GAME minutes the DEALER pauses collecting from the dead drop. Shorter than the stash dwell - the pickup doesn't need to be caught on camera, so it keeps stalking from being drawn out.",
                v => NarcoticsConfig.DropCollectMinutes = v);
            BindApply("Distribution", "PotterAfterCollectMinutes", 5f,
                "In-GAME minutes the dealer potters (its own free routine) AFTER collecting from the dead drop before meeting a buyer, so the deal happens away from the drop and the game can pick a buyer near a different camera.",
                v => NarcoticsConfig.PotterAfterCollectMinutes = v);

            // ---- Arrest ----
            BindApply("Arrest", "OverdoseDelayMinutes", 5f,
                "In-game minutes after a qualifying sale before that buyer overdoses in public. The overdose summons an enforcer who arrests them, which opens (or adds to) your narcotics case.",
                v => NarcoticsConfig.OverdoseDelayMinutes = v);
            BindApply("Arrest", "OverdoseIntervalMinutes", 10f,
                "In-game minutes AFTER an arrest before the dealer meets the next buyer (and that buyer later overdoses). Paces the whole sale->overdose->arrest cycle.",
                v => NarcoticsConfig.OverdoseIntervalMinutes = v);
            BindApply("Arrest", "ArrestHoldHours", 12f,
                "In-game hours an arrested buyer stays cuffed in place (or until you solve the case), giving you time to find and search them and pin their dose to the case board.",
                v => NarcoticsConfig.ArrestHoldHours = v);
            BindApply("Arrest", "ArrestGuardMinutes", 60f,
                "In-game minutes a uniformed officer stands guard over the cuffed suspect before returning to patrol (the suspect stays cuffed for the full hold). Stops a single officer standing frozen the whole time.",
                v => NarcoticsConfig.ArrestGuardMinutes = v);

            // ---- Debug ----
            BindApply("Debug", "EnableDebugKeys", false,
                "Developer tooling. ON: enables the debug hotkeys and the on-screen panels. OFF (default): all inert.",
                v => NarcoticsConfig.EnableDebugKeys = v);

            // ---- Debug Keys ----
            BindApply("Debug Keys", "GodMode", KeyCode.F7,
                "TESTING: toggle god mode (NPCs/cameras ignore you, no trespass, invincible, echelon access, test cash), so you can freely follow the cook and dealers. Set to None to disable.",
                v => NarcoticsConfig.KeyGodMode = v);
            // Key entries bind a KeyCode, so no rounding applies; the callback only stores the key
            // in NarcoticsConfig, and nothing in this file reads input.
            BindApply("Debug Keys", "TeleportToNextNPC", KeyCode.F2,
                "TESTING: teleport to the next NPC in the operation (cook -> distributor -> dealers -> back), to verify inventories/positions after watching from the apartment. Set to None to disable.",
                v => NarcoticsConfig.KeyTeleportNPC = v);
            BindApply("Debug Keys", "TeleportToDrop", KeyCode.F3,
                "TESTING: teleport to the next dead drop (cycles through the dealers' drops) so you can find and search them. Set to None to disable.",
                v => NarcoticsConfig.KeyDropTeleport = v);
            BindApply("Debug Keys", "TeleportCityHall", KeyCode.Home,
                "TESTING: teleport to City Hall (to collect + submit the case resolution form). Set to None to disable.",
                v => NarcoticsConfig.KeyCityHall = v);
            BindApply("Debug Keys", "OverdoseNearNPC", KeyCode.F8,
                "TESTING: make the nearest NPC behave erratically (drunk + sick) and flag a public offence, to watch whether witnesses report it and enforcers get summoned to arrest them. Set to None to disable.",
                v => NarcoticsConfig.KeyOverdose = v);
            BindApply("Debug Keys", "ArrestTeleport", KeyCode.F10,
                "TESTING: teleport to the current arrest / overdose subject so you can watch it. Set to None to disable.",
                v => NarcoticsConfig.KeyArrestTeleport = v);
            BindApply("Debug Keys", "StartOperation", KeyCode.F5,
                "TESTING: start a drug operation now (pick a cook, site a lab in a vacant address or their home if they live alone, and pin the cook to the lab). Set to None to disable.",
                v => NarcoticsConfig.KeyStartOp = v);
            BindApply("Debug Keys", "StopOperation", KeyCode.F6,
                "TESTING: stop the active drug operation and release the cook back to their routine. Set to None to disable.",
                v => NarcoticsConfig.KeyStopOp = v);
            BindApply("Debug Keys", "TeleportToLab", KeyCode.F11,
                "TESTING: teleport to the current operation's lab so you can watch the cook. Set to None to disable.",
                v => NarcoticsConfig.KeyTeleportLab = v);
            BindApply("Debug Keys", "DressLab", KeyCode.F12,
                "TESTING: dress the current lab with lab-reading furniture (stand in the lab first for reliable placement). Set to None to disable.",
                v => NarcoticsConfig.KeyDressLab = v);
            BindApply("Debug Keys", "LogPanel", KeyCode.F9,
                "TESTING: toggle the on-screen debug log panel (shows recent mod activity so you don't need the console). Set to None to disable.",
                v => NarcoticsConfig.KeyLogPanel = v);
            BindApply("Debug Keys", "ForceSale", KeyCode.F4,
                "TESTING: force a dealer holding doses to sell to the nearest passer-by now (dealers also sell automatically on a timer). Set to None to disable.",
                v => NarcoticsConfig.KeyForceSale = v);
            // The ResolveFormStep key writes NarcoticsConfig.KeyHandIn.
            BindApply("Debug Keys", "ResolveFormStep", KeyCode.PageUp,
                "TESTING: step the open narcotics case's resolution form (1st press = collect the form from City Hall = render the fillable pane; 2nd press = submit). For testing the form without the City Hall tray. Set to None to disable.",
                v => NarcoticsConfig.KeyHandIn = v);
            // The FastForward key writes KeyTimeBoost; the multiplier its description names is the
            // separate TimeBoostMultiplier entry bound below.
            BindApply("Debug Keys", "FastForward", KeyCode.End,
                "TESTING: toggle fast-forward (the game's efficient 'simulation' speed, boosted by TimeBoostMultiplier) so operations play out quickly. Set to None to disable.",
                v => NarcoticsConfig.KeyTimeBoost = v);
            BindApply("Debug Keys", "RevealMurder", KeyCode.Delete,
                "TESTING: dump the current VANILLA murder's answers (killer, where they live, weapon) to the log/F9 panel, so you can cheat-solve a real murder at City Hall and compare its resolve sequence with ours. Set to None to disable.",
                v => NarcoticsConfig.KeyRevealMurder = v);
            BindApply("Debug Keys", "UnlockComputer", KeyCode.Insert,
                "TESTING: log into the computer you're currently using WITHOUT its password (as the computer's owner), so you can open its surveillance app and check CCTV footage quickly. Sit at the computer, then press the key. Set to None to disable.",
                v => NarcoticsConfig.KeyUnlockComputer = v);
            BindApply("Debug Keys", "SpawnFurnitureHere", KeyCode.PageDown,
                "TESTING: spawn the lab-equipment furniture clusters into the room you are standing in right now, to check whether furniture placement works in a normal room. Set to None to disable.",
                v => NarcoticsConfig.KeySpawnFurniture = v);
            BindApply("Debug Keys", "DumpResolveQuestions", KeyCode.Backspace,
                "TESTING: dump every active case's resolve-form questions (and their fields) to the log, so the exact arrest/location wiring of a vanilla murder case can be read. Set to None to disable.",
                v => NarcoticsConfig.KeyDumpResolve = v);

            // ---- Debug ----
            BindApply("Debug", "TimeBoostMultiplier", 3.0f,
                "Fast-forward multiplier applied on top of the game's fastest built-in speed when fast-forward (End) is on. 1 = just simulation speed. The game may clamp values it can't keep up with.",
                v => NarcoticsConfig.TimeBoostMultiplier = v);

            // When any setting in this config file changes, the matching Recompute from
            // _applyByEntry runs, so an edit made in a config UI, or by writing an entry's Value,
            // reaches NarcoticsConfig without a restart.
            Config.SettingChanged += (sender, e) =>
            {
                // A callback that throws is caught here and logged as a warning, so the exception
                // does not escape the event handler.
                try
                {
                    // Nothing runs when the event args or ChangedSetting is null, or when the
                    // entry was not bound through BindApply.
                    if (e?.ChangedSetting != null && _applyByEntry.TryGetValue(e.ChangedSetting, out Action apply))
                        apply();
                }
                catch (Exception ex) { Log.LogWarning($"[Narcotics] config live-apply error: {ex.Message}"); }
            };

            // Harmony is created under the plugin Guid and patches every patch class in this
            // assembly; this runs after all settings are applied, so NarcoticsConfig already holds
            // the configured values when patching happens.
            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(NarcoticsPlugin).Assembly);

            // Capture log lines for the debug panel (best-effort).
            try { Logger.Listeners.Add(new NarcLogListener()); } catch (Exception ex) { Log.LogWarning($"[Narcotics] log panel listener failed: {ex.Message}"); }

            Diagnostics.Register();
            // NarcoticsConfig.Enable already holds the bound value at this point, so this line
            // reports the stored setting rather than the field initializer.
            Log.LogInfo($"[Narcotics] Patches applied. Narcotics layer = {(NarcoticsConfig.Enable ? "ON" : "OFF")}.");
        }

        /// <summary>
        /// Writes a fixed banner to the log; its version text is a separate literal from the one in
        /// the BepInPlugin attribute.
        /// </summary>
        private void Banner()
        {
            Log.LogInfo("========================================================");
            Log.LogInfo("==  NARCOTICS MOD  -  v" + "0.2.1" + " (beta)                    ==");
            Log.LogInfo("==  If you can read this, the mod is LOADED & ACTIVE.  ==");
            Log.LogInfo("========================================================");
        }

        // Keeps a bound entry with its apply callback; float values are rounded to two decimals
        // before they are applied, and the callback re-runs whenever the setting changes.
        sealed class BackingHolder<T>
        {
            public ConfigEntry<T> entry;
            /// <summary>
            /// The same object as entry, typed as ConfigEntryBase so that Recompute can test at
            /// runtime whether T is float with a type pattern.
            /// </summary>
            public ConfigEntryBase baseEntry;
            public Action<T> apply;
            /// <summary>
            /// Run once by BindApply and again by the SettingChanged handler on every change to
            /// this entry.
            /// </summary>
            public void Recompute()
            {
                // For float entries, rounds the value to two decimals with halves going away from
                // zero, so 0.125 becomes 0.13 rather than the 0.12 that banker's rounding gives.
                // The rounded value is written back only when it differs from the stored one by
                // more than 0.0005: 0.333 is stored as 0.33, while a value already at 0.33 is left
                // alone.
                if (baseEntry is ConfigEntry<float> f) { float q = (float)System.Math.Round(f.Value, 2, System.MidpointRounding.AwayFromZero); if (Math.Abs(q - f.Value) > 0.0005f) f.Value = q; }
                // The callback gets entry.Value after any write-back, so it sees the rounded
                // number; for a non-float T the stored value passes through unchanged.
                apply(entry.Value);
            }
        }

        /// <summary>
        /// Binds one setting and wires up its callback. Config.Bind creates the entry, Recompute
        /// applies the callback at once, and the same delegate is recorded for the SettingChanged
        /// handler. The range and ui arguments are optional and only shape the ConfigDescription.
        /// </summary>
        private void BindApply<T>(string section, string key, T def, string desc, Action<T> apply, AcceptableValueBase range = null, ConfigurationManagerAttributes ui = null)
        {
            var h = new BackingHolder<T>();
            h.apply = apply;
            // Picks the ConfigDescription constructor by which extras are given: description only,
            // description with range, or all three with ui as the tag, in which case range may
            // still be null.
            ConfigDescription cd = (range == null && ui == null) ? new ConfigDescription(desc)
                                  : (ui == null ? new ConfigDescription(desc, range) : new ConfigDescription(desc, range, ui));
            // Config.Bind returns an entry holding the value already in the config file when there
            // is one, and def otherwise, so the callback applies the user's stored value rather
            // than the default.
            h.entry = Config.Bind(section, key, def, cd);
            h.baseEntry = h.entry;
            // Recompute is captured as one delegate, so the startup call and later change events
            // run the same rounding and apply steps.
            Action k = h.Recompute;
            k();
            // The indexer replaces any earlier delegate recorded for the same entry object, so
            // only the most recent callback runs on later changes.
            _applyByEntry[h.entry] = k;
        }

        /// <summary>
        /// Returns a new 0-to-1 range for float entries such as HijackChance.
        /// </summary>
        private static AcceptableValueRange<float> R01() => new AcceptableValueRange<float>(0f, 1f);
        /// <summary>
        /// Builds UI hints with only Order set; Browsable and IsAdvanced stay null.
        /// </summary>
        private static ConfigurationManagerAttributes Order(int order) => new ConfigurationManagerAttributes { Order = order };

        /// <summary>
        /// Formats with two decimals in the current culture, so 3.456 gives 3.46, and NaN gives the
        /// text NaN.
        /// </summary>
        internal static string F(float x) => float.IsNaN(x) ? "NaN" : x.ToString("0.00");

        /// <summary>
        /// Returns a log label made of the citizen name and humanID joined by #. A null human gives
        /// &lt;null&gt;, and any exception while reading the two members gives &lt;name-error&gt;
        /// instead of propagating.
        /// </summary>
        internal static string Name(Human h)
        {
            if (h == null) return "<null>";
            try { return $"{h.citizenName}#{h.humanID}"; }
            catch { return "<name-error>"; }
        }
    }
}
