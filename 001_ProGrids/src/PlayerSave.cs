/*
 * Holds one named player's persistent data (unlocked and worn hats, last worn hat, hat coins,
 * gameplay stats and controller rebinds) and writes it into, or reads it from, a SimpleJSON tree
 * under node["Players"][name]. Save writes each collection as an indexed array, with stats and
 * controls stored as key/value pairs. Load replays those arrays through UnlockHat, SetHatWorn,
 * StatGroup.UpdateStat and the rebind map's indexer, so saved data is merged into the defaults the
 * field initializers set. The name is the JSON key, so it must be set by a constructor before Save
 * or Load runs.
 */
using System;   
using System.Collections.Generic;
using InControl;
using UnityEngine;

[Serializable]
public class PlayerSave : ISaveable {
	public const int DefaultNumHats = 3;
    
    /// <summary>
    /// Used as the key under "Players"; IsValid rejects an empty name.
    /// </summary>
    [SerializeField] private string _name = string.Empty;
	/// <summary>
	/// A fresh save starts with four entries including None, so GetNumHatUnlocks reports 3.
	/// </summary>
	private List<int> _unlockedHats = new List<int>(5){
		(int) HatType.None,
		(int) HatType.TopHat,
		(int) HatType.CaptainsHat,
		(int) HatType.Bowler
	};

	/// <summary>
	/// Starts empty; the capacity is only a sizing hint.
	/// </summary>
	private List<int> _wornHats = new List<int>(DefaultNumHats);
	public HatType lastWornHat = HatType.None;
	public int hatCoins = 0;

	// we use ints because it is easier to save in json
    private static readonly Dictionary<int, int>  DefaultRebindMap = new Dictionary<int, int>(16) {
		{(int)PlayerInput.InputType.MoveX, (int)InputControlType.LeftStickLeft},
		{(int)PlayerInput.InputType.MoveX2, (int)InputControlType.LeftStickRight},
		{(int)PlayerInput.InputType.MoveY, (int)InputControlType.LeftStickUp},
		{(int)PlayerInput.InputType.MoveY2, (int)InputControlType.LeftStickDown},
		{(int)PlayerInput.InputType.SwingX, (int)InputControlType.RightStickLeft},
		{(int)PlayerInput.InputType.SwingX2, (int)InputControlType.RightStickRight},
		{(int)PlayerInput.InputType.SwingY, (int)InputControlType.RightStickUp},
		{(int)PlayerInput.InputType.SwingY2, (int)InputControlType.RightStickDown},
		{(int)PlayerInput.InputType.Jump, (int)InputControlType.Action1},
		{(int)PlayerInput.InputType.Jump2, (int)InputControlType.Action2},
		{(int)PlayerInput.InputType.Dash, (int)InputControlType.Action3},
		{(int)PlayerInput.InputType.Dash2, (int)InputControlType.Action4},
		{(int)PlayerInput.InputType.Lift, (int)InputControlType.RightTrigger},
		{(int)PlayerInput.InputType.Drop, (int)InputControlType.LeftTrigger},
		{(int)PlayerInput.InputType.Pause, (int)InputControlType.Command}
    };
    
	/// <summary>
	/// Copied so that rebinding never alters the shared static defaults.
	/// </summary>
	private Dictionary<int, int> _controlsRebindMap = new Dictionary<int, int>(DefaultRebindMap);
    
	private StatGroup _allStats = new StatGroup();

    /// <summary>
    /// Deep-copies the lists and the rebind map, and rebuilds stats by replaying each key/value
    /// into a new StatGroup, so the two saves share no collections; only the name differs.
    /// </summary>
    public PlayerSave(PlayerSave otherSave, string name) {
        this._unlockedHats = new List<int>(otherSave._unlockedHats);
        this._wornHats = new List<int>(otherSave._wornHats);
        
        this.lastWornHat = otherSave.lastWornHat;
        this.hatCoins = otherSave.hatCoins;
        this._allStats = new StatGroup();
        foreach (var statKVP in otherSave._allStats.GetStats()) {
            this._allStats.UpdateStat((GameStats)statKVP.Key, statKVP.Value);
        }
        this._controlsRebindMap = new Dictionary<int, int>(otherSave._controlsRebindMap);
        this._name = name;
    }
    
