/*
 * Posts one sound on this object, either once at Awake or on every enable as chosen in the
 * inspector; GameSound.NONE disables both paths.
 */
using UnityEngine;

public class SpawnSound : EvreNix
{
    [SerializeField] GameSound _sound = GameSound.NONE;
    [SerializeField] TriggerType _soundTrigger = TriggerType.OnEnable;

    void Awake()
    {
        if (_sound != GameSound.NONE && _soundTrigger == TriggerType.Awake)
        {
            GameSounds.PostEvent(_sound, gameObject);
        }
    }

    void OnEnable()
    {
        // Runs each time the component is enabled, so reactivating the object replays the sound.
        if (_sound != GameSound.NONE && _soundTrigger == TriggerType.OnEnable)
        {
            GameSounds.PostEvent(_sound, gameObject);
        }
    }

    enum TriggerType
    {
        Awake,
        OnEnable
    }
}
