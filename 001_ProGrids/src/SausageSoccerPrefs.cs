using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Build and debug settings: the build mode, quick-start overrides that boot straight into a mode
/// with chosen players, and switches for audio, bots, tutorials and unlocks. The values live on
/// the asset GameManager holds and are read and written through the static properties, which the
/// debug console also sets by name ("set" + property name, lowercased, without underscores).
/// LoadConfig lays an optional text file over the asset values at start-up.
/// </summary>
[CreateAssetMenu(menuName = "Scriptable Objects/Sausage Soccer Prefs")]
public class SausageSoccerPrefs : ScriptableObjectSingleton<SausageSoccerPrefs>
{
	/// <summary>
	/// Read from the persistent data folder, beside the save. One "name = value" per line; the
	/// name is a property name, matched like the console does; lines starting with # are notes.
	/// Arrays take comma separated values, e.g. "botHatOverrides = TopHat, Bucket".
	/// </summary>
	public const string ConfigFileName = "ssc_config.txt";

	[Header("Build")]
	[SerializeField]
	private BuildMode _buildMode = BuildMode.Release;
	[SerializeField]
	private PlatformID _fakePlatformID = PlatformID.None;
	[SerializeField]
	private bool _clearPrefs;

	[Header("Quick Start")]
	[SerializeField]
	private bool _skipMenu;
	[SerializeField]
	private GameStateType _initGameState = GameStateType.MainMenu;
	[SerializeField]
	private GameScenes _levelOverride = GameScenes.None;
	[SerializeField]
	private SkinData _skinOverride;
	[SerializeField]
	private HatType _hatOverride = HatType.None;
	[SerializeField]
	private int _botCount;
	[SerializeField]
	private SkinData[] _botSkinOverrides = new SkinData[0];
	[SerializeField]
	private HatType[] _botHatOverrides = new HatType[0];
	/// <summary>
	/// Match length in seconds; zero or less keeps each mode's own time.
	/// </summary>
	[SerializeField]
	private float _gameTimeOverride;
	[SerializeField]
	private bool _skipCountdowns;

	[Header("Adventure")]
	[SerializeField]
	private bool _adventureMode;
	[SerializeField]
	private bool _overrideSeasonDay;
	[SerializeField]
	private int _seasonDay;
	[SerializeField]
	private QuestType[] _questOverrides = new QuestType[0];

	[Header("Switches")]
	[SerializeField]
	private bool _enableBotLogic = true;
	[SerializeField]
	private bool _enableTutorialUI = true;
	[SerializeField]
	private bool _disableMusic;
	[SerializeField]
	private bool _disableSFX;
	[SerializeField]
	private bool _debugCamera;
	[SerializeField]
	private bool _unlockAllHats;
	[SerializeField]
	private bool _unlockCommentary;

	/// <summary>
	/// Holds the defaults while no GameManager serves the asset, e.g. before the Managers scene
	/// loads.
	/// </summary>
	private static SausageSoccerPrefs _fallback;

	private static SausageSoccerPrefs Current
	{
		get
		{
			if (GameManager.DoesExist())
			{
				SausageSoccerPrefs prefs = instance;
				if (prefs)
				{
					return prefs;
				}
			}

			if (!_fallback)
			{
				_fallback = CreateInstance<SausageSoccerPrefs>();
			}

			return _fallback;
		}
	}

	#region Properties
	public static BuildMode buildMode { get { return Current._buildMode; } set { Current._buildMode = value; } }
	public static PlatformID fakePlatformID { get { return Current._fakePlatformID; } set { Current._fakePlatformID = value; } }
	public static bool clearPrefs { get { return Current._clearPrefs; } set { Current._clearPrefs = value; } }

	public static bool skipMenu { get { return Current._skipMenu; } set { Current._skipMenu = value; } }
	public static GameStateType initGameState { get { return Current._initGameState; } set { Current._initGameState = value; } }
	public static GameScenes levelOverride { get { return Current._levelOverride; } set { Current._levelOverride = value; } }
	public static SkinData skinOverride { get { return Current._skinOverride; } set { Current._skinOverride = value; } }
	public static HatType hatOverride { get { return Current._hatOverride; } set { Current._hatOverride = value; } }
	public static int botCount { get { return Current._botCount; } set { Current._botCount = value; } }
	public static SkinData[] botSkinOverrides { get { return Current._botSkinOverrides; } set { Current._botSkinOverrides = value; } }
	public static HatType[] botHatOverrides { get { return Current._botHatOverrides; } set { Current._botHatOverrides = value; } }
	public static float gameTimeOverride { get { return Current._gameTimeOverride; } set { Current._gameTimeOverride = value; } }
	public static bool skipCountdowns { get { return Current._skipCountdowns; } set { Current._skipCountdowns = value; } }

	public static bool adventureMode { get { return Current._adventureMode; } set { Current._adventureMode = value; } }
	public static bool overrideSeasonDay { get { return Current._overrideSeasonDay; } set { Current._overrideSeasonDay = value; } }
	public static int seasonDay { get { return Current._seasonDay; } set { Current._seasonDay = value; } }
	public static QuestType[] questOverrides { get { return Current._questOverrides; } set { Current._questOverrides = value; } }

