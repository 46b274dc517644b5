/*
 * Runs the end-of-day results screen as one coroutine sequence. On enable it fetches the
 * ScaleTween on each stat's text, writes the day label, gathers all reveal tweens into one list
 * and calls Show. ShowRoutine slides the background pane in, then reveals explore progress,
 * matches played, unlocks and the win medal one after another, ticking the numbers up from the
 * values shown last time. It then shows the continue button, waits for any button on the active
 * input device and hides, which slides the pane back out and deactivates the object.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using TMPro;
using System.Collections.Generic;
using InControl;
using Fabric;

public class PanelDayEnd : PanelBase 
{
    [SerializeField]
    private RectTransform _backgroundPane;
    [SerializeField]
    private TextMeshProUGUI _dayLabel;
    
    // Start Reveals
    [SerializeField]
    private ScaleTween _islandExploredTween;
    [SerializeField]
    private TextMeshProUGUI _islandExploredProgressText;
    private ScaleTween _islandExploredProgressTween;
    /// <summary>
    /// Keeps the last shown value, so the next reveal counts up from it; it starts at 0.
    /// </summary>
    private int _islandExploredProgress = 0;
    
    [SerializeField]
    private ScaleTween _matchesPlayedTween;
    [SerializeField]
    private TextMeshProUGUI _matchesPlayedProgressText;
    private ScaleTween _matchesPlayedProgressTween;
    private int _matchesPlayedProgress = 0;
    
    [SerializeField]
    private ScaleTween _stuffUnlockedTween;
    [SerializeField]
    private TextMeshProUGUI _stuffUnlockedProgressText;
    private ScaleTween _stuffUnlockedProgressTween;
    private int _stuffUnlockedProgress = 0;
    
    [SerializeField]
    private ScaleTween _winRatingTween;
    [SerializeField]
    private TextMeshProUGUI _winRatingProgressText;
    private ScaleTween _winRatingProgressTween;
    
    [SerializeField]
    private ScaleTween _continueButtonTween;
    // End Reveals

    [SerializeField]
    private float _showTime = 0.7f;

    [SerializeField]
    private float _tickUpStatTime = 0.7f;
    [SerializeField]
    [FormerlySerializedAs("_tickUpStateCurve")]
    private AnimationCurve _tickUpStatCurve = new AnimationCurve();


    /// <summary>
    /// Each stat adds two entries, its label tween then its number tween, and the continue button
    /// adds one, so the list holds nine.
    /// </summary>
    List<ScaleTween> _allTweens = new List<ScaleTween>();

    void OnEnable()
    {
        _islandExploredProgressTween = _islandExploredProgressText.GetComponent<ScaleTween>();
        _matchesPlayedProgressTween = _matchesPlayedProgressText.GetComponent<ScaleTween>();
        _stuffUnlockedProgressTween = _stuffUnlockedProgressText.GetComponent<ScaleTween>();
        _winRatingProgressTween = _winRatingProgressText.GetComponent<ScaleTween>();

        // The day number is inserted into a fixed English format string, without going through
        // LocUtils.
        _dayLabel.text = string.Format("DAY {0} RESULTS", AdventureManager.GetCurrentDay());

        _allTweens.Add(_islandExploredTween); // 0
        _allTweens.Add(_islandExploredProgressTween);

        _allTweens.Add(_matchesPlayedTween); // 1
        _allTweens.Add(_matchesPlayedProgressTween);

        _allTweens.Add(_stuffUnlockedTween); // 2
        _allTweens.Add(_stuffUnlockedProgressTween);

        _allTweens.Add(_winRatingTween); // 3
        _allTweens.Add(_winRatingProgressTween);

        _allTweens.Add(_continueButtonTween); // 4

        Show();
    }

    public override IEnumerator ShowRoutine()
    {
        // Yielding the IEnumerator runs the slide as a nested coroutine, so the stat reveals wait
        // until the pane has arrived.
        yield return ShowRoutine(true);
        
        yield return StartCoroutine(IslandExploredProgressRoutine());
        yield return StartCoroutine(MatchesPlayedProgressRoutine());
        yield return StartCoroutine(StuffUnlockedProgressRoutine());
        yield return StartCoroutine(WinRatingProgressRoutine());

        yield return new WaitForSeconds(0.3f);

        yield return _continueButtonTween.Play(true);

        // Polls once per frame until InControl reports that a button was pressed this frame on the
        // active device.
        while(InControl.InputManager.ActiveDevice.AnyButtonWasPressed == false)
        {
            yield return null;
        }

        yield return Hide();
    }
    /// <summary>
    /// Plays the same slide backwards and only then deactivates the object; the tween alphas are
    /// left as they are.
    /// </summary>
    public override IEnumerator HideRoutine()
    {
        yield return ShowRoutine(false);
        gameObject.SetActive(false);
    }


    IEnumerator IslandExploredProgressRoutine()
    {
        int prevIslandProgress = _islandExploredProgress;
        // The explore progress is scaled to a percentage and rounded up, e.g. 0.423 becomes 42.3
        // and then 43.
        _islandExploredProgress = Mathf.CeilToInt(AdventureManager.GetExploreProgress() * 100.0f);

        yield return _islandExploredTween.Play(true);

        GameSounds.PostEvent2D(GameSound.SFX_UI_Click, Fabric.EventAction.PlayEvent);

        // The number is shown at its old value first, so the pop-in tween shows it before the
        // tick-up starts.
        _islandExploredProgressText.text = prevIslandProgress.ToString() + "%";
        yield return _islandExploredProgressTween.Play(true);

        yield return StartCoroutine(TickTextRoutine(_islandExploredProgressText, prevIslandProgress, _islandExploredProgress, true));
   
    }

    IEnumerator MatchesPlayedProgressRoutine()
    {
        int prevMatchProgress = _matchesPlayedProgress;
        _matchesPlayedProgress = (int)PlatformServices.GetGameSave().GetAdventureStat(GameStats.MatchesPlayed);

        yield return _matchesPlayedTween.Play(true);

        GameSounds.PostEvent2D(GameSound.SFX_UI_Click, Fabric.EventAction.PlayEvent);

        _matchesPlayedProgressText.text = prevMatchProgress.ToString();
        yield return _matchesPlayedProgressTween.Play(true);

        yield return StartCoroutine(TickTextRoutine(_matchesPlayedProgressText, prevMatchProgress, _matchesPlayedProgress));
    }

    IEnumerator StuffUnlockedProgressRoutine()
    {
        int prevUnlockProgress = _stuffUnlockedProgress;
        _stuffUnlockedProgress = (int)PlatformServices.GetGameSave().GetAdventureStat(GameStats.AnythingsUnlocked);

        yield return _stuffUnlockedTween.Play(true);
        
        GameSounds.PostEvent2D(GameSound.SFX_UI_Click, Fabric.EventAction.PlayEvent);

        _stuffUnlockedProgressText.text = prevUnlockProgress.ToString();
        yield return _stuffUnlockedProgressTween.Play(true);

        yield return StartCoroutine(TickTextRoutine(_stuffUnlockedProgressText, prevUnlockProgress, _stuffUnlockedProgress));
    }

    IEnumerator WinRatingProgressRoutine()
    {
        // The medal comes from the ratio of matches won to matches played.
        float winRatio = PlatformServices.GetGameSave().GetAdventureStat(GameStats.MatchesWon) / PlatformServices.GetGameSave().GetAdventureStat(GameStats.MatchesPlayed);
        MedalLevel winRating = MedalLevel.Bronze;

        // Both thresholds are strict, so a ratio of exactly 0.9 gives Silver, and a ratio of 0.6
        // or lower gives Bronze.
        if(winRatio > 0.9f)
        {
            winRating = MedalLevel.Gold;
        }
        else if(winRatio > 0.6f)
        {
            winRating = MedalLevel.Silver;
        }

        yield return _winRatingTween.Play(true);

        GameSounds.PostEvent2D(GameSound.SFX_UI_Click, Fabric.EventAction.PlayEvent);

        // The enum's name is passed to LocUtils.Translate as the key and the result is uppercased;
        // this stat shows no count-up.
        _winRatingProgressText.text = LocUtils.Translate(winRating.ToString(), true, 0, true, false, null, null).ToUpper();
        yield return _winRatingProgressTween.Play(true);
    }

    /// <summary>
    /// Each frame the elapsed fraction is shaped by _tickUpStatCurve, and the lerped value is
    /// floored, e.g. 20 to 43 at alpha 0.5 gives 31.5, shown as 31. Mathf.Lerp clamps alpha to the
    /// range 0 to 1. The last frame samples the curve at a fraction of 1 or more, so the final
    /// number depends on the curve's end value. If _tickUpStatTime is 0 or less the loop never runs
    /// and the text keeps its start value.
    /// </summary>
    IEnumerator TickTextRoutine(TextMeshProUGUI text, int startValue, int endValue, bool showPercent = false)
    {
        float timer = 0.0f;

        while(timer < _tickUpStatTime)
        {
            timer += Time.deltaTime;

            float alpha = _tickUpStatCurve.Evaluate(timer / _tickUpStatTime);

            text.text = ((int)Mathf.Floor(Mathf.Lerp(startValue, endValue, alpha))).ToString() + (showPercent ? "%" : string.Empty);

            yield return null;
        }
    }

    IEnumerator ShowRoutine(bool show)
    {
        if(show)
        {
            // Only the showing pass blanks every reveal tween, so each one starts hidden before
            // its own reveal.
            for(int i = 0; i < _allTweens.Count; i++)
            {
                _allTweens[i].SetAlpha(0.0f);
            }
        }

        // The pane keeps its current x and starts 85% of the panel's height up, then moves to y =
        // 0.
        Vector2 startAnchoredPos = _backgroundPane.anchoredPosition.SetY(rectTransform.rect.height * 0.85f);
        Vector2 endAnchoredPos = _backgroundPane.anchoredPosition.SetY(0.0f);

        float timer = 0.0f;

        while(timer < _showTime)
        {
            timer += Time.deltaTime;

            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _showTime);

            if(show == false)
            {
                // Reversing the curve when hiding moves the pane from its resting position back up
                // to the start.
                alpha = 1.0f - alpha;
            }

            // LerpUnclamped lets the bounce curve's overshoot carry the pane past y = 0. The loop
            // ends at the first frame past _showTime, so the pane stops wherever the curve is at
            // that sample.
            _backgroundPane.anchoredPosition = Vector2.LerpUnclamped(startAnchoredPos, endAnchoredPos, alpha);

            yield return null;
        }
    }
}
