/*
 * Boots the plug-in once through Host.Boot into a per-process temp folder and checks what loading
 * leaves behind. That means the written config file, the Harmony patch on
 * MurderController.ExecuteNewMurder and the log line confirming it. A second test checks that a
 * new game's first murder slot becomes a narcotics operation. A static listener collects every log
 * line for the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using Xunit;

// The mod as BepInEx and the game run it: GameHost loads the plug-in over the game stand-in.
public class ModHostTests
{
    /// <summary>
    /// The process ID keeps separate test processes from sharing one config folder.
    /// </summary>
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "narc-modhost-" + Environment.ProcessId);
    static readonly List<string> Lines = new List<string>();

    sealed class Capture : ILogListener
    {
        /// <summary>
        /// Null log data is stored as an empty string, so later Contains checks never meet null.
        /// </summary>
        public void LogEvent(object sender, LogEventArgs e) { lock (Lines) Lines.Add(e.Data?.ToString() ?? ""); }
        public void Dispose() { }
    }

    static ModHostTests()
    {
        // The listener is added before Boot so the lines written during Load are captured too.
        Logger.Listeners.Add(new Capture());
        Host.Boot(Dir);
    }

    [Fact]
    public void Load_binds_settings_to_the_cfg_and_applies_the_patches()
    {
        string cfg = File.ReadAllText(Path.Combine(Dir, "BepInEx", "config", "com.normenix.narcotics.cfg"));
        Assert.Contains("[General]", cfg);
        Assert.Contains("HijackChance = 1", cfg);
        Assert.Contains("# Acceptable value range: From 0 to 1", cfg);
        Assert.Contains("StartOperation = F5", cfg);
        var info = Harmony.GetPatchInfo(typeof(MurderController).GetMethod(nameof(MurderController.ExecuteNewMurder)));
        Assert.Contains("com.normenix.narcotics", info.Owners);
        Assert.Contains(Lines, l => l.Contains("Patches applied. Narcotics layer = ON"));
    }

    [Fact]
    public void The_games_murder_slot_starts_an_operation()
    {
        Host.NewGame(7);
        // Lines are cleared after NewGame so the checks see only what the two waited hours log.
        lock (Lines) Lines.Clear();
        Host.Run("wait 2");
        Assert.Contains(Lines, l => l.Contains("[hijack] replaced the game's selected murder with a narcotics case"));
        Assert.Empty(MurderController.Instance.activeMurders);
        Assert.Empty(CasePanelController.Instance.activeCases);
        // The cook's name is the text of the STARTED line between "cook=" and "#"; that citizen's
        // current goal must point to a location whose name starts with "Vacant Unit".
        string cook = Lines.Select(l => System.Text.RegularExpressions.Regex.Match(l, @"STARTED: cook=([^#]+)#")).First(m => m.Success).Groups[1].Value;
        var goal = CityData.Instance.citizenDirectory.First(c => c.citizenName == cook).ai.currentGoal;
        Assert.StartsWith("Vacant Unit", goal.passedGameLocation.name);
    }
}
