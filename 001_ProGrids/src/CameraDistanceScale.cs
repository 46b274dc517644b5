/*
 * Each frame, while a CameraManager singleton exists, maps this object's distance from the camera
 * through two ranges to a multiplier on _initScale and eases localScale toward the result.
 */
using UnityEngine;

public class CameraDistanceScale : EvreNix
{
    [SerializeField]
    private FloatRange _relativeScaleRange = new FloatRange(1f, 3f);
    [SerializeField]
    private FloatRange _cameraDistanceRange = new FloatRange(10f, 20f);
    [SerializeField]
    private float _smoothTime = 50f;
    [SerializeField]
    private Vector3 _initScale = Vector3.zero;
    void Update() 
    {
        if (Singleton<CameraManager>.DoesExist())
        {
            float cameraDist = Vector3.Distance(CameraManager.instance.transform.position, this.transform.position);
            Vector3 targetScale = this._initScale * this._relativeScaleRange.Lerp(this._cameraDistanceRange.InverseLerp(cameraDist));

            // Vector3.Lerp clamps t to 0..1, so with _smoothTime 50 a 0.016 s frame covers 80% of
            // the gap, and any frame of 0.02 s or longer snaps straight to the target.
            this.transform.localScale = Vector3.Lerp(this.transform.localScale, targetScale, this._smoothTime * Time.deltaTime);
        }
    }
}
