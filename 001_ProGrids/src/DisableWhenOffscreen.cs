/*
 * Waits for the linked DynamicOnHit to be hit, then checks once a second until the object is
 * offscreen. It then plays the hide tween, waits for it to finish and recycles the object.
 */
using System.Collections;
using UnityEngine;

public class DisableWhenOffscreen : EvreNix
{
    [SerializeField]
    private DynamicOnHit _dynamicOnHit;

    [SerializeField]
    private ScaleTween _hideTween;

    private void OnEnable()
    {
        _dynamicOnHit.HitCallback += OnSetDynamic;
    }

    private void OnSetDynamic(Hittable hittable, Vector3 hitVec)
    {
        // Unsubscribes at once so that a hit starts only one waiting routine. OnEnable subscribes
        // again when the object is reused.
        hittable.HitCallback -= OnSetDynamic;
        StartCoroutine(WaitTillOffscreenRoutine());
    }

    private IEnumerator WaitTillOffscreenRoutine()
    {
        WaitForSeconds waitTime = new WaitForSeconds(1f);
        while (!CameraManager.IsOffscreen(transform.position))
        {
            yield return waitTime;
        }
        yield return _hideTween.Play(true);
        gameObject.Recycle();
    }
}
