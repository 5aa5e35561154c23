using System.Linq;
using Xunit;

// Issue 6: the supply chain's herding pins, camera-chosen meeting spots and live stash doses.
public class SupplyChainTests
{
    static NewAIGoal Pin(Human h) => h.ai.goals.SingleOrDefault(g => g.priority >= 100000f);

    [Fact]
    public void F5_runs_cook_drop_collect_and_a_filmed_sale_with_pins_released_after()
    {
        using (Play.Start(3))
        {
            Host.Run("F5");
            // The dead drop is a bin ranked on camera, within the range a camera films a person.
            var drop = Play.Find(@"dead drop = .* on CCTV, off-axis=\d+deg eye=([\d.]+)m");
            Assert.InRange(float.Parse(drop.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 0f, GameplayControls.Instance.humanCaptureRange);
            Assert.NotNull(Play.WaitFor("cook made dose 1/", 120));
            Assert.NotNull(Play.WaitFor(@"DEAD DROP: .* left x1", 120));
            Assert.NotNull(Play.WaitFor(@"COLLECT: .* picked up x1", 120));
            var deal = Play.WaitFor(@"DEALING: ([^#]+)#\d+ meeting buyer ([^#]+)#", 120);
            Assert.NotNull(deal);
            Human dealer = Play.Person(deal.Groups[1].Value), buyer = Play.Person(deal.Groups[2].Value);

            // The buyer is held beside the dealer by one pinned goal, kept from tick to tick.
            var pin = Pin(buyer);
            Assert.NotNull(pin);
            Assert.Same(buyer.ai.currentGoal, pin);
            Assert.Contains(pin.passedNode, dealer.currentNode.accessToOtherNodes.Keys);
            Host.Run("wait 1");
            Assert.Same(pin, Pin(buyer));

            Assert.NotNull(Play.WaitFor("SOLD: ", 60, step: 0.2f));
            Assert.Null(Pin(buyer));
            Assert.Contains(CityData.Instance.surveillanceDirectory,
                rec => rec.captures.Any(cap => cap.seen.Contains(dealer) && cap.seen.Contains(buyer)));
        }
    }

    [Fact]
    public void A_stash_dose_the_player_takes_is_not_collected_by_the_distributor()
    {
        using (Play.Start(5))
        {
            Host.Run("F5");
            var start = Play.Find(@"STARTED: cook=([^#]+)#\d+ .* lab=(.+?)\. Chain");
            Human cook = Play.Person(start.Groups[1].Value);
            string lab = start.Groups[2].Value;
            // Wait until the distributor is sent to the lab stash.
            Human dist = null;
            for (int i = 0; i < 2000 && dist == null; i++)
            {
                Host.Run("wait 0.1");
                dist = CityData.Instance.citizenDirectory.FirstOrDefault(c => c != cook && Pin(c)?.passedGameLocation?.name == lab);
            }
            Assert.NotNull(dist);
            var dose = InteractableCreator.Instance.created.Single(i => i.inInventory == null && i.node?.gameLocation?.name == lab && i.preset.presetName.StartsWith("NarcDrug_"));
            dose.SetInInventory(Player.Instance);

            var done = Play.WaitFor(@"collected the lab stash \(holding (\d+)\)", 120);
            Assert.Equal("0", done.Groups[1].Value);
            Assert.Same(Player.Instance, dose.inInventory);
        }
    }
}
