using System;
using System.Collections.Generic;
using UnityEngine;

namespace Narcotics
{
    static class Anim
    {
        static CitizenAnimationController AC(Human h)
        {
            // Any failure to read the controller gives null, so SetArms and Idle become silent
            // no-ops.
            try { return h != null ? h.animationController : null; } catch { return null; }
        }
        internal static void Locking(Human h) { SetArms(h, CitizenAnimationController.ArmsBoolSate.LOCKING); }
        internal static void Rest(Human h) { SetArms(h, CitizenAnimationController.ArmsBoolSate.REST); } // arms free
        static void SetArms(Human h, CitizenAnimationController.ArmsBoolSate s)
        {
            var ac = AC(h);
            if (ac == null) return;
            try { ac.SetArmsBoolState(s); } catch { }
            // A forced refresh after each state change so the new pose shows at once instead of
            // waiting for the animator's own update.
            try { ac.ForceUpdateAnimationSate(true); } catch { }
        }
        // leaning idle pose.
        internal static void Lean(Human h) { Idle(h, CitizenAnimationController.IdleAnimationState.LEAN); }
        // plain, nothing special to do.
        internal static void IdleNone(Human h) { Idle(h, CitizenAnimationController.IdleAnimationState.NONE); }
        static void Idle(Human h, CitizenAnimationController.IdleAnimationState s)
        {
            var ac = AC(h);
            if (ac == null) return;
            try { ac.SetIdleAnimationState(s); } catch { }
            try { ac.ForceUpdateAnimationSate(true); } catch { }
        }
    }

    // ---------- The arrest of an overdosing person in plain sight ----------
    // overdose -> the nearest uniformed officer walks over and ARRESTS the subject -> the subject
    // is held restrained at the scene (officer patrolling it) until the hold ends or the case is solved.
    static class Arrest
    {
        internal static bool Active;
        internal static Human Enforcer;      // the uniform who comes for them
        internal static Human Subject;       // the overdosing person
        enum Phase { Approach, Detain }
        static Phase _phase;
        static bool _openCase;
        static NewNode _subjectNode;          // the overdose spot (the subject is pinned here)
        static NewGameLocation _subjectLoc;   // the location the overdose is at
        /// <summary>
        /// Stored in game hours from Herd.NowHours(), so the cap is set against game time and not
        /// Time.time. Five in-game minutes is 5/60 ≈ 0.083 hours.
        /// </summary>
        static float _approachStartGT;        // game hour the approach began; past the cap the uniform is teleported (or a self-arrest happens)
        static float _nextReassert;
        internal static bool SubjectSearched;       // set when the PLAYER searches the active subject
        const float ContactM = 1.8f;
        const float ArrestApproachMinutes = 5f;     // in-game minutes past which Tick force-teleports an un-walkable enforcer to the scene
        static float _nextApproachLog;     // rate-limit the 'approaching' Log