    /// <summary>
    /// All other fields keep their initializer defaults.
    /// </summary>
    public PlayerSave(string name){
        this._name = name;
    }

    public string GetName(){
	    return _name;
    }

    /// <summary>
    /// Lets callers write `if (save)` as a null test.
    /// </summary>
    public static implicit operator bool(PlayerSave playerSave) {
        return playerSave != null;
    }
    
    public static bool IsValid(PlayerSave save) {
        return save != null && save._name != string.Empty && save._unlockedHats != null && save._wornHats != null;
    }

	//---------------------------------------------
	// HATS
	//---------------------------------------------
    
	public List<int> GetUnlockedHats() {
		// Returns the live list, so caller changes alter this save.
		return this._unlockedHats;
	}

	public bool IsHatUnlocked(HatType hatType) {
		return this._unlockedHats.Contains((int) hatType);
	}

	public bool UnlockHat(HatType hatType) {
        // HatType.Random is never stored; returns true only when the hat was newly added.
        if (hatType != HatType.Random && !IsHatUnlocked(hatType)) {
            this._unlockedHats.Add((int) hatType);
			return true;
		}
		return false;
	}
	
	public bool HasWornHat(HatType hatType) {
		return this._wornHats.Contains((int) hatType);
	}

	public void SetHatWorn(HatType hatType) {
		if (hatType != HatType.Random && !HasWornHat(hatType)) {
			this._wornHats.Add((int) hatType);
		}
	}

	public int GetNumHatUnlocks() {
		// A fresh save has 4 entries, giving 3 unlocks.
		return this._unlockedHats.Count - 1;  //  1 for HatType.None
	}

	public bool AllHatsUnlocked() {
		// If HatType has N values, a full set is N-1 stored entries, since Random is never stored;
		// N-2 entries also count when only Bowler is missing.
		var enumLength = Enum.GetValues(typeof(HatType)).Length;
		
		// check for bowler unlock since this one is store only
		return this._unlockedHats.Count == enumLength - 1 ||
		       this._unlockedHats.Count == enumLength - 2 && !this.IsHatUnlocked(HatType.Bowler);
	}

	//---------------------------------------------
	// CONTROLS
	//---------------------------------------------
    
	public Dictionary<int, int> GetControlsRebindMap() {
		// Live reference; edits apply directly to this save.
		return this._controlsRebindMap;
	}
	
	
	public void SetControlsRebindMap(Dictionary<int, int> rebindMap) {
		// Keeps the caller's dictionary itself, not a copy.
		this._controlsRebindMap = rebindMap;
	}

	public void ResetControlsRebindMap() {
		this._controlsRebindMap = new Dictionary<int, int>(DefaultRebindMap);
	}


	//---------------------------------------------
	// Stats
	//---------------------------------------------
    
	public bool AreStatsDirty() {
		// Dirty tracking lives in StatGroup; these three calls only forward to it.
		return this._allStats.AreStatsDirty();
	}

	public void UpdateStatView() {
		this._allStats.UpdateStatView();
	}

	public void MarkStatsClean() {
		this._allStats.MarkStatsClean();
	}

	
	//---------------------------------------------
	// Other
	//---------------------------------------------
    
	public static int GetHatUnlockCost(PlayerSave save) {
		// A fresh save with 3 unlocks costs 3-3+5 = 5, and each further unlock adds 1.
		return save.GetNumHatUnlocks() - DefaultNumHats + 5;
	}
	
	public HatType GetRandomUnlockedHat() {
		if (_unlockedHats.Count > 0) {
			// None is in the list, so it can be returned as well.
			return (HatType) _unlockedHats.Random();
		}
		
		return HatType.None;
	}

	public HatType GetRandomLockedHat() {
		// Fewer than N-1 entries means at least one storable hat is still locked; the loop rerolls
		// until it draws a locked hat that is neither None nor Random.
		if (this._unlockedHats.Count < Enum.GetValues(typeof(HatType)).Length - 1)
		{
			var randomHatType = HatUtils.GetRandomHatType();
			while (this.IsHatUnlocked(randomHatType) || randomHatType == HatType.None || randomHatType == HatType.Random) {
				randomHatType = HatUtils.GetRandomHatType();
			}
			
			return randomHatType;
		}
		
		return HatType.None;
	}   

