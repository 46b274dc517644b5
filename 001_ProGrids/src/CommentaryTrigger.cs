/*
 * Plays a recorded commentary clip when interacted with, lowers the music volume while it plays,
 * and animates a floating bubble that shows whether the clip has been heard. On enable, the save
 * decides the bubble's state: unheard bubbles bob every fixed update, and heard ones jump straight
 * to the faded look. Interacting stops any commentary clip still active from any trigger, marks
 * this clip heard on first use and runs the fade animation. The static last-played sound is what
 * lets triggers cancel each other's clips.
 */
using System.Collections;
using UnityEngine;
using Fabric;

public class CommentaryTrigger : InteractTrigger
{
    [SerializeField] private GameSound _commentarySound = GameSound.NONE;
    private GameSound _prevCommentarySound = GameSound.NONE;
    /// <summary>
    /// Static and public, so it is shared by every commentary trigger; Interact stops this sound
    /// when it is still active before a new clip begins.
    /// </summary>
    public static GameSound _lastPlayedSound = GameSound.NONE;

    [SerializeField] private Transform _bubble;
    [SerializeField] private Renderer _bubbleRenderer;
    [SerializeField] private Renderer _bubbleShellRenderer;
    [SerializeField] private ParticleSystemRenderer _bubbleGlowVFX;
    [SerializeField] private ScaleTween _bubbleTween;
    /// <summary>
    /// Random offset of 0 to 100 seconds so bubbles do not bob in step.
    /// </summary>
    private float _timeOffset;
    private float _initBubbleHeight;
    private Coroutine _rotateAndHoverRoutine;
    private Coroutine _setUsedRoutine;
    private MenuSettings _menuSettings;

    [SerializeField] private float _setUsedTime = 0.4f;
    [SerializeField] private Color _bubbleFadeColor = Color.gray;
    [SerializeField] private FloatRange _hoverHeightRange = new FloatRange(0.3f, 0.7f);
    [SerializeField] private float _hoverSpeed = 10f;
    private WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();

    /// <summary>
    /// Music volume requested while commentary plays; the request carries this trigger as context
    /// so OnDisable and the next Interact can remove it.
    /// </summary>
    [SerializeField] private float _musicVolume = -8f;

    public override string GetInteractionName()
    {
        // Strips the enum prefix and splits the rest by case before translation; OnValidate uses
        // the same prefix strip for the GameObject name.
        string prettyName = _commentarySound.ToString().Replace("SFX_Commentary_", string.Empty).SplitIntoWordsByCase();
        return $"{LocUtils.Translate("Play")} {LocUtils.Translate(prettyName)}";
    }

    private void Awake()
    {
        _timeOffset = Random.value * 100f;
        _initBubbleHeight = _bubble.localPosition.y;

        if (Singleton<PlatformServices>.DoesExist())
        {
            _menuSettings = PlatformServices.GetGameSave().GetSettings();
        }
    }

    private void OnValidate()
    {
        if (_prevCommentarySound != _commentarySound)
        {
            // Renames the GameObject after the clip; a value SFX_Commentary_X yields Commentary_X.
            name = $"Commentary_{_commentarySound.ToString().Replace("SFX_Commentary_", string.Empty)}";
            _prevCommentarySound = _commentarySound;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (Singleton<PlatformServices>.DoesExist())
        {
            if (PlatformServices.GetGameSave().HasHeardCommentary(_commentarySound))
            {
                // Already heard: go straight to the used look, skipping the tween.
                _setUsedRoutine = StartCoroutine(SetUsedRoutine(true));
            }
            else
            {
                _rotateAndHoverRoutine = StartCoroutine(HoverRoutine());
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StopAllCoroutines();

        GameSounds.musicVolumeLens.RemoveRequestsWithContext(this);

        _setUsedRoutine = null;
        _rotateAndHoverRoutine = null;
    }

    public override Coroutine Interact(PlayerManualInput input)
    {
        // If a sound is already playing, cancel it
        if (_lastPlayedSound != GameSound.NONE && GameSounds.IsEventActive(_lastPlayedSound))
        {
            GameSounds.musicVolumeLens.RemoveRequestsWithContext(this);
            GameSounds.PostEvent2D(_lastPlayedSound, EventAction.StopSound);
        }

        GameSounds.musicVolumeLens.AddRequest(new LensHandle<float>(this, _musicVolume));
        // Called after the request is added so the new value is included when the settings update
        // the music volume.
        _menuSettings.UpdateMusicVolume();

        GameSounds.PostEvent2D(_commentarySound);
        _lastPlayedSound = _commentarySound;

        // _beenUsed comes from the base class; the save is written and the hover stopped only on
        // this trigger's first use.
        if (!_beenUsed)
        {
            PlatformServices.GetGameSave().MarkCommentaryHeard(_commentarySound);
            if (_rotateAndHoverRoutine != null)
            {
                StopCoroutine(_rotateAndHoverRoutine);
            }
            _rotateAndHoverRoutine = null;
        }

        if (_setUsedRoutine != null)
        {
            StopCoroutine(_setUsedRoutine);
        }
        // The fade restarts on every interaction, replacing one already running.
        _setUsedRoutine = StartCoroutine(SetUsedRoutine());

        return base.Interact(input);
    }

    private IEnumerator HoverRoutine()
    {
        while (true)
        {
            // sin * 0.5 + 0.5 maps the wave into 0..1, so the offset stays inside the hover range,
            // 0.3 to 0.7 units above the starting height by default.
            float hoverOffset = _hoverHeightRange.Lerp((Mathf.Sin((Time.time + _timeOffset) * Time.deltaTime * _hoverSpeed) * 0.5f) + 0.5f);
            _bubble.localPosition = _bubble.localPosition.SetY(_initBubbleHeight + hoverOffset);
            yield return _waitForFixedUpdate;
        }
    }

    private IEnumerator SetUsedRoutine(bool instant = false)
    {
        if (!instant)
        {
            yield return _bubbleTween.Play(playingForward: true);
        }

        float startHeight = _bubble.localPosition.y;
        Color startColor = _bubbleRenderer.material.GetColor("_Color");
        float startShellThickness = _bubbleShellRenderer.material.GetFloat("_Thickness");
        Color startGlowColor = _bubbleGlowVFX.material.GetColor("_TintColor");

        float timer = 0f;

        // With instant, the timer starts at the duration, so the loop body runs once with alpha
        // just above 1; the clamped Lerps land on their end values in that single frame.
        if (instant)
        {
            timer = _setUsedTime;
        }

        // Over _setUsedTime seconds, the bubble settles back to its initial height along the
        // bounce curve. Meanwhile its colour fades toward _bubbleFadeColor, and the shell
        // thickness and glow alpha both fall to zero.
        while (timer <= _setUsedTime)
        {
            timer += Time.deltaTime;
            float alpha = timer / _setUsedTime;
            float bounceAlpha = Tweakables.Common.bounceOverCurve.Evaluate(alpha);

            _bubble.localPosition = _bubble.localPosition.SetY(Mathf.LerpUnclamped(startHeight, _initBubbleHeight, bounceAlpha));
            _bubbleRenderer.material.SetColor("_Color", Color.Lerp(startColor, _bubbleFadeColor, alpha));
            _bubbleShellRenderer.material.SetFloat("_Thickness", Mathf.Lerp(startShellThickness, 0f, alpha));
            _bubbleGlowVFX.material.SetColor("_TintColor", Color.Lerp(startGlowColor, startGlowColor.SetA(0f), alpha));

            yield return null;
        }

        _setUsedRoutine = null;
    }
}
