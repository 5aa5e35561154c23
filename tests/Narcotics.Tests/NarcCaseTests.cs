using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using Xunit;

// Shared by the mod's gameplay tests: the one plug-in of the process (booted in the same folder as
// ModHostTests), its log lines, settings that go back to their defaults, and waits on the game clock.
static class Play
{
    static readonly List<string> Lines = new List<string>();
    static int _from;

    sealed class Capture : ILogListener
    {
        public void LogEvent(object sender, LogEventArgs e) { lock (Lines) Lines.Add(e.Data?.ToString() ?? ""); }
        public void Dispose() { }
    }

    static Play()
    {
        Logger.Listeners.Add(new Capture());
        // ModHostTests reads the load lines with its own listener, so its class boots the plug-in.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ModHostTests).TypeHandle);
        Host.Boot(Path.Combine(Path.GetTempPath(), "narc-modhost-" + Environment.ProcessId));
    }

    sealed class Restore : IDisposable
    {
        public readonly List<BepInEx.Configuration.ConfigEntryBase> Changed = new List<BepInEx.Configuration.ConfigEntryBase>();
        public void Dispose() { foreach (var e in Changed) e.BoxedValue = e.DefaultValue; }
    }

    // A new game with debug keys on and the given "Section.Key value" settings, undone on Dispose.
    public static IDisposable Start(int seed, params string[] settings)
    {
        var r = new Restore();
        foreach (string s in settings.Prepend("Debug.EnableDebugKeys true"))
        {
            Assert.StartsWith("[", Host.Run("set " + s));
            int dot = s.IndexOf('.'), sp = s.IndexOf(' ');
            r.Changed.Add(Host.Plugin.Config.Find(s.Substring(0, dot), s.Substring(dot + 1, sp - dot - 1)));
        }
        Host.NewGame(seed);
        lock (Lines) _from = Lines.Count;
        return r;
    }

    public static int Count(string rx) { lock (Lines) return Lines.Skip(_from).Count(l => Regex.IsMatch(l, rx)); }

    public static Match Find(string rx, int nth = 1)
    {
        lock (Lines) return Lines.Skip(_from).Select(l => Regex.Match(l, rx)).Where(m => m.Success).Skip(nth - 1).FirstOrDefault();
    }

    // Runs the game until the nth line matching rx is logged (null after maxMinutes).
    public static Match WaitFor(string rx, float maxMinutes, int nth = 1, float step = 1f)
    {
        for (float t = 0f; ; t += step)
        {
            var m = Find(rx, nth);
            if (m != null || t >= maxMinutes) return m;
            Host.Run("wait " + step.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public static Human Person(string name) => CityData.Instance.citizenDirectory.First(c => c.citizenName == name);
}

// Issue 5: the narcotics case - opening, leads, grading and both verdicts.
public class NarcCaseTests
{
    [Fact]
    public void An_arrest_opens_the_case_with_a_lead_that_a_search_clears()
    {
        using (Play.Start(11, "General.HijackChance 0"))
        {
            Host.Run("F8");
            var lead = Play.WaitFor(@"LEAD: ([^#]+)#\d+ arrested", 30);
            Assert.NotNull(lead);
            var c = CasePanelController.Instance.activeCase;
            Assert.StartsWith("New Drug on the Street", c.name);
            Assert.Equal(Case.CaseType.custom, c.caseType);
            Assert.Equal(Case.CaseStatus.handInNotCollected, c.caseStatus);
            Assert.Contains(c, CasePanelController.Instance.activeCases);
            Assert.Contains("NEW NARCOTICS CASE", InterfaceController.Instance.gameMessages);

            string who = lead.Groups[1].Value;
            Host.Run("goto " + who);
            Host.Run("search " + who);
            Assert.NotNull(Play.Find("lead on " + who + @"#\d+ closed \(search\)"));
            Host.Run("search " + who);
            Assert.Equal(1, Play.Count(@"closed \(search\)"));
        }
    }

    // Runs an operation until its first overdose arrest opens the case, then collects the form.
    static (Case c, string cook, string lab, string drug, string dealer) CollectedForm()
    {
        Assert.NotNull(Play.WaitFor("LEAD: ", 400));
        var start = Play.Find(@"STARTED: cook=([^#]+)#\d+ .* lab=(.+?)\. Chain");
        string drug = Play.Find("operation drug = '([^']+)'").Groups[1].Value;
        string dealer = Play.Find(@"dealer ([^#]+)#\d+ dead drop").Groups[1].Value;
        Host.Run("goto City Hall");
        Host.Run("tray collect");
        var c = CasePanelController.Instance.activeCase;
        Assert.Equal(Case.CaseStatus.handInCollected, c.caseStatus);
        Assert.Equal(4, c.resolveQuestions.Count);
        return (c, start.Groups[1].Value, start.Groups[2].Value, drug, dealer);
    }

    [Fact]
    public void The_form_is_graded_from_the_operation_and_a_wrong_one_comes_back()
    {
        using (Play.Start(12))
        {
            var (c, cook, lab, drug, dealer) = CollectedForm();
            Host.Run("answer 1 " + cook);
            Host.Run("answer 2 City Hall");
            Host.Run("answer 3 " + drug);
            Host.Run("answer 4 " + dealer);
            // The stock grading runs on the answers the mod wrote from the running operation.
            Assert.Contains(cook, c.resolveQuestions[0].correctAnswers);
            Assert.Contains(lab, c.resolveQuestions[1].correctAnswers);
            Assert.Equal(new[] { true, false, true, true }, c.resolveQuestions.Select(q => q.isCorrect).ToArray());

            Host.Run("tray handin");
            Assert.Equal(Case.CaseStatus.submitted, c.caseStatus);
            Assert.NotNull(Play.WaitFor("VERDICT: not solved", 2));
            Assert.Equal(Case.CaseStatus.handInCollected, c.caseStatus);
            Assert.Equal(0, Play.Count("STOPPED"));
        }
    }

    [Fact]
    public void A_right_form_solves_the_case_and_stands_the_operation_down()
    {
        using (Play.Start(13))
        {
            var (c, cook, lab, drug, dealer) = CollectedForm();
            Human cookH = Play.Person(cook), buyer = Play.Person(Play.Find(@"LEAD: ([^#]+)#").Groups[1].Value);
            foreach (var (n, a) in new[] { (1, cook), (2, lab), (3, drug), (4, dealer) }) Host.Run($"answer {n} {a}");
            Host.Run("tray handin");
            Assert.NotNull(Play.WaitFor("VERDICT: case .* SOLVED", 2));
            Assert.NotNull(Play.WaitFor("STOPPED", 1));
            Assert.True(cookH.removedFromWorld);
            Assert.False(buyer.ai.restrained);
            // A later Resolve of the solved case is dropped, and the next arrest opens a new case.
            c.resolved = false;
            c.Resolve();
            Assert.False(c.resolved);
            Host.Run("F8");
            Assert.NotNull(Play.WaitFor("OPENED case", 30, nth: 2));
            Assert.NotSame(c, CasePanelController.Instance.activeCase);
        }
    }
}
