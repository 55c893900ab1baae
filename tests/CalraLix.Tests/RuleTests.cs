/*
 * Checks how Helper.GetPositions turns order items into request positions, and how
 * Valleto.Authorize reports a refused request and an unreachable service.
 */
using System.Linq;
using Xunit;

namespace Resto.Front.Api.CalraLix.Tests
{
    public class RuleTests
    {
        [Fact]
        public void PositionsCarrySizeModifiersBothHalvesAndLeaveOutDeletedItems()
        {
            using (var front = new Front())
            {
                front.Host.Add("Pizza", 450, 2, "L");
                front.Host.AddModifier("Cheese", 50);
                front.Host.Add("Tea", 100);
                // Void(2) removes Tea, so it is left out of the positions.
                front.Host.Void(2);
                front.Host.AddHalves("Margherita", 200, "Pepperoni", 250);
                front.Host.AddModifier("Crust", 30);

                var positions = Helper.GetPositions(front.Host.Order);
                // A sized item's name gets its size appended. Each half of a split pizza becomes
                // its own position.
                Assert.Equal(new[] { "Pizza L", "Margherita", "Pepperoni" }, positions.Select(p => p.name));
                // Prices are sent in hundredths: 450 becomes 45000, with the quantity of 2 kept.
                Assert.Equal(("L", 45000, 2m), (positions[0].size, positions[0].discountedPrice, positions[0].quantity));
                Assert.Equal(new[] { "Cheese" }, positions[0].modifiers.Select(m => m.name));
                // The modifier added after the halves goes only to the first half.
                Assert.Equal(new[] { "Crust" }, positions[1].modifiers.Select(m => m.name));
                Assert.Equal(25000, positions[2].discountedPrice);
                Assert.Empty(positions[2].modifiers);
            }
        }

        [Fact]
        public void SendReadsErrorBodyAndGivesNullWithoutService()
        {
            using (var front = new Front())
            {
                // A refusal body is still read, giving its code and client message rather than
                // null.
                var refused = Valleto.Authorize("code", "999");
                Assert.Equal(("CLIENT_NOT_FOUND", "Гость не найден"), (refused.code, refused.client_message));

                // When no service answers, Authorize gives null and logs a server error.
                Properties.Settings.Default["server"] = "http://127.0.0.1:5093/";
                Assert.Null(Valleto.Authorize("code", "1001"));
                Assert.Contains("Ошибка сервера: ", front.Output);
            }
        }
    }
}
