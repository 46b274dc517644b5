/*
 * Plays a list of sounds on this object at Start, but only once GameManager has finished starting
 * up, and stops each one when the object is destroyed.
 */
using UnityEngine;

public class SceneAudio : EvreNix
{
    [SerializeField]
    GameSound[] _startSounds;

    void Start()
    {
        if (GameManager.finishedStartUp)
        {
            for (int i = 0; i < _startSounds.Length; i++)
            {
                GameSounds.PostEvent(_startSounds[i], gameObject);
            }
        }
    }

    protected virtual void OnDestroy()
    {
        for (int i = 0; i < _startSounds.Length; i++)
        {
            GameSounds.PostEvent(_startSounds[i], Fabric.EventAction.StopSound, gameObject);
        }
    }
}
