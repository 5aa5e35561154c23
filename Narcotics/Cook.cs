using System;
using UnityEngine;

namespace Narcotics
{
    // Cook pin utilities: keeps the cook held at the lab with a top-priority goal.
    internal static class Cook
    {
        /// <summary>
        /// Lets Reassert replace an anchor-node goal once a reachable node resolves; it is cleared
        /// with the other fields by ResetState.
        /// </summary>
        private static bool _nodeReachable; // false while pinned at the lab's anchorNode fallback
        private static bool _loggedPin, _loggedUpgrade;

        /// <summary>
        /// Both pointers are written when a goal is created; the lookup in Reassert goes by
        /// location, not by these.
        /// </summary>
        private static IntPtr _goalPtr = IntPtr.Zero;
        private static IntPtr _nodePtr = IntPtr.Zero;
        private static IntPtr _herdGoalPtr = IntPtr.Zero;
        private static IntPtr _herdNodePtr = IntPtr.Zero;

        internal static void ResetState()
        {
            _goalPtr = IntPtr.Zero;
            _nodePtr = IntPtr.Zero;
            _nodeReachable = false;
            _loggedPin = _loggedUpgrade = false;
            _herdGoalPtr = _herdNodePtr = IntPtr.Zero;
        }

        // Keep the cook pinned to the lab: a max-priority goal at a node inside it, refreshed every
        // tick. If a vanilla routine goal replaces it, the next Reassert puts it back.
        internal static void Reassert(Human cook, NewGameLocation lab)
        {
            try
            {
                if (cook == null || lab == null) return;
                NewAIController ai = null;
                try { ai = cook.ai; } catch { }
                if (ai == null) return;

                // A safe teleport node inside the lab when one resolves; otherwise the lab's anchor node,
                // upgraded later once a reachable node exists.
                NewNode node = null; bool reachable = false;
                // A null result is taken to mean the lab is not yet usable, so the anchor-node
                // goal is used for now and marked unreachable.
                try { node = cook.FindSafeTeleport(lab, false, true); } catch { }
                if (node != null) reachable = true;
                if (node == null) { try { node = lab.anchorNode; } catch { } }
                if (node == null) return;

                var g = FindGoalForLocation(ai, lab);
                // A new goal is built when none exists, or once to upgrade an anchor-node goal to
                // a reachable one; after that the existing goal is only re-prioritised.
                if (g == null || (reachable && !_nodeReachable))
                {
                    // Old goals for the lab are cleared first so the cook never ends up holding
                    // two pinned goals for the same place.
                    RemoveAllSiteGoals(ai, lab);
                    AIGoalPreset preset = null;
                    // Walk-preferred goal first, then the running one.
                    try { var rc = RoutineControls.Instance; if (rc != null)
                    { preset = rc.toGoWalkGoal; if (preset == null) preset = rc.toGoGoal; } } catch { }
                    if (preset == null) return;

                    NewAIGoal ng = null;
                    try
                    {
                        // 9999f is passed as the duration and -2 as the final argument; the
                        // priority is then forced separately below.
                        ng = ai.CreateNewGoal(preset, NowHours(), 9999f, node, null, lab, null, null, -2);
                    }
                    catch (Exception ex) { Log("CreateNewGoal threw: " + ex.Message); return; }
                    if (ng == null) return;
                    g = ng;
                    try { _nodePtr = node.Pointer; } catch { }
                    try { _goalPtr = g.Pointer; } catch { }
                    _nodeReachable = reachable;
                    if (!_loggedPin)
                    { _loggedPin = true; Log($"pinned {NarcoticsPlugin.Name(cook)} to lab {LName(lab)} (node={(reachable ? "reachable" : "anchor-fallback, will upgrade when the lab streams")}, priority 100000)."); }
                    else if (reachable && !_loggedUpgrade) { _loggedUpgrade = true; Log("upgraded " + NarcoticsPlugin.Name(cook) + "'s lab pin to a reachable node; they can path now."); }
                }
                // Max priority so vanilla routine goals can't out-rank us.
                try { g.basePriority = 100000f; } catch { }
                // Both the base and the current priority are set on every call, because the cook's
                // AI may lower them between ticks.
                try { g.priority = 100000f; } catch { }
                try { g.isActive = true; } catch { }
                // The goal is forced as current directly instead of waiting for the AI to
                // re-evaluate.
                try { ai.currentGoal = g; } catch { }
            }
            catch (Exception ex) { Log("Reassert error: " + ex.Message); }
        }

        private static int GoalCount(NewAIController ai)
        { try { var l = ai.goals; return l != null ? l.Count : -1; } catch { return -1; } }

        private static NewAIGoal FindGoalByPtr(NewAIController ai, IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return null;
            try
            {
                var l = ai != null ? ai.goals : null; if (l == null) return null;
                for (int i = 0; i < l.Count; i++) { var g = l[i]; if (g == null) continue; try { if (g.Pointer == ptr) return g; } catch { } }
            }
            catch { }
            return null;
        }

        internal static float NowHours()
        { try { var ss = SessionData.Instance; if (ss != null) return ss.gameTime; } catch { } return 0f; }

        private static NewAIGoal FindGoalForLocation(NewAIController ai, NewGameLocation loc)
        {
            try
            {
                var l = ai != null ? ai.goals : null; if (l == null || loc == null) return null;
                for (int i = 0; i < l.Count; i++)
                {
                    var g = l[i]; if (g == null) continue;
                    NewGameLocation gl = null, pl = null;
                    // Each dereference can throw on a defunct goal.
                    try { gl = g.gameLocation; } catch { }
                    try { pl = g.passedGameLocation; } catch { }
                    // A goal matches on either its own location or its passed location, compared
                    // by native pointer.
                    try { if ((gl != null && gl.Pointer == loc.Pointer) || (pl != null && pl.Pointer == loc.Pointer)) return g; } catch { }
                }
            }
            catch { }
            return null;
        }

        // Remove every goal at this location, zeroing priorities first so the AI can't
        // re-adopt one before it cleans up.
        private static int RemoveAllSiteGoals(NewAIController ai, NewGameLocation loc)
        {
            int n = 0;
            try
            {
                var seen = new System.Collections.Generic.HashSet<IntPtr>();
                // The cap of 16 and the pointer set stop the loop if Remove leaves the goal
                // findable, which would otherwise spin forever.
                for (int guard = 0; guard < 16; guard++)
                {
                    var g = FindGoalForLocation(ai, loc);
                    if (g == null) break;
                    IntPtr ptr; try { ptr = g.Pointer; } catch { break; }
                    if (!seen.Add(ptr)) break;
                    try { g.basePriority = 0f; g.priority = 0f; g.isActive = false; } catch { }
                    // A failed Remove ends the loop, because the same goal would be found again.
                    try { g.Remove(); n++; } catch { break; }
                }
            }
            catch { }
            return n;
        }

        internal static string LName(NewGameLocation l)
        {
            try { return l != null ? l.name : "<null>"; }
            catch { return "?"; }
        }

        private static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][cook] " + m); }
    }
}
