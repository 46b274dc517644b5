/*
 * Plays one of three hit sounds chosen by impact speed. Awake derives medium and soft variants by
 * swapping "Hard" in the hit event's enum name, and leaves a variant NONE when no such member
 * exists. PlayHitSound picks the tier and sets its volume from an eased position within
 * _hitForceRange.
 */
using Fabric;
using System;
using UnityEngine;

public class MultiHitInstrument : HitInstrument
{
	private GameSound _mediumHitEvent = GameSound.NONE;

	private GameSound _softHitEvent = GameSound.NONE;

	[SerializeField]
	private float _minMediumSpeed = 3f;

	[SerializeField]
	private float _minHardSpeed = 5f;

	protected override void Awake()
	{
		if (_hitEvent != GameSound.NONE)
		{
			// If the name has no "Hard", Replace returns it unchanged, which is defined, so that
			// tier reuses _hitEvent.
			string text = _hitEvent.ToString().Replace("Hard", "Medium");
			if (Enum.IsDefined(typeof(GameSound), text))
			{
				_mediumHitEvent = (GameSound)Enum.Parse(typeof(GameSound), text);
			}
			string text2 = _hitEvent.ToString().Replace("Hard", "Soft");
			if (Enum.IsDefined(typeof(GameSound), text2))
			{
				_softHitEvent = (GameSound)Enum.Parse(typeof(GameSound), text2);
			}
		}
		base.Awake();
	}

	protected override void PlayHitSound(float relativeVelocityMagnitude, PlayerSausage sausage)
	{
		float x = _hitForceRange.InverseLerp(relativeVelocityMagnitude);
		float num = Tweakables.Common.easeInCurve.Evaluate(x);
		GameSound hitEvent = GameSound.NONE;
		// Speeds above _minHardSpeed give hard, above _minMediumSpeed give medium, and anything
		// else gives soft. Both tests are strict, so exactly 5 plays medium. A tier left at NONE
		// plays nothing.
		hitEvent = ((!(relativeVelocityMagnitude > _minHardSpeed)) ? ((!(relativeVelocityMagnitude > _minMediumSpeed)) ? _softHitEvent : _mediumHitEvent) : _hitEvent);
		if (hitEvent != GameSound.NONE)
		{
			GameSounds.PostEvent(hitEvent, sausage.gameObject);
			GameSounds.PostEvent(hitEvent, EventAction.SetVolume, num, sausage.gameObject);
			GameSounds.PostEvent(hitEvent, EventAction.SetPitch, 1f * _pitchMod, sausage.gameObject);
		}
	}
}
