using System;
using System.Collections.Generic;
using UnityEngine;

namespace Narcotics
{
    // The narcotics case on the player's board. An arrest opens it (or adds to it) with a lead on
    // the arrested subject; the City Hall form carries the mod's own questions, graded against the
    // operation running at grading time; the mod drives the verdict itself.
    internal static class NarcCase
    {
        internal static Case Current;
        /// <summary>
        /// Pointers of cases solved by the mod; Patch_CaseResolve drops any later Resolve of them.
        /// Kept across MarkClosed, cleared only by ResetOnLoad.
        /// </summary>
        internal static readonly HashSet<IntPtr> ResolvedPtrs = new HashSet<IntPtr>();
        internal static bool ResolvingSelf;
        internal static bool IsOpen;

        static bool _solved;
        // Time.time at which the submitted form gets its verdict; -1 = none pending.
        static float _verdictAt = -1f;
        const float VerdictDelaySec = 2f;
        // humanID -> name of each arrested subject the player has not searched or seen released.
        static readonly Dictionary<int, string> _leads = new Dictionary<int, string>();
        // Every subject arrested on this case; the dealer question asks whom they bought from.
        static readonly List<int> _subjects = new List<int>();

        internal const string QCook = "Who is cooking the drug?";
        internal const string QLab = "Where is the drug lab?";
        internal const string QDrug = "Submit a sample of the drug";
        internal const string QDealer = "Who sold it to the arrested buyers?";

        /// Solved and not yet closed; a closed case never stands a later operation down.
        internal static bool IsSolved() { return IsOpen && _solved; }

        internal static bool HasLead(int humanID) { return _leads.ContainsKey(humanID); }

        internal static void ClearLeadFor(int humanID, string reason)
        {
            try
            {
                string who;
                if (!_leads.TryGetValue(humanID, out who)) return;
                _leads.Remove(humanID);
                Log("lead on " + who + " closed (" + reason + "); " + _leads.Count + " lead(s) left.");
            }
            catch { }
        }

        /// Opens the case when none is open (with or without an operation), then adds a lead on
        /// the subject.
        internal static void OnSubjectArrested(Human subject)
        {
            if (subject == null) return;
            if (!IsOpen || Current == null) Open();
            if (Current == null) return;
            int id = subject.humanID;
            if (!_subjects.Contains(id)) _subjects.Add(id);
            if (_leads.ContainsKey(id)) return;
            _leads[id] = NarcoticsPlugin.Name(subject);
            Log("LEAD: " + NarcoticsPlugin.Name(subject) + " arrested and held - search them and pin their dose to the case board (" + _leads.Count + " lead(s)).");
        }

        /// Built the way Diagnostics.CaseSmokeTest does it, as a custom case waiting for its form
        /// (the tray patches act on exactly that), named by the operation's case title.
        static void Open()
        {
            var cp = CasePanelController.Instance;
            if (cp == null) { Log("cannot open the case: no CasePanelController (load a game first)."); return; }
            string title = Operation.CaseTitle;
            var cs = new Case(title, Case.CaseType.custom, Case.CaseStatus.handInNotCollected);
            bool listed = false;
            try { listed = cp.activeCases != null && cp.activeCases.Contains(cs); } catch { }
            if (!listed) { try { cp.activeCases.Add(cs); } catch (Exception e) { Log("activeCases.Add failed: " + e.Message); } }
            Current = cs;
            IsOpen = true;
            _solved = false;
            _verdictAt = -1f;
            _leads.Clear();
            _subjects.Clear();
            try { cp.SetActiveCase(cs); } catch (Exception e) { Log("SetActiveCase failed: " + e.Message); }
            try { cp.UpdateCaseButtonsActive(); } catch { }
            try { cp.UpdateCaseControls(); } catch { }
            Log("OPENED case '" + title + "' (collect the form at City Hall when you can name the cook, the lab and the dealer).");
            Diagnostics.Announce("NEW NARCOTICS CASE");
        }

        /// The form's questions are on the case once this returns; the tray patch then sets
        /// handInCollected.
        internal static void OnFormCollected()
        {
            Case c = Current;
            if (c == null) return;
            var qs = c.resolveQuestions;
            if (qs == null || qs.Count > 0) return;
            foreach (string name in new[] { QCook, QLab, QDrug, QDealer })
            {
                var q = new Case.ResolveQuestion();
                q.name = name;
                q.correctAnswers = new Il2CppSystem.Collections.Generic.List<string>();
                qs.Add(q);
            }
            GradeSpecialQuestions(false);
            Log("form ready: " + qs.Count + " question(s).");
        }

        internal static void OnFormSubmitted()
        {
            if (Current == null || !IsOpen) return;
            _verdictAt = Time.time + VerdictDelaySec;
            Log("form handed in; the verdict follows shortly.");
        }

