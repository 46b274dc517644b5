using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The save data that belongs to the game rather than to one player: the game-wide and adventure
/// stats, the menu settings, the commentary heard, and the unlock XP with everything it has
/// unlocked. Unlock XP fills one bar per level; each full bar earns the next reward of a fixed
/// sequence of characters, skins, arenas and, last, the developer commentary. A reward is earned
/// when its bar fills and handed out (unlocked) when the reward screen asks for it.
/// </summary>
[Serializable]
public class GameSave : ISaveable
{
	/// <summary>
	/// Characters playable from the start, each in its base skin.
	/// </summary>
	[SerializeField]
	private CharacterType[] _defaultCharacters = new CharacterType[]
	{
		CharacterType.Scout,
		CharacterType.Peck,
		CharacterType.Piotr,
		CharacterType.Jaws,
		CharacterType.Omnibus,
		CharacterType.Hedgie,
		CharacterType.Allie,
		CharacterType.Remmy,
	};

	/// <summary>
	/// XP for the first bar; each earned level adds the step, up to the cap. With 2500, 250 and
	/// 5000 the bars need 2500, 2750, 3000 … 5000.
	/// </summary>
	[SerializeField]
	private int _baseRequiredXP = 2500;
	[SerializeField]
	private int _requiredXPPerLevel = 250;
	[SerializeField]
	private int _maxRequiredXP = 5000;

	private StatGroup _globalStats = new StatGroup();
	private StatGroup _adventureStats = new StatGroup();
	private MenuSettings _settings = new MenuSettings();

	private int _unlockXP;
	/// <summary>
	/// Bars filled so far.
	/// </summary>
	private int _progressLevel;
	/// <summary>
	/// Rewards handed out so far; below _progressLevel while a reward waits for its screen.
	/// </summary>
	private int _claimedLevel;

	private List<CharacterType> _unlockedCharacters = new List<CharacterType>();
	private List<SkinType> _unlockedSkins = new List<SkinType>();
	private List<GameScenes> _unlockedArenas = new List<GameScenes>();
	private bool _commentaryUnlocked;
	private List<GameSound> _heardCommentary = new List<GameSound>();

	/// <summary>
	/// The order reward kinds are dealt in; a kind with nothing left is skipped.
	/// </summary>
	private static readonly UnlockType[] _unlockPattern = new UnlockType[]
	{
		UnlockType.Skin,
		UnlockType.Character,
		UnlockType.Skin,
		UnlockType.Arena,
	};

	/// <summary>
	/// The quick-play arenas after the stadium (AQUARIUM, always open), as the main menu's arena page
	/// and the hub's arena select list them; they are won through the sequence before the biome
	/// arenas.
	/// </summary>
	private static readonly GameScenes[] _unlockableQuickPlayArenas = new GameScenes[]
	{
		GameScenes.BUG_MUSEUM,
		GameScenes.JUNKYARD,
		GameScenes.TINY_TOKYO,
	};

	/// <summary>
	/// The biomes whose arenas are won through the sequence, in the order they are won.
	/// </summary>
	private static readonly Biome[] _unlockableBiomes = new Biome[]
	{
		Biome.Jungle,
		Biome.Sea,
		Biome.Desert,
		Biome.Hollywood,
	};

	public GameSave()
	{
		ResetUnlocks();
	}

	#region Stats
	public StatGroup GetGlobalStats()
	{
		return _globalStats;
	}

	public StatGroup GetAdventureStats()
	{
		return _adventureStats;
	}

	public float GetGlobalStat(GameStats inStat)
	{
		return _globalStats.GetStat(inStat);
	}

	public float GetAdventureStat(GameStats inStat)
	{
		return _adventureStats.GetStat(inStat);
	}

	/// <summary>
	/// Adds to the game-wide total and, while an adventure is being played, to the season's.
	/// </summary>
	public void UpdateStat(GameStats inStat, float inValue = 1)
	{
		_globalStats.UpdateStat(inStat, inValue);
		if (SausageSoccerPrefs.adventureMode)
		{
			_adventureStats.UpdateStat(inStat, inValue);
		}
	}
	#endregion // Stats

	#region Settings and commentary
	public MenuSettings GetSettings()
	{
		return _settings;
	}

	public bool IsCommentaryUnlocked()
	{
		return _commentaryUnlocked;
	}

	public bool HasHeardCommentary(GameSound commentarySound)
	{
		return _heardCommentary.Contains(commentarySound);
	}

