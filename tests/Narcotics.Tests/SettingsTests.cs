using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using GameSim;
using UnityEngine;
using Xunit;

// Issue 8: the four settings the code used to ignore, each changing what it names.
public class SettingsTests
{
    [Fact]
    public void DealerSellIntervalHours_spaces_a_dealers_sales()
    {
        // No overdoses (an arrest re-paces the dealer) and no batch gap, so only the interval waits.
        using (Play.Start(21, "Distribution.DealerSellIntervalHours 3", "Distribution.CookBatchGapHours 0",
                          "Distribution.BuyerSearchRangeM 400", "Arrest.OverdoseDelayMinutes 100000"))
        {
            Host.Run("F5");
            Assert.NotNull(Play.WaitFor("SOLD: ", 300));
            float first = World.Hours;
            Assert.NotNull(Play.WaitFor("SOLD: ", 400, nth: 2));
            Assert.InRange(World.Hours - first, 3f, 4f);
        }
    }

    // Where each SALE line is logged: the path taken and the buyer's and dealer's nodes at that moment.
    sealed class SaleSpy : ILogListener
    {
        public readonly List<(string reason, Human dealer, Vector3 buyerAt, Vector3 dealerAt)> Sales = new List<(string, Human, Vector3, Vector3)>();
        public void LogEvent(object sender, LogEventArgs e)
        {
            var m = Regex.Match(e.Data?.ToString() ?? "", @"SALE: ([^#]+)#\d+ will meet ([^#]+)#\d+ at (.*)\.$");
            if (!m.Success) return;
            Human d = Play.Person(m.Groups[1].Value), b = Play.Person(m.Groups[2].Value);
            Sales.Add((m.Groups[3].Value, d, b.currentNode.position, d.currentNode.position));
        }
        public void Dispose() { }
    }

    [Fact]
    public void BuyerSearchRangeM_limits_how_far_off_the_buyer_is_found()
    {
        var spy = new SaleSpy();
        Logger.Listeners.Add(spy);
        try
        {
            using (Play.Start(22, "Distribution.BuyerSearchRangeM 3"))
            {
                Host.Run("F5");
                Assert.NotNull(Play.WaitFor("SALE: ", 400));
                var (reason, dealer, buyerAt, dealerAt) = spy.Sales[0];
                // Near another camera the buyer is sought around the dealer; otherwise around the
                // meeting spot the dealer is then sent to.
                Vector3 from = reason.Contains("DIFFERENT camera") ? dealerAt
                    : dealer.ai.goals.Single(g => g.priority >= 100000f).passedNode.position;
                Assert.InRange(Vector3.Distance(buyerAt, from), 0f, 3f);
            }
        }
        finally { Logger.Listeners.Remove(spy); }
    }

    [Fact]
    public void CookBatchGapHours_makes_the_next_batch_wait_after_the_last()
    {
        using (Play.Start(23, "Distribution.CookBatchGapHours 2", "Distribution.BuyerSearchRangeM 400"))
        {
            Host.Run("F5");
            Assert.NotNull(Play.WaitFor("cook made dose 1/", 300, step: 0.2f));
            float first = World.Hours;
            Assert.NotNull(Play.WaitFor("SOLD: ", 110));
            Assert.Null(Play.Find("cook made dose 2/"));
            Assert.NotNull(Play.WaitFor("cook made dose 2/", 200, step: 0.2f));
            // Not before the gap (less one 0.2 min step of measuring), and soon after it: a batch waits
            // for the cook to stand at their lab spot, re-picked every 6-12 real s (1-2 game min) and
            // reached across the 4x4-cell lab (15 m at 1.4 m/s, under 2 game min), so 6 min is ample.
            Assert.InRange(World.Hours - first, 2f - 0.2f / 60f, 2f + 6f / 60f);
        }
    }

    [Fact]
    public void ArrestGuardMinutes_ends_the_officers_guard_while_the_suspect_stays_cuffed()
    {
        using (Play.Start(24, "Arrest.ArrestGuardMinutes 20", "General.HijackChance 0"))
        {
            Host.Run("F8");
            var arrest = Play.WaitFor(@"ARREST: ([^#]+)#\d+ restrained; officer", 30, step: 0.2f);
            Assert.NotNull(arrest);
            float at = World.Hours;
            Assert.NotNull(Play.WaitFor("ends the guard over", 60, step: 0.2f));
            Assert.InRange((World.Hours - at) * 60f, 19.7f, 20.4f);
            Assert.True(Play.Person(arrest.Groups[1].Value).ai.restrained);
        }
    }
}
