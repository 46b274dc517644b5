using System;
using UnityEngine;

/// <summary>
/// One thing a player can unlock: a hat from the hat shop, or a skin, character, arena or the
/// developer commentary from the unlock XP sequence. The unlock book lists them and the loot box
/// screen reveals them.
/// </summary>
[Serializable]
public class UnlockReward
{
	public UnlockType unlockType;
	public HatType hatType = HatType.None;
	public SkinData skinData;
	public GameScenes arena = GameScenes.None;

	/// <summary>
	/// How the reward is earned, shown under it in the unlock book.
	/// </summary>
	public string description = string.Empty;

	public UnlockReward(UnlockType inUnlockType, HatType inHatType)
	{
		unlockType = inUnlockType;
		hatType = inHatType;
		description = GetDescription(inUnlockType);
	}

	public UnlockReward(UnlockType inUnlockType, SkinData inSkinData)
	{
		unlockType = inUnlockType;
		skinData = inSkinData;
		description = GetDescription(inUnlockType);
	}

	/// <summary>
	/// An arena reward, or the commentary reward when no arena applies.
	/// </summary>
	public UnlockReward(UnlockType inUnlockType, GameScenes inArena)
	{
		unlockType = inUnlockType;
		arena = inArena;
		description = GetDescription(inUnlockType);
	}

	private static string GetDescription(UnlockType inUnlockType)
	{
		switch (inUnlockType)
		{
			case UnlockType.Hat:
				return "Roll for it at the Hat Shop!";
			case UnlockType.Commentary:
				return "Unlocked by filling the last unlock bar.";
			default:
				return "Unlocked by earning XP in matches.";
		}
	}

	/// <summary>
	/// The display name: the hat, skin or arena name split into words.
	/// </summary>
	public string GetName()
	{
		switch (unlockType)
		{
			case UnlockType.Hat:
				return WadeUtils.SplitIntoWordsByCase(hatType.ToString());
			case UnlockType.Skin:
			case UnlockType.Character:
				return skinData ? skinData.GetDisplayName() : string.Empty;
			case UnlockType.Arena:
				return LocUtils.Translate(WadeUtils.SplitIntoWordsByCase(arena.ToString()));
			case UnlockType.Commentary:
				return LocUtils.Translate("Developer Commentary");
		}

		return string.Empty;
	}

	/// <summary>
	/// The icon: the hat sprite or the skin portrait; arenas and commentary have none.
	/// </summary>
	public Sprite GetSprite()
	{
		switch (unlockType)
		{
			case UnlockType.Hat:
				return PlayerManager.DoesExist() ? PlayerManager.GetHatSprite(hatType) : null;
			case UnlockType.Skin:
			case UnlockType.Character:
				return skinData ? skinData.GetSprite() : null;
		}

		return null;
	}
}
