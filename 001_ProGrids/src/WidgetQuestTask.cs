/*
 * Drives one quest task row. It switches between a plain text layout with a check mark and a
 * character layout with a randomly tinted icon, slides itself in or out horizontally, and scales
 * the check mark in or out. SetShown and SetChecked each keep a target-state flag and at most one
 * running coroutine. They restart the animation only when the requested state differs, and return
 * the coroutine so callers can yield on it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WidgetQuestTask : EvreNix
{
    [System.Serializable]
    public class ColorSet
    {
        public Color background = Color.red;
        public Color pattern = Color.red;
    }

    /// <summary>
    /// One set is picked at random for each character icon, so the array needs at least one entry
    /// before indexing.
    /// </summary>
    [SerializeField] private WidgetQuestTask.ColorSet[] _colorSets;

    [SerializeField] private float _showTime = 0.3f;
    private bool _shown;
    private Coroutine _showRoutine;

    [SerializeField] private RectTransform _checkMarkRoot;
    [SerializeField] private Image _checkMark;
    [SerializeField] private float _setCheckedTime = 0.3f;
    [SerializeField] private AnimationCurve _setCheckedCurve = new AnimationCurve();
    [SerializeField] private TextMeshProUGUI _defaultText;

    [SerializeField] private TextMeshProUGUI _characterText;
    [SerializeField] private Image _characterBackground;
    [SerializeField] private RawImage _characterPattern;
    [SerializeField] private Image _characterIcon;
    [SerializeField] private RectTransform _characterRect;


    private bool _checked;
    private Coroutine _setCheckedRoutine;


    private void Awake()
    {
        // The check mark stays hidden until a SetChecked animation activates it.
        _checkMark.gameObject.SetActive(false);
    }

    public void SetText(string text)
    {
        // Both texts get the same string, so whichever layout SetCharacterShown picks already
        // shows it.
        _characterText.text = text;
        _defaultText.text = text;
    }

    private void RandomizeCharacterIcon()
    {
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Length -
        // 1.
        var colorSet = _colorSets[Random.Range(0, _colorSets.Length)];
        _characterBackground.color = colorSet.background;
        _characterPattern.texture = Tweakables.UI.patternTextures.Random();
        _characterPattern.color = colorSet.pattern;
    }

    public void SetCharacterShown(Sprite characterSprite)
    {
        // A sprite selects the character layout and hides the check mark root; null restores the
        // default text and check mark.
        if (characterSprite != null)
        {
            _characterText.gameObject.SetActive(true);
            _defaultText.gameObject.SetActive(false);
            _characterRect.gameObject.SetActive(true);
            _characterIcon.sprite = characterSprite;
            _checkMarkRoot.gameObject.SetActive(false);
            RandomizeCharacterIcon();
        }
        else
        {
            _characterText.gameObject.SetActive(false);
            _defaultText.gameObject.SetActive(true);
            _checkMarkRoot.gameObject.SetActive(true);
            _characterRect.gameObject.SetActive(false);
        }
    }

    public Coroutine SetShown(bool setShown)
    {
        // Repeating the current state starts nothing and returns the running routine, or null once
        // the last one has finished.
        if (_shown != setShown)
        {
            if (_showRoutine != null)
            {
                StopCoroutine(_showRoutine);
            }

            _showRoutine = StartCoroutine(SetShownRoutine(setShown));
            // The flag records the requested state at once, before the slide finishes, so a
            // reverse call mid-slide restarts from the new start position.
            _shown = setShown;
        }

        return _showRoutine;
    }

    private IEnumerator SetShownRoutine(bool setShown)
    {
        // The slide spans one row width to the left. With width 400, showing moves from (-400,0)
        // to (0,0), and hiding does the reverse.
        Vector2 startPos = setShown
                ? -Vector2.right * rectTransform.rect.width
                : Vector2.zero;
        Vector2 endPos = setShown
                ? Vector2.zero
                : -Vector2.right * rectTransform.rect.width;

        // Keeps the object active for the whole slide in both directions; it is deactivated only
        // at the end, and only when hiding.
        gameObject.SetActive(true);

        float timer = 0f;
        while (timer < _showTime)
        {
            timer += Time.deltaTime;
            // The timer can pass _showTime on the last frame, but Lerp clamps t to 1, so the row
            // lands exactly on endPos.
            transform.localPosition = Vector2.Lerp(startPos, endPos, timer / _showTime);
            yield return null;
        }

        _showRoutine = null;
        gameObject.SetActive(setShown);
    }

    public Coroutine SetChecked(bool setChecked)
    {
        if (_checked != setChecked)
        {
            if (_setCheckedRoutine != null)
            {
                StopCoroutine(_setCheckedRoutine);
            }

            _setCheckedRoutine = StartCoroutine(SetCheckedRoutine(setChecked));
            _checked = setChecked;
        }

        return _setCheckedRoutine;
    }

    private IEnumerator SetCheckedRoutine(bool setChecked)
    {
        Vector3 startScale = setChecked
                ? Vector3.zero
                : Vector3.one;
        Vector3 endScale = setChecked
                ? Vector3.one
                : Vector3.zero;

        // Active during both animations; at the end it stays active only if checked.
        _checkMark.gameObject.SetActive(true);

        float timer = 0f;
        while (timer < _setCheckedTime)
        {
            timer += Time.deltaTime;
            float alpha = timer / _setCheckedTime;
            if (setChecked)
            {
                // The curve shapes only the checking animation; unchecking shrinks linearly from
                // one to zero.
                alpha = _setCheckedCurve.Evaluate(alpha);
            }
            _checkMark.transform.localScale = Vector3.Lerp(startScale, endScale, alpha);
            yield return null;
        }
        if (setChecked)
        {
            // The click plays only after a checking animation runs to completion, not if a reverse
            // call stops it midway.
            GameSounds.PostEvent2D(GameSound.SFX_UI_Click);
        }

        _setCheckedRoutine = null;
        _checkMark.gameObject.SetActive(setChecked);
    }
}
