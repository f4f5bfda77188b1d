public static class GPGSIds
{
    /// <summary>
    /// The id value is a placeholder and must be replaced with the real achievement id.
    /// </summary>
    public const string achievement_youve_become_a_tester = "ACHIEVEMENT_ID_PLACEHOLDER"; //"You've Become A Tester"
}
