/// <summary>
/// Read-only value holding one leaderboard entry's name, score and rank, all fixed by the
/// constructor and exposed only through getters.
/// </summary>
public struct LeaderboardStats
{
    private string _name;
    private int _score;
    private int _rank;

    public LeaderboardStats(string pname, int pscore, int prank)
    {
        _name = pname;
        _score = pscore;
        _rank = prank;
    }

    public string Name
    {
        get { return _name; }
    }

    public int Score
    {
        get { return _score; }
    }

    public int Rank
    {
        get { return _rank; }
    }
}
