/*
 * Holds one team's score, floored at zero, and reports each change to ScoreChangedCallback with
 * the team ID and new score.
 */
using System;
using UnityEngine;

[Serializable]
public class Team
{
    /// <summary>
    /// Starts as an empty delegate so it can be invoked with no subscribers.
    /// </summary>
    public Action<TeamID, int> ScoreChangedCallback = (a, b) => { };
    private TeamID _teamID;

    private int _currentScore;

    public Team(TeamID inTeamID)
    {
        _teamID = inTeamID;
    }

    public TeamID teamID => _teamID;

    public int currentScore => _currentScore;

    public void ResetScore()
    {
        _currentScore = 0;
        // Fires even when the score was already zero, unlike the other setters.
        ScoreChangedCallback(_teamID, _currentScore);
    }

    public void ChangeScore(int scoreChange)
    {
        var cachedScore = _currentScore;
        _currentScore += scoreChange;
        // The upper bound is the score itself, so this only floors at zero: 3 plus -5 gives 0.
        _currentScore = Mathf.Clamp(_currentScore, 0, _currentScore);

        if (cachedScore != _currentScore)
        {
            ScoreChangedCallback(_teamID, _currentScore);
        }
    }

    public void SetScore(int setScore)
    {
        var cachedScore = _currentScore;
        _currentScore = Mathf.Max(0, setScore);

        if (cachedScore != _currentScore)
        {
            ScoreChangedCallback(_teamID, _currentScore);
        }
    }

    public static implicit operator bool(Team inTeam)
    {
        return inTeam != null;
    }
}
