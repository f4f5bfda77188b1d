/*
 * Shows one score per team on a row of ScoreboardElement badges and chooses which team statistic
 * to show from the current game mode. On enable it subscribes to score or lives changes and to
 * block destruction in rampage. It then turns on as many badges as there are teams, colors them,
 * and draws every score.
 */
using UnityEngine;

internal sealed class ScoreboardController : SingleMonoBehaviour<ScoreboardController> {
    [SerializeField] ScoreboardElement[] teamScores = null;

    public bool isInRow = true;
    private bool isCTF => ScoreManager.isCaptureTheFlagOrAi;
    private bool isQuirkball => ScoreManager.isDaldatecBall;
    private bool isRampage => ScoreManager.isRampage;

    private void OnEnable() {
        BindEvents();
        SelfPopulate();
        DisplayTeamScore();
    }

    private void OnDisable() {
        ScoreManager.scoreOrLivesChanged -= DisplayTeamScore;
        MiniGame.Rampage.onBlockDestroyed -= DisplayPlayerScore;
    }

    private void BindEvents() {
        // Unbind first to avoid duplicate subscriptions.
        ScoreManager.scoreOrLivesChanged -= DisplayTeamScore;
        ScoreManager.scoreOrLivesChanged += DisplayTeamScore;

        MiniGame.Rampage.onBlockDestroyed -= DisplayPlayerScore;
        MiniGame.Rampage.onBlockDestroyed += DisplayPlayerScore;
    }

    /// <summary>
    /// In free-for-all no badge is shown; otherwise the number of team markers sets how many are
    /// shown. With 2 markers and 4 badges, badges 0 and 1 are active. Every badge gets its team
    /// color, hidden ones as well.
    /// </summary>
    private void SelfPopulate() {
        int activeTeamCount = Team.isFreeForAll ? 0 : Team.GetMarkers().Length;

        // Activates all colors.
        for (byte i = 0; i < teamScores.Length; i++) {
            teamScores[i].gameObject.SetActive(i < activeTeamCount);
            teamScores[i].SetColor(Team.GetTeamColor(i).primary);
        }
    }


    /// <summary>
    /// Modes are checked in the order quirkball, capture the flag, rampage, with deathmatch as the
    /// fallback, and the first match wins. Every badge is updated, inactive ones too, so
    /// ScoreManager.teamPoints needs at least as many entries as teamScores in the point modes.
    /// </summary>
    private void DisplayTeamScore() {
        for (int i = 0; i < teamScores.Length; i++) {
            if (isQuirkball)
                DisplayTeamBallScore((byte)i);
            else if (isCTF)
                DisplayTeamFlagScore((byte)i);
            else if (isRampage)
                DisplayTeamRampageScore((byte)i);
            else
                DisplayTeamDeathmatchScore((byte)i);
        }
    }

    /// <summary>
    /// Ignores the player it is given and redraws every team score the same way DisplayTeamScore
    /// does; the parameter only matches the signature of onBlockDestroyed.
    /// </summary>
    private void DisplayPlayerScore(PlayerOrAi pc) {
        for (int i = 0; i < teamScores.Length; i++) {
            if (isQuirkball)
                DisplayTeamBallScore((byte)i);
            else if (isCTF)
                DisplayTeamFlagScore((byte)i);
            else if (isRampage)
                DisplayTeamRampageScore((byte)i);
            else
                DisplayTeamDeathmatchScore((byte)i);
        }
    }


    void DisplayTeamDeathmatchScore(byte teamIndex) {
        teamScores[teamIndex].SetScore(Team.GetKillsForDeathMatch(teamIndex));
    }
    
    
    private void DisplayTeamRampageScore(byte teamIndex) {
        teamScores[teamIndex].SetScore(Team.GetScore(teamIndex));
    }
    
    /// <summary>
    /// Capture the flag and quirkball both read the same teamPoints array.
    /// </summary>
    void DisplayTeamFlagScore(byte teamIndex) {
        teamScores[teamIndex].SetScore(ScoreManager.teamPoints[teamIndex]);
    }

    void DisplayTeamBallScore(byte teamIndex) {
        teamScores[teamIndex].SetScore(ScoreManager.teamPoints[teamIndex]);
    }
}
