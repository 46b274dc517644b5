/*
 * Keeps a UI marker on a target transform in LateUpdate, scales it in when enabled and out when
 * hidden along a shared bounce curve, and recycles it when its target actor is killed. Show and
 * Hide share one coroutine handle, so a new transition cancels the running one, and a finished
 * hide deactivates the object. The actor-killed listener is added on enable and removed on disable
 * or when the target dies.
 */
using System.Collections;
using UnityEngine;




public class WidgetFollowTarget : EvreNix
{
    [SerializeField] protected Transform _target;
    protected Coroutine _showRoutine;
    [SerializeField] protected float _showTime = 0.3f;
    [SerializeField] protected Vector3 _initScale = Vector3.one;
    [SerializeField] protected Vector3 _offset = Vector3.zero;


    public Coroutine GetShowRoutine()
    {
        return _showRoutine;
    }

    protected virtual void OnEnable()
    {
        // Added on every enable and paired with the removal in OnDisable.
        GameEvents.AddListener<GameEventActorKilled>(OnActorDestroyed);
        Show();
    }

    Coroutine Show()
    {
        // Activating first lets the scale coroutine start.
        gameObject.SetActive(true);
        if (_showRoutine != null)
        {
            StopCoroutine(_showRoutine);
        }

        _showRoutine = StartCoroutine(ShowRoutine(true));
        return _showRoutine;
    }

    public Coroutine Hide()
    {
        // On an inactive object nothing starts and null is returned.
        if (gameObject.activeInHierarchy)
        {
            if (_showRoutine != null)
            {
                StopCoroutine(_showRoutine);
            }
            
            _showRoutine = StartCoroutine(ShowRoutine(false));
            return _showRoutine;
        }
        return null;
    }

    protected virtual IEnumerator ShowRoutine(bool show, Vector3? startScaleOverride = null)
    {
        // Both directions lerp from zero scale to _initScale unless an override start scale is
        // given.
        Vector3 startScale = Vector3.zero;
        if (startScaleOverride.HasValue)
        {
            startScale = startScaleOverride.Value;
        }

        float timer = 0.0f;
        
        while (timer < _showTime)
        {
            timer += Time.deltaTime;
            float alpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _showTime);
            if (!show)
            {
                // Showing allows overshoot, so a curve value of 1.1 gives 1.1 times _initScale.
                // Hiding inverts and clamps, so the same 1.1 gives zero scale, never a negative
                // one.
                alpha = Mathf.Clamp01(1.0f - alpha);
            }
            transform.localScale = Vector3.LerpUnclamped(startScale, _initScale, alpha);
            yield return null;
        }

        if (!show)
        {
            // Deactivating runs OnDisable, which removes the listener.
            gameObject.SetActive(false);
        }
        _showRoutine = null;
    }

    protected virtual void LateUpdate()
    {
        if (_target)
        {
            // The offset is subtracted, so it points from the marker to the target.
            transform.position = _target.position - _offset;
        }
    }

    public void SetTarget(Transform inTarget, Vector3? inOffset = null)
    {
        // A null offset leaves the current one unchanged.
        _target = inTarget;
        if (inOffset.HasValue)
        {
            _offset = inOffset.Value;
        }
    }

    private void OnActorDestroyed(GameEventActorKilled inEvent)
    {
        // Only the marker whose target is the killed actor's transform reacts.
        if (inEvent.GetActor().transform == _target)
        {
            // The marker is recycled along with its actor, and only then stops listening.
            gameObject.Recycle();

            if (Singleton<GameEvents>.DoesExist())
            {
                GameEvents.RemoveListener<GameEventActorKilled>(OnActorDestroyed);
            }
        }
    }

    protected virtual void OnDisable()
    {
        if (!_hasQuit && Singleton<GameEvents>.DoesExist())
        {
            GameEvents.RemoveListener<GameEventActorKilled>(OnActorDestroyed);
        }
    }
}