	public void MarkCommentaryHeard(GameSound commentarySound)
	{
		if (!_heardCommentary.Contains(commentarySound))
		{
			_heardCommentary.Add(commentarySound);
		}
	}
	#endregion // Settings and commentary

	#region Unlocks
	public List<CharacterType> GetUnlockedCharacters()
	{
		List<CharacterType> characters = new List<CharacterType>();
		foreach (CharacterType character in Enum.GetValues(typeof(CharacterType)))
		{
			// Listed in enum order whatever order they were unlocked in.
			if (_unlockedCharacters.Contains(character))
			{
				characters.Add(character);
			}
		}

		return characters;
	}

	public bool IsCharacterUnlocked(CharacterType character)
	{
		return _unlockedCharacters.Contains(character);
	}

	public List<SkinType> GetUnlockedSkinTypes()
	{
		return new List<SkinType>(_unlockedSkins);
	}

	public bool IsSkinTypeUnlocked(SkinType skinType)
	{
		return _unlockedSkins.Contains(skinType);
	}

	/// <summary>
	/// The stadium arena is always open; the other quick-play arenas and the biome arenas follow as
	/// they are unlocked.
	/// </summary>
	public List<GameScenes> GetUnlockedArenas()
	{
		return new List<GameScenes>(_unlockedArenas);
	}

	/// <summary>
	/// Only the arenas of the unlock sequence can be locked; any other scene counts as unlocked.
	/// </summary>
	public bool IsArenaUnlocked(GameScenes arena)
	{
		return !GetUnlockableArenas().Contains(arena) || _unlockedArenas.Contains(arena);
	}

	/// <summary>
	/// The hub, plus every biome whose arena is unlocked.
	/// </summary>
	public List<Biome> GetUnlockedBiomes()
	{
		List<Biome> biomes = new List<Biome>() { Biome.Hub };
		for (int i = 0; i < _unlockedArenas.Count; i++)
		{
			Biome biome = AdventureManager.GetAssociatedBiome(_unlockedArenas[i]);
			if (biome != Biome.None && !biomes.Contains(biome))
			{
				biomes.Add(biome);
			}
		}

		return biomes;
	}

	public int GetRequiredXP()
	{
		return Mathf.Min(_baseRequiredXP + _requiredXPPerLevel * _progressLevel, _maxRequiredXP);
	}

	/// <summary>
	/// How full the current bar is, 0 to 1. It reads 0 right after a bar fills.
	/// </summary>
	public float GetCurrentXPRatio()
	{
		return (float)_unlockXP / GetRequiredXP();
	}

	public int GetProgressLevel()
	{
		return _progressLevel;
	}

	/// <summary>
	/// The number of rewards in the sequence, so GetProgressLevel over it is the share earned.
	/// </summary>
	public int GetMaxProgressLevel()
	{
		return GetUnlockSequence().Count;
	}

	/// <summary>
	/// Adds XP to the current bar. When the bar fills, the next reward is earned, the bar starts
	/// again from zero and the XP left over is returned for the next bar. Once every reward is
	/// earned no XP is taken and 0 is returned.
	/// </summary>
	public int AddUnlockXP(int experience)
	{
		if (experience <= 0 || GetEarnableCount() <= 0)
		{
			return 0;
		}

		int neededXP = GetRequiredXP() - _unlockXP;
		if (experience >= neededXP)
		{
			_unlockXP = 0;
			_progressLevel++;
			return experience - neededXP;
		}

		_unlockXP += experience;
		return 0;
	}

	/// <summary>
	/// With requireEarned, true while an earned reward waits to be handed out; without, true while
	/// any reward of the sequence is still locked.
	/// </summary>
	public bool HasNextUnlock(bool requireEarned = true)
	{
		int lockedCount = GetLockedSequence().Count;
		if (requireEarned)
		{
			return _claimedLevel < _progressLevel && lockedCount > 0;
		}

		return lockedCount > 0;
	}

