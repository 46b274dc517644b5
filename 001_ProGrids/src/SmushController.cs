/*
 * Sends a transform's world position to the renderer's material as _CenterPos every frame, in the
 * editor and in play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SmushController : EvreNix
{
    [SerializeField]
    Transform _centerPosTransform;

    void Update()
    {
        if (_centerPosTransform)
        {
            // In play mode, material gives this renderer its own copy; in edit mode,
            // sharedMaterial changes the asset without creating instances.
            Material material = Application.isPlaying ? renderer.material : renderer.sharedMaterial;
            if (material)
            {
                material.SetVector("_CenterPos", _centerPosTransform.position);
            }
        }
    }
}