        // start an arrest on the NPC nearest the player.
        internal static void Overdose()
        {
            try
            {
                Player pl = Player.Instance; NewNode pn = null;
                try { pn = pl != null ? pl.currentNode : null; } catch { }
                if (pn == null) { Log("no player node (load a game)."); return; }
                Human npc = NearestNPC(pn.position, -1);
                if (npc == null) { Log("no nearby NPC - move somewhere with people."); return; }
                Begin(npc, openCase: true);
            }
            catch (Exception ex) { Log("Overdose error: " + ex.Message); }
        }
        // start the arrest for an overdosed subject: pin the subject at the spot; the tick
        // sends the nearest officer to arrest them.
        internal static bool Begin(Human subject, bool openCase)
        {
            try
            {
                if (subject == null || Dead(subject)) { Log("Begin: no valid subject."); return false; }
                // Clears any earlier active arrest, releasing and un-restraining its subject.
                // Already posted scenes are left alone.
                Reset();
                Subject = subject; Enforcer = null;
                Active = true; _phase = Phase.Approach; _openCase = openCase;
                // Starts the stall clock in game hours. _nextReassert = 0 makes the first Tick top
                // up the drunk/sick state right away.
                _approachStartGT = Herd.NowHours(); _nextReassert = 0;
                _nextApproachLog = 0f;
                SubjectSearched = false;
                // 'collapsing' state: visibly drunk + sick.
                try { subject.AddDrunk(2f); } catch { }
                try { subject.AddSick(1.5f); } catch { }
                // pin the subject at their current location; _subjectLoc is kept for the per-tick re-assert.
                NewGameLocation curLoc = null; try { curLoc = subject.currentGameLocation; } catch { }
                string venue = "?"; try { if (curLoc != null) venue = curLoc.name; } catch { }
                _subjectNode = null; _subjectLoc = curLoc;
                try { _subjectNode = subject.currentNode; } catch { }
                // A 0.5 radius keeps the subject on the overdose cell. Tick repeats this pin while
                // in Approach so the subject cannot wander off before the officer arrives.
                if (_subjectNode != null) { try { Herd.ToNode(subject, _subjectNode, curLoc, 0.5f); } catch { } }
                Log($"OVERDOSE: {NarcoticsPlugin.Name(subject)} is erratic at {venue}; driving the nearest officer to arrest (openCase={openCase}). Teleport (F10) to watch.");
                return true;
            }
            catch (Exception ex) { Log("Begin error: " + ex.Message); return false; }
        }
        // Drive every live arrest scene one frame.
        internal static void Tick()
        {
            try { TickPosted(); } catch (Exception ex) { Log("TickPosted error: " + ex.Message); }
            if (!Active) return;
            try
            {
                // Dead also returns true for a null Subject, so a subject cleared elsewhere ends
                // the approach the same way.
                if (Dead(Subject)) { Log("arrest subject gone."); Reset(); return; }
                // keep the overdose state topped up.
                if (Time.time >= _nextReassert)
                {
                    // Re-applied every 3 real seconds, with smaller amounts than Begin (0.5/0.4
                    // against 2/1.5), to keep the collapsing look going without a single large
                    // jump.
                    _nextReassert = Time.time + 3f;
                    try { Subject.AddDrunk(0.5f); } catch { }
                    try { Subject.AddSick(0.4f); } catch { }
                }
                if (_phase == Phase.Approach)
                {
                    // re-assert the subject's pin every tick at the overdose spot.
                    if (_subjectNode != null) { try { Herd.ToNode(Subject, _subjectNode, _subjectLoc, 0.5f); } catch { } }
                    // Re-picked on every tick while the enforcer is null or dead. An officer
                    // already posted at another scene is never chosen, so one free uniform can
                    // serve only one arrest.
                    if (Dead(Enforcer)) { Enforcer = NearestEnforcer(Subject); }
                    // periodic diagnostic: is the uniform actually coming, or did the approach stall silently?
                    if (Time.time >= _nextApproachLog) { _nextApproachLog = Time.time + 8f; Log("arrest: approaching - enforcer=" + (Enforcer != null ? NarcoticsPlugin.Name(Enforcer) : "<none available>") + "."); }
                    // ToNode is called on every Approach tick, and its result is the contact test.
                    // So keeping the enforcer moving and checking arrival within ContactM (1.8) of
                    // the spot are one step. With no enforcer or no pinned node, contact stays
                    // false until the stall fallback applies.
                    bool contact = Enforcer != null && _subjectNode != null && Herd.ToNode(Enforcer, _subjectNode, _subjectLoc, ContactM, ResponseGoal());
                    // Both sides are in game hours. With ArrestApproachMinutes = 5, the approach
                    // stalls once 0.083 game hours have passed since Begin, even if the enforcer
                    // is still walking.
                    bool stalled = (Herd.NowHours() - _approachStartGT) >= (ArrestApproachMinutes / 60f);
                    if (!contact && stalled)
                    {
                        // fallback: the uniform couldn't reach the scene within the approach window —
                        // place it at the scene anyway so the arrest proceeds.
                        if (Enforcer != null)
                        {
                            // Prefers a walkable neighbour of the subject's node so the officer
                            // does not land on the subject's own cell. It falls back to the node
                            // itself when AdjacentWalkable returns null.
                            try { Enforcer.Teleport(AdjacentWalkable(_subjectNode) ?? _subjectNode, null, true, false, true); }
                            catch (Exception exT) { Log("enforcer teleport threw: " + exT.Message); }
                            Log("arrest: " + NarcoticsPlugin.Name(Enforcer) + " couldn't path in time - teleported to the scene.");
                            // Counts as contact even if the teleport threw, so a stalled approach
                            // always ends in EnterDetain on this tick.
                            contact = true;
                        }
                        else
                        {
                            // no uniformed officer at all — cuff the subject in place, no arrestor.
                            Log("arrest: no uniformed officer available - SELF-ARREST fallback so the case still opens.");
                            // The posted scene will have no Enforcer, so TickPosted only re-holds
                            // the restraint and waits for the hold or the solve.
                            EnterDetain(selfArrest: true);
                            return;
                        }
                    }
                    if (!contact) return;
                    EnterDetain(selfArrest: false);
                }
            }
            catch (Exception ex) { Log("Tick error: " + ex.Message); Reset(); }
        }
        // Hold each COMPLETED arrest's subject restrained at their scene for the custody window,
        // with the uniform patrolling the scene. Ends when the hold elapses or NarcCase is solved.
        static readonly List<Posted> _posted = new List<Posted>();
        sealed class Posted { public Human Subject; public Human Enforcer; public NewGameLocation GuardLoc; public float NextWander; public float HoldUntil; public bool OpenCase; public bool Searched; public float GuardUntil; }
        static readonly System.Random _rng = new System.Random();
        static void TickPosted()
        {
            if (_posted.Count == 0) return;
            bool solved = false;
            // Read once per tick and shared by every scene. A solved case releases every OpenCase
            // scene on the same tick, while scenes with OpenCase false stay held until HoldUntil.
            try { solved = NarcCase.IsSolved(); } catch { }
            // Walks backwards because entries are removed inside the loop. Iterating forward would
            // skip the element after each removal.
            for (int i = _posted.Count - 1; i >= 0; i--)
            {
                Posted p = _posted[i];
                if (p == null || Dead(p.Subject))
                {
                    // subject died/destroyed — still release the uniform + leads, THEN retire.
                    if (p != null) { ReleasePosted(p); }
                    _posted.RemoveAt(i); continue;
                }
                // re-hold the restraint each tick.
                try { p.Subject.ai.SetRestrained(true, 2f); } catch { }
                // After ArrestGuardMinutes the uniform goes back to its own patrol; the subject
                // stays cuffed for the rest of the hold.
                if (p.Enforcer != null && Herd.NowHours() >= p.GuardUntil) { Log($"officer {NarcoticsPlugin.Name(p.Enforcer)} ends the guard over {NarcoticsPlugin.Name(p.Subject)}."); try { Herd.Release(p.Enforcer); } catch { } p.Enforcer = null; }
                // every ~20s re-apply the uniform's patrol of the scene.
                if (p.Enforcer != null && !Dead(p.Enforcer) && Time.time >= p.NextWander)
                {
                    // Release clears the herding before Patrol is issued again. Without it, the
                    // patrol order could compete with an earlier ToNode drive.
                    try { Herd.Release(p.Enforcer); } catch { }
                    try { if (p.GuardLoc != null) p.Enforcer.ai.Patrol(p.GuardLoc); } catch { }
                    p.NextWander = Time.time + 20f;
                }
                if ((p.OpenCase && solved) || Herd.NowHours() >= p.HoldUntil)
                {
                    // Count minus one because this entry is removed just after the log.
                    Log($"{NarcoticsPlugin.Name(p.Subject)} released (arrest complete; {_posted.Count - 1} scene(s) still active).");
                    ReleasePosted(p); _posted.RemoveAt(i);
                }
            }
        }
        // single authority for ending a posted scene: frees the subject, the uniform and closes their lead.
        static void ReleasePosted(Posted p)
        {
            // Each call sits in its own try so that a failure in one does not skip freeing the
            // enforcer or clearing the lead.
            try { if (p != null && p.Subject != null) { try { Herd.Release(p.Subject); } catch { } try { p.Subject.ai.SetRestrained(false, 0f); } catch { } } } catch { }
            try { if (p != null && p.Enforcer != null) Herd.Release(p.Enforcer); } catch { }
            try { if (p != null && p.Subject != null) NarcCase.ClearLeadFor(p.Subject.humanID, "released from arrest"); } catch { }
        }
        // release EVERY posted scene.
        static void ReleaseAllPosted()
        {
            try { for (int i = 0; i < _posted.Count; i++) { if (_posted[i] != null) ReleasePosted(_posted[i]); } } catch { }
            _posted.Clear();
        }
        // subject is restrained at the spot. The arrestor is released and set to patrol the scene.
        // Cuffed for the configured hold, or until NarcCase is solved.
        static void EnterDetain(bool selfArrest)
        {
            try { Herd.Release(Subject); } catch { }            // give control back
            try { Subject.ai.SetRestrained(true, 2f); } catch { }   // cuffed
            if (_openCase) { try { NarcCase.OnSubjectArrested(Subject); } catch (Exception ex) { Log("case open error: " + ex.Message); } }
            try { Operation.OnArrestMade(); } catch { }
            // queue the scene for the per-tick guard (+release) hold.
            Posted p = new Posted { Subject = Subject, Enforcer = selfArrest ? null : Enforcer, OpenCase = _openCase, HoldUntil = Herd.NowHours() + Math.Max(0.25f, NarcoticsConfig.ArrestHoldHours), Searched = false };
            p.GuardUntil = Herd.NowHours() + NarcoticsConfig.ArrestGuardMinutes / 60f;
            if (p.Enforcer != null)
            {
                try { p.GuardLoc = Subject.currentGameLocation; } catch { }   // the custody location they'll be watched in
                // Releases the herding from the approach so the Patrol order that follows takes
                // effect.
                try { Herd.Release(Enforcer); } catch { }           // give control back
                // set the uniform on the custody watch — patrol the scene.
                try { if (p.GuardLoc != null) Enforcer.ai.Patrol(p.GuardLoc); } catch { }
                Log($"ARREST: {NarcoticsPlugin.Name(Subject)} restrained; officer {NarcoticsPlugin.Name(Enforcer)} set to patrol the scene. Cuffed ~{NarcoticsConfig.ArrestHoldHours:0}h (or until solved). {_posted.Count + 1} scene(s) active.");
            }
            else Log($"ARREST: {NarcoticsPlugin.Name(Subject)} restrained in place (no officer posted). {_posted.Count + 1} scene(s) active.");
            // Added before ClearActive, because ClearActive nulls Subject and Enforcer, which p
            // has already copied.
            _posted.Add(p);
            // ClearActive is used instead of Reset, because Reset would release and un-restrain
            // the subject now held in the posted scene.
            ClearActive();
        }
        static void ClearActive()
        {
            Active = false; Enforcer = null; Subject = null;
            _phase = Phase.Approach; _openCase = false; _subjectNode = null;
            _subjectLoc = null; SubjectSearched = false;
        }
        // Is this NPC the active or a held arrest subject?
        internal static bool IsArrestee(int id)
        {
            try
            {
                if (Active && Subject != null && Subject.humanID == id) return true;
                for (int i = 0; i < _posted.Count; i++) { var p = _posted[i]; if (p != null && p.Subject != null && p.Subject.humanID == id) return true; }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Also matches the active Enforcer. NearestEnforcer only runs while that slot is null or
        /// dead, so in practice the check that matters is the posted list.
        /// </summary>
        static bool IsPostedEnforcer(int id)
        {
            try
            {
                if (Enforcer != null && Enforcer.humanID == id) return true;
                for (int i = 0; i < _posted.Count; i++) { var p = _posted[i]; if (p != null && p.Enforcer != null && p.Enforcer.humanID == id) return true; }
            }
            catch { }
            return false;
        }

        // a walkable node ADJACENT to a scene node (NULL when none is found; the caller
        // then uses the scene node itself).
        internal static NewNode AdjacentWalkable(NewNode n)
        {
            try
            {
                // Returns the null argument, so the caller's ?? falls back and ends up teleporting
                // onto null.
                if (n == null) return n;
                var acc = n.accessToOtherNodes;
                if (acc != null)
                {
                    var e = acc.GetEnumerator();
                    while (e.MoveNext())
                    {
                        var kv = e.Current;
                        NewNode m = kv.Key; NewNode.NodeAccess a = kv.Value;
                        if (m == null || a == null) continue;
                        bool t = false; try { t = a.walkingAccess; } catch { } if (!t) continue;
                        // If any flag read throws, bad stays false and the cell is accepted. The
                        // first neighbour that passes is returned, so the choice follows the
                        // dictionary's enumeration order, not distance.
                        bool bad = false; try { bad = m.isObstacle || m.isInaccessable || m.noAccess || !m.isConnected; } catch { }
                        if (!bad) return m;   // clear cell adjacent to the subject's
                    }
                }
            }
            catch { }
            return null;
        }
        static void Finish()
        {
            try
            {
                if (Subject != null) { try { Subject.ai.SetRestrained(false, 0f); } catch { } }
                if (Enforcer != null) { try { Herd.Release(Enforcer); } catch { } }
                Log("RELEASED " + NarcoticsPlugin.Name(Subject) + " - arrest complete.");
            }
            catch (Exception ex) { Log("Finish error: " + ex.Message); }
            finally { Reset(); }
        }
        // user control: teleport the player onto the active arrest's subject.
        internal static void TeleportToPair()
        {
            try
            {
                if (!Active || Subject == null)
                {
                    Log("no active arrest (press the overdose key first).");
                    return;
                }
                if (!Diagnostics.TeleportOnto(Subject)) { Log("subject has no node yet."); return; }
                string who = Enforcer != null ? NarcoticsPlugin.Name(Enforcer) : "(awaiting enforcer)";
                Log($"teleported to the arrest: subject {NarcoticsPlugin.Name(Subject)}, enforcer {who} (phase {_phase}).");
            }
            catch (Exception ex) { Log("TeleportToPair error: " + ex.Message); }
        }
        /// <summary>
        /// Releases the posted scenes before Finish. Finish then frees the in-progress arrest and
        /// resets the active state.
        /// </summary>
        internal static void Stop() { try { ReleaseAllPosted(); } catch { } if (Active) Finish(); }

        // the player searched an arrest subject — flag it so the evidence can be referenced later.
        internal static void NotifySearched(Human h)
        {
            try
            {
                if (h == null) return;
                int id; try { id = h.humanID; } catch { return; }
                if (Active && Subject != null && Subject.humanID == id)
                {
                    if (!SubjectSearched) { SubjectSearched = true; Log("player searched " + NarcoticsPlugin.Name(h) + " - their dose is now known evidence."); }
                    return;
                }
                // a completed/holding arrest: flag the restrained subject.
                for (int i = 0; i < _posted.Count; i++)
                {
                    Posted p = _posted[i];
                    if (p != null && p.Subject != null && p.Subject.humanID == id)
                    {
                        if (!p.Searched) { p.Searched = true; Log("player searched " + NarcoticsPlugin.Name(h) + " - their dose is now known evidence. Pin it to the case board (they stay cuffed)."); }
                        return;
                    }
                }
            }
            catch { }
        }
        static void Reset()
        {
            try { if (Subject != null) { try { Herd.Release(Subject); } catch { } try { Subject.ai.SetRestrained(false, 0f); } catch { } } } catch { }
            try { if (Enforcer != null) Herd.Release(Enforcer); } catch { }
            Active = false; Enforcer = null; Subject = null;
            _phase = Phase.Approach; _openCase = false;
            _subjectNode = null; _subjectLoc = null; SubjectSearched = false;
        }
        // on a new save: drop the active handle and the held scenes without touching the old world's objects.
        internal static void ResetOnLoad()
        {
            // Only drops references. Calling Reset here would reach into objects from the previous
            // world.
            Active = false; Enforcer = null; Subject = null; _phase = Phase.Approach; _openCase = false;
            _subjectNode = null; _subjectLoc = null; SubjectSearched = false;
            _posted.Clear();   // scene objects are gone with the new world
        }

        // ---------- picks ----------
        static Human NearestNPC(Vector3 pos, int skipId)
        {
            try
            {
                CityData cd = CityData.Instance;
                Il2CppSystem.Collections.Generic.List<Citizen> all = cd != null ? cd.citizenDirectory : null;
                if (all == null) return null;
                int pid = -1; try { if (Player.Instance != null) pid = Player.Instance.humanID; } catch { }
                Human best = null; float bestD = float.MaxValue;
                for (int i = 0; i < all.Count; i++)
                {
                    Human c = null; try { c = all[i]; } catch { continue; }
                    if (c == null || Dead(c)) continue;
                    int cid; try { cid = c.humanID; } catch { continue; }
                    // skipId of -1 excludes no citizen besides the player, because game IDs are
                    // compared as plain ints.
                    if (cid == pid || cid == skipId) continue;
                    NewNode n = null; try { n = c.currentNode; } catch { }
                    if (n == null) continue;
                    float d; try { d = Vector3.Distance(pos, n.position); } catch { continue; }
                    if (d < bestD) { bestD = d; best = c; }
                }
                return best;
            }
            catch { return null; }
        }
        static Human NearestEnforcer(Human subject)
        {
            try
            {
                NewNode sn = null; try { sn = subject.currentNode; } catch { }
                if (sn == null) return null;
                Vector3 sp = sn.position;

                GameplayController gc = GameplayController.Instance;
                Il2CppSystem.Collections.Generic.List<Human> ens = gc != null ? gc.enforcers : null;
                if (ens == null) return null;
                Human best = null; float bestD = float.MaxValue;
                for (int i = 0; i < ens.Count; i++)
                {
                    Human e = null; try { e = ens[i]; } catch { continue; }
                    if (e == null || Dead(e)) continue;
                    int eid; try { eid = e.humanID; } catch { continue; }
                    // Keeps one post per officer. A uniform guarding a held scene is never pulled
                    // into a new arrest.
                    if (IsPostedEnforcer(eid)) continue;   // already on another scene's post — one post per officer
                    // Only UNIFORM or COMBAT outfits count. An off-duty officer in street clothes
                    // is skipped.
                    if (!IsUniformed(e)) continue;   // the arrestor must be UNIFORMED
                    NewNode en = null; try { en = e.currentNode; } catch { }
                    if (en == null) continue;
                    float d; try { d = Vector3.Distance(sp, en.position); } catch { continue; }
                    if (d < bestD) { bestD = d; best = e; }
                }
                return best;
            }
            catch { return null; }
        }
        static bool IsUniformed(Human h)
        {
            try
            {
                CitizenOutfitController oc = h.outfitController;
                if (oc == null) return false;
                ClothesPreset.OutfitCategory cat = oc.currentOutfit;
                return cat == ClothesPreset.OutfitCategory.UNIFORM || cat == ClothesPreset.OutfitCategory.COMBAT;
            }
            catch { return false; }
        }
        static AIGoalPreset ResponseGoal()
        {
            try { RoutineControls rc = RoutineControls.Instance; if (rc != null) return rc.enforcerResponse; }
            catch { }
            return null;
        }
        /// <summary>
        /// A null human counts as dead. If the isDead read throws, the human counts as alive, so
        /// callers go on using it.
        /// </summary>
        static bool Dead(Human h) { try { return h == null || h.isDead; } catch { return false; } }
        static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][arrest] " + m); }
    }
}