	/// <summary>
	/// Hands out the next earned reward: unlocks it, counts it in the stats and returns it. Null
	/// when no earned reward is waiting.
	/// </summary>
	public UnlockReward GetNextUnlock()
	{
		if (!HasNextUnlock())
		{
			return null;
		}

		KeyValuePair<UnlockType, int> entry = GetLockedSequence()[0];
		_claimedLevel++;

		UnlockReward reward = null;
		switch (entry.Key)
		{
			case UnlockType.Character:
			{
				CharacterType character = (CharacterType)entry.Value;
				SkinType baseSkin = GetBaseSkin(character);
				_unlockedCharacters.Add(character);
				if (!_unlockedSkins.Contains(baseSkin))
				{
					_unlockedSkins.Add(baseSkin);
				}
				UpdateStat(GameStats.CharactersUnlocked);
				reward = new UnlockReward(UnlockType.Character, FindSkinData(baseSkin));
				break;
			}
			case UnlockType.Skin:
			{
				SkinType skinType = (SkinType)entry.Value;
				_unlockedSkins.Add(skinType);
				UpdateStat(GameStats.SkinsUnlocked);
				reward = new UnlockReward(UnlockType.Skin, FindSkinData(skinType));
				break;
			}
			case UnlockType.Arena:
			{
				GameScenes arena = (GameScenes)entry.Value;
				_unlockedArenas.Add(arena);
				UpdateStat(GameStats.ArenasUnlocked);
				reward = new UnlockReward(UnlockType.Arena, arena);
				break;
			}
			case UnlockType.Commentary:
			{
				_commentaryUnlocked = true;
				reward = new UnlockReward(UnlockType.Commentary, GameScenes.None);
				break;
			}
		}

		UpdateStat(GameStats.NonHatsUnlocked);
		UpdateStat(GameStats.AnythingsUnlocked);
		return reward;
	}

	/// <summary>
	/// Rewards still to be earned: the locked ones less those earned and not yet handed out.
	/// </summary>
	private int GetEarnableCount()
	{
		return GetLockedSequence().Count - Mathf.Max(0, _progressLevel - _claimedLevel);
	}

	/// <summary>
	/// The whole reward sequence, unlocked entries included. Skin and character rewards are kept
	/// only for skins the player manager has data for, when it exists, so every reward can be
	/// shown.
	/// </summary>
	private List<KeyValuePair<UnlockType, int>> GetUnlockSequence()
	{
		List<CharacterType> characterRewards = new List<CharacterType>();
		foreach (CharacterType character in Enum.GetValues(typeof(CharacterType)))
		{
			if (character != CharacterType.None && Array.IndexOf(_defaultCharacters, character) < 0 && HasSkinData(GetBaseSkin(character)))
			{
				characterRewards.Add(character);
			}
		}

		List<SkinType> skinRewards = new List<SkinType>();
		foreach (SkinType skinType in Enum.GetValues(typeof(SkinType)))
		{
			if (skinType != SkinType.None && GetSkinCharacter(skinType) != CharacterType.None && !IsBaseSkin(skinType) && HasSkinData(skinType))
			{
				skinRewards.Add(skinType);
			}
		}

		List<GameScenes> arenaRewards = GetUnlockableArenas();

		// A skin is dealt only once its character is playable, counting characters dealt earlier.
		List<CharacterType> playableCharacters = new List<CharacterType>(_defaultCharacters);
		List<KeyValuePair<UnlockType, int>> sequence = new List<KeyValuePair<UnlockType, int>>();
		bool dealtAny = true;
		while (dealtAny)
		{
			dealtAny = false;
			for (int i = 0; i < _unlockPattern.Length; i++)
			{
				switch (_unlockPattern[i])
				{
					case UnlockType.Skin:
						int skinIndex = skinRewards.FindIndex(skin => playableCharacters.Contains(GetSkinCharacter(skin)));
						if (skinIndex >= 0)
						{
							sequence.Add(new KeyValuePair<UnlockType, int>(UnlockType.Skin, (int)skinRewards[skinIndex]));
							skinRewards.RemoveAt(skinIndex);
							dealtAny = true;
						}
						break;
					case UnlockType.Character:
						if (characterRewards.Count > 0)
						{
							sequence.Add(new KeyValuePair<UnlockType, int>(UnlockType.Character, (int)characterRewards[0]));
							playableCharacters.Add(characterRewards[0]);
							characterRewards.RemoveAt(0);
							dealtAny = true;
						}
						break;
					case UnlockType.Arena:
						if (arenaRewards.Count > 0)
						{
							sequence.Add(new KeyValuePair<UnlockType, int>(UnlockType.Arena, (int)arenaRewards[0]));
							arenaRewards.RemoveAt(0);
							dealtAny = true;
						}
						break;
				}
			}
		}

		sequence.Add(new KeyValuePair<UnlockType, int>(UnlockType.Commentary, 0));
		return sequence;
	}

