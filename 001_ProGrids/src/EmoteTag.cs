/*
 * Drives one emote's particle effect beside a player's head. Start caches the root particle
 * system, every particle system in the hierarchy and the owning Player, so Play and Stop need
 * Start to have run. Play sets looping on each system, starts the root, pushes head-shake and
 * optional eye-blend requests into the player's lenses with this tag as context, and posts a 2D
 * sound; Stop stops the effects and removes those requests by the same context.
 */
using System;
using UnityEngine;

//vfxs for emotes next to player head
//player emote refrences these vfxs

public class EmoteTag : TagBase
{
    [SerializeField] EmoteType _emote;
    [SerializeField] float _shakeForce = 0.3f;
    [HideInInspector]
    [SerializeField]
    bool _useEyeBlend;
    [HideInInspector]
    [SerializeField]
    float _eyeBlend;

    ParticleSystem _rootVFX;
    ParticleSystem[] _vfxs;
    Player _player;

    public EmoteType GetEmote()
    {
        return _emote;
    }

    public float GetShakeForce()
    {
        return _shakeForce;
    }

    public bool GetUseEyeBlend()
    {
        return _useEyeBlend;
    }

    public float GetEyeBlend()
    {
        return _eyeBlend;
    }

    public ParticleSystem GetRootVFX()
    {
        return _rootVFX;
    }

    PlayerPayload GetPayload()
    {
        return _player.GetPayload();
    }

    PlayerAIInput GetAIInput()
    {
        // The cast yields null when the player's input is not a PlayerAIInput, and Play and Stop
        // check for that before using the head-swing lens.
        return _player.GetInput() as PlayerAIInput;
    }

    void Start()
    {
        _rootVFX = GetComponent<ParticleSystem>();
        _vfxs = GetComponentsInChildren<ParticleSystem>();
        _player = GetComponentInParent<Player>();
    }

    public void Play(bool loop)
    {
        for(int i = 0; i < _vfxs.Length; i++)
        {
            var vfxMain = _vfxs[i].main;
            vfxMain.loop = loop;
        }
        _rootVFX.Play();

        var aiInput = GetAIInput();
        if (aiInput)
        {
            aiInput.headSwingScaleLens.AddRequest(new LensHandle<float>(this, GetShakeForce()));
        }

        if (GetUseEyeBlend())
        {

            GetPayload().GetPlayer().eyeBlendLens.AddRequest(new LensHandle<float>(this, GetEyeBlend()));
        }

        // The sound is looked up by name: the GameSound member called "SFX_UI_Emote_" plus the
        // EmoteType member's name; Enum.Parse throws when no such member exists.
        GameSound sound = (GameSound)Enum.Parse(typeof(GameSound), "SFX_UI_Emote_" + GetEmote().ToString());
        GameSounds.PostEvent2D(sound, Fabric.EventAction.PlaySound);
    }

    public void Stop()
    {
        _rootVFX.Stop(true);
        var aiInput = GetAIInput();
        if(aiInput)
            aiInput.headSwingScaleLens.RemoveRequestsWithContext(this);

        GetPayload().GetPlayer().eyeBlendLens.RemoveRequestsWithContext(this);
    }
}