	public static bool enableBotLogic { get { return Current._enableBotLogic; } set { Current._enableBotLogic = value; } }
	public static bool enableTutorialUI { get { return Current._enableTutorialUI; } set { Current._enableTutorialUI = value; } }
	public static bool disableMusic { get { return Current._disableMusic; } set { Current._disableMusic = value; } }
	public static bool disableSFX { get { return Current._disableSFX; } set { Current._disableSFX = value; } }
	public static bool debugCamera { get { return Current._debugCamera; } set { Current._debugCamera = value; } }
	public static bool unlockAllHats { get { return Current._unlockAllHats; } set { Current._unlockAllHats = value; } }
	public static bool unlockCommentary { get { return Current._unlockCommentary; } set { Current._unlockCommentary = value; } }
	#endregion // Properties

	/// <summary>
	/// Release (0) matches only a release build; any other mode matches when all of its bits are
	/// set in the build's mode, e.g. Dev in a Dev build.
	/// </summary>
	public static bool IsInBuildMode(BuildMode mode)
	{
		if (mode == BuildMode.Release)
		{
			return buildMode == BuildMode.Release;
		}

		return (buildMode & mode) == mode;
	}

	public static string GetConfigLocation()
	{
		return Path.Combine(Application.persistentDataPath, ConfigFileName);
	}

	/// <summary>
	/// Applies the config file, when there is one, over the asset values. Unknown names, values
	/// that do not parse and types a text line cannot name (skins without a player manager) are
	/// logged and skipped; everything else keeps its asset value.
	/// </summary>
	public void LoadConfig()
	{
		string path = GetConfigLocation();
		if (!File.Exists(path))
		{
			return;
		}

		Dictionary<string, PropertyInfo> properties = new Dictionary<string, PropertyInfo>();
		foreach (PropertyInfo prop in typeof(SausageSoccerPrefs).GetProperties(BindingFlags.Static | BindingFlags.Public))
		{
			if (prop.CanWrite)
			{
				properties[NormalizeName(prop.Name)] = prop;
			}
		}

		string[] lines = File.ReadAllLines(path);
		for (int i = 0; i < lines.Length; i++)
		{
			string line = lines[i].Trim();
			if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
			{
				continue;
			}

			int split = line.IndexOf('=');
			if (split <= 0)
			{
				Debug.LogWarning(string.Format("{0}:{1}: expected name = value, got \"{2}\"", ConfigFileName, i + 1, line));
				continue;
			}

			string name = line.Substring(0, split).Trim();
			string text = line.Substring(split + 1).Trim();
			PropertyInfo property;
			if (!properties.TryGetValue(NormalizeName(name), out property))
			{
				Debug.LogWarning(string.Format("{0}:{1}: no pref named \"{2}\"", ConfigFileName, i + 1, name));
				continue;
			}

			object value;
			if (TryParseValue(property.PropertyType, text, out value))
			{
				property.SetValue(null, value, null);
				Debug.Log(string.Format("Pref {0} = {1}", property.Name, text));
			}
			else
			{
				Debug.LogWarning(string.Format("{0}:{1}: \"{2}\" is not a valid {3} for {4}", ConfigFileName, i + 1, text, property.PropertyType.Name, property.Name));
			}
		}
	}

	private static string NormalizeName(string name)
	{
		return name.Replace("_", string.Empty).ToLowerInvariant();
	}

	private static bool TryParseValue(Type type, string text, out object value)
	{
		value = null;
		if (type == typeof(string))
		{
			value = text;
			return true;
		}

		if (type == typeof(bool))
		{
			bool result;
			if (bool.TryParse(text, out result))
			{
				value = result;
				return true;
			}
			return false;
		}

		if (type == typeof(int))
		{
			int result;
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				value = result;
				return true;
			}
			return false;
		}

		if (type == typeof(float))
		{
			float result;
			if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			{
				value = result;
				return true;
			}
			return false;
		}

		if (type.IsEnum)
		{
			// Flag enums take "A, B", which Enum.Parse combines.
			try
			{
				value = Enum.Parse(type, text, true);
				return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		if (type == typeof(SkinData))
		{
			SkinData skinData;
			if (TryParseSkin(text, out skinData))
			{
				value = skinData;
				return true;
			}
			return false;
		}

		if (type.IsArray)
		{
			Type elementType = type.GetElementType();
			string[] parts = text.Length == 0 ? new string[0] : text.Split(',');
			Array array = Array.CreateInstance(elementType, parts.Length);
			for (int i = 0; i < parts.Length; i++)
			{
				object element;
				if (!TryParseValue(elementType, parts[i].Trim(), out element))
				{
					return false;
				}
				array.SetValue(element, i);
			}
			value = array;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Skins are named by SkinType and need the player manager's skin list to resolve.
	/// </summary>
	private static bool TryParseSkin(string text, out SkinData skinData)
	{
		skinData = null;
		SkinType skinType;
		if (!PlayerManager.DoesExist() || !Enum.TryParse(text, true, out skinType))
		{
			return false;
		}

		skinData = PlayerManager.GetSkinData(skinType);
		return skinData != null;
	}
}
