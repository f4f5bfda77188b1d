/// <summary>
/// Pairs a player with a value made by new T(); PlayersVar searches its list linearly, creates and
/// appends a pair on the first lookup of a player, and drops pairs whose player now compares equal
/// to null.
/// </summary>
class PlayerAndVar<T> where T : new()
{
    internal PlayerCharacter player;
    internal T v;

    internal PlayerAndVar(PlayerCharacter _player)
    {
        player = _player;
        v = new T();
    }
}

class PlayersVar<T> : System.Collections.Generic.List<PlayerAndVar<T>> where T : new()
{
    internal PlayerAndVar<T> Get(PlayerCharacter player)
    {
        foreach (var pv in this)
        {
            if (pv.player == player)
            {
                return pv;
            }
        }

        var pv2 = new PlayerAndVar<T>(player);
        Add(pv2);

        return pv2;
    }

    internal void RemoveMissingPlayers()
    {
        RemoveAll(pv => pv.player == null);
    }
}
