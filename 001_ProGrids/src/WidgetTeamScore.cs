/*
 * Shows a team's name and score in the team's color. The score text can be written from a string,
 * an int or a float.
 */
using UnityEngine;
using TMPro;

public class WidgetTeamScore : EvreNix
{
    [SerializeField] TextMeshProUGUI _teamNameText;
    [SerializeField] TextMeshProUGUI _teamScoreText;

    private ScaleTween _scaleTween;

    public ScaleTween GetScaleTween()
    {
        // Finds the ScaleTween on first call, then returns the cached one.
        if (!_scaleTween)
        {
            _scaleTween = GetComponent<ScaleTween>();
        }
        return _scaleTween;
    }

    public void SetTeam (TeamID inTeamID)
    {
        Color teamColor = Tweakables.Common.GetTeamColor(inTeamID);
        // The name shown is the enum member name of the team ID.
        _teamNameText.text = inTeamID.ToString();
        _teamNameText.color = teamColor;
        _teamScoreText.color = teamColor;
    }

    public void UpdateDisplayText(string text)
    {
        _teamScoreText.text = text;
    }
    public void UpdateDisplayText(TeamID inTeamID, int inCurrentScore)
    {
        _teamScoreText.text = inCurrentScore.ToString();
    }
    public void UpdateDisplayText(float number)
    {
        _teamScoreText.text = number.ToString();
    }
}
