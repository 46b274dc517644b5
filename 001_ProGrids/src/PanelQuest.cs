/*
 * Drives a quest panel's UI: it spawns and removes task widgets in a vertical layout, and plays a
 * quest-complete sequence. That sequence picks a random colour set, slides the banner in, spins
 * two stars across it, slides the banner out, and then, unless it was the last quest, shows a
 * pulsing daily progress pane. Each slide or tween is its own coroutine, started through a small
 * wrapper that returns the Coroutine so the sequence can yield on it. Awake must run before
 * spawning, since it caches the templates and tweens used later.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class PanelQuest : PanelBase {
    /// <summary>
    /// One colour scheme for a completion: the banner, its pattern and gradient, and both stars.
    /// </summary>
    [Serializable]
    private struct ColorSet {
        public Color paneColor;
        public Color patternColor;
        public Color starColor;
    }

    private WidgetQuestTask _taskWidgetTemplate;
    [SerializeField] private RectTransform _taskAnchorTemplate;
    private VerticalLayoutGroup _taskLayout;

    [SerializeField, Header("Quest Complete Pane")] private Image _questCompletePane;
    private ScaleTween _questCompletePaneTween;
    [SerializeField] private ScaleTween _questCompleteTextTween;
    [SerializeField] private RawImage _questCompletePattern;
    [SerializeField] private Image _questCompleteGradient;
    [SerializeField] private RectTransform _questCompleteInAnchor, _questCompleteOutAnchor;
    private readonly List<WidgetQuestTask> _taskWidgets = new List<WidgetQuestTask>();
    private readonly List<RectTransform> _taskAnchors = new List<RectTransform>();
    /// <summary>
    /// Seconds for the banner to slide in or out.
    /// </summary>
    [SerializeField] private float _questCompleteTime = 0.7f;
    private Coroutine _questCompleteRoutine;

    [SerializeField, Header("Shadows")] private RectTransform _topStar;
    [SerializeField] private Image _topStarImage;
    [SerializeField] private RectTransform _topStarStartAnchor, _topStarEndAnchor;
    [SerializeField] private RectTransform _bottomStar;
    [SerializeField] private Image _bottomStarImage;
    [SerializeField] private RectTransform _bottomStarStartAnchor, _bottomStarEndAnchor;
    [SerializeField] private ColorSet[] _colorSets;
    [SerializeField] private float _starTweenTime = 0.8f;
    /// <summary>
    /// Full turns per star flight; with 2.0 a star is at 360 degrees halfway through.
    /// </summary>
    [SerializeField] private float _numStarSpins = 2.0f;

    [SerializeField, Header("Quest Progress")] private RectTransform _progressPane;
    [SerializeField] private TextMeshProUGUI _progressText;
    [SerializeField] private float _progressTweenTime = 0.5f;
    [SerializeField] private RectTransform _progressInAnchor, _progressOutAnchor;
    private ScaleTween _progressScaleTween;

    private void Awake() {
        // The templates start hidden so only spawned clones show; GetComponentInChildren(true)
        // still finds the inactive widget template.
        _taskAnchorTemplate.gameObject.SetActive(false);
        
        _taskWidgetTemplate = GetComponentInChildren<WidgetQuestTask>(true);
        _taskWidgetTemplate.gameObject.SetActive(false);

        _taskLayout = GetComponentInChildren<VerticalLayoutGroup>();

        _questCompletePaneTween = _questCompletePane.GetComponent<ScaleTween>();
        _progressScaleTween = _progressText.GetComponent<ScaleTween>();

        _progressPane.gameObject.SetActive(false);
        _questCompletePane.gameObject.SetActive(false);
        _topStar.gameObject.SetActive(false);
        _bottomStar.gameObject.SetActive(false);
    }

    public WidgetQuestTask SpawnTaskWidget() {
        // Each widget gets its own anchor clone under the layout group, so the layout positions
        // anchors while widgets sit inside them.
        RectTransform taskAnchor = Instantiate(_taskAnchorTemplate, _taskLayout.transform);
        taskAnchor.gameObject.SetActive(true);
        _taskAnchors.Add(taskAnchor);

        WidgetQuestTask task = Instantiate(_taskWidgetTemplate, taskAnchor);
        task.gameObject.SetActive(true);
        // Clears the local position, rotation and scale copied from the template so the widget
        // sits exactly on its anchor.
        task.transform.ResetLocals(WadeUtils.ResetType.Position | WadeUtils.ResetType.Rotation | WadeUtils.ResetType.Scale);
        _taskWidgets.Add(task);
        return task;
    }

    public void DestroyTaskWidget(WidgetQuestTask taskWidget) {
        // Relies on the widget's parent being the anchor made in SpawnTaskWidget; destroying the
        // anchor also destroys the widget under it.
        RectTransform anchor = taskWidget.transform.parent.GetComponent<RectTransform>();
        _taskAnchors.Remove(anchor);
        _taskWidgets.Remove(taskWidget);
        Destroy(anchor.gameObject);
    }

    [ContextMenu("Play Quest Complete")]
    public void PlayQuestCompleteTest() {
        PlayQuestComplete(false);
    }

    /// <summary>
    /// Restarts the sequence if one is running; the returned Coroutine lets callers yield until the
    /// banner and stars finish.
    /// </summary>
    public Coroutine PlayQuestComplete(bool lastQuest) {
        if (_questCompleteRoutine != null) {
            StopCoroutine(_questCompleteRoutine);
        }
        _questCompleteRoutine = StartCoroutine(PlayQuestCompleteRoutine(lastQuest));
        return _questCompleteRoutine;
    }

    private IEnumerator PlayQuestCompleteRoutine(bool lastQuest) {
        // A fresh colour set and pattern texture are drawn on every completion.
        ColorSet colorSet = _colorSets.Random();
        _questCompletePane.color = colorSet.paneColor;
        _questCompleteGradient.color = colorSet.patternColor;
        _questCompletePattern.color = colorSet.patternColor;
        _questCompletePattern.texture = Tweakables.UI.patternTextures.Random();
        _topStarImage.color = colorSet.starColor;
        _bottomStarImage.color = colorSet.starColor;

        yield return ShowQuestComplete(true);
        _questCompletePaneTween.Play(true);
        _questCompleteTextTween.Play(true);

        TweenStar(_topStar, _topStarStartAnchor, _topStarEndAnchor);
        // Staggers the stars: the bottom one starts 0.4 s after the top.
        yield return new WaitForSeconds(0.4f);
        TweenStar(_bottomStar, _bottomStarStartAnchor, _bottomStarEndAnchor);

        // With the default 0.8 s star time the banner leaves after 0.52 s, while the stars are
        // still flying.
        yield return new WaitForSeconds(_starTweenTime * 0.65f);
        yield return ShowQuestComplete(false);

        if (lastQuest == false) {
            _progressPane.gameObject.SetActive(true);
            // For example, two quests done today with three required shows "Quests Complete 2/3".
            _progressText.text = $"Quests Complete {AdventureManager.GetQuestTypesCompleteToday().Count}/{AdventureManager.QuestsRequiredPerDay}";
            // Started but not yielded, so the returned Coroutine finishes before the progress pane
            // goes away.
            StartCoroutine(ShowQuestProgressRoutine());
        }
        else {
            // Gives the final completion a short hold before callers waiting on it continue.
            yield return new WaitForSeconds(0.7f);
        }
        _questCompleteRoutine = null;
    }

    private IEnumerator ShowQuestProgressRoutine() {
        yield return ShowProgress(true);
        for (int i = 0; i < 3; ++i) { //We want there to be 3 pulses and then to hold a bit
            // Each pulse waits for the previous one to end, because the Play result is yielded.
            yield return _progressScaleTween.Play(true);
        }
        yield return new WaitForSeconds(2.7f);
        yield return ShowProgress(false);
        _progressPane.gameObject.SetActive(false);
    }

    private Coroutine ShowProgress(bool showProgress) {
        return StartCoroutine(ShowProgressRoutine(showProgress));
    }

    private IEnumerator ShowProgressRoutine(bool showProgress) {
        float timer = 0.0f;
        while (timer < _progressTweenTime) {
            timer += Time.deltaTime;

            // LerpUnclamped below lets curve values outside 0..1 push the pane past its anchors
            // instead of stopping at them; hiding runs the same curve reversed.
            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _progressTweenTime);
            if (showProgress == false) {
                alpha = 1.0f - alpha;
            }

            _progressPane.transform.position = Vector3.LerpUnclamped(_progressOutAnchor.transform.position, _progressInAnchor.transform.position, alpha);
            yield return null;
        }
    }

    private Coroutine ShowQuestComplete(bool showQuestComplete) {
        return StartCoroutine(ShowQuestCompleteRoutine(showQuestComplete));
    }

    private IEnumerator ShowQuestCompleteRoutine(bool showQuestComplete) {
        _questCompletePane.gameObject.SetActive(true);

        float timer = 0.0f;
        // The last frame can push timer past the duration, so the final ratio may exceed 1.
        while (timer < _questCompleteTime) {
            timer += Time.deltaTime;

            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _questCompleteTime);
            if (showQuestComplete == false) {
                alpha = 1.0f - alpha;
            }

            _questCompletePane.transform.position = Vector3.LerpUnclamped(_questCompleteOutAnchor.transform.position, _questCompleteInAnchor.transform.position, alpha);
            yield return null;
        }

        if (showQuestComplete == false) {
            _questCompletePane.gameObject.SetActive(false);
        }
    }

    private Coroutine TweenStar(RectTransform starRect, RectTransform inRect, RectTransform outRect) {
        return StartCoroutine(TweenStarRoutine(starRect, inRect, outRect));
    }

    private IEnumerator TweenStarRoutine(RectTransform starRect, RectTransform inRect, RectTransform outRect) {
        starRect.gameObject.SetActive(true);

        Shadow starShadow = starRect.GetComponentInChildren<Shadow>();
        // A straight-down offset with the shadow's original length, in world terms.
        Vector2 effectDistance = Vector2.down * starShadow.effectDistance.magnitude;

        float timer = 0.0f;
        while (timer < _starTweenTime) {
            timer += Time.deltaTime;

            // Vector3.Lerp clamps, so the star ends exactly on the end anchor.
            float alpha = timer / _starTweenTime;
            starRect.transform.position = Vector3.Lerp(inRect.position, outRect.position, alpha);
            starRect.transform.rotation = Quaternion.Euler(0.0f, 0.0f, alpha * 360.0f * _numStarSpins);
            // Converting the world-down offset into the spinning star's local space keeps its
            // shadow falling downward whatever the rotation.
            starShadow.effectDistance = starRect.transform.InverseTransformDirection(effectDistance);

            yield return null;
        }

        starRect.gameObject.SetActive(false);
    }

    private void OnDisable() {
        // Hides every animated element so the panel shows none of them when it is next enabled.
        _questCompletePane.gameObject.SetActive(false);
        _topStar.gameObject.SetActive(false);
        _bottomStar.gameObject.SetActive(false);
        _progressPane.gameObject.SetActive(false);
    }
}
