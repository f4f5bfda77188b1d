/*
 * Reports a player's level and XP split, plus an optional reward id that is resolved into a SKU
 * record through the marketplace controller each time reward is read.
 */
using Daldatec;

[ResponseProgression]
[ResponseGET]
public class PlayerForceFactorResponse
{
    public Player player;
    public int? reward_id;

    public SkuRecord reward => reward_id == null ? null : MarketplaceController.instance.GetSkuById((int)reward_id);

    public class Player
    {
        public int ugid;
        public int level;
        public int target_xp;
        public int remaining_xp;
        public int play_total_xp;
        public int build_total_xp;
        public int citizen_total_xp;

        public int progressedXP => target_xp - remaining_xp;
        /// <summary>
        /// Progress toward the target: with a target of 1000 and 250 remaining, progressedXP is 750
        /// and the ratio 0.75; a zero target reads as full.
        /// </summary>
        public float targetRatio => target_xp == 0 ? 1 : (float)progressedXP / (float)target_xp;
        public float playTotalXPRatio => collectiveXp == 0 ? 0 : (float)play_total_xp / (float)collectiveXp;
        public float buildTotalXPRatio => collectiveXp == 0 ? 0 : (float)build_total_xp / (float)collectiveXp;
        public float citizenTotalXPRatio => collectiveXp == 0 ? 0 : (float)citizen_total_xp / (float)collectiveXp;
        public int collectiveXp => play_total_xp + build_total_xp + citizen_total_xp;
    }
}