	/// <summary>
	/// The entries of the sequence not unlocked yet, in sequence order.
	/// </summary>
	private List<KeyValuePair<UnlockType, int>> GetLockedSequence()
	{
		List<KeyValuePair<UnlockType, int>> locked = GetUnlockSequence();
		locked.RemoveAll(IsUnlocked);
		return locked;
	}

	private bool IsUnlocked(KeyValuePair<UnlockType, int> entry)
	{
		switch (entry.Key)
		{
			case UnlockType.Character:
				return _unlockedCharacters.Contains((CharacterType)entry.Value);
			case UnlockType.Skin:
				return _unlockedSkins.Contains((SkinType)entry.Value);
			case UnlockType.Arena:
				return _unlockedArenas.Contains((GameScenes)entry.Value);
			case UnlockType.Commentary:
				return _commentaryUnlocked;
		}

		return true;
	}

	private static List<GameScenes> GetUnlockableArenas()
	{
		List<GameScenes> arenas = new List<GameScenes>(_unlockableQuickPlayArenas);
		for (int i = 0; i < _unlockableBiomes.Length; i++)
		{
			arenas.Add(AdventureManager.GetBiomeAssociatedArena(_unlockableBiomes[i]));
		}

		return arenas;
	}

	/// <summary>
	/// The skin named after the character, e.g. Scout for Scout.
	/// </summary>
	private static SkinType GetBaseSkin(CharacterType character)
	{
		SkinType skinType;
		return Enum.TryParse(character.ToString(), out skinType) ? skinType : SkinType.None;
	}

	private static bool IsBaseSkin(SkinType skinType)
	{
		return Enum.IsDefined(typeof(CharacterType), skinType.ToString());
	}

	/// <summary>
	/// Skin names start with their character's name, e.g. BonBonOrange is BonBon's. The longest
	/// matching name wins.
	/// </summary>
	private static CharacterType GetSkinCharacter(SkinType skinType)
	{
		string skinName = skinType.ToString();
		CharacterType found = CharacterType.None;
		int foundLength = 0;
		foreach (CharacterType character in Enum.GetValues(typeof(CharacterType)))
		{
			string characterName = character.ToString();
			if (character != CharacterType.None && characterName.Length > foundLength && skinName.StartsWith(characterName, StringComparison.Ordinal))
			{
				found = character;
				foundLength = characterName.Length;
			}
		}

		return found;
	}

	private static bool HasSkinData(SkinType skinType)
	{
		return skinType != SkinType.None && (!PlayerManager.DoesExist() || PlayerManager.GetSkinData(skinType) != null);
	}

	private static SkinData FindSkinData(SkinType skinType)
	{
		return PlayerManager.DoesExist() ? PlayerManager.GetSkinData(skinType) : null;
	}

	/// <summary>
	/// Back to a fresh game: no XP, the default characters in their base skins and the stadium
	/// arena.
	/// </summary>
	private void ResetUnlocks()
	{
		_unlockXP = 0;
		_progressLevel = 0;
		_claimedLevel = 0;
		_commentaryUnlocked = false;
		_unlockedCharacters.Clear();
		_unlockedSkins.Clear();
		_unlockedArenas.Clear();
		for (int i = 0; i < _defaultCharacters.Length; i++)
		{
			_unlockedCharacters.Add(_defaultCharacters[i]);
			_unlockedSkins.Add(GetBaseSkin(_defaultCharacters[i]));
		}
		_unlockedArenas.Add(GameScenes.AQUARIUM);
	}
	#endregion // Unlocks

	#region Save
	/// <summary>
	/// Drops all progress: stats, unlocks, XP and heard commentary. Settings are kept.
	/// </summary>
	public void Clear()
	{
		_globalStats.Clear();
		_adventureStats.Clear();
		_heardCommentary.Clear();
		ResetUnlocks();
	}

