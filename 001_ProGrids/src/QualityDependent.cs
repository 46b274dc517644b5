/*
 * Deactivates its GameObject at Start when the current quality level falls outside the inclusive
 * range from _minQuality to _maxQuality.
 */
using UnityEngine;

public class QualityDependent : EvreNix
{
    private void Start()
    {
        int currentLevel = QualitySettings.GetQualityLevel();
        if(currentLevel < _minQuality || currentLevel > _maxQuality)
        {
            gameObject.SetActive(false);
        }
    }

    [SerializeField] private int _minQuality = 0;
    [SerializeField] private int _maxQuality = 4;
}
