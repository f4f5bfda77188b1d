/*
 * Gives each player metric an explicit int from 1 to 28, with no gaps and no member for zero, so a
 * default-initialized value matches none of them. Because every number is written out, reordering
 * the members does not change any stored or sent value, and a new metric needs the next unused
 * number, 29.
 */
using FlatBuffers;

namespace Daldatec
{
    public enum PlayerMetrics : int
    {
      TimeSpentPlaying = 1,
      BattleMatchesPlayed = 2,
      PlaygroundMatchesPlayed = 3,
      MatchTop3Reached = 4,
      GadgetUnlocked = 5,
      GizmoDeployedCommons = 6,
      GizmoDeployedMatches = 7,
      EnemyGizmoDestroyed = 8,
      CapsuleFlowerCollected = 9,
      BowlingStrikesPerformed = 10,
      TimeSpentBuilding = 11,
      HomebaseRennovated = 12,
      MapsSubmitted = 13,
      MapsFeatured = 14,
      Maps5StarReceived = 15,
      Maps4StarReceived = 16,
      GizmosCreated = 17,
      BlocksUnlocked = 18,
      DaysLoggedIn = 19,
      FriendInviteSent = 20,
      FriendInviteAccepted = 21,
      HomebasesVisited = 22,
      GuestbooksSigned = 23,
      SelfiesTaken = 24,
      SelfiesShared = 25,
      ChatMessagesSent = 26,
      AvatarMakeoversDone = 27,
      MapsRated = 28,
    };

}
