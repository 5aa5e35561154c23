// The mod's start: BepInEx's part (find the [BepInPlugin] class, give it its config file, Load) and the player's typed actions in the game stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using GameSim;
using UnityEngine;

public static class Host
{
    public static BasePlugin Plugin { get; private set; }

    // Loads the plug-in once per process (Harmony must not patch twice); config under <workDir>/BepInEx/config.
    public static BasePlugin Boot(string workDir = null)
    {
        if (Plugin != null) return Plugin;
        // In BepInEx, Paths.ConfigPath is set by the framework at startup from the game's root
        // folder. Here the host chooses it, so every config file goes under the given working
        // directory, or the current one if none is given.
        Paths.ConfigPath = Path.Combine(workDir ?? Directory.GetCurrentDirectory(), "BepInEx", "config");
        // BepInEx's chainloader scans every assembly in the plugins folder, orders the plug-ins by
        // their declared dependencies and loads each one. This loads only the assembly named
        // Narcotics and takes the first type that derives from BasePlugin and carries
        // [BepInPlugin]. If no type matches, First throws.
        var asm = Assembly.Load("Narcotics");
        Type[] types;
        try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        var type = types.First(t => typeof(BasePlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null);
        Plugin = (BasePlugin)Activator.CreateInstance(type);
        Plugin.Load();
        return Plugin;
    }

    public static int Seed { get; private set; }

    public static void NewGame(int seed) => World.NewGame(Seed = seed);

    public static string Clock()
    {
        float h = World.Hours;
        return $"day {(int)(h / 24f) + 1} {(int)(h % 24f):00}:{(int)(h * 60f % 60f):00}";
    }

    // One typed command; returns what the game shows for it (the mod's log lines print as they are written).
    public static string Run(string line)
    {
        line = (line ?? "").Trim();
        if (line.Length == 0) return "";
        int sp = line.IndexOf(' ');
        string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        var p = Player.Instance;
        switch (cmd.ToLowerInvariant())
        {
            case "wait":
                World.Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                return "It is " + Clock() + ".";
            case "goto":
            {
                var who = Person(arg);
                if (who != null) { p.Teleport(who.currentNode, null, true, false, true); return $"You are next to {who.citizenName} at {p.currentGameLocation?.name}."; }
                var loc = CityData.Instance.gameLocationDirectory.FirstOrDefault(l => l.name.Equals(arg, StringComparison.OrdinalIgnoreCase))
                          ?? CityData.Instance.gameLocationDirectory.FirstOrDefault(l => l.name.IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0);
                if (loc == null) return $"No place or person called '{arg}'.";
                var door = loc.GetMainEntrance()?.door;
                if (door != null && door.isLocked && loc != p.home && !p.accessEverywhere) return $"The door of {loc.name} is locked.";
                p.Teleport(p.FindSafeTeleport(loc, false, true), null, true, false, true);
                return $"You are at {loc.name}.";
            }
            case "search":
            {
                var who = Near(arg, out string err);
                if (who == null) return err;
                p.OnSearch(who.interactable);
                var items = who.inventory.Select(i => i.GetName()).ToList();
                return $"You search {who.citizenName}: " + (items.Count == 0 ? "nothing." : string.Join(", ", items) + ".");
            }
            case "talk":
            {
                var who = Near(arg, out string err);
                if (who == null) return err;
                InteractionController.Instance.SetDialog(true, who.interactable);
                string said = $"{who.citizenName} ({who.job?.name ?? (who.isHomeless ? "homeless" : "no job")}, {(who.ai.restrained ? "in cuffs" : "free")})";
                var seen = who.lastSightings.Where(kv => kv.Value.poi).OrderByDescending(kv => kv.Value.time).Select(kv => kv.Key.citizenName).FirstOrDefault();
                InteractionController.Instance.SetDialog(false, null);
                return said + (seen != null ? $": \"I remember {seen}.\"" : ": \"I haven't seen anything.\"");
            }
            case "sit":
            {
                var cc = UnityEngine.Object.FindObjectsOfType<ComputerController>().FirstOrDefault();
                if (cc == null) return "There is no computer.";
                p.Teleport(cc.ic.node, null, true, false, true);
                cc.playerControlled = true;
                if (cc.loggedInAs == null) return $"You sit at {cc.ic.belongsTo?.citizenName}'s computer in {cc.ic.node.gameLocation.name}: the login screen asks for a password.";
                var lines = new List<string> { $"Logged in as {cc.loggedInAs.citizenName}. Surveillance:" };
                foreach (var rec in CityData.Instance.surveillanceDirectory)
                {
                    var last = rec.captures.Where(c => c.seen.Count > 0).Reverse().Take(3).Reverse();
                    lines.Add($"  camera on {rec.interactable.node.gameLocation.name}: " + string.Join("; ", last.Select(c => $"{HourText(c.time)} {string.Join(", ", c.seen.Select(h => h.citizenName))}")));
                }
                return string.Join(Environment.NewLine, lines);
            }
            case "tray":
            {
                if (p.currentGameLocation != World.CityHall) return "The case tray is at City Hall (goto City Hall).";
                var ac = ActionController.Instance;
                if (arg == "collect") { ac.GetCaseForm(World.CaseTray, World.CaseTray.node, p); ResolveController.Instance.UpdateResolveFields(); }
                else if (arg == "handin") ac.HandInCase(World.CaseTray, World.CaseTray.node, p);
                else return "tray collect | tray handin";
                return CaseText();
            }
            case "answer":
            {
                var c = CasePanelController.Instance.activeCase;
                int sp2 = arg.IndexOf(' ');
                if (c == null || sp2 < 0 || !int.TryParse(arg.Substring(0, sp2), out int n) || n < 1 || n > c.resolveQuestions.Count) return "answer <question number> <text> (on the collected form of the active case)";
                var q = c.resolveQuestions[n - 1];
                q.input = arg.Substring(sp2 + 1).Trim();
                q.UpdateCorrect(c);
                ResolveController.Instance.ValidationUpdate();
                return $"{n}. {q.name} = '{q.input}'";
            }
            case "set":
            {
                int dot = arg.LastIndexOf('.', Math.Max(0, arg.LastIndexOf(' '))), sp3 = arg.LastIndexOf(' ');
                var e = dot > 0 && sp3 > dot ? Plugin.Config.Find(arg.Substring(0, dot), arg.Substring(dot + 1, sp3 - dot - 1)) : null;
                if (e == null) return "set <section>.<key> <value> (a bound setting)";
                e.SetSerializedValue(arg.Substring(sp3 + 1));
                return $"[{e.Section}] {e.Key} = {e.GetSerializedValue()}";
            }
            case "panel":
                return GUI.Drawn.Count == 0 ? "(nothing drawn)" : string.Join(Environment.NewLine, GUI.Drawn);
            case "case":
                return CaseText();
            case "new":
                NewGame(arg.Length > 0 ? int.Parse(arg) : Seed);
                return $"New game (seed {Seed}), {Clock()}.";
        }
        if (Enum.TryParse(line, true, out KeyCode key) && key != KeyCode.None) { World.Press(key); return ""; }
        return "Commands: <KeyCode> | wait <minutes> | goto <place or person> | search <person> | talk <person> | sit | tray collect | tray handin | answer <n> <text> | set <section>.<key> <value> | panel | case | new [seed] | quit";
    }

    static string HourText(float hours) => $"{(int)(hours % 24f):00}:{(int)(hours * 60f % 60f):00}";

    static string CaseText()
    {
        var c = CasePanelController.Instance.activeCase;
        if (c == null) return "No active case.";
        var lines = new List<string> { $"Case '{c.name}' ({c.caseType}): {c.caseStatus}{(c.resolved ? (c.isSolved ? ", solved" : ", not solved") : "")}" };
        for (int i = 0; i < c.resolveQuestions.Count; i++) lines.Add($"  {i + 1}. {c.resolveQuestions[i].name} [{c.resolveQuestions[i].input}]");
        return string.Join(Environment.NewLine, lines);
    }

    static Human Person(string name) =>
        CityData.Instance.citizenDirectory.FirstOrDefault(c => c.citizenName.Equals(name, StringComparison.OrdinalIgnoreCase) && c.currentNode != null);

    static Human Near(string name, out string err)
    {
        var who = Person(name);
        err = who == null ? $"No one called '{name}'." : $"{who.citizenName} is not here (goto {who.citizenName}).";
        if (who == null || Vector3.Distance(who.currentNode.position, Player.Instance.currentNode.position) > 3f) return null;
        return who;
    }
}
