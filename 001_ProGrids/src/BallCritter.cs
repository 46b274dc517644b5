/*
 * Base for critters that curl into a ball. SetBallScale eases a uniform scale between the scale
 * captured on enable and that scale times _ballScale over fixed steps, replacing any scaling
 * already running. OnHit plays a throttled hit sound and then notifies OnHitCallback listeners on
 * every hit. Start caches the child Animator and the EntityPhysics.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class BallCritter : Actor
{
    [Header("Ball")]
    [SerializeField]
    protected float _ballScale = 1.7f;
    protected float _defaultScale = 1;
    [SerializeField]
    private float _scaleTime = 0.7f;
    [SerializeField]
    [FormerlySerializedAs("_minRecoverTimeAfterHit")]
    protected float _hitRecoverTime = 5;
    protected float _timeSinceHit = float.MaxValue;

    [SerializeField]
    private GameSound _hitSound = GameSound.NONE;
    [SerializeField]
    private float _hitSoundCooldownTime = 0.3f;

    public Action OnHitCallback = () => {};

    private EntityPhysics _entityPhysics;
    protected Coroutine _hitRecoveryRoutine;
    private float _lastHitSoundTime;
    private Coroutine _scaleRoutine;

    private WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();

    protected EntityPhysics GetEntityPhysics()
    {
        return _entityPhysics;
    }

    public float GetHitRecoverTime()
    {
        return _hitRecoverTime;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Captures the x scale as the base and forces uniform scale, because ScaleRoutine reads
        // only x.
        _defaultScale = transform.localScale.x;
        transform.localScale = Vector3.one * _defaultScale;
    }

    protected virtual void Start()
    {
        animator = GetComponentInChildren<Animator>();
        _entityPhysics = GetComponent<EntityPhysics>();
    }

    public virtual void OnHit()
    {
        // The sound plays only if more than _hitSoundCooldownTime has passed since the last one
        // and a sound is set.
        if (Time.time - _lastHitSoundTime > _hitSoundCooldownTime && _hitSound != GameSound.NONE)
        {
            GameSounds.PostEvent(_hitSound, gameObject);
            _lastHitSoundTime = Time.time;
        }
        OnHitCallback();
    }

    protected virtual IEnumerator HitRecoverRoutine()
    {
        yield break;
    }

    public void SetBallScale(bool setBallScale, bool instant = false)
    {
        // Stopping the old routine keeps two lerps from fighting, and the new one starts from the
        // current scale, so reversing midway is smooth.
        if (_scaleRoutine != null)
        {
            StopCoroutine(_scaleRoutine);
        }
        _scaleRoutine = StartCoroutine(ScaleRoutine(setBallScale, instant));
    }

    private IEnumerator ScaleRoutine(bool setBallScale, bool instant)
    {
        float startScale = transform.localScale.x;
        float endScale = setBallScale ? _defaultScale * _ballScale : _defaultScale;
        float scaleTimer = 0;
        if (instant)
        {
            // Starting the timer one step short makes the loop run once and reach endScale on that
            // step.
            scaleTimer = _scaleTime - Time.fixedDeltaTime;
        }
        while (scaleTimer < _scaleTime)
        {
            // The timer advances before the lerp, and Mathf.Lerp clamps the final overshoot; with
            // 0.7 s and a 0.02 s step, this takes 35 steps.
            scaleTimer += Time.fixedDeltaTime;
            transform.localScale = Vector3.one * Mathf.Lerp(startScale, endScale, scaleTimer / _scaleTime);
            yield return _waitForFixedUpdate;
        }
        _scaleRoutine = null;
    }

    protected virtual void OnDisable()
    {
        // Unity stops coroutines when the object is disabled, so only the handles need clearing.
        _hitRecoveryRoutine = null;
        _scaleRoutine = null;
    }
}
