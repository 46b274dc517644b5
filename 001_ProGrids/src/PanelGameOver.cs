using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Match results screen: tweens in the winner title and scores, waits for any button, tweens out,
/// then awards match XP.
/// </summary>
public class PanelGameOver : PanelBase
{
	[Header("Match Results Page")]
	[SerializeField] private RectTransform _matchResultsPage			= null;
	[SerializeField] private RectTransform _titleTweenOut 				= null;
	[SerializeField] private RectTransform _titleTweenIn 				= null;
	[SerializeField] private WidgetTextDisplay _winnerText				= null;
	[SerializeField] private WidgetTeamScore _winnerScoreWidget			= null;
	[SerializeField] private WidgetTeamScore _scoreWidgetTemplate		= null;
	[SerializeField] private HorizontalLayoutGroup _losersLayoutGroup	= null;
	[SerializeField] private float 			_showTime					= 0.2f;

	private Dictionary<TeamID, WidgetTeamScore> _teamToScoreWidgetMap 	= new Dictionary<TeamID, WidgetTeamScore>();
	private List<ScaleTween> _scoreWidgetTweens							= new List<ScaleTween>();
	private MatchResults _matchResults  								= null;

	public WidgetTextDisplay GetWinnerText()
	{
		return _winnerText;
	}

	public void SetMatchResults(MatchResults matchResults)
	{
		_matchResults = matchResults;
	}

	private void Awake()
	{
		_scoreWidgetTemplate.gameObject.SetActive(false);
	}

    private void OnEnable()
    {
        // Disable the camera because we are showing the menu.
        Singleton<CameraManager>.instance.enableLens.AddRequest(new LensHandle<bool>(this, false));

        // Setup the page.
        SetupScores();
        
        // Show the panel.
        Show();
    }


    public override IEnumerator ShowRoutine()
    {
        // Tween the match results root.
        yield return StartCoroutine(MatchResultsTweenRoutine(true));

        // Wait until we get input, then allow exit.
        while (!InControl.InputManager.ActiveDevice.AnyButtonWasPressed)
        {
            yield return null;
        }

        // Send back the data
        yield return StartCoroutine(MatchResultsTweenRoutine(false));
        // XP is awarded only after the page has tweened out; the panel stays active until that
        // coroutine finishes.
        yield return UIManager.GetPanel<PanelUnlockProgress>().GiveUnlockXP(_matchResults.matchXP);
        // The camera follows its targets again once the results and the XP bar are gone.
        Singleton<CameraManager>.instance.enableLens.RemoveRequestsWithContext(this);

        // Disable self at the end.
        gameObject.SetActive(false);
        // Cleared by hand because the object is already inactive and the coroutine ends here.
        _showRoutine = null;
    }

    private IEnumerator MatchResultsTweenRoutine(bool show)
    {
        // We need to activate it first.
        _matchResultsPage.gameObject.SetActive(true);

        // Ensure that all elements are scaled down to zero.
        if (show)
        {
            _winnerScoreWidget.GetScaleTween().SetAlpha(0f);
            foreach (KeyValuePair<TeamID, WidgetTeamScore> kvp in _teamToScoreWidgetMap)
            {
                kvp.Value.GetScaleTween().SetAlpha(0f);
            }
        }

        // Wait before showing.
        if (!show)
        {
            yield return StartCoroutine(ScoreWidgetTweenRoutine(show));
        }

        // Tween the text.
        Vector2 winnerTextStartPos = show ? _titleTweenOut.anchoredPosition : _titleTweenIn.anchoredPosition;
        Vector2 winnerTextEndPos = show ? _titleTweenIn.anchoredPosition : _titleTweenOut.anchoredPosition;
        float timer = 0f;
        while (timer < _showTime)
        {
            timer += Time.deltaTime;
            // LerpUnclamped keeps the curve's overshoot for the bounce.
            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _showTime);
            _winnerText.rectTransform.anchoredPosition = Vector2.LerpUnclamped(winnerTextStartPos, winnerTextEndPos, alpha);
            yield return null;
        }

        if (show)
        {
            yield return StartCoroutine(ScoreWidgetTweenRoutine(show));
        }
        else
        {
            _matchResultsPage.gameObject.SetActive(false);
        }
    }

    private IEnumerator ScoreWidgetTweenRoutine(bool show)
    {
        // Tween the scale vase and winning team widget.
        yield return _winnerScoreWidget.GetScaleTween().Play(show);

        // Tween the losing team widgets.
        float lastTweenStartTime = Time.time;
        // Loser widgets start 0.7 * _showTime apart, e.g. 0.14 s with the default 0.2 s, so their
        // tweens overlap.
        foreach (KeyValuePair<TeamID, WidgetTeamScore> kvp in _teamToScoreWidgetMap)
        {
            // Tween the scale out from center in.
            lastTweenStartTime = Time.time;

            // I need to track these separately because 'kvp' is a value type; this is the only way to have changes persist.
            kvp.Value.GetScaleTween().Play(show);
            _scoreWidgetTweens.Add(kvp.Value.GetScaleTween());

            // Cache off the wait the tween is going to take
            WaitForSeconds loopWait = new WaitForSeconds(_showTime * 0.7f);
            yield return loopWait;
        }

        // Keep checking until none are left.
        while(true)
        {
            bool anyRunning = false;
            for (int i = 0; i < _scoreWidgetTweens.Count; i++)
            {
                if (_scoreWidgetTweens[i].IsRunning())
                {
                    anyRunning = true;
                    break;
                }
            }
            if(!anyRunning)
            {
                break;
            }
            yield return null;
        }
        _scoreWidgetTweens.Clear();
    }

    /// <summary>
    /// Rebuilds the widgets from rankedTeams: index 0 goes to the fixed winner widget, each later
    /// team to a new copy of the template.
    /// </summary>
    public void SetupScores()
    {
        // Cleanup existing.
        foreach (KeyValuePair<TeamID, WidgetTeamScore> kvp in _teamToScoreWidgetMap)
        {
            // Destroy is deferred to the end of the frame; the map is cleared below so stale
            // widgets are not tweened.
            Destroy(kvp.Value.gameObject);
        }

        // Setup winning text.
        _winnerText.UpdateDisplayText(WadeUtils.First(_matchResults.rankedTeams).teamID.ToString().ToUpper() + " TEAM WINS!");

        // Setup team display.
        _teamToScoreWidgetMap.Clear();

        // First is winner.
        WidgetTeamScore winWidget = _winnerScoreWidget;
        Team winner = WadeUtils.First(_matchResults.rankedTeams);
        winWidget.SetTeam(winner.teamID);
        string winText = winner.currentScore.ToString();
        winWidget.UpdateDisplayText(winText);

        // Rest spawn off template and set them up.
        int numTeams = _matchResults.rankedTeams.Count;
        for (int i = 1; i < numTeams; i++)
        {
            WidgetTeamScore scoreWidget = Instantiate(_scoreWidgetTemplate);
            scoreWidget.transform.SetParent(_losersLayoutGroup.transform);
            // Reset after reparenting so the layout group starts each copy from its default local
            // transform.
            scoreWidget.transform.ResetLocals (WadeUtils.ResetType.TRANSFORM | WadeUtils.ResetType.RECT);
            scoreWidget.gameObject.SetActive(true);
            scoreWidget.SetTeam(_matchResults.rankedTeams[i].teamID);
            string displayText = _matchResults.rankedTeams[i].currentScore.ToString();
            scoreWidget.UpdateDisplayText(displayText);
            _teamToScoreWidgetMap.Add(_matchResults.rankedTeams[i].teamID, scoreWidget);
        }
    }
}