        /// <summary>
        /// Writes each question's live answers into its correctAnswers and reports whether every
        /// required one is answered right (input or pinned evidence matching an answer). Quiet
        /// unless final; writing the same answers twice changes nothing.
        /// </summary>
        internal static bool GradeSpecialQuestions(bool final)
        {
            try
            {
                Case c = Current;
                var qs = c != null ? c.resolveQuestions : null;
                if (qs == null || qs.Count == 0) return false;
                bool all = true;
                for (int i = 0; i < qs.Count; i++)
                {
                    var q = qs[i];
                    if (q == null) continue;
                    List<string> answers = AnswersFor(q.name);
                    if (answers == null) continue;
                    try { var ca = q.correctAnswers; if (ca != null) { ca.Clear(); for (int j = 0; j < answers.Count; j++) ca.Add(answers[j]); } } catch { }
                    bool ok = Matches(q.input, answers) || Matches(q.inputtedEvidence, answers);
                    bool opt = false; try { opt = q.isOptional; } catch { }
                    if (!ok && !opt) all = false;
                    if (final) Log("grade: '" + q.name + "' answered '" + (q.input ?? "") + "' -> " + (ok ? "correct" : "WRONG") + ".");
                }
                return all;
            }
            catch (Exception e) { if (final) Log("grade error: " + e.Message); return false; }
        }

        /// Answers from the operation running now; empty when nothing can answer (no operation).
        static List<string> AnswersFor(string question)
        {
            var a = new List<string>();
            switch (question)
            {
                case QCook: AddHuman(a, Operation.CookHuman); return a;
                case QLab:
                    if (Operation.Lab != null) { Add(a, Operation.LabDirIndex()); Add(a, Cook.LName(Operation.Lab)); }
                    return a;
                case QDrug: Add(a, DrugItem.NameFor(DrugItem.Current)); return a;
                case QDealer:
                    for (int i = 0; i < _subjects.Count; i++) AddHuman(a, Operation.DealerFor(_subjects[i]));
                    return a;
            }
            return null;
        }
        static void AddHuman(List<string> a, Human h)
        {
            if (h == null) return;
            try { Add(a, h.humanID.ToString()); Add(a, h.citizenName); } catch { }
        }
        static void Add(List<string> a, string s) { if (!string.IsNullOrEmpty(s) && !a.Contains(s)) a.Add(s); }
        static bool Matches(string given, List<string> answers)
        {
            if (string.IsNullOrEmpty(given)) return false;
            for (int i = 0; i < answers.Count; i++)
                if (string.Equals(given.Trim(), answers[i], StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// Closes the solved case: IsSolved() turns false, so the stand-down is not repeated.
        internal static void MarkClosed()
        {
            IsOpen = false;
            _solved = false;
            _verdictAt = -1f;
            _leads.Clear();
            Log("case closed.");
        }

        internal static bool IsActiveOnPanel()
        {
            try
            {
                Case c = Current;
                var cp = CasePanelController.Instance;
                Case ac = cp != null ? cp.activeCase : null;
                return c != null && ac != null && ac.Pointer == c.Pointer;
            }
            catch { return false; }
        }

        /// <summary>
        /// Every frame. A solved case with no operation to stand it down is closed one frame after
        /// its verdict (so Arrest.TickPosted has released its scenes). A due verdict grades the
        /// form, lets our own Resolve through, and reads the grade, not Resolve's outcome.
        /// </summary>
        internal static void TickVerdict()
        {
            try
            {
                if (IsOpen && _solved && !Operation.Active) { MarkClosed(); return; }
                if (_verdictAt < 0f || Time.time < _verdictAt) return;
                _verdictAt = -1f;
                Case c = Current;
                if (c == null || !IsOpen) return;
                bool solved = GradeSpecialQuestions(true);
                ResolvingSelf = true;
                try { c.Resolve(); }
                catch (Exception e) { Log("Resolve threw: " + e.Message); }
                finally { ResolvingSelf = false; }
                if (solved)
                {
                    ResolvedPtrs.Add(c.Pointer);
                    _solved = true;
                    Log("VERDICT: case '" + c.name + "' SOLVED.");
                }
                else
                {
                    try { c.SetStatus(Case.CaseStatus.handInCollected, false); } catch { }
                    Log("VERDICT: not solved - correct the form and hand it in again.");
                }
            }
            catch (Exception e) { Log("TickVerdict error: " + e.Message); }
        }

        /// PageUp: what the City Hall tray does, on our case - first press collects, second submits.
        internal static void DebugHandInStep()
        {
            try
            {
                Case c = Current;
                if (c == null || !IsOpen) { Log("no open narcotics case - an arrest opens one (F8)."); return; }
                if (c.caseStatus == Case.CaseStatus.handInNotCollected)
                {
                    OnFormCollected();
                    c.SetStatus(Case.CaseStatus.handInCollected, false);
                    Log("PageUp: collected the resolution form.");
                }
                else if (c.caseStatus == Case.CaseStatus.handInCollected)
                {
                    c.SetStatus(Case.CaseStatus.submitted, true);
                    OnFormSubmitted();
                    Log("PageUp: submitted the resolution form.");
                }
                else Log("PageUp: the form is " + c.caseStatus + "; wait for the verdict.");
            }
            catch (Exception e) { Log("DebugHandInStep error: " + e.Message); }
        }

        /// New game or load: forget everything; the old world's case is not touched.
        internal static void ResetOnLoad()
        {
            Current = null;
            ResolvedPtrs.Clear();
            _leads.Clear();
            _subjects.Clear();
            IsOpen = false;
            _solved = false;
            ResolvingSelf = false;
            _verdictAt = -1f;
        }

        static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][case] " + m); }
    }
}
