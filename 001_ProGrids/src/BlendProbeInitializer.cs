using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Updates attached renderer shared material to receive light probes.
/// </summary>
[ExecuteInEditMode]
public class BlendProbeInitializer : EvreNix
{
    void Awake()
    {
        UpdateMaterial();
    }

    void OnValidate()
    {
        UpdateMaterial();
    }

    void UpdateMaterial()
    {
        // Writes to the shared material, so every renderer using it gets the value. In the editor,
        // the change is stored on the asset.
        if (renderer.sharedMaterial)
        {
            // Any probe mode other than Off counts as lit.
            float isLit = (renderer.lightProbeUsage == LightProbeUsage.Off ? 0f : 1f);
            renderer.sharedMaterial.SetFloat("_UseProbes", isLit);
        }
    }
}
