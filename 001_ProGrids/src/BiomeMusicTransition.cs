/*
 * When the lead player enters this trigger, switches the overworld music to this component's biome
 * track. It stops the other overworld tracks and seeks the new one, so all biomes share one
 * timeline measured from Start. It also stops its own track, if playing, when disabled.
 */
using UnityEngine;

public class BiomeMusicTransition : EvreNix
{
    [SerializeField] GameSound _biomeMusic = GameSound.NONE;
    [SerializeField] AudioClip _loadClipOnStart;

    float _startTime;
    float _songLength = 38.4f;
    GameSound[] _musicToOverride = { GameSound.Music_OverworldHub, GameSound.Music_OverworldJungle, GameSound.Music_OverworldBeach, GameSound.Music_OverworldDesert, GameSound.Music_OverworldHollywood };

    void Start()
    {
        // Pre-load audio clip as soon as the game scene is fully loaded
        if (_loadClipOnStart && _loadClipOnStart.loadState == AudioDataLoadState.Unloaded)
        {
            _loadClipOnStart.LoadAudioData();
        }

        _startTime = Time.realtimeSinceStartup;
        // The 38.4 default is replaced here by the overworld song's length, so seeking uses the
        // real loop length once Start has run.
        _songLength = Tweakables.Audio.GetSceneSongClip(GameScenes.Overworld).length;
    }

    void OnTriggerEnter(Collider other)
    {
        if (PlayerManager.GetLeadPlayer().GetPhysics().ContainsRB(other.attachedRigidbody))
        {
            TransitionTo();
        }
    }

    public void TransitionTo()
    {
        StopAllCoroutines();

        for (int i = 0; i < _musicToOverride.Length; i++)
        {
            // The biome's own track is skipped, so re-entering the same trigger does not cut it
            // off.
            if (_musicToOverride[i] != _biomeMusic && GameSounds.IsEventActive(_musicToOverride[i]))
            {
                GameSounds.PostMusicEvent(_musicToOverride[i], Fabric.EventAction.StopSound);
            }
        }

        float seek = Time.realtimeSinceStartup - _startTime;
        // Example: with a 38.4 s loop and 100 s elapsed, Repeat gives 23.2 s. realtimeSinceStartup
        // keeps counting while Time.timeScale is zero.
        seek = Mathf.Repeat(seek, _songLength);

        GameSounds.PostMusicEvent(_biomeMusic);
        GameSounds.PostMusicEvent(_biomeMusic, Fabric.EventAction.SeekSound, seek);
    }

    public void FadeOutAll()
    {
        // Unlike TransitionTo, this also stops the biome's own track when that track is in the
        // list.
        for (int i = 0; i < _musicToOverride.Length; i++)
        {
            if (GameSounds.IsEventActive(_musicToOverride[i]))
            {
                GameSounds.PostMusicEvent(_musicToOverride[i], Fabric.EventAction.StopSound);
            }
        }
    }

    void OnDisable()
    {
        if (GameSounds.IsEventActive(_biomeMusic))
        {
            GameSounds.PostMusicEvent(_biomeMusic, Fabric.EventAction.StopSound);
        }
    }
}
