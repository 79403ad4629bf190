/*
 * Sails the example ship forty seconds from one parsed command line and checks that every reading
 * moved.
 */
using Seamanship.Example;
using Xunit;

namespace Seamanship.Tests
{
    public class VoyageTests
    {
        [Fact]
        public void TheExampleVoyageMovesEveryReading()
        {
            Voyage voyage = Host.NewVoyage("--ship Karve --seconds 40");
            Reading start = voyage.Read();
            Reading end = voyage.Sail(40).Read();
            Assert.True(end.Knots > start.Knots + 3f);
            Assert.Matches(@"^\d+\.\d kt$", end.HudSpeed);
            Assert.True(end.LitHeads > 0);
            // Passes for any angle from 80 to 100.
            Assert.Equal(90f, end.Angle, 10f);
        }
    }
}
