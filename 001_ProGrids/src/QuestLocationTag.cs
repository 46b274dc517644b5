/*
 * Marks a quest location and reaches its child sub-location tags, gathered in Awake and again
 * lazily. Callers ask for a specific sub-location or a random Left/Right one.
 */
using System;
using UnityEngine;

public class QuestLocationTag : TagBase {
	[SerializeField] QuestLocation _location;
	bool _cachedTags;
	QuestSubLocationTag[] _subLocationTags;
	Biome _biome = Biome.None;

	public QuestLocation GetLocation() {
		return _location;
	}

	/// <summary>
	/// Uses the first case-split word of the location's enum name as a Biome name. Only a match is
	/// cached, so unmatched names are re-parsed and return None on every call.
	/// </summary>
	public Biome GetBiome() {
		if (_biome == Biome.None) {
			// We haven't determined it yet
			string split = WadeUtils.SplitByCase(_location.ToString())[0];
			if (Enum.IsDefined(typeof(Biome), split)) {
				_biome = (Biome) Enum.Parse(typeof(Biome), split);
			}
		}
		
		return _biome;
	}

	public QuestSubLocationTag[] GetSubLocationTags() {
		if (!_cachedTags) {
			_subLocationTags = GetComponentsInChildren<QuestSubLocationTag>();
			_cachedTags = _subLocationTags != null;
		}
		return _subLocationTags;
	}

	public bool InUse() {
		for (int i = 0; i < _subLocationTags.Length; i++) {
			if (_subLocationTags[i].GetSubLocation() != QuestSubLocation.Player1 && _subLocationTags[i].used) {
				return true;
			}
		}
		return false;
	}

	void Awake() {
		_subLocationTags = GetComponentsInChildren<QuestSubLocationTag>();
	}

	/// <summary>
	/// Random requires both Left and Right children: it flips a coin, switches sides if that one is
	/// used, and returns the other even if it is also used.
	/// </summary>
	public QuestSubLocationTag GetSubLocationTag(QuestSubLocation inSubLocation) {
		if (inSubLocation == QuestSubLocation.Random) {
			QuestSubLocationTag subLocationTag = GetSubLocationTag(WadeUtils.RBool() ? QuestSubLocation.Left : QuestSubLocation.Right);
			if (subLocationTag.used) {
				if (subLocationTag.GetSubLocation() == QuestSubLocation.Left) subLocationTag = GetSubLocationTag(QuestSubLocation.Right);
				else subLocationTag = GetSubLocationTag(QuestSubLocation.Left);
			}
			
			return subLocationTag;
		}

		for (int i = 0; i < GetSubLocationTags().Length; i++) {
			if (inSubLocation == _subLocationTags[i].GetSubLocation()) return _subLocationTags[i];
		}

		return null;
	}
}
