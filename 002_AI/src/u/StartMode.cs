using u;
using UnityEngine;

/// <summary>
/// Stored as a byte; the order gives the values, so add new modes at the end and don't reorder.
/// </summary>
public enum StartMode : byte
{
    offline,
    preLobby,
    avatarCustomization,
    joinLevel,       //Join an existing level, currently from the main menu
    menuToLevel,
    timeTrial,
    playground,
    personalDaldatec,
    menuToGizmo,
    race,
    timeTrialAi, //Bot players
    raceChallenge, //Head to head, Race challenge
    overmap, //If this is a dev build that starts inside the city center
    invalid, //nobody should use it, but it is a default if nothing else is set yet
    // Appended for callers: the modes of the other copy (StartMode.2.cs) and older names; none and
    // commons are the outpost (preLobby), menu the main menu (offline).
    tutorialStage1, tutorialStage2, tutorialStage3, tutorialIntro, tinkering, adminIndex, aiTest, adminAccess,
    arena1, arena_18, arena_22, race_18,
    none = preLobby, commons = preLobby, menu = offline,
}

namespace u
{
public static class StartModeHelper
{
    public static bool IsOutpost(this StartMode m) => m == StartMode.preLobby;

    /// <summary>
    /// A match is timeTrial, timeTrialAi, playground or race; raceChallenge is not a match.
    /// </summary>
    public static bool IsMatch(this StartMode m) => m == StartMode.timeTrial || m == StartMode.timeTrialAi || m == StartMode.playground || m == StartMode.race;

    /// <summary>
    /// Only timeTrial counts as battle, though Name gives "Battle" for timeTrialAi as well.
    /// </summary>
    public static bool IsBattle(this StartMode m) => m == StartMode.timeTrial;

    public static bool IsGizmo(this StartMode m) => m == StartMode.menuToGizmo;

    internal static bool IsPlayground(this StartMode m) => m == StartMode.playground;
    
    internal static bool IsRace(this StartMode m) => m == StartMode.race;
    internal static bool IsRaceChallenge(this StartMode m) => m == StartMode.raceChallenge;

    internal static bool IsHomeBase(this StartMode m) => m == StartMode.personalDaldatec;

    /// <summary>
    /// Display label for a mode; offline gets an empty string, while invalid is shown as "Offline".
    /// </summary>
    public static string Name(this StartMode m)
    {
        switch (m)
        {
            case StartMode.preLobby:
                return "Outpost";
            case StartMode.avatarCustomization:
                return "Avatar";
            case StartMode.joinLevel:
            case StartMode.menuToLevel:
                return "Gallery";
            case StartMode.timeTrial:
            case StartMode.timeTrialAi:
                return "Battle";
            case StartMode.playground:
                return "Playground";
            case StartMode.personalDaldatec:
                return "Home Base";
            case StartMode.menuToGizmo:
                return "Gizmo";
            case StartMode.race:
                return "Race";
            case StartMode.raceChallenge:
                return "RaceChallenge";
            case StartMode.overmap:
                return "Overmap";
            case StartMode.invalid:
                return "Offline";
        }

        return "";
    }
}
}
