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
                NewAIController ai = mover != null ? ((Actor)mover).ai : null;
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

        static void Log(string m) { NarcoticsPlugin.Log.LogInfo("[Narcotics][herd] " + m); }

    }
}
