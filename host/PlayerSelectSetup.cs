// The host's setup of the cursor-and-token panels in BaseScene: player select (three rows for the character cards,
// the card template, the slot template with its join, bot, pick-name, name-entry and pick-character pages, the cursor
// and token templates, the back button) and team select (slice and label templates, the neutral centre, the cursor
// and token templates, the back button). No layout group runs here, so the cards of one row share the row's place:
// a token dropped there lands on the first card of that row with room. A player's name on its card is a cursor button
// (hold A on it) that opens the name page; each back button fills while B is held. Also the host's "players" line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
	public static class PlayerSelectSetup
	{
		/// <summary>The canvas size the panels are laid out for.</summary>
		public static readonly Vector2 PanelSize = new Vector2(1920f, 1080f);

		/// <summary>The rows of character cards from the top; the random card goes to the last row.</summary>
		public static readonly float[] RowHeights = { 300f, 100f, -100f };

		public static readonly Vector2 CardSize = new Vector2(300f, 200f);

		/// <summary>Where the player slots sit (each slot at the centre), and a slot's size.</summary>
		public static readonly Vector2 SlotsPosition = new Vector2(0f, -330f);
		public static readonly Vector2 SlotSize = new Vector2(220f, 220f);

		public static readonly Vector2 NeutralSize = new Vector2(300f, 300f);

		/// <summary>The letters of a new profile name.</summary>
		public const int NameLength = 3;

		/// <summary>The host's "players" console line: the players, and the slots or tokens of the select panel shown.</summary>
		[RegistersScenes]
		static void Register()
		{
			Tilde.Console.instance.AddCommands(new Dictionary<string, Tilde.Console.CommandEntry>
			{
				{ "players", new Tilde.Console.CommandEntry(args => DescribePlayers()) },
			});
		}

		/// <summary>
		/// One line per player (name, device, team, character, profile, input), then per player-select slot its page,
		/// or per team-select token the team under it.
		/// </summary>
		public static string DescribePlayers()
		{
			var lines = new List<string>();
			foreach (PlayerInfo info in PlayerManager.GetPlayerInfos())
			{
				Player spawned = PlayerManager.GetSpawnedPlayers().FirstOrDefault(p => p.GetInfo() == info);
				lines.Add(string.Format(CultureInfo.InvariantCulture, "[players] {0} ({1}): device {2}, team {3}, skin {4}, profile {5}{6}",
					info.GetDisplayName(), info.GetShortName(), info.HasInputDevice() ? info.inputDevice.Name : "none", info.teamID,
					info.skinData ? info.skinData.name : "none", info.saveData ? info.saveData.GetName() : "none",
					spawned ? ", spawned with " + spawned.GetInput().GetType().Name : ""));
			}
			PanelPlayerSelect playerSelect = UIManager.GetPanel<PanelPlayerSelect>();
			if (playerSelect.gameObject.activeInHierarchy)
			{
				foreach (WidgetPlayerSlot slot in playerSelect.GetPlayerSlots())
				{
					lines.Add("[players] slot " + slot.GetSlotState() + (slot.GetPlayerInfo() ? ": " + slot.GetPlayerInfo().GetDisplayName() : ""));
				}
			}
			PanelTeamSelect teamSelect = UIManager.GetPanel<PanelTeamSelect>();
			if (teamSelect.gameObject.activeInHierarchy)
			{
				foreach (WidgetToken token in teamSelect.GetActiveTokens())
				{
					lines.Add(string.Format(CultureInfo.InvariantCulture, "[players] token {0} at ({1:0}, {2:0}) over {3}{4}", token.GetLinkedPlayer().GetShortName(),
						token.transform.position.x, token.transform.position.y, teamSelect.GetTeamIDAtPosition(token.transform.position),
						token.GetGrabbingCursor() ? ", held" : ""));
				}
			}
			return string.Join("\n", lines);
		}

		/// <summary>Every cursor panel fills the screen and holds a root for tokens and one for cursors.</summary>
		[SetsUp(typeof(PanelCursorTokenBase))]
		static void SetUpCursorTokenPanel(PanelCursorTokenBase panel)
		{
			SceneFiller.DestroyChildren(panel.gameObject);
			Rect(panel.gameObject, PanelSize, Vector2.zero);
			SceneFiller.Set(panel, "_tokenRoot", Ui(panel.gameObject, "TokenRoot", PanelSize, Vector2.zero));
			SceneFiller.Set(panel, "_cursorRoot", Ui(panel.gameObject, "CursorRoot", PanelSize, Vector2.zero));
		}

		[SetsUp(typeof(PanelPlayerSelect))]
		static void SetUpPlayerSelect(PanelPlayerSelect panel)
		{
			GameObject root = panel.gameObject;

			// The card template comes first: Awake takes the first active card below the panel.
			CharacterCard<WidgetCharacterOption>(root, "CharacterOption");

			var rows = new HorizontalLayoutGroup[RowHeights.Length];
			for (int i = 0; i < rows.Length; i++)
			{
				rows[i] = Ui(root, "CharacterRow" + i, new Vector2(PanelSize.x, CardSize.y), new Vector2(0f, RowHeights[i])).gameObject.AddComponent<HorizontalLayoutGroup>();
			}
			SceneFiller.Set(panel, "_characterOptionRows", rows);

			RectTransform slots = Ui(root, "PlayerSlots", new Vector2(PanelSize.x, SlotSize.y), SlotsPosition);
			SceneFiller.Set(panel, "_playerSlotsRect", slots);
			PlayerSlot(slots.gameObject).gameObject.SetActive(false);

			RectTransform tips = Ui(root, "Tips", new Vector2(600f, 65f), new Vector2(0f, -500f));
			SceneFiller.Set(panel, "_tipsRect", tips);
			RectTransform startTip = Ui(tips.gameObject, "StartTip", new Vector2(600f, 35f), Vector2.zero);
			Text(startTip.gameObject, "Label", "PRESS START");
			SceneFiller.Set(panel, "_startTipRect", startTip);
			SceneFiller.Set(panel, "_joyConInstructionGO", Ui(tips.gameObject, "JoyConInstruction", new Vector2(600f, 35f), Vector2.zero).gameObject);

			// A controller nobody joined with holds B, or any cursor holds A on it, to go back to the menu.
			RectTransform back = Ui(root, "BackButton", new Vector2(200f, 80f), new Vector2(-840f, -480f));
			CursorButton(back.gameObject, "BACK", InputControlType.Action2, false).AddListener(panel.BackOut);
			SceneFiller.Set(panel, "_backButtonRect", back);

			SceneFiller.Set(panel, "_cursorTemplate", Cursor<WidgetPlayerSelectCursor>(root));
			SceneFiller.Set(panel, "_tokenTemplate", Token<WidgetPlayerSelectToken>(root));
		}

		[SetsUp(typeof(PanelTeamSelect))]
		static void SetUpTeamSelect(PanelTeamSelect panel)
		{
			GameObject root = panel.gameObject;

			Ui(root, "SliceRoot", PanelSize, Vector2.zero);
			Ui(root, "SliceTextRoot", PanelSize, Vector2.zero);

			var slice = Ui(root, "SliceTemplate", PanelSize, Vector2.zero).gameObject.AddComponent<Image>();
			GameObject pattern = Ui(slice.gameObject, "Pattern", PanelSize, Vector2.zero).gameObject;
			pattern.AddComponent<RawImage>();
			pattern.AddComponent<RawImageScroller>();
			SceneFiller.Set(panel, "_sliceTemplate", slice);
			SceneFiller.Set(panel, "_sliceTextTemplate", Text(root, "SliceTextTemplate", "TEAM"));

			SceneFiller.Set(panel, "_modeText", Text(root, "ModeText", ""));
			RectTransform neutral = Ui(root, "Neutral", NeutralSize, Vector2.zero);
			neutral.gameObject.AddComponent<Outline>();
			Text(neutral.gameObject, "Label", "NEUTRAL");
			SceneFiller.Set(panel, "_neutralRect", neutral);
			SceneFiller.Set(panel, "_neutralFlareCurve", Bounce());

			GameObject startTip = Ui(root, "StartTip", new Vector2(600f, 65f), new Vector2(0f, -500f)).gameObject;
			Text(startTip, "Label", "PRESS START");
			SceneFiller.Set(panel, "_startTipAnim", startTip.AddComponent<Animator>());

			// Any player holds B, or a cursor holds A on it, to go back to mode select.
			RectTransform back = Ui(root, "BackButton", new Vector2(200f, 80f), new Vector2(-840f, -480f));
			CursorButton(back.gameObject, "BACK", InputControlType.Action2, true).AddListener(panel.BackOut);

			SceneFiller.Set(panel, "_cursorTemplate", Cursor<WidgetTeamSelectCursor>(root));
			// The token's portrait is the blank image the filler gives its _portraitImage.
			SceneFiller.Set(panel, "_tokenTemplate", Token<WidgetTeamSelectToken>(root));
		}

		/// <summary>
		/// A character card: background, scrolling pattern, gradient, portrait, name, the random label and the
		/// warning shown when the card is full.
		/// </summary>
		static T CharacterCard<T>(GameObject parent, string name) where T : WidgetCharacterOption
		{
			GameObject card = Ui(parent, name, CardSize, Vector2.zero).gameObject;
			card.AddComponent<Outline>();
			GameObject pattern = Ui(card, "Pattern", CardSize, Vector2.zero).gameObject;
			var patternImage = pattern.AddComponent<RawImage>();
			pattern.AddComponent<RawImageScroller>();
			return SceneFiller.Add<T>(card,
				("_backgroundImage", card.AddComponent<Image>()),
				("_patternImage", patternImage),
				("_gradientImage", Ui(card, "Gradient", CardSize, Vector2.zero).gameObject.AddComponent<Image>()),
				("_playerImage", Ui(card, "Portrait", new Vector2(120f, 120f), Vector2.zero).gameObject.AddComponent<Image>()),
				("_text", Text(card, "Name", name)),
				("_randomText", Text(card, "RandomLabel", "RANDOM")),
				("_warningText", Text(card, "Warning", "FULL")),
				("_warningThrobCurve", Bounce()));
		}

		/// <summary>A player slot: the join and add-bot pages, and the pick-name, name-entry and pick-character pages.</summary>
		static WidgetPlayerSlot PlayerSlot(GameObject parent)
		{
			GameObject slot = Ui(parent, "PlayerSlot", SlotSize, Vector2.zero).gameObject;
			GameObject addPlayer = Ui(slot, "AddPlayerPage", SlotSize, Vector2.zero).gameObject;
			Text(addPlayer, "Label", "PRESS A TO JOIN");
			GameObject addBot = Ui(slot, "AddBotPage", SlotSize, Vector2.zero).gameObject;
			Text(addBot, "Label", "RB: ADD BOT");

			PickNamePage(slot);
			NameEntryPage(slot);

			WidgetPlayerSelectPickCharacter pickCharacter = CharacterCard<WidgetPlayerSelectPickCharacter>(slot, "PickCharacterPage");
			pickCharacter.rectTransform.sizeDelta = SlotSize;
			// The player's name on the card is the button that opens the name page.
			GameObject nameButton = Ui(pickCharacter.gameObject, "ChangeNameButton", new Vector2(SlotSize.x, 120f), Vector2.zero).gameObject;
			var button = nameButton.AddComponent<WidgetCursorButton>();
			CursorButton(nameButton, "CHANGE NAME", InputControlType.None, false);
			SceneEventLink.Add(nameButton, button, "_fillEvent", pickCharacter, nameof(WidgetPlayerSelectPickCharacter.OnClickChangeName));
			SceneFiller.Set(pickCharacter, "_changeNameButtons", new[] { button });

			return SceneFiller.Add<WidgetPlayerSlot>(slot,
				("_addPlayerPage", addPlayer),
				("_addBotPage", addBot),
				("_bounceCurve", Bounce()),
				("_openCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f)));
		}

		/// <summary>The saved names in a scrolling column, "NEW NAME" first, with a highlight that moves between them.</summary>
		static void PickNamePage(GameObject slot)
		{
			GameObject page = Ui(slot, "PickNamePage", SlotSize, Vector2.zero).gameObject;
			GameObject scroll = Ui(page, "Scroll", SlotSize, Vector2.zero).gameObject;
			scroll.AddComponent<ScrollRect>();
			RectTransform names = Ui(scroll, "Names", SlotSize, Vector2.zero);
			names.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 4f;
			WidgetPlayerSelectPickNameOption newName = NameOption(names.gameObject, "NewNameOption", "NEW NAME");
			WidgetPlayerSelectPickNameOption template = NameOption(page, "NameOptionTemplate", "");
			GameObject highlight = Ui(page, "Highlight", new Vector2(SlotSize.x, 30f), Vector2.zero).gameObject;
			highlight.AddComponent<Image>();
			ScaleTween highlightTween = SceneFiller.Add<ScaleTween>(highlight);
			SceneFiller.Add<WidgetPlayerSelectPickName>(page,
				("_nameOptionsRect", names),
				("_nameOptionTemplate", template),
				("_newNameOption", newName),
				("_highlightTween", highlightTween),
				("_changeSelectionCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f)));
		}

		static WidgetPlayerSelectPickNameOption NameOption(GameObject parent, string name, string text)
		{
			GameObject option = Ui(parent, name, new Vector2(SlotSize.x, 30f), Vector2.zero).gameObject;
			return SceneFiller.Add<WidgetPlayerSelectPickNameOption>(option, ("_text", Text(option, "Label", text)));
		}

		/// <summary>A row of letters, each with its arrows; the confirm mark, and the mark shown for a name already saved.</summary>
		static void NameEntryPage(GameObject slot)
		{
			GameObject page = Ui(slot, "NameEntryPage", SlotSize, Vector2.zero).gameObject;
			var letters = new WidgetPlayerSelectNameEntryLetter[NameLength];
			for (int i = 0; i < NameLength; i++)
			{
				GameObject letter = Ui(page, "Letter" + i, new Vector2(60f, 80f), new Vector2((i - (NameLength - 1) * 0.5f) * 64f, 0f)).gameObject;
				letters[i] = SceneFiller.Add<WidgetPlayerSelectNameEntryLetter>(letter,
					("_upArrow", SceneFiller.Add<ScaleTween>(Ui(letter, "UpArrow", new Vector2(40f, 20f), new Vector2(0f, 50f)).gameObject)),
					("_downArrow", SceneFiller.Add<ScaleTween>(Ui(letter, "DownArrow", new Vector2(40f, 20f), new Vector2(0f, -50f)).gameObject)),
					("_image", letter.AddComponent<Image>()),
					("_letterText", Text(letter, "Letter", "A")));
			}
			GameObject confirm = Ui(page, "Confirm", new Vector2(SlotSize.x, 30f), new Vector2(0f, -90f)).gameObject;
			Text(confirm, "Label", "A: CONFIRM");
			GameObject invalid = Ui(page, "NameTaken", new Vector2(SlotSize.x, 30f), new Vector2(0f, -90f)).gameObject;
			Text(invalid, "Label", "NAME TAKEN");
			SceneFiller.Add<WidgetPlayerSelectNameEntry>(page,
				("_nameEntryLetters", letters),
				("_confirmGO", confirm),
				("_invalidTween", SceneFiller.Add<ScaleTween>(invalid)));
		}

		/// <summary>A cursor: the hand image and the player's label.</summary>
		static T Cursor<T>(GameObject panel) where T : WidgetCursor
		{
			GameObject cursor = Ui(panel, typeof(T).Name + "Template", new Vector2(60f, 60f), Vector2.zero).gameObject;
			Ui(cursor, "Hand", new Vector2(60f, 60f), Vector2.zero).gameObject.AddComponent<Image>();
			Text(cursor, "PlayerLabel", "P1");
			return SceneFiller.Add<T>(cursor);
		}

		/// <summary>A token: the rim image with its shadow, the centre image and the player's label.</summary>
		static T Token<T>(GameObject panel) where T : WidgetToken
		{
			GameObject token = Ui(panel, typeof(T).Name + "Template", new Vector2(60f, 60f), Vector2.zero).gameObject;
			token.AddComponent<Image>();
			token.AddComponent<Shadow>();
			Ui(token, "CenterImage", new Vector2(50f, 50f), Vector2.zero).gameObject.AddComponent<Image>();
			Text(token, "PlayerLabel", "P1");
			return SceneFiller.Add<T>(token, ("_dropSmackCurve", Bounce()));
		}

		/// <summary>
		/// A cursor button with its fill bar, filled by holding A with a cursor on it or by holding the given control;
		/// returns the event it fires when filled.
		/// </summary>
		static UnityEvent CursorButton(GameObject go, string label, InputControlType control, bool acceptLoggedInPlayers)
		{
			Text(go, "Label", label);
			RectTransform fill = Ui(go, "Fill", ((RectTransform)go.transform).sizeDelta, Vector2.zero);
			fill.gameObject.AddComponent<Image>();
			WidgetCursorButton button = SceneFiller.Add<WidgetCursorButton>(go,
				("_fillRect", fill),
				("_inputControlType", control),
				("_acceptInputFromLoggedInPlayers", acceptLoggedInPlayers));
			return (UnityEvent)SceneFiller.Get(button, "_fillEvent");
		}

		/// <summary>A curve that rises to 1 at its middle and falls back to 0, as the scene's bounce and throb curves do.</summary>
		static AnimationCurve Bounce()
		{
			return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
		}

		static RectTransform Ui(GameObject parent, string name, Vector2 size, Vector2 position)
		{
			return Rect(SceneFiller.Ui(parent, name), size, position);
		}

		static RectTransform Rect(GameObject go, Vector2 size, Vector2 position)
		{
			RectTransform rect = go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>();
			rect.sizeDelta = size;
			rect.anchoredPosition = position;
			return rect;
		}

		static TextMeshProUGUI Text(GameObject parent, string name, string text)
		{
			var label = Ui(parent, name, new Vector2(200f, 30f), Vector2.zero).gameObject.AddComponent<TextMeshProUGUI>();
			label.text = text;
			return label;
		}
	}

	/// <summary>
	/// The engine's part of a persistent (scene-saved) UnityEvent listener: the scene stores the event's target and
	/// method, and every copy of a template calls the method on its own copy of the target. The stand-in UnityEvent
	/// keeps runtime listeners only, so this adds the listener when the copy wakes.
	/// </summary>
	public class SceneEventLink : MonoBehaviour
	{
		[SerializeField] Component _source;
		[SerializeField] string _eventField;
		[SerializeField] Component _target;
		[SerializeField] string _method;

		public static SceneEventLink Add(GameObject go, Component source, string eventField, Component target, string method)
		{
			var link = go.AddComponent<SceneEventLink>();
			link._source = source;
			link._eventField = eventField;
			link._target = target;
			link._method = method;
			return link;
		}

		void Awake()
		{
			var unityEvent = (UnityEvent)SceneFiller.Get(_source, _eventField);
			MethodInfo method = _target.GetType().GetMethod(_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			unityEvent.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), _target, method));
		}
	}
}
