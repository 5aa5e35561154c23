using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace Narcotics
{
    /// Walk helpers that send NPCs to a node or an actor. Holds are tracked
    /// per mover humanID.
    internal static partial class Herd
    {
        // mover.humanID -> pin.
        static readonly Dictionary<int, Pin> _pins = new Dictionary<int, Pin>();

        /// <summary>
        /// Native pointers of the goal, node and preset; they are compared with live objects by
        /// pointer.
        /// </summary>
        class Pin
        {
            public IntPtr GoalPtr;
            public IntPtr NodePtr;
            public IntPtr PresetPtr;
        }

        /// Release every hold (pins are session-local).
        internal static void ReleaseAll()
        {
            try
            {
                // Iterates over a copy of the keys, because Release may change _pins during the
                // loop.
                foreach (int id in new List<int>(_pins.Keys))
                {
                    Human h = FindHuman(id);
                    if (h != null) Release(h);
                }
            }
            catch { }
            // Cleared even for movers that can no longer be found, so no stale pin remains.
            _pins.Clear();
        }

        /// Assert the walk to the node; true once the mover is on it or within rangeM.
        internal static bool ToNode(Human mover, NewNode node, NewGameLocation loc,
                                    float rangeM, AIGoalPreset preset = null)
        {
            try
            {
                if (mover == null || node == null) return false;
                Assert(mover, node, loc, preset);
                return Near(mover, node, rangeM);
            }
            catch (Exception e) { Log("ToNode error: " + e.Message); return false; }
        }

        /// Walk toward the target actor's current node and location.
        internal static bool ToActor(Human mover, Actor target, float rangeM, AIGoalPreset preset = null)
        {
            try
            {
                if (mover == null || target == null) return false;
                NewNode node = null;
                try { node = target.currentNode; } catch { }
                // A target with no current node gives false without asserting anything.
                if (node == null) return false;
                NewGameLocation loc = null;
                try { loc = target.currentGameLocation; } catch { }
                Assert(mover, node, loc, preset);
                return Near(mover, node, rangeM);
            }
            catch (Exception e) { Log("ToActor error: " + e.Message); return false; }
        }

        /// Soft walker: like ToNode, but asserted through AssertSoft.
        internal static bool ToNodeSoft(Human mover, NewNode node, NewGameLocation loc,
                                        float rangeM, AIGoalPreset preset = null)
        {
            try
            {
                if (mover == null || node == null) return false;
                AssertSoft(mover, node, loc, preset);
                return Near(mover, node, rangeM);
            }
            catch (Exception e) { Log("ToNodeSoft error: " + e.Message); return false; }
        }

        /// True while this mover currently holds a pin.
        internal static bool IsPinned(Human mover)
        {
            try { return mover != null && _pins.ContainsKey(mover.humanID); } catch { return false; }
        }

        /// True while the mover's AI is in any reaction state.
        internal static bool IsReacting(Human mover)
        {
            try
            {
                NewAIController ai = mover != null ? mover.ai : null;
                if (ai == null) return false;
                return ai.reactionState != 0;
            }
            catch { return false; }
        }

        static bool Near(Human mover, NewNode node, float rangeM)
        {
            try
            {
                NewNode at = mover.currentNode;
                if (at == null) return false;
                // The same node always counts as near, whatever rangeM is, even when it is
                // negative.
                if (at.Pointer == node.Pointer) return true;
                return Vector3.Distance(at.position, node.position) <= rangeM;
            }
            catch { return false; }
        }

        /// Current game time (0 without a session).
        internal static float NowHours()
        {
            try { SessionData sd = SessionData.Instance; if (sd != null) return sd.gameTime; } catch { }
            return 0f;
        }

        static NewAIGoal FindGoalByPtr(NewAIController ai, IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return null;
            try
            {
                Il2CppSystem.Collections.Generic.List<NewAIGoal> gs = ai != null ? ai.goals : null;
                if (gs == null) return null;
                for (int i = 0; i < gs.Count; i++)
                {
                    NewAIGoal g = gs[i];
                    if (g == null) continue;
                    try { if (g.Pointer == ptr) return g; } catch { }
                }
            }
            catch { }
            return null;
        }

        static Human FindHuman(int id)
        {
            try
            {
                CityData cd = CityData.Instance;
                Il2CppSystem.Collections.Generic.List<Citizen> dir = cd != null ? cd.citizenDirectory : null;
                if (dir != null)
                    for (int i = 0; i < dir.Count; i++)
                    {
                        Citizen c = dir[i];
                        // Only citizens in citizenDirectory are found; any other id gives null.
                        if (c != null && c.humanID == id) return c;
                    }
            }
            catch { }
            return null;
        }

        /// Hard hold: the pinned goal at top priority and forced as the current goal on every call,
        /// so routine goals cannot pull the mover away (cook at the lab, buyer at the meet, arrests).
        static void Assert(Human mover, NewNode node, NewGameLocation loc, AIGoalPreset preset)
        {
            NewAIGoal g = PinGoal(mover, node, loc, preset);
            if (g == null) return;
            try { g.basePriority = 100000f; g.priority = 100000f; g.isActive = true; } catch { }
            try { mover.ai.currentGoal = g; } catch { }
        }

        /// Soft hold: the goal gets top priority once, when it is created; the current goal is
        /// never forced, so normal walking and action insertions still play on long walks.
        static void AssertSoft(Human mover, NewNode node, NewGameLocation loc, AIGoalPreset preset)
        {
            PinGoal(mover, node, loc, preset);
        }

        /// Drops the mover's pin and removes its goal (priorities zeroed first, as Cook does). A
        /// mover with no pin is left alone.
        internal static void Release(Human mover)
        {
            try
            {
                if (mover == null) return;
                int id = mover.humanID;
                Pin pin;
                if (!_pins.TryGetValue(id, out pin)) return;
                _pins.Remove(id);
                NewAIController ai = null;
                try { ai = mover.ai; } catch { }
                Drop(FindGoalByPtr(ai, pin.GoalPtr));
            }
            catch (Exception e) { Log("Release error: " + e.Message); }
        }

        /// Zeroes the goal's priorities, then removes it from its AI (as Cook does).
        static void Drop(NewAIGoal g)
        {
            if (g == null) return;
            try { g.basePriority = 0f; g.priority = 0f; g.isActive = false; } catch { }
            try { g.Remove(); } catch { }
        }

        /// The mover's pinned goal for this node and preset: reused while the AI still holds it,
        /// else the old goal is removed and a new one created and pinned. A null preset means the
        /// walk goal (the run goal when there is none).
        static NewAIGoal PinGoal(Human mover, NewNode node, NewGameLocation loc, AIGoalPreset preset)
        {
            NewAIController ai = null;
            try { ai = mover.ai; } catch { }
            if (ai == null) return null;
            if (preset == null)
            {
                try { var rc = RoutineControls.Instance; if (rc != null) { preset = rc.toGoWalkGoal; if (preset == null) preset = rc.toGoGoal; } } catch { }
                if (preset == null) return null;
            }
            int id = mover.humanID;
            IntPtr nodePtr = node.Pointer, presetPtr = preset.Pointer;
            Pin pin;
            if (_pins.TryGetValue(id, out pin))
            {
                NewAIGoal old = FindGoalByPtr(ai, pin.GoalPtr);
                if (old != null && pin.NodePtr == nodePtr && pin.PresetPtr == presetPtr) return old;
                // A new target (or a goal the AI dropped): the stale goal goes before the new one.
                Drop(old);
            }
            NewAIGoal g = null;
            try { g = ai.CreateNewGoal(preset, NowHours(), 9999f, node, null, loc, null, null, -2); }
            catch (Exception e) { Log("CreateNewGoal threw for " + NarcoticsPlugin.Name(mover) + ": " + e.Message); return null; }
            if (g == null) return null;
            try { g.basePriority = 100000f; g.priority = 100000f; g.isActive = true; } catch { }
            _pins[id] = new Pin { GoalPtr = g.Pointer, NodePtr = nodePtr, PresetPtr = presetPtr };
            return g;
        }

        static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][herd] " + m); }

    }
}
