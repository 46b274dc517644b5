// The host's setup of the debug and platform parts of the scenes: the achievements the Managers scene holds, the
// Twitch manager's spawnables and panel, the bug-report tool (BelroRenManager beside DebugManager, its Trello address
// from a setting) and the bug-report form's fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelroRen;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class DebugSetup
	{
		/// <summary>
		/// The setting that gives BelroRenManager its Trello address (the part before "/cards"), e.g. the Trello
		/// replacement the host starts with --trello. Unset: reports are not sent.
		/// </summary>
		public const string TrelloAddressVariable = "SSC_TRELLO_URL";

		/// <summary>The Trello list the cards go to (optional setting).</summary>
		public const string TrelloListVariable = "SSC_TRELLO_LIST";

		/// <summary>A few achievements, as the Managers scene's PlatformServices holds them.</summary>
		[SetsUp(typeof(PlatformServices))]
		static void SetUpPlatformServices(PlatformServices services)
		{
			SceneFiller.Set(services, "_localAchievementData", new[]
			{
				Achievement("First Match", StatGroupType.Global, GameStats.MatchesPlayed, CompareType.GEqual, 1f),
				Achievement("Seasoned Pro", StatGroupType.Global, GameStats.MatchesPlayed, CompareType.GEqual, 50f),
				Achievement("Winner", StatGroupType.Global, GameStats.MatchesWon, CompareType.Greater, 0f),
				Achievement("Hat Trick", StatGroupType.PlayerAll, GameStats.SoccerGoals, CompareType.GEqual, 3f),
				Achievement("Season Opener", StatGroupType.Adventure, GameStats.MatchesPlayed, CompareType.GEqual, 1f),
			});
		}

		static AchievementData Achievement(string name, StatGroupType group, GameStats stat, CompareType compare, float target)
		{
			return new AchievementData { name = name, statGroupType = group, associatedStat = stat, compareType = compare, targetValue = target };
		}

		/// <summary>The spawnable prefabs chat can ask for, and the notification panel under the UI root.</summary>
		[SetsUp(typeof(TwitchManager))]
		static void SetUpTwitchManager(TwitchManager twitch)
		{
			SceneFiller.DestroyChildren(twitch.gameObject);
			SceneFiller.Set(twitch, "_spikesPrefab", Prefab("Spikes"));
			SceneFiller.Set(twitch, "_groundSpawnables", new List<GameObject> { Prefab("Ball"), Prefab("Crate") });
			SceneFiller.Set(twitch, "_airSpawnables", new List<GameObject> { Prefab("Balloon") });
			SceneFiller.Set(twitch, "_twitchPanel", UIManager.GetPanel<PanelTwitch>());
		}

		static GameObject Prefab(string name)
		{
			GameObject prefab = GameObject.CreatePrefab(name);
			prefab.AddComponent<BoxCollider>();
			return prefab;
		}

		/// <summary>The notification list: a layout holding the (hidden) line template, and the cooldown meter.</summary>
		[SetsUp(typeof(PanelTwitch))]
		static void SetUpPanelTwitch(PanelTwitch panel)
		{
			SceneFiller.DestroyChildren(panel.gameObject);
			GameObject layout = SceneFiller.Child(panel.gameObject, "Notifications");
			GameObject line = SceneFiller.Child(layout, "NotificationText");
			SceneFiller.Set(panel, "_layout", layout.AddComponent<VerticalLayoutGroup>());
			SceneFiller.Set(panel, "_textTemplate", line.AddComponent<TextMeshProUGUI>());
			SceneFiller.Set(panel, "_spawnCooldownMeter", SceneFiller.Child(panel.gameObject, "CooldownMeter").AddComponent<Image>());
			SceneFiller.Set(panel, "_spawnCooldownText", SceneFiller.Child(panel.gameObject, "CooldownText").AddComponent<TextMeshProUGUI>());
		}

		/// <summary>The bug-report tool sits beside DebugManager in the Managers scene.</summary>
		[SetsUp(typeof(DebugManager))]
		static void SetUpDebugManager(DebugManager debug)
		{
			GameObject tool = SceneFiller.Child(debug.transform.parent.gameObject, "BelroRenManager");
			SceneFiller.Add<BelroRenManager>(tool,
				("_panel", UIManager.GetPanel<PanelBelroRen>()),
				("_trelloApiUrl", Environment.GetEnvironmentVariable(TrelloAddressVariable) ?? ""),
				("_trelloListID", Environment.GetEnvironmentVariable(TrelloListVariable) ?? ""));
		}

		/// <summary>The form: title, e-mail and description fields, the category dropdown with its hint, a submit button.</summary>
		[SetsUp(typeof(PanelBelroRen))]
		static void SetUpPanelBelroRen(PanelBelroRen panel)
		{
			SceneFiller.DestroyChildren(panel.gameObject);
			SceneFiller.Set(panel, "_inputFieldTitle", Field<InputField>(panel, "InputFieldTitle"));
			SceneFiller.Set(panel, "_inputFieldEmail", Field<InputField>(panel, "InputFieldEmail"));
			SceneFiller.Set(panel, "_inputFieldDescription", Field<InputField>(panel, "InputFieldDescription"));
			Dropdown category = Field<Dropdown>(panel, "DropdownCategory");
			category.options = new List<Dropdown.OptionData>
			{
				new Dropdown.OptionData("Bug"), new Dropdown.OptionData("Feedback"), new Dropdown.OptionData("Other"),
			};
			SceneFiller.Set(panel, "_dropdownCategory", category);
			SceneFiller.Set(panel, "_textDescription", SceneFiller.Child(panel.gameObject, "TextDescription").AddComponent<Text>());
			Button submit = Field<Button>(panel, "ButtonSubmit");
			submit.onClick.AddListener(panel.OnClickSubmit);
		}

		static T Field<T>(Component panel, string name) where T : Selectable
		{
			GameObject go = SceneFiller.Child(panel.gameObject, name);
			SceneFiller.Child(go, "Text").AddComponent<Text>();
			return go.AddComponent<T>();
		}

		/// <summary>The host's "debug" verb: build mode, time scale, gravity, language, the match clock and team scores, players and hats, Twitch channels and overlay, the platform and achievements.</summary>
		public static void PrintStatus()
		{
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[debug] build {0}, time scale {1:0.###}, gravity {2}, language {3}",
				SausageSoccerPrefs.buildMode, Time.timeScale, Physics.gravity, I2.Loc.LocalizationManager.CurrentLanguage));
			GameStateGameMode match = GameManager.DoesExist() ? GameManager.GSM.GetStackedState<GameStateGameMode>() : null;
			if (match)
			{
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[debug] match time left {0:0.0} s, scores {1}", SceneFiller.Get(match, "_modeTimeRemaining"),
					string.Join(", ", GameManager.GetTeamList().Where(t => PlayerManager.GetPlayerInfos().Any(p => p.teamID == t.teamID)).Select(t => t.teamID + " " + t.currentScore))));
			}
			if (PlayerManager.DoesExist() && PlayerManager.GetSpawnedPlayers().Count > 0)
			{
				Console.WriteLine("[debug] players: " + string.Join(", ", PlayerManager.GetSpawnedPlayers().Select(p => p.GetInfo()).Select(info =>
					info.GetShortName() + " " + info.hat + (info.saveData ? " " + info.saveData.hatCoins + " coins" : ""))));
			}
			if (TwitchManager.DoesExist())
			{
				var overlay = UIManager.GetPanel<PanelTwitch>().GetComponentsInChildren<TextMeshProUGUI>(false).Select(t => t.text).Where(t => t.Length > 0);
				Console.WriteLine("[debug] twitch channels: " + string.Join(", ", TwitchManager.GetChatClient().JoinedChannels)
					+ "; overlay: " + string.Join(" | ", overlay));
			}
			if (PlatformServices.DoesExist() && PlatformServices.CurrentPlatform)
			{
				Console.WriteLine("[debug] platform " + PlatformServices.CurrentPlatform.GetType().Name + ", initialised " + PlatformServices.CurrentPlatform.IsInitialized()
					+ ", start-up finished " + GameManager.finishedStartUp);
				Console.WriteLine("[debug] achievements: " + string.Join(", ",
					PlatformServices.LocalAchievementData.Select(a => a.name + (a.unlocked ? " unlocked" : " locked"))));
			}
		}
	}
}
