/*
 * Exercises two debug features through Host key presses. F9 toggles a panel that lists the mod's
 * latest log lines as drawn GUI rows. F7 toggles god mode, which sets player flags and pays cash
 * once. Both tests run with the narcotics layer switched off.
 */
using System.Linq;
using BepInEx.Logging;
using Xunit;

// Issue 7: the F9 log panel fed by the mod's log listener, and F7 god mode.
public class LogPanelGodModeTests
{
    [Fact]
    public void The_panel_shows_only_the_mods_latest_lines_cut_to_width()
    {
        using (Play.Start(2, "General.EnableNarcotics false"))
        {
            Host.Run("F9");
            var mine = Logger.CreateLogSource("Narcotics");
            var other = Logger.CreateLogSource("OtherMod");
            // Twenty-five lines come from the mod's source, the last padded with 200 extra
            // characters, so the panel overflows and the long line has to be cut.
            for (int i = 0; i < 25; i++) mine.LogInfo($"[Narcotics][t] line {i}" + (i == 24 ? new string('x', 200) : ""));
            other.LogInfo("noise from another plug-in");
            other.LogInfo("[Narcotics] tagged line from elsewhere");
            // The wait advances the world before GUI.Drawn is read.
            Host.Run("wait 0.1");

            var rows = UnityEngine.GUI.Drawn.Skip(2).ToList();
            Assert.Equal(20, rows.Count);
            Assert.Equal("[Narcotics][t] line 6", rows[0]);
            Assert.Equal(120, rows[18].Length);
            Assert.EndsWith("...", rows[18]);
            Assert.Equal("[Narcotics] tagged line from elsewhere", rows[19]);
            Assert.DoesNotContain(rows, r => r.Contains("noise"));

            Host.Run("F9");
            Assert.Empty(UnityEngine.GUI.Drawn);
        }
    }

    [Fact]
    public void God_mode_sets_the_players_flags_gives_cash_once_and_restores_them()
    {
        using (Play.Start(2, "General.EnableNarcotics false"))
        {
            var p = Player.Instance;
            // noTrespass is set beforehand so the test can check that turning god mode off leaves
            // it as it was, while the flags god mode itself turned on are cleared.
            p.noTrespass = true;
            int cash = GameplayController.Instance.money;
            Host.Run("F7");
            Assert.True(p.invisible && p.invincible && p.noTrespass && p.accessEverywhere);
            Assert.Equal(cash + 5000, GameplayController.Instance.money);

            p.invincible = false;
            // An hour later invincible has been set again, so god mode keeps reapplying its flags
            // while on, but the 5000 cash is not paid a second time.
            Host.Run("wait 1");
            Assert.True(p.invincible);
            Assert.Equal(cash + 5000, GameplayController.Instance.money);

            Host.Run("F7");
            Assert.False(p.invisible || p.invincible || p.accessEverywhere);
            Assert.True(p.noTrespass);
        }
    }
}
