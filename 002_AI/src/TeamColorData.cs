/*
 * Asset holding four team colors. GetTeamColor maps indexes 0 to 3 to team1 through team4 and
 * falls back to team1 for any other index.
 */
using UnityEngine;

[CreateAssetMenu]
public class TeamColorData : ScriptableObject
{
    [SerializeField]
    public TeamColor team1;
    [SerializeField]
    public TeamColor team2;
    [SerializeField]
    public TeamColor team3;
    [SerializeField]
    public TeamColor team4;

    public TeamColor GetTeamColor(byte index)
    {
        switch (index)
        {
            case 0:
                return team1;
            case 1:
                return team2;
            case 2:
                return team3;
            case 3:
                return team4;
            default:
                return team1;
        }
    }
}
