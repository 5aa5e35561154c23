using System;
using System.Collections.Generic;
using BepInEx.Logging;

namespace Narcotics
{
    // The F9 debug panel's text: the most recent mod log lines, fed by NarcLogListener.
    internal static class LogPanel
    {
        /// <summary>
        /// Flipped by the log panel key; NarcoticsHotkey.OnGUI draws the box only while this and
        /// EnableDebugKeys are both on.
        /// </summary>
        internal static bool Show;

        // 20 rows keep the box at 40 + 20 × 21 = 460 px; 120 characters fill the 940 px width at
        // font size 14 (the panel does not wrap).
        const int MaxLines = 20;
        const int MaxChars = 120;
        static readonly List<string> _lines = new List<string>();

        /// <summary>
        /// A copy taken under the lock, so OnGUI can walk it while the listener adds lines.
        /// </summary>
        internal static List<string> Lines
        {
            get { lock (_lines) return new List<string>(_lines); }
        }

        internal static void Add(string line)
        {
            if (string.IsNullOrEmpty(line)) return;
            // Only the first line of a multi-line entry (a stack trace) is kept.
            int nl = line.IndexOf('\n');
            if (nl >= 0) line = line.Substring(0, nl).TrimEnd('\r');
            if (line.Length > MaxChars) line = line.Substring(0, MaxChars - 3) + "...";
            lock (_lines)
            {
                _lines.Add(line);
                if (_lines.Count > MaxLines) _lines.RemoveRange(0, _lines.Count - MaxLines);
            }
        }
    }

    /// <summary>
    /// Receives every BepInEx log event and keeps the mod's own lines for LogPanel. It never logs
    /// through NarcoticsPlugin.Log, which would call it back.
    /// </summary>
    internal class NarcLogListener : ILogListener
    {
        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            try
            {
                string text = eventArgs?.Data?.ToString();
                if (string.IsNullOrEmpty(text)) return;
                string src = null;
                try { src = eventArgs.Source?.SourceName; } catch { }
                // Lines from other plug-ins and the game are dropped unless they carry the mod's tag.
                if (src != "Narcotics" && !text.StartsWith("[Narcotics]", StringComparison.Ordinal)) return;
                LogPanel.Add(text);
            }
            catch { }
        }

        public void Dispose() { }
    }
}
