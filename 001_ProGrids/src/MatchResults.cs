/*
 * Holds a match's teams in ranked order plus its XP. The winner is taken from the first-ranked
 * team.
 */
using System.Collections.Generic;

[System.Serializable]
public class MatchResults
{
    public List<Team> rankedTeams = new List<Team>();
    public int matchXP = 800;

    public Team GetWinner()
    {
        return WadeUtils.First(rankedTeams);
    }
}
