/*
 * Raises the StartedBand stat when every instrument group is hit within a short window. Hit
 * callbacks are subscribed only on platforms that support achievements. Each hit updates
 * _recentHits. When the count reaches 2 plus the other instruments (one slot for drums, one for
 * piano, and one for each other instrument), the stat is updated and a cooldown starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartBandAchievement : EvreNix
{
	private struct InstrumentHit
	{
		/// <summary>
		/// For drums and piano, this holds the latest key hit in that group.
		/// </summary>
		public Hittable hittable;

		public float hitTime;

		public InstrumentHit(Hittable inHittable, float inHitTime)
		{
			hittable = inHittable;
			hitTime = inHitTime;
		}
	}

	private float _setStatTime;

	[SerializeField]
	private List<Hittable> _drumHittables = new List<Hittable>();

	[SerializeField]
	private List<Hittable> _pianoHittables = new List<Hittable>();

	[SerializeField]
	private List<Hittable> _otherInstrumentHittables = new List<Hittable>();

	private float _setStatCooldown = 10f;

	private float _maxRecentHitTime = 1f;

	private List<InstrumentHit> _recentHits = new List<InstrumentHit>();

	private void OnEnable()
	{
		// Returning here subscribes nothing. Removing handlers that were never added in OnDisable
		// leaves the events unchanged.
		if (!Singleton<PlatformServices>.DoesExist() || !PlatformServices.CurrentPlatform.SupportsAchievements())
		{
			return;
		}
		for (int i = 0; i < _drumHittables.Count; i++)
		{
			_drumHittables[i].HitCallback += OnHitInstrument;
		}
		for (int j = 0; j < _pianoHittables.Count; j++)
		{
			_pianoHittables[j].HitCallback += OnHitInstrument;
		}
		for (int k = 0; k < _otherInstrumentHittables.Count; k++)
		{
			_otherInstrumentHittables[k].HitCallback += OnHitInstrument;
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < _drumHittables.Count; i++)
		{
			_drumHittables[i].HitCallback -= OnHitInstrument;
		}
		for (int j = 0; j < _pianoHittables.Count; j++)
		{
			_pianoHittables[j].HitCallback -= OnHitInstrument;
		}
		for (int k = 0; k < _otherInstrumentHittables.Count; k++)
		{
			_otherInstrumentHittables[k].HitCallback -= OnHitInstrument;
		}
	}

	private void OnHitInstrument(Hittable hittable, Vector3 hitPos)
	{
		// During the 10s cooldown, hits are ignored and not recorded.
		if (Time.time < _setStatTime + _setStatCooldown)
		{
			return;
		}
		bool flag = _drumHittables.Contains(hittable);
		bool flag2 = _pianoHittables.Contains(hittable);
		bool flag3 = false;
		// All drums share one slot and all piano keys share one. A hit replaces that group's
		// entry. Other instruments each get their own slot. Entries older than _maxRecentHitTime
		// are dropped on every hit.
		for (int i = 0; i < _recentHits.Count; i++)
		{
			// An entry at 10.0 that is seen at 11.2 is 1.2 old and is dropped. An entry exactly
			// 1.0 old is kept.
			if (Time.time - _recentHits[i].hitTime > _maxRecentHitTime)
			{
				_recentHits.RemoveAt(i--);
				continue;
			}
			if (flag)
			{
				if (_drumHittables.Contains(_recentHits[i].hittable))
				{
					flag3 = true;
					_recentHits[i] = new InstrumentHit(hittable, Time.time);
				}
			}
			else if (flag2)
			{
				if (_pianoHittables.Contains(_recentHits[i].hittable))
				{
					flag3 = true;
					_recentHits[i] = new InstrumentHit(hittable, Time.time);
				}
			}
			else if (hittable == _recentHits[i].hittable)
			{
				flag3 = true;
				_recentHits[i] = new InstrumentHit(hittable, Time.time);
			}
		}
		if (!flag3)
		{
			_recentHits.Add(new InstrumentHit(hittable, Time.time));
		}
		// With three other instruments, five slots must be filled, each hit within a second of the
		// current one.
		if (_recentHits.Count == 2 + _otherInstrumentHittables.Count)
		{
			if (Singleton<PlatformServices>.DoesExist())
			{
				PlatformServices.GetGameSave().UpdateStat(GameStats.StartedBand, 1f);
			}
			// The cooldown starts here. The list is cleared so the next award needs fresh hits.
			_setStatTime = Time.time;
			_recentHits.Clear();
		}
	}
}
