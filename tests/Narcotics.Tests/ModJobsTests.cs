/*
 * Checks the mod's settings, its hook on the game's murder loop and its debug keys. Each result is
 * read from the mod's log through Play.Find, Play.Count and Play.WaitFor, or from world objects.
 * Every test runs inside a using Play.Start block given a seed and setting strings of the form
 * section.key value, the same shape Host's set command takes. HijackChance 0 is used where a test
 * starts the operation itself with F5.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameSim;
using Xunit;

// Issue 12: the mod's settings, game hooks and debug keys, each read from the log or the world.
public class ModJobsTests
{
    static MurderController Mc => MurderController.Instance;
    /// <summary>
    /// A citizen counts as pinned when any goal has priority 100000 or more; the stop and reset
    /// tests require none to remain.
    /// </summary>
    static bool Pinned(Human h) => h.ai.goals.Any(g => g.priority >= 100000f);

    [Fact]
    public void Every_setting_is_in_the_cfg_with_its_description_and_a_set_applies_at_once()
    {
        string cfg = File.ReadAllText(Host.Plugin.Config.ConfigFilePath);
        // The pattern counts entries that have a description of at least ten characters, a type
        // line, a default line and an optional range line before the key; 40 means every setting
        // carries its full header.
        Assert.Equal(40, Regex.Matches(cfg, @"## .{10,}\n# Setting type: \w+\n# Default value: .*\n(# Acceptable.*\n)?\w+ = ").Count);
        // A value of 1.7 is above the allowed range and is stored as 1, -0.5 given through set
        // becomes 0, and 2.346 is stored rounded to 2.35.
        using (Play.Start(31, "General.HijackChance 1.7", "Debug.TimeBoostMultiplier 2.346"))
        {
            Assert.Equal(1f, Host.Plugin.Config.Find("General", "HijackChance").BoxedValue);
            Assert.Equal("[General] HijackChance = 0", Host.Run("set General.HijackChance -0.5"));
            Assert.Equal(2.35f, Host.Plugin.Config.Find("Debug", "TimeBoostMultiplier").BoxedValue);
            // End pins the speed to the rounded multiplier times the simulation speed, off puts it back.
            Host.Run("End");
            Assert.NotNull(Play.Find(@"FAST-FORWARD ON .*x18\.8\b"));
            Host.Run("wait 1");
            // With the simulation speed at 8, the 2.35 multiplier gives 18.8 both in the log and
            // in currentTimeMultiplier; a second End returns it to 1.
            Assert.Equal(8f * 2.35f, SessionData.Instance.currentTimeMultiplier, 3);
            Host.Run("End");
            Assert.Equal(1f, SessionData.Instance.currentTimeMultiplier);
        }
    }

    [Fact]
    public void EnableNarcotics_off_leaves_the_murder_slot_vanilla_and_never_auto_starts()
    {
        using (Play.Start(7, "General.EnableNarcotics false"))
        {
            // Thirty hours are waited so a murder slot comes round; with the mod off it is logged
            // as vanilla and stays the single active murder.
            Host.Run("wait 30");
            Assert.NotNull(Play.Find("mod disabled -> vanilla murder"));
            Assert.Single(Mc.activeMurders);
            Assert.Null(Play.Find("STARTED: "));
        }
    }

    [Fact]
    public void HijackChance_0_never_takes_the_slot_between_rolls_and_one_case_runs_at_a_time()
    {
        using (Play.Start(7, "General.HijackChance 0"))
        {
            Host.Run("wait 30");
            Assert.NotNull(Play.Find("HijackChance=0 -> vanilla murder"));
            Assert.Single(Mc.activeMurders);
            Assert.Null(Play.Find("STARTED: "));
        }
        // Seeds 1 to 39 are tried until one run leaves the slot vanilla and another replaces it,
        // which proves a chance of 0.5 takes both branches.
        bool taken = false, left = false;
        for (int seed = 1; seed < 40 && !(taken && left); seed++)
            using (Play.Start(seed, "General.HijackChance 0.5"))
            {
                Host.Run("wait 1");
                if (Play.Find("dice: this slot stays a vanilla murder") != null) { left = true; Assert.Single(Mc.activeMurders); }
                if (Play.Find("replaced the game's selected murder") != null) { taken = true; Assert.Empty(Mc.activeMurders); }
            }
        Assert.True(taken && left);
        using (Play.Start(7))
        {
            Host.Run("wait 1");
            // Setting pauseBetweenMurders to 1 brings further slots during the 70 hours while the
            // first case is still active; they are skipped, so only one STARTED line appears.
            Mc.pauseBetweenMurders = 1f;
            Host.Run("wait 70");
            Assert.NotNull(Play.Find("skipping the game's murder \\(a narcotics case is already active\\)"));
            Assert.Equal(1, Play.Count("STARTED: "));
            Assert.Empty(Mc.activeMurders);
            // After the case stops, the next slot after the grid gap is taken again.
            Host.Run("F6");
            Host.Run("wait 840");
            Assert.Equal(2, Play.Count("replaced the game's selected murder"));
        }
    }

    [Fact]
    public void Sniper_kidnap_and_out_of_loop_murders_stay_vanilla_and_the_operation_auto_starts()
    {
        // The loop looks for a seed whose first murder is a sniper or kidnap case, which the mod
        // leaves to the game and answers by auto-starting the operation; seeds below 60 are tried.
        int seed = 1;
        for (; seed < 60; seed++)
        {
            using (Play.Start(seed))
            {
                Host.Run("wait 1");
                if (Play.Find("sniper/kidnap case -> leaving it to vanilla") == null) continue;
                Assert.NotEqual(MurderPreset.CaseType.normal, Mc.activeMurders.Single().preset.caseType);
                Assert.NotNull(Play.Find(@"\[auto\] narcotics auto-started"));
                Assert.Equal(1, Play.Count("STARTED: "));
                // A story or direct murder (not the proc-gen loop) is left alone, even during the operation.
                Mc.procGenLoopActive = false;
                // Calling ExecuteNewMurder directly with the loop flag off must add a second,
                // vanilla murder, bringing activeMurders to two.
                Mc.ExecuteNewMurder(Mc.murderPresets[0]);
                Assert.Equal(2, Mc.activeMurders.Count);
                Assert.NotNull(Play.Find("procGenLoopActive=false .* -> vanilla murder"));
                break;
            }
        }
        Assert.True(seed < 60);
    }

    [Fact]
    public void A_new_game_resets_the_operation_the_arrest_and_the_case()
    {
        using (Play.Start(8, "General.HijackChance 0"))
        {
            Host.Run("F5");
            Host.Run("F8");
            // F5 starts the operation and F8 forces an overdose; waiting for the case to open
            // makes sure an arrest and a case exist before NewGame resets them.
            Assert.NotNull(Play.WaitFor("OPENED case", 30, step: 0.2f));
            Host.NewGame(8);
            Assert.NotNull(Play.Find("game started/loaded - operation state reset"));
            // After the reset, F2 and F10 have nothing to act on and say so, and no citizen stays
            // pinned or cuffed. A fresh F5 then starts without the already-active refusal.
            Host.Run("F2");
            Host.Run("F10");
            Assert.NotNull(Play.Find(@"no active operation \(press Start first\)"));
            Assert.NotNull(Play.Find("no active arrest"));
            Assert.DoesNotContain(CityData.Instance.citizenDirectory, c => Pinned(c) || c.ai.restrained);
            Host.Run("F5");
            Assert.Equal(2, Play.Count("STARTED: "));
            Assert.Null(Play.Find("already active"));
        }
    }

    [Fact]
    public void Doses_and_their_evidence_carry_the_drugs_name_and_description()
    {
        using (Play.Start(9, "General.HijackChance 0"))
        {
            Host.Run("F5");
            // The drug's name is taken from the start-up log line and compared with the first
            // created dose's name and its evidence name.
            string drug = Play.Find(@"operation drug = '([^']+)'").Groups[1].Value;
            Assert.NotNull(Play.WaitFor("cook made dose 1/", 120));
            // Doses are found by the NarcDrug_ prefix of their preset name.
            var dose = InteractableCreator.Instance.created.First(i => i.preset.presetName.StartsWith("NarcDrug_"));
            Assert.Equal(drug, dose.GetName());
            Assert.Equal(drug, dose.evidence.GenerateName());
            Assert.Equal("A mysterious new substance", dose.evidence.GetSummary());
        }
    }

    [Fact]
    public void Debug_keys_teleport_dress_overdose_force_a_sale_inspect_and_stop()
    {
        using (Play.Start(10, "General.HijackChance 0", "Distribution.PotterAfterCollectMinutes 600"))
        {
            var p = Player.Instance;
            Host.Run("F5");
            // The start line gives the cook's name and the lab's location name, which are used to
            // check where F2 and F11 put the player.
            var start = Play.Find(@"STARTED: cook=([^#]+)#\d+ .* lab=(.+?)\. Chain");
            Human cook = Play.Person(start.Groups[1].Value);
            Host.Run("F2");
            Assert.Same(cook.currentNode, p.currentNode);
            // A second F2 lands on the distributor rather than the cook again.
            Host.Run("F2");
            Assert.NotNull(Play.Find("teleported onto DISTRIBUTOR"));
            Host.Run("F11");
            Assert.Equal(start.Groups[2].Value, p.currentGameLocation.name);
            // F12 dresses the lab, PageDown places an item in the player's home room, F3 jumps to
            // a dead drop and Home goes to City Hall.
            Host.Run("F12");
            Assert.NotNull(Play.Find(@"DressLab placed [1-9]"));
            Host.Run("goto " + World.PlayerHome.name);
            Host.Run("PageDown");
            Assert.NotNull(Play.Find($@"placed '\w+' in '{World.PlayerHome.name} room'"));
            Host.Run("F3");
            Assert.NotNull(Play.Find(@"teleported to .+'s dead drop"));
            Host.Run("Home");
            Assert.Same(World.CityHall, p.currentGameLocation);

            // The dealer potters for 10 h after collecting; F4 makes the sale at once.
            Assert.NotNull(Play.WaitFor("picked up x1", 240));
            Host.Run("wait 20");
            Assert.Null(Play.Find("SALE: "));
            Host.Run("F4");
            Assert.NotNull(Play.WaitFor("SALE: ", 1, step: 0.2f));

            // F8 causes an overdose; F10 puts the player on the overdosed buyer, an arrest follows
            // that leaves them restrained, and talking to them logs an inspect line.
            Host.Run("F8");
            Human sub = Play.Person(Play.Find(@"OVERDOSE: ([^#]+)#").Groups[1].Value);
            Host.Run("F10");
            Assert.Same(sub.currentNode, p.currentNode);
            Assert.NotNull(Play.WaitFor("ARREST: ", 30, step: 0.2f));
            Assert.True(sub.ai.restrained);
            Host.Run("goto " + sub.citizenName);
            Host.Run("talk " + sub.citizenName);
            Assert.NotNull(Play.Find($@"\[inspect:talk\] {sub.citizenName}#"));

            // F6 strips the lab and releases the crew and the cuffed buyer.
            Host.Run("F6");
            Assert.NotNull(Play.Find(@"reverted [1-9]\d* lab equipment cluster"));
            Assert.NotNull(Play.Find("STOPPED"));
            Assert.DoesNotContain(CityData.Instance.citizenDirectory, c => Pinned(c) || c.ai.restrained);
        }
    }

    [Fact]
    public void Delete_Backspace_and_Insert_reveal_the_murder_dump_questions_and_unlock_the_computer()
    {
        using (Play.Start(7, "General.HijackChance 0"))
        {
            Host.Run("wait 1");
            var m = Mc.activeMurders.Single();
            // Delete logs the perpetrator with ID and home, plus the weapon; Backspace dumps the
            // case with its three questions and the murderer as a correct answer.
            Host.Run("Delete");
            Assert.NotNull(Play.Find($"PERPETRATOR: {m.murderer.citizenName} #{m.murderer.humanID}  home: {m.murderer.home.name}"));
            Assert.NotNull(Play.Find("WEAPON: KitchenKnife"));
            Host.Run("Backspace");
            Assert.NotNull(Play.Find($@"\[dump\] CASE 'Murder of {m.victim.citizenName}' type=murder questions=3"));
            Assert.NotNull(Play.Find($"correct='{m.murderer.citizenName}'"));
            var cc = UnityEngine.Object.FindObjectsOfType<ComputerController>().Single();
            // The computer first asks for a password, and Insert logs it in as its owner.
            Assert.Contains("password", Host.Run("sit"));
            Host.Run("Insert");
            Assert.Same(cc.ic.belongsTo, cc.loggedInAs);
        }
    }

    [Fact]
    public void A_key_set_to_None_or_debug_keys_off_does_nothing()
    {
        using (Play.Start(7, "General.HijackChance 0"))
        {
            // Section names may contain a space: Host's set command splits at the last dot before
            // the last space, so "Debug Keys.StartOperation None" finds section "Debug Keys" and
            // key StartOperation.
            Host.Run("set Debug Keys.StartOperation None");
            Host.Run("F5");
            Host.Run("set Debug Keys.StartOperation F5");
            Host.Run("set Debug.EnableDebugKeys false");
            // With the start key at None, F5 did nothing, and with debug keys off, Home and F8 do
            // nothing either. So the player is not at City Hall, and no start, overdose or
            // city-hall line is logged.
            Host.Run("Home");
            Host.Run("F8");
            Host.Run("wait 5");
            Assert.NotSame(World.CityHall, Player.Instance.currentGameLocation);
            Assert.Null(Play.Find("STARTED: |OVERDOSE: |cityhall"));
        }
    }
}
