/*
 * Checks GiftCalculator.GetValue against worked numbers: the first call yields half of 200 minus
 * 20, and the others fall to the floor of 20.
 */
using Global;
using Xunit;

namespace Game.Tests
{
    public class GiftCalculatorTests
    {
        [Fact]
        public void FreeGiftIsHalfOfWhatTheBalanceLacksAndNeverLessThanTheAdReward()
        {
            Assert.Equal(90, GiftCalculator.GetValue(200, 20, 20, true));
            Assert.Equal(20, GiftCalculator.GetValue(200, 180, 20, true));
            Assert.Equal(20, GiftCalculator.GetValue(200, 500, 20, true));
            Assert.Equal(20, GiftCalculator.GetValue(200, 0, 20, false));
        }
    }
}
