/*
 * Callbacks a race mini game receives for collected goals, completed laps and the race ending with
 * the player's ghost recording.
 */
namespace MiniGame
{
    public interface IRaceMiniGame
    {
        string RaceModeSuffix { get; }
        void OnGoalCollected();
        void OnLapCompleted(int lapCount);
        void OnRaceEnded(RacingGhostArchive playerGhostRecording);
    }
}
