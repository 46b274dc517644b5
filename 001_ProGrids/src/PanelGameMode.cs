/*
 * Drives the in-match HUD. Awake clones one team score widget per anchor, and SetupTeamWidgets
 * binds a match's teams to those clones in order, then zeroes their scores through the
 * team-to-widget map. SetClockVisibility switches between no clock, the timer, and the
 * sudden-death text. ShowTimeRunningOut plays a warning that pops up, flies and shrinks into the
 * timer, then leaves the timer text pulsing in scale and between red and white. Every tween is
 * given this panel as its DOTween id, so DOTween.Kill(this) stops all of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class PanelGameMode : PanelBase
{
	[SerializeField]
	private WidgetTeamScore _teamScoreTemplate;
	[SerializeField]
	private RectTransform[] _teamScoreAnchors;
	[SerializeField]
	private WidgetTextDisplay _timerWidget;
	[SerializeField]
	private TextMeshProUGUI _suddenDeathText;

	[SerializeField]
	private ScaleTween _timeRunningOutScaleTween;
    private RectTransform _timeRunningOutRect;
    private Coroutine _timeRunningOutRoutine;

	private List<WidgetTeamScore> _teamScoreWidgets = new List<WidgetTeamScore>();
    [SerializeField]
    private Dictionary<Team, WidgetTeamScore> _teamToScoreWidgetMap = new Dictionary<Team, WidgetTeamScore>();
    [SerializeField]
    private float _timeRunningOutMoveTime = 0.6f;
    [SerializeField]
    private FloatRange _timeRunningOutScaleRange = new FloatRange(0.9f, 1.07f);
    [SerializeField]
    private float _timeRunningOutShakeTime = 1f;

    public Dictionary<Team, WidgetTeamScore> teamToScoreWidgetMap { get { return _teamToScoreWidgetMap; } }

    public WidgetTextDisplay GetTimerWidget()
    {
        return this._timerWidget;
    }
    void Awake()
    {
        // The template stays hidden so only clones show; each clone is parented to its anchor and
        // its local position reset through ResetLocals.
        this._teamScoreTemplate.gameObject.SetActive(false);
        this._timeRunningOutRect = _timeRunningOutScaleTween.GetComponent<RectTransform>();
        for (int i = 0; i < this._teamScoreAnchors.Length; i++)
        {
            WidgetTeamScore teamClone = Instantiate<WidgetTeamScore>(this._teamScoreTemplate, this._teamScoreAnchors[i]);
            teamClone.gameObject.SetActive(true);
            teamClone.transform.ResetLocals((WadeUtils.ResetType.PosX | WadeUtils.ResetType.PosY | WadeUtils.ResetType.PosZ));

            this._teamScoreWidgets.Add(teamClone);
        }
    }
    void OnEnable()
    {
        // Each enable restores the timer text to white at unit scale, undoing any pulse left
        // behind, and hides the clock.
        this._timeRunningOutRect.gameObject.SetActive(false);
        this.GetTimerWidget().GetDisplayText().color = Color.white;
        this.GetTimerWidget().GetDisplayText().transform.localScale = Vector3.one;
        this.SetClockVisibility(ClockVisibility.Hidden);
    }
    public void SetupTeamWidgets(List<Team> inTeams)
    {
        // All widgets are hidden first, so those a smaller match doesn't use stay off.
        for (int i = 0; i < this._teamScoreWidgets.Count; i++)
        {
            this._teamScoreWidgets[i].gameObject.SetActive(false);
        }
        this._teamToScoreWidgetMap.Clear();
        for (int i = 0; i < inTeams.Count && i < this._teamScoreWidgets.Count; i++)
        {
            // The map is cleared before each setup, so it holds only this match's teams. Teams
            // beyond the anchor count get no widget.
            this._teamToScoreWidgetMap.Add(inTeams[i], this._teamScoreWidgets[i]);
            this._teamScoreWidgets[i].SetTeam(inTeams[i].teamID);

            this._teamScoreWidgets[i].gameObject.SetActive(true);
        }
        this.ResetScores();
    }
    public void ResetScores()
    {
        // Only widgets in the map are zeroed, so hidden ones keep their old text.
        foreach (KeyValuePair<Team, WidgetTeamScore> teamWidget in this.teamToScoreWidgetMap)
        {
            teamWidget.Value.UpdateDisplayText(0f);
        }
    }
	public void SetClockVisibility(ClockVisibility inVisibility)
	{
        switch (inVisibility)
		{
			case ClockVisibility.Hidden:
			{
                this.GetTimerWidget().gameObject.SetActive(false);
				this._suddenDeathText.gameObject.SetActive(false);
                break;
			}
			case ClockVisibility.Timed:
			{
                this.GetTimerWidget().gameObject.SetActive(true);
                this._suddenDeathText.gameObject.SetActive(false);
                break;
			}
			case ClockVisibility.Overtime:
			{
                this.GetTimerWidget().gameObject.SetActive(false);
                this._suddenDeathText.gameObject.SetActive(true);
                break;
			}
        }
	}
	public void ShowTimeRunningOut()
	{
		// A running warning is stopped and its tagged tweens killed before restarting, so repeated
		// calls don't stack tweens.
		if (this._timeRunningOutRoutine != null)
        {
            this.StopCoroutine(this._timeRunningOutRoutine);

            DOTween.Kill(this);
        }
        this._timeRunningOutRoutine = StartCoroutine(this.TimeRunningOutRoutine());
	}
    private IEnumerator TimeRunningOutRoutine()
    {
        // The warning starts visible at its anchor's origin, and the scale tween's Play result is
        // yielded before the fly-in.
        this._timeRunningOutRect.anchoredPosition = Vector2.zero;
        this._timeRunningOutRect.gameObject.SetActive(true);
        yield return this._timeRunningOutScaleTween.Play(true);

        // Move eases out while scale eases in, both toward the timer text over
        // _timeRunningOutMoveTime; the wait below lasts just as long.
        this._timeRunningOutRect.DOMove(GetTimerWidget().GetDisplayText().transform.position, this._timeRunningOutMoveTime).SetEase(Ease.OutCubic).SetId(this);
        this._timeRunningOutRect.DOScale(0f, this._timeRunningOutMoveTime).SetEase(Ease.InCubic).SetId(this);

        yield return new WaitForSeconds(this._timeRunningOutMoveTime);

        this._timeRunningOutRect.gameObject.SetActive(false);

        // First phase: the timer text shrinks to the range minimum (default 0.9) and fades to the
        // red team color over _timeRunningOutShakeTime.
        this.GetTimerWidget().GetDisplayText().transform.DOScale(this._timeRunningOutScaleRange.min, this._timeRunningOutShakeTime).SetEase(Ease.Linear).SetId(this);
        this.GetTimerWidget().GetDisplayText().DOColor(Tweakables.Common.GetTeamColor(TeamID.Red), this._timeRunningOutShakeTime).SetEase(Ease.Linear).SetId(this);

        yield return new WaitForSeconds(this._timeRunningOutShakeTime);

        // Then it yoyos forever between that state and the maximum scale (1.07) and white; only
        // DOTween.Kill(this) ends it.
        this.GetTimerWidget().GetDisplayText().transform.DOScale(this._timeRunningOutScaleRange.max, this._timeRunningOutShakeTime).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear).SetId(this);
        this.GetTimerWidget().GetDisplayText().DOColor(Color.white, this._timeRunningOutShakeTime).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear).SetId(this);

        // Cleared once the routine ends; the looping tweens keep running.
        this._timeRunningOutRoutine = null;
    }
    void OnDisable()
    {
        // Kills every tween tagged with this panel, including the endless pulse; OnEnable then
        // restores the text's color and scale.
        DOTween.Kill(this);
        this._timeRunningOutRoutine = null;
    }
	public enum ClockVisibility
	{
        Hidden,
        Timed,
        Overtime
    }
}
