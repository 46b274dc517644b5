/*
 * Provides two public hooks for a loot box: OnPlayJingle posts the jingle sound, and OnOpened
 * plays the main effect, emits _numRaysOnOpen rays and _numStarsOnOpen stars, and posts the
 * coin-hit sound twice.
 */
using UnityEngine;

public class LootBoxSounds : EvreNix {

  [SerializeField] ParticleSystem _mainVFX = null;
  [SerializeField] ParticleSystem _rayVFX = null;
  [SerializeField] ParticleSystem _starVFX = null;
  [SerializeField] int _numRaysOnOpen = 8;
  [SerializeField] int _numStarsOnOpen = 10;

  public void OnPlayJingle() {
    GameSounds.PostEvent(GameSound.SFX_Misc_LootBoxJingle, gameObject);
  }

  public void OnOpened() {
    _mainVFX.Play();
    _rayVFX.Emit(_numRaysOnOpen);
    _starVFX.Emit(_numStarsOnOpen);

    GameSounds.PostEvent(GameSound.SFX_Mode_CoinHit, gameObject);
    GameSounds.PostEvent(GameSound.SFX_Mode_CoinHit, gameObject);
  }
}
