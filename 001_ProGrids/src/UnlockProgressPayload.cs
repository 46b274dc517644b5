/*
 * Exposes one inspector-assigned particle system, used for a progress-fill effect, through a
 * getter.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnlockProgressPayload : EvreNix
{
    [SerializeField]
    private ParticleSystem _progressFillVFX;

    public ParticleSystem GetProgressFillVFX()
    {
        return _progressFillVFX;
    }
}