	public void Save(JSONNode node)
	{
		node["GameSave"]["UnlockXP"].AsInt = _unlockXP;
		node["GameSave"]["ProgressLevel"].AsInt = _progressLevel;
		node["GameSave"]["ClaimedLevel"].AsInt = _claimedLevel;
		node["GameSave"]["CommentaryUnlocked"].AsBool = _commentaryUnlocked;

		for (int i = 0; i < _unlockedCharacters.Count; i++)
		{
			node["GameSave"]["UnlockedCharacters"][i] = _unlockedCharacters[i].ToString();
		}

		for (int i = 0; i < _unlockedSkins.Count; i++)
		{
			node["GameSave"]["UnlockedSkins"][i] = _unlockedSkins[i].ToString();
		}

		for (int i = 0; i < _unlockedArenas.Count; i++)
		{
			node["GameSave"]["UnlockedArenas"][i] = _unlockedArenas[i].ToString();
		}

		for (int i = 0; i < _heardCommentary.Count; i++)
		{
			node["GameSave"]["HeardCommentary"][i] = _heardCommentary[i].ToString();
		}

		int statInd = 0;
		foreach (KeyValuePair<int, float> statKVP in _globalStats.GetStats())
		{
			node["GameSave"]["GlobalStats"][statInd]["Stat"].AsInt = statKVP.Key;
			node["GameSave"]["GlobalStats"][statInd++]["Value"].AsFloat = statKVP.Value;
		}

		statInd = 0;
		foreach (KeyValuePair<int, float> statKVP in _adventureStats.GetStats())
		{
			node["GameSave"]["AdventureStats"][statInd]["Stat"].AsInt = statKVP.Key;
			node["GameSave"]["AdventureStats"][statInd++]["Value"].AsFloat = statKVP.Value;
		}

		_settings.Save(node);
	}

	/// <summary>
	/// Replaces the progress with the saved one; without a saved game part the defaults stay.
	/// Saved unlocks are added to the defaults, and names that no longer match an enum value are
	/// skipped.
	/// </summary>
	public void Load(JSONNode node)
	{
		_globalStats = new StatGroup();
		_adventureStats = new StatGroup();
		_heardCommentary.Clear();
		ResetUnlocks();

		JSONNode saveNode = node["GameSave"];
		_unlockXP = saveNode["UnlockXP"].AsInt;
		_progressLevel = saveNode["ProgressLevel"].AsInt;
		_claimedLevel = Mathf.Min(saveNode["ClaimedLevel"].AsInt, _progressLevel);
		_commentaryUnlocked = saveNode["CommentaryUnlocked"].AsBool;

		for (int i = 0; i < saveNode["UnlockedCharacters"].Count; i++)
		{
			string s = saveNode["UnlockedCharacters"][i];
			if (Enum.IsDefined(typeof(CharacterType), s) && !_unlockedCharacters.Contains((CharacterType)Enum.Parse(typeof(CharacterType), s)))
			{
				_unlockedCharacters.Add((CharacterType)Enum.Parse(typeof(CharacterType), s));
			}
		}

		for (int i = 0; i < saveNode["UnlockedSkins"].Count; i++)
		{
			string s = saveNode["UnlockedSkins"][i];
			if (Enum.IsDefined(typeof(SkinType), s) && !_unlockedSkins.Contains((SkinType)Enum.Parse(typeof(SkinType), s)))
			{
				_unlockedSkins.Add((SkinType)Enum.Parse(typeof(SkinType), s));
			}
		}

		for (int i = 0; i < saveNode["UnlockedArenas"].Count; i++)
		{
			string s = saveNode["UnlockedArenas"][i];
			if (Enum.IsDefined(typeof(GameScenes), s) && !_unlockedArenas.Contains((GameScenes)Enum.Parse(typeof(GameScenes), s)))
			{
				_unlockedArenas.Add((GameScenes)Enum.Parse(typeof(GameScenes), s));
			}
		}

		for (int i = 0; i < saveNode["HeardCommentary"].Count; i++)
		{
			string s = saveNode["HeardCommentary"][i];
			if (Enum.IsDefined(typeof(GameSound), s))
			{
				MarkCommentaryHeard((GameSound)Enum.Parse(typeof(GameSound), s));
			}
		}

		for (int i = 0; i < saveNode["GlobalStats"].Count; i++)
		{
			JSONNode stat = saveNode["GlobalStats"][i];
			_globalStats.UpdateStat((GameStats)stat["Stat"].AsInt, stat["Value"].AsFloat);
		}

		for (int i = 0; i < saveNode["AdventureStats"].Count; i++)
		{
			JSONNode stat = saveNode["AdventureStats"][i];
			_adventureStats.UpdateStat((GameStats)stat["Stat"].AsInt, stat["Value"].AsFloat);
		}

		_settings.Load(node);
	}
	#endregion // Save
}
