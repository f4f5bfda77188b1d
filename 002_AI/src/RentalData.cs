/// <summary>Kinds of 10-minute ad rentals by what they lend, as the ad reward that grants them.</summary>
public static class RentalData
{
    public static class RentalType
    {
        /// <summary>An avatar outfit (roleplay set) rental.</summary>
        public const AdManager.AdRewardType Avatar = AdManager.AdRewardType.RoleplayRental;
    }
}
