using System;
using BepInEx.Logging;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace Narcotics
{
    /// Time boost (End key): while on, the simulation speed
    /// (SessionData.currentTimeMultiplier) is pinned to TimeBoostMultiplier x the
    /// speed captured at toggle-on; turning it off returns to normal speed.
    internal static class FastForward
    {
        static bool _on;
        /// <summary>
        /// Always 0 while the boost is off, and Apply does nothing at that value.
        /// </summary>
        static float _simBase;   // currentTimeMultiplier at toggle-on

        internal static void Toggle()
        {
            ManualLogSource l = NarcoticsPlugin.Log;
            try
            {
                SessionData sd = SessionData.Instance;
                if (sd == null) { l.LogInfo("[Narcotics][time] no SessionData (load a game first)."); return; }
                // The toggle flips only when a session exists, so pressing the key in menus does
                // not change the state.
                _on = !_on;
                // undo the engine's own pause (timeScale=0)
                try { Time.timeScale = 1f; } catch { }
                if (_on)
                {
                    try { sd.SetTimeSpeed(SessionData.TimeSpeed.Simulation); } catch { }
                    // Reset first so that a failed read leaves 0, which turns Apply into a no-op.
                    _simBase = 0f;
                    try { _simBase = sd.currentTimeMultiplier; } catch { }
                    l.LogInfo("[Narcotics][time] FAST-FORWARD ON - simulation speed (base x" + _simBase.ToString("0.##")
                        + "), pushing to x" + (_simBase * NarcoticsConfig.TimeBoostMultiplier).ToString("0.##")
                        + ". Press End again for normal.");
                }
                else
                {
                    _simBase = 0f;
                    try { sd.SetTimeSpeed(SessionData.TimeSpeed.Normal); } catch { }
                    l.LogInfo("[Narcotics][time] FAST-FORWARD OFF - normal speed.");
                }
            }
            catch (Exception e) { l.LogWarning("[Narcotics][time] error: " + e.Message); }
        }

        /// Pin the simulation speed to multiplier x base-at-toggle-on, while on.
        /// Only steps up: a current speed above the target is left alone.
        internal static void Apply()
        {
            try
            {
                // Does nothing while off, when the multiplier is about 1 or less, or when the
                // captured base is about 0.
                if (!_on || NarcoticsConfig.TimeBoostMultiplier <= 1.01f || _simBase <= 0.01f) return;
                SessionData sd = SessionData.Instance;
                if (sd == null) return;
                float want = _simBase * NarcoticsConfig.TimeBoostMultiplier;
                float cur = 0f;
                try { cur = sd.currentTimeMultiplier; } catch { return; }
                // Raises the speed only when it is positive and below the target by more than
                // 0.01. A paused (0) speed or a higher speed is left as it is.
                if (cur > 0.01f && cur < want - 0.01f) { try { sd.currentTimeMultiplier = want; } catch { } }
            }
            catch { }
        }
    }
}
