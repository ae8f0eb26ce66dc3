namespace Global
{
    /// <summary>
    /// Values the coin gifts. A free gift is worth half of what the balance still lacks of the
    /// crate cost, and never less than the ad reward; any other gift is worth the ad reward.
    /// </summary>
    public static class GiftCalculator
    {
        public static int GetValue(int crateCost, int balance, int adReward, bool freeGift)
        {
            if (!freeGift)
            {
                return adReward;
            }

            int missing = crateCost - balance;

            return missing / 2 > adReward ? missing / 2 : adReward;
        }
    }
}
