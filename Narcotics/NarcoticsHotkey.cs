/*
 * Adds the mod's per-frame driver and a set of Harmony patches on game methods. A MonoBehaviour
 * advances the mod's subsystems every frame and, when debug keys are enabled, handles hotkeys and
 * draws on-screen log and roster panels. The patches swap in names and descriptions for the mod's
 * drug items, give a one-shot replacement for the new-case banner, and route search, talk and
 * game-start events into the mod's state. Others take over the resolution-form tray for
 * custom-type cases, stop stray Resolve calls on the mod's case, and absorb exceptions from stock
 * case-panel code while the mod's case is shown.
 */
using System;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Narcotics
{
    public class NarcoticsHotkey : MonoBehaviour
    {
        /// <summary>
        /// Constructor taking a native object pointer, the form the IL2CPP interop layer uses to
        /// wrap an existing native instance of an injected MonoBehaviour type.
        /// </summary>
        public NarcoticsHotkey(System.IntPtr ptr) : base(ptr) { }

        void Update()
        {
            // A single try covers every step, so an exception in any tick skips all later ticks
            // and hotkeys for that frame; only the message is logged, and the next frame starts
            // again from the top.
            try
            {
                // The subsystem ticks run every frame whether or not debug keys are enabled, so
                // gameplay progresses without them. Their order is the order each subsystem sees
                // state changes within one frame.
                Operation.TickAutoStart();
                Operation.TickPendingStrip();
                Operation.Tick();
                Arrest.Tick();
                NarcCase.TickVerdict();
                Diagnostics.TickBannerRestore();

                // Everything below is debug-only: with debug keys off, no hotkey is read and
                // neither GodMode.Apply nor FastForward.Apply runs.
                if (!NarcoticsConfig.EnableDebugKeys) return;

                if (Input.GetKeyDown(NarcoticsConfig.KeyCityHall)) Diagnostics.TeleportToCityHall();
                if (Input.GetKeyDown(NarcoticsConfig.KeyOverdose)) Arrest.Overdose();
                if (Input.GetKeyDown(NarcoticsConfig.KeyArrestTeleport)) Arrest.TeleportToPair();
                if (Input.GetKeyDown(NarcoticsConfig.KeyStartOp)) Operation.Start();
                if (Input.GetKeyDown(NarcoticsConfig.KeyStopOp)) Operation.Stop();

                if (Input.GetKeyDown(NarcoticsConfig.KeyTeleportLab)) Diagnostics.TeleportToLab();
                if (Input.GetKeyDown(NarcoticsConfig.KeyDressLab)) Diagnostics.DressLabNow();
                if (Input.GetKeyDown(NarcoticsConfig.KeyLogPanel)) LogPanel.Show = !LogPanel.Show;
                if (Input.GetKeyDown(NarcoticsConfig.KeyForceSale)) Operation.ForceSaleNow();
                if (Input.GetKeyDown(NarcoticsConfig.KeyGodMode)) GodMode.Toggle();
                // Unlike the other hotkeys, this runs every frame while god mode is on, not just
                // on the frame the key goes down.
                if (GodMode.On) GodMode.Apply();
                if (Input.GetKeyDown(NarcoticsConfig.KeyHandIn)) NarcCase.DebugHandInStep();
                if (Input.GetKeyDown(NarcoticsConfig.KeyRevealMurder)) Diagnostics.RevealMurder();
                if (Input.GetKeyDown(NarcoticsConfig.KeyTimeBoost)) FastForward.Toggle();
                // Called every frame, not just on a key press, so FastForward itself decides from
                // its toggle state whether it has any effect.
                FastForward.Apply();
                if (Input.GetKeyDown(NarcoticsConfig.KeyTeleportNPC)) Diagnostics.TeleportToNextNPC();
                if (Input.GetKeyDown(NarcoticsConfig.KeyDropTeleport)) Diagnostics.TeleportToNextDrop();
                if (Input.GetKeyDown(NarcoticsConfig.KeyUnlockComputer)) Diagnostics.UnlockActiveComputer();
                if (Input.GetKeyDown(NarcoticsConfig.KeySpawnFurniture)) Diagnostics.TestSpawnFurnitureHere();
                if (Input.GetKeyDown(NarcoticsConfig.KeyDumpResolve)) Diagnostics.DumpResolveQuestions();
            }
            catch (System.Exception ex)
            {
                NarcoticsPlugin.Log.LogWarning($"[Narcotics] hotkey update error: {ex.Message}");
            }
        }

        /// <summary>
        /// Created lazily on the first OnGUI call and shared by every instance; its text colour is
        /// set again on each call.
        /// </summary>
        static GUIStyle _panelStyle;
        void OnGUI()
        {
            try
            {
                // Both panels are debug-only, and LogPanel.Show can only be toggled through a
                // debug hotkey.
                if (!NarcoticsConfig.EnableDebugKeys) return;
                if (_panelStyle == null)
                {
                    _panelStyle = new GUIStyle
                    {
                        fontSize = 14,
                        wordWrap = false,
                        richText = false
                    };
                }
                _panelStyle.normal.textColor = Color.white;

                if (LogPanel.Show)
                {
                    var lines = LogPanel.Lines;
                    int count = lines.Count;
                    float lineH = 20f;
                    float w = 940f;
                    // Box height holds a 40-pixel margin plus one 20-pixel row for each line and
                    // one spare row; for example, 5 lines give 40 + 20 × 6 = 160 pixels.
                    float h = 40f + lineH * (count + 1);
                    GUI.color = new Color(0f, 0f, 0f, 0.8f);
                    GUI.Box(new Rect(8, 8, w, h), GUIContent.none);
                    GUI.color = Color.white;
                    GUI.Label(new Rect(18, 14, w - 20, lineH), $"NARCOTICS debug log ({NarcoticsConfig.KeyLogPanel} to hide)", _panelStyle);
                    // Line i is drawn at y = 14 + 20 × (i + 1.4), so the first log line sits at y
                    // = 42, below the header at y = 14.
                    for (int i = 0; i < count; i++)
                        GUI.Label(new Rect(18, 14 + lineH * (i + 1.4f), w - 20, lineH), lines[i], _panelStyle);
                }

                // The operation roster appears only together with the log panel, and only while an
                // operation is active.
                if (LogPanel.Show && Operation.Active)
                {
                    var roster = Operation.RosterLines();
                    float lineH = 20f, w = 460f;
                    // Anchored to the right edge with an 8-pixel margin; on a 1920-pixel-wide
                    // screen the panel starts at x = 1920 − 460 − 8 = 1452.
                    float x = Screen.width - w - 8f;
                    // Height is a 34-pixel margin plus 20 pixels per roster line; roster line i is
                    // drawn at y = 14 + 20 × (i + 1), directly below the title.
                    float h = 34f + roster.Count * lineH;
                    GUI.color = new Color(0f, 0f, 0f, 0.8f);
                    GUI.Box(new Rect(x, 8, w, h), GUIContent.none);
                    GUI.color = Color.white;
                    GUI.Label(new Rect(x + 10, 14, w - 14, lineH), "NARCOTICS operation", _panelStyle);
                    for (int i = 0; i < roster.Count; i++)
                        GUI.Label(new Rect(x + 10, 14 + lineH * (i + 1f), w - 14, lineH), roster[i], _panelStyle);
                }
            }
            catch { }
        }
    }

    // One-shot substitution of the new-case banner text: when BannerOverride is set, the next
    // fetch of the murder/kidnapping case banner returns it, and the override is cleared.
    [HarmonyPatch(typeof(Strings), "Get")]
    static class Patch_Strings_Get
    {
        /// <summary>
        /// Null means no substitution. A non-null value stays pending through any number of
        /// unrelated string fetches until one of the two banner keys is fetched.
        /// </summary>
        internal static string BannerOverride = null;
        static void Postfix(string dictionary, string key, ref string __result)
        {
            try
            {
                // The quick return keeps every ordinary lookup unchanged while no override is set.
                if (BannerOverride == null) return;
                if (dictionary != "ui.gamemessage") return;
                if (key == "New Murder Case" || key == "New Kidnapping Case")
                {
                    NarcoticsPlugin.Log.LogInfo($"[Narcotics][banner-get] substituting '{key}' -> '{BannerOverride}'");
                    __result = BannerOverride;
                    // Clearing right after use makes the substitution apply to exactly one banner
                    // fetch.
                    BannerOverride = null;
                }
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Strings), "ComposeText")]
    static class Patch_ComposeText
    {
        /// <summary>
        /// Logging only: __result is never changed. String.Contains is case-sensitive, so both
        /// capitalisations are tested for the first two phrases, while the last two match only as
        /// written.
        /// </summary>
        static void Postfix(string input, ref string __result)
        {
            try
            {
                if (string.IsNullOrEmpty(input)) return;
                if (input.Contains("Crime Scene") || input.Contains("crime scene")
                    || input.Contains("Hand In") || input.Contains("hand in")
                    || input.Contains("Explore") || input.Contains("Collect a case"))
                    NarcoticsPlugin.Log.LogInfo($"[Narcotics][compose] in='{input}' out='{__result}'");
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Interactable), "GetName")]
    static class Patch_DrugItemName
    {
        static void Postfix(Interactable __instance, ref string __result)
        {
            try
            {
                if (__instance == null) return;
                InteractablePreset preset = null;
                // Reading the preset sits in its own try, so a failed read leaves preset null and
                // the name returned by the game is kept.
                try { preset = __instance.preset; } catch { }
                if (preset == null || !DrugItem.IsOurDrugPreset(preset)) return;
                string n = DrugItem.NameFor(preset);
                // The name is replaced only when DrugItem supplies a non-empty one that differs
                // from the result, so a drug preset without a name keeps its stock text.
                if (!string.IsNullOrEmpty(n) && __result != n) __result = n;
            }
            catch { }
        }
    }

    /// <summary>
    /// Wraps the DrugItem lookups for evidence objects. A null evidence passes a null preset
    /// through, and any exception becomes false or null, so callers can treat a failure as "not a
    /// drug dose".
    /// </summary>
    internal static class DrugDesc
    {
        internal static bool IsOurDose(Evidence ev)
        {
            try { return DrugItem.IsOurDrugPreset(ev?.interactablePreset); }
            catch { return false; }
        }
        internal static string NameFor(Evidence ev)
        {
            try { return DrugItem.NameFor(ev?.interactablePreset); }
            catch { return null; }
        }
    }

    /// <summary>
    /// The subclass method and the base Evidence method are patched separately, so the drug name is
    /// applied whichever of the two is called.
    /// </summary>
    [HarmonyPatch(typeof(EvidenceRetailItem), "GenerateName")]
    static class Patch_DrugItemEvName
    {
        static void Postfix(EvidenceRetailItem __instance, ref string __result)
        {
            try
            {
                string n = DrugDesc.NameFor(__instance);
                if (!string.IsNullOrEmpty(n)) __result = n;
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Evidence), "GenerateName")]
    static class Patch_DrugItemEvName_Base
    {
        static void Postfix(Evidence __instance, ref string __result)
        {
            try
            {
                string n = DrugDesc.NameFor(__instance);
                if (!string.IsNullOrEmpty(n)) __result = n;
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(EvidenceRetailItem), "GetSummary")]
    static class Patch_DrugItemDescription
    {
        static void Postfix(EvidenceRetailItem __instance, ref string __result)
        {
            // For the mod's dose the whole summary is replaced by the shared drug description;
            // every other item keeps the game's summary.
            try { if (DrugDesc.IsOurDose(__instance)) __result = DrugItem.DrugDescription; }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Evidence), "GetSummary")]
    static class Patch_DrugItemDescription_Base
    {
        static void Postfix(Evidence __instance, ref string __result)
        {
            try { if (DrugDesc.IsOurDose(__instance)) __result = DrugItem.DrugDescription; }
            catch { }
        }
    }

    [HarmonyPatch(typeof(InteractionController), "SetDialog")]
    static class Patch_InspectOnTalk
    {
        static void Postfix(bool val, Interactable newTalkingTo)
        {
            try
            {
                // Fires only when a dialog opens (val true) with debug keys enabled. TryCast
                // returns null for an actor that is not a Human, which ends the patch quietly.
                if (!NarcoticsConfig.EnableDebugKeys || !val || newTalkingTo == null) return;
                Actor actor = newTalkingTo.isActor;
                if (actor == null) return;
                Human human = actor.TryCast<Human>();
                if (human != null) Diagnostics.Inspect(human, "talk");
            }
            catch { }
        }
    }

    [HarmonyPatch(typeof(Player), "OnSearch")]
    static class Patch_OnSearch
    {
        static void Postfix(Interactable newSearchItem)
        {
            try
            {
                if (newSearchItem == null) return;
                Actor actor = newSearchItem.isActor;
                if (actor == null) return;
                Human human = actor.TryCast<Human>();
                if (human == null) return;
                // Arrest is told about every searched human, whether or not a case is open.
                Arrest.NotifySearched(human);
                // The lead check has its own try, so an error there is ignored after the arrest
                // notification has already gone out.
                try
                {
                    // Searching a person who holds an open-case lead clears that lead, recording
                    // "search" as the reason.
                    if (NarcCase.IsOpen && NarcCase.HasLead(human.humanID))
                        NarcCase.ClearLeadFor(human.humanID, "search");
                }
                catch { }
            }
            catch { }
        }
    }

    // --------------------------------------------------------------------------------------
    // MurderController.OnStartGame: runs when a game is started or loaded. Reset all mod state.
    // --------------------------------------------------------------------------------------
    [HarmonyPatch(typeof(MurderController), "OnStartGame")]
    static class Patch_OnStartGame_Reset
    {
        static void Postfix()
        {
            try
            {
                // All resets share one try: if one of them throws, the later resets and the log
                // line are skipped for that load.
                Operation.ResetOnLoad();
                Arrest.ResetOnLoad();
                NarcCase.ResetOnLoad();
                DrugItem.ResetOnLoad();
                Dose.ResetOnLoad();
                Herd.ReleaseAll();
                NarcoticsPlugin.Log.LogInfo("[Narcotics] game started/loaded - operation state reset.");
            }
            catch { }
        }
    }

    // --------------------------------------------------------------------------------------
    // Resolution form for our case: collecting it from the tray marks it collected, handing it
    // in marks it submitted. For our case type the stock actions are skipped and the statuses
    // are set directly; every other case goes through the stock actions.
    [HarmonyPatch(typeof(ActionController), "GetCaseForm")]
    static class Patch_GetCaseForm
    {
        /// <summary>
        /// Returning true runs the stock GetCaseForm; returning false skips it. The takeover
        /// applies to any active case of the custom type, and only in the handInNotCollected state.
        /// </summary>
        static bool Prefix(Interactable what, NewNode where, Actor who)
        {
            try
            {
                var cpc = CasePanelController.Instance;
                Case ac = cpc != null ? cpc.activeCase : null;
                if (ac == null) return true;
                // If the case type cannot be read, the stock action runs.
                try { if (ac.caseType != Case.CaseType.custom) return true; }
                catch { return true; }
                if (ac.caseStatus == Case.CaseStatus.handInNotCollected)
                {
                    // The mod is told of the collection before the status moves to
                    // handInCollected; each call has its own try, so a failure in one still lets
                    // the other run.
                    try { NarcCase.OnFormCollected(); } catch { }
                    try { ac.SetStatus(Case.CaseStatus.handInCollected, false); } catch { }
                    NarcoticsPlugin.Log.LogInfo("[Narcotics][case] tray: collected the resolution form (fill it in, then hand in to submit).");
                    return false;
                }
            }
            catch { }
            return true;
        }
    }

    [HarmonyPatch(typeof(ActionController), "HandInCase")]
    static class Patch_HandInCase
    {
        /// <summary>
        /// Completes the two-step tray flow: only a custom-type case already in handInCollected is
        /// submitted here, so a form has to be collected through the patch above before it can be
        /// handed in. Every other state falls through to the stock HandInCase.
        /// </summary>
        static bool Prefix(Interactable what, NewNode where, Actor who)
        {
            try
            {
                var cpc = CasePanelController.Instance;
                Case ac = cpc != null ? cpc.activeCase : null;
                if (ac == null) return true;
                try { if (ac.caseType != Case.CaseType.custom) return true; }
                catch { return true; }
                if (ac.caseStatus == Case.CaseStatus.handInCollected)
                {
                    // Unlike the collect step, the status is set first and the mod is notified
                    // after.
                    try { ac.SetStatus(Case.CaseStatus.submitted, true); } catch { }
                    try { NarcCase.OnFormSubmitted(); } catch { }
                    NarcoticsPlugin.Log.LogInfo("[Narcotics][case] tray: submitted the resolution form.");
                    return false;
                }
            }
            catch { }
            return true;
        }
    }

    // --------------------------------------------------------------------------------------
    // MurderController.UpdateCorrectResolveAnswers: any exception it throws is absorbed and
    // logged, so case setup is not aborted for a case without a backing murder.
    [HarmonyPatch(typeof(MurderController), "UpdateCorrectResolveAnswers")]
    static class Patch_UpdateCorrectResolveAnswers
    {
        /// <summary>
        /// Both branches return null, so every exception from this method is absorbed; the check
        /// only decides whether a log line is written.
        /// </summary>
        static Exception Finalizer(Exception __exception)
        {
            if (__exception != null)
            {
                NarcoticsPlugin.Log.LogInfo("[Narcotics][case] absorbed UpdateCorrectResolveAnswers NPE (synthetic case, no backing murder).");
                return null;
            }
            return null;
        }
    }

    // Case.Resolve guard.
    // Prefix: swallow a Resolve of a case that has already been solved, and any Resolve of the
    // current case that the mod did not start itself (the mod drives the verdict).
    // Finalizer: absorb exceptions from Resolve on those same cases.
    [HarmonyPatch(typeof(Case), "Resolve")]
    static class Patch_CaseResolve
    {
        /// <summary>
        /// Cases are compared by native Pointer rather than by wrapper object, since the interop
        /// layer can hand out different managed wrappers for the same native case.
        /// </summary>
        static bool Prefix(Case __instance)
        {
            try
            {
                if (__instance == null) return true;
                IntPtr p = __instance.Pointer;
                if (NarcCase.ResolvedPtrs.Contains(p))
                {
                    NarcoticsPlugin.Log.LogInfo("[Narcotics][case] swallowed a re-Resolve of an already-solved case (double-banner guard).");
                    if (NarcoticsConfig.EnableDebugKeys)
                    {
                        // The stack trace skips one frame, this prefix, so the first frame shown
                        // is what called Resolve.
                        try { NarcoticsPlugin.Log.LogInfo("[Narcotics][case][resolve-caller]\n" + new System.Diagnostics.StackTrace(1, false)); } catch { }
                    }
                    return false;
                }
                Case cur = NarcCase.Current;
                // NarcCase.ResolvingSelf separates the mod's own Resolve of its current case,
                // which runs, from any other caller, which is skipped by returning false.
                if (cur != null && p == cur.Pointer && !NarcCase.ResolvingSelf)
                {
                    NarcoticsPlugin.Log.LogInfo("[Narcotics][case] swallowed a non-mod Case.Resolve (we drive the verdict ourselves).");
                    return false;
                }
            }
            catch { }
            return true;
        }
        /// <summary>
        /// Returns the exception unchanged when it is unrelated to the mod's cases; returning null
        /// suppresses it, and that only happens for an already-resolved case or the current one.
        /// </summary>
        static Exception Finalizer(Case __instance, Exception __exception)
        {
            try
            {
                if (__exception == null || __instance == null) return __exception;
                IntPtr p = __instance.Pointer;
                Case cur = NarcCase.Current;
                if (NarcCase.ResolvedPtrs.Contains(p)
                    || (cur != null && p == cur.Pointer))
                {
                    NarcoticsPlugin.Log.LogInfo("[Narcotics][case] absorbed Case.Resolve NPE (synthetic case, no backing murder).");
                    return null;
                }
            }
            catch { }
            return __exception;
        }
    }

    // --------------------------------------------------------------------------------------
    // InputFieldController.Setup: absorb its exceptions only while our case is on the panel.
    [HarmonyPatch(typeof(InputFieldController), "Setup")]
    static class Patch_InputFieldSetup
    {
        static Exception Finalizer(Exception __exception)
        {
            // The case-panel finalizers here follow one rule: an exception is suppressed only
            // while NarcCase.IsActiveOnPanel() is true, and otherwise passes through unchanged.
            if (__exception != null && NarcCase.IsActiveOnPanel())
            {
                NarcoticsPlugin.Log.LogInfo($"[Narcotics][case] absorbed InputFieldController.Setup: {__exception.GetType().Name}: {__exception.Message}");
                return null;
            }
            return __exception;
        }
    }

    // --------------------------------------------------------------------------------------
    // Case.ResolveQuestion.UpdateCorrect: after a resolve question is updated for our case,
    // re-grade the mod's special questions.
    [HarmonyPatch(typeof(Case.ResolveQuestion), "UpdateCorrect")]
    static class Patch_ResolveUpdateCorrect
    {
        /// <summary>
        /// Runs after each resolve question is updated, so the mod's special questions are graded
        /// again every time the stock grading touches the current case; the false argument is
        /// passed on unchanged.
        /// </summary>
        static void Postfix(Case forCase)
        {
            try
            {
                Case cur = NarcCase.Current;
                if (cur != null && forCase != null && forCase.Pointer == cur.Pointer)
                    NarcCase.GradeSpecialQuestions(false);
            }
            catch { }
        }
    }

    // Case.ValidationCheck: for our case, absorb any exception that escapes and report the
    // case as not valid.
    [HarmonyPatch(typeof(Case), "ValidationCheck")]
    static class Patch_Case_ValidationCheck
    {
        /// <summary>
        /// When the exception is absorbed, __result is forced to false so the mod's case reads as
        /// not valid instead of keeping whatever value the interrupted method left behind.
        /// </summary>
        static Exception Finalizer(Case __instance, Exception __exception, ref bool __result)
        {
            try
            {
                // No exception means nothing to change: null is returned and the original __result
                // stands.
                if (__exception == null) return null;
                Case cur = NarcCase.Current;
                if (cur != null && __instance != null && __instance.Pointer == cur.Pointer)
                {
                    NarcoticsPlugin.Log.LogInfo($"[Narcotics][case] absorbed Case.ValidationCheck: {__exception.GetType().Name}: {__exception.Message}");
                    __result = false;
                    return null;
                }
            }
            catch { }
            return __exception;
        }
    }

    // --------------------------------------------------------------------------------------
    // ResolveController.ValidationUpdate: absorb its exceptions while our case is the active
    // panel node, so the resolve panel can still be drawn.
    [HarmonyPatch(typeof(ResolveController), "ValidationUpdate")]
    static class Patch_ValidationUpdate
    {
        /// <summary>
        /// Absorbed here, the exception no longer leaves ValidationUpdate; the stock panel code
        /// then carries on with whatever the method had done before it threw.
        /// </summary>
        static Exception Finalizer(Exception __exception)
        {
            if (__exception != null && NarcCase.IsActiveOnPanel())
            {
                NarcoticsPlugin.Log.LogInfo($"[Narcotics][case] absorbed ResolveController.ValidationUpdate: {__exception.GetType().Name}: {__exception.Message}");
                return null;
            }
            return __exception;
        }
    }

    // ResolveController.UpdateResolveFields: same absorption, same gate.
    [HarmonyPatch(typeof(ResolveController), "UpdateResolveFields")]
    static class Patch_UpdateResolveFields
    {
        static Exception Finalizer(Exception __exception)
        {
            if (__exception != null && NarcCase.IsActiveOnPanel())
            {
                NarcoticsPlugin.Log.LogInfo($"[Narcotics][case] absorbed ResolveController.UpdateResolveFields: {__exception.GetType().Name}: {__exception.Message}");
                return null;
            }
            return __exception;
        }
    }

    // CasePanelController.DisplayCorrectMurderQuestions expects murder-shaped case data; absorb
    // its exceptions only while our case is on the panel, every other exception passes through.
    [HarmonyPatch(typeof(CasePanelController), "DisplayCorrectMurderQuestions")]
    static class Patch_DisplayCorrectMurderQuestions
    {
        static Exception Finalizer(Exception __exception)
        {
            if (__exception != null && NarcCase.IsActiveOnPanel())
            {
                NarcoticsPlugin.Log.LogInfo($"[Narcotics][case] absorbed DisplayCorrectMurderQuestions: {__exception.GetType().Name}: {__exception.Message}");
                return null;
            }
            return __exception;
        }
    }
}