	//---------------------------------------------
    //   Save
	//---------------------------------------------
    
	public void UpdateStat(GameStats inStat, float inValue = 1) {
		_allStats.UpdateStat(inStat, inValue);
	}

	public float GetStat(GameStats inStat) {
		return _allStats.GetStat(inStat);
	}

	public void Save(SimpleJSON.JSONNode node) {
		// Every value is written under the player's name, so saves with different names do not
		// overlap.
		node["Players"][_name]["Name"] = _name;

		// unlocked hats
		for (int unlockedHatInd = 0; unlockedHatInd < this._unlockedHats.Count; unlockedHatInd++) {
			node["Players"][_name]["UnlockedHats"][unlockedHatInd].AsInt = this._unlockedHats[unlockedHatInd];
		}
		
		// worn hats
		for (int wornHat = 0; wornHat < this._wornHats.Count; wornHat++) {
			node["Players"][_name]["WornHats"][wornHat].AsInt = this._wornHats[wornHat];
		}

		node["Players"][_name]["LastWornHat"].AsInt = (int) this.lastWornHat;

		node["Players"][_name]["HatCoins"].AsInt = this.hatCoins;

		// statInd is incremented on the second write only, so Stat and Value land in the same
		// array element.
		int statInd = 0;
		foreach (var statKVP in _allStats.GetStats())
		{
			node["Players"][_name]["Stats"][statInd]["Stat"].AsInt = statKVP.Key;
			node["Players"][_name]["Stats"][statInd++]["Value"].AsFloat = statKVP.Value;
		}

		int controlMapInd = 0;
		foreach (var controlKVP in _controlsRebindMap) {
			node["Players"][_name]["Controls"][controlMapInd]["InputType"].AsInt = controlKVP.Key;
			node["Players"][_name]["Controls"][controlMapInd++]["InputControlType"].AsInt = controlKVP.Value;
		}
	}

	public void Load(SimpleJSON.JSONNode node) {
		// A preference that pre-unlocks every hat except Bowler before the saved list is read;
		// UnlockHat filters out Random.
		if (SausageSoccerPrefs.unlockAllHats) {
			var hatTypes = ((HatType[]) Enum.GetValues(typeof(HatType)));
			foreach (var hatType in hatTypes) {
				if (hatType != HatType.Bowler) {
					UnlockHat(hatType);
				}
			}
		}

		// Goes through UnlockHat, so duplicates and Random are skipped and the default hats
		// remain.
		for (int unlockedHatInd = 0; unlockedHatInd < node["Players"][_name]["UnlockedHats"].Count; unlockedHatInd++) {
			var hat = (HatType) node["Players"][_name]["UnlockedHats"][unlockedHatInd].AsInt;
			UnlockHat(hat);
		}

		for (var wornHatInd = 0; wornHatInd < node["Players"][_name]["WornHats"].Count; wornHatInd++) {
			var newWornHat = (HatType) node["Players"][_name]["WornHats"][wornHatInd].AsInt;
			SetHatWorn(newWornHat);
		}

		lastWornHat = (HatType) node["Players"][_name]["LastWornHat"].AsInt;

		hatCoins = node["Players"][_name]["HatCoins"].AsInt;

		for (int statInd = 0; statInd < node["Players"][_name]["Stats"].Count; statInd++) {
			var stat = node["Players"][_name]["Stats"][statInd];
			// Each stored pair is replayed through UpdateStat rather than assigned directly.
			_allStats.UpdateStat((GameStats)stat["Stat"].AsInt, stat["Value"].AsFloat);
		}

		for (int controlInfoInd = 0; controlInfoInd < node["Players"][_name]["Controls"].Count; controlInfoInd++) {
			var controlInfo = node["Players"][_name]["Controls"][controlInfoInd];
			// The indexer overwrites only the keys present in the JSON; any other input keeps its
			// default binding.
			_controlsRebindMap[controlInfo["InputType"].AsInt] = controlInfo["InputControlType"].AsInt;
		}
	}
}
