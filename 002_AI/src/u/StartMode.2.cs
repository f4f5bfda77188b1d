/*
 * Byte codes for start modes, numbered from 0 in declaration order, from preLobby through aiTest
 * at 18, with invalid set apart at 0xff.
 */
namespace u
{
    public enum StartMode : byte
    {
        preLobby = 0,
        avatarCustomization,
        joinLevel,
        menuToLevel,
        timeTrial,
        timeTrialAi,
        playground,
        tutorialStage1,
        tutorialStage2,
        tutorialStage3,
        tutorialIntro,
        tinkering,
        overmap,
        personalDaldatec,
        adminIndex,
        menuToGizmo,
        race,
        raceChallenge,
        aiTest,
        invalid = 0xff
    }
}
