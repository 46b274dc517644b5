// The host's setup of the menu panels in BaseScene: the main menu's title and menu panels with their pages (each
// option a named button with its label, name and description terms, preview image and drift extent), and the settings
// panel's main page (volume sliders, option rows, Twitch field, CONTROLS) and controls page (player picker, one rebind
// button per input). Buttons are named so `click <name>` finds the one on the page shown.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// Each setup below starts by clearing the panel it is given, then rebuilds its children and
	/// writes the panel's private fields through SceneFiller.Set. Those field names are passed as
	/// strings, so they must stay in step with the fields the panel classes declare.
	/// </summary>
	public static class MenuSetup
	{
		/// <summary>The main menu's pages: option button names, their labels and their term stems.</summary>
		static readonly (string button, string label)[] ModeOptions =
		{
			("AdventureButton", "ADVENTURE"), ("FreeHubButton", "FREE PLAY"), ("QuickPlayButton", "QUICK PLAY"), ("SettingsButton", "SETTINGS"),
		};

		/// <summary>
		/// Page lays these two options out in a column at y 0 and -120.
		/// </summary>
		static readonly (string button, string label)[] AdventureOptions =
		{
			("ContinueButton", "CONTINUE"), ("NewGameButton", "NEW GAME"),
		};

		/// <summary>In GameScenes order from AQUARIUM, as the arena page maps its buttons.</summary>
		static readonly (string button, string label)[] ArenaOptions =
		{
			("AquariumButton", "AQUARIUM"), ("BugMuseumButton", "BUG MUSEUM"), ("JunkyardButton", "JUNKYARD"), ("TinyTokyoButton", "TINY TOKYO"),
		};

		[SetsUp(typeof(PanelMainMenu))]
		static void SetUpMainMenu(PanelMainMenu menu)
		{
			// Clears whatever the panel already held, so the hierarchy below contains only what
			// this method builds.
			SceneFiller.DestroyChildren(menu.gameObject);

			GameObject title = SceneFiller.Child(menu.gameObject, "TitlePanel");
			SceneFiller.Set(menu, "_titlePanel", title);
			SceneFiller.Set(menu, "_titleAnimator", title.AddComponent<Animator>());
			// The title's single button sits at the panel centre; a click calls the menu's
			// OnCloseTitle.
			Button closeTitle = NewButton(title, "CloseTitleButton", "PRESS START", Vector2.zero);
			closeTitle.onClick.AddListener(menu.OnCloseTitle);
			SceneFiller.Set(menu, "_closeTitleButton", closeTitle);
			// Exactly two patterned RawImages, Pattern0 and Pattern1, both under the title and
			// handed to the menu as one array.
			SceneFiller.Set(menu, "_rawImages", Enumerable.Range(0, 2)
				.Select(i => SceneFiller.Ui(title, "Pattern" + i).AddComponent<RawImage>()).ToArray());

			GameObject panel = SceneFiller.Child(menu.gameObject, "MenuPanel");
			SceneFiller.Set(menu, "_menuPanel", panel);
			SceneFiller.Set(menu, "_menuAnimator", panel.AddComponent<Animator>());
			SceneFiller.Set(menu, "_menuLabel", Text(panel, "MenuLabel", "MAIN MENU"));
			// The back button starts labelled QUIT. The menu is given both the BACK and QUIT terms
			// to relabel it, and a click calls OnBack(false).
			Button back = NewButton(panel, "MenuBackButton", "QUIT", new Vector2(-600f, -400f));
			back.onClick.AddListener(() => menu.OnBack(false));
			OnSelect(back, menu);
			SceneFiller.Set(menu, "_backButton", back);
			SceneFiller.Set(menu, "_backTerm", "BACK");
			SceneFiller.Set(menu, "_quitTerm", "QUIT");

			// One preview pane is shared by every page. Each page adds its per-option preview
			// images under it, and the name and description texts start empty.
			GameObject preview = SceneFiller.Ui(panel, "PreviewPane");
			SceneFiller.Set(menu, "_previewPane", preview.GetComponent<RectTransform>());
			SceneFiller.Set(menu, "_previewName", Text(preview, "PreviewName", ""));
			SceneFiller.Set(menu, "_previewDescription", Text(preview, "PreviewDescription", ""));
			SceneFiller.Set(menu, "_lockedPreviewImage", SceneFiller.Ui(preview, "LockedPreview").AddComponent<Image>());

			// The three page objects are filled in this order. All of them hang off the same
			// MenuPanel and PreviewPane.
			Page(menu, "_modePage", "Mode", panel, preview, ModeOptions);
			Page(menu, "_adventurePage", "Adventure", panel, preview, AdventureOptions);
			Page(menu, "_arenaPage", "Arena", panel, preview, ArenaOptions);
		}

		/// <summary>One menu page: its root, a column of option buttons, and a preview image per option.</summary>
		static void Page(PanelMainMenu menu, string field, string name, GameObject panel, GameObject preview, (string button, string label)[] options)
		{
			// The page object already sits in the menu's field and is filled in place; no new page
			// object is created here.
			object page = SceneFiller.Get(menu, field);
			GameObject root = SceneFiller.Child(panel, name + "Page");
			var buttons = new List<Button>();
			var previews = new Image[options.Length];
			for (int i = 0; i < options.Length; i++)
			{
				// Options stack downward 120 units apart: the four mode buttons sit at y 0, -120,
				// -240 and -360.
				buttons.Add(NewButton(root, options[i].button, options[i].label, new Vector2(0f, -120f * i)));
				OnSelect(buttons[i], menu);
				// The preview's name comes from the button's name, so "AquariumButton" gives
				// "AquariumPreview". Replace rewrites every "Button" in the name; each current
				// name holds it once.
				previews[i] = SceneFiller.Ui(preview, options[i].button.Replace("Button", "Preview")).AddComponent<Image>();
			}
			// The column navigates up and down with the pad.
			for (int i = 0; i < buttons.Count; i++)
			{
				// Setting explicit navigation replaces the whole struct, so left and right stay
				// empty. The top button has no up and the bottom no down, so the column does not
				// wrap.
				buttons[i].navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnUp = i > 0 ? buttons[i - 1] : null,
					selectOnDown = i + 1 < buttons.Count ? buttons[i + 1] : null,
				};
			}
			SceneFiller.Set(page, "_name", name);
			SceneFiller.Set(page, "page", root);
			SceneFiller.Set(page, "_optionButtons", buttons);
			SceneFiller.Set(page, "_optionPreviews", previews);
			// These arrays line up with the buttons by index. The description term is the label
			// plus " DESCRIPTION", e.g. "NEW GAME DESCRIPTION".
			SceneFiller.Set(page, "_optionNameTerms", options.Select(o => o.label).ToArray());
			SceneFiller.Set(page, "_optionDescriptionTerms", options.Select(o => o.label + " DESCRIPTION").ToArray());
			// Every option gets the same drift extent of 30 by 20.
			SceneFiller.Set(page, "_optionPreviewMoveExtents", options.Select(o => new Vector2(30f, 20f)).ToArray());
		}

		/// <summary>The scene's select trigger on a menu button: the menu restyles and previews the selection.</summary>
		static void OnSelect(Button button, PanelMainMenu menu)
		{
			// The listener ignores the event data and only calls menu.OnSelect().
			var entry = new EventTrigger.Entry { eventID = EventTriggerType.Select };
			entry.callback.AddListener(data => menu.OnSelect());
			// Each call adds a fresh EventTrigger, so each button should pass through here only
			// once.
			button.gameObject.AddComponent<EventTrigger>().triggers.Add(entry);
		}

		[SetsUp(typeof(PanelSettings))]
		static void SetUpSettings(PanelSettings settings)
		{
			SceneFiller.DestroyChildren(settings.gameObject);

			GameObject main = SceneFiller.Child(settings.gameObject, "MainPage");
			SceneFiller.Set(settings, "_mainPage", main);
			// The rows below go under the scroll's content object, not under MainPage directly.
			GameObject rows = Content(settings, "_mainPageScrollRect", main, "MainScroll");

			// Row places each row 100 units below the previous one. The three sliders land at y 0,
			// -100 and -200.
			SceneFiller.Set(settings, "_musicVolumeSlider", Row(rows, "MusicVolumeSlider").AddComponent<Slider>());
			SceneFiller.Set(settings, "_sfxVolumeSlider", Row(rows, "SFXVolumeSlider").AddComponent<Slider>());
			SceneFiller.Set(settings, "_dialogueVolumeSlider", Row(rows, "DialogueVolumeSlider").AddComponent<Slider>());
			// The field takes the row's transform. Its children are the option buttons, named row
			// plus option, e.g. TextSizeSMALL.
			SceneFiller.Set(settings, "_textSizeButtonsRoot", ButtonRow(rows, "TextSize", "SMALL", "MEDIUM", "LARGE").transform);
			SceneFiller.Set(settings, "_textSpeedButtonsRoot", ButtonRow(rows, "TextSpeed", "FAST", "FASTER", "FASTEST").transform);
			SceneFiller.Set(settings, "_imageEffectsRoot", ButtonRow(rows, "ImageEffects", "ON", "OFF").transform);

			// The display rows are PC only; a console build hides them.
			var pcRows = new List<GameObject>();
			// The row's buttons are DOWN then UP, in hierarchy order, and inactive ones are
			// included. The value text is added after them and is not a Button, so the array holds
			// exactly two.
			GameObject shadows = ButtonRow(rows, "Shadows", "DOWN", "UP");
			SceneFiller.Set(settings, "_shadowsButtons", shadows.GetComponentsInChildren<Button>(true));
			SceneFiller.Set(settings, "_shadowsText", Text(shadows, "ShadowsText", ""));
			GameObject antiAliasing = ButtonRow(rows, "AntiAliasing", "DOWN", "UP");
			SceneFiller.Set(settings, "_antiAliasingButtons", antiAliasing.GetComponentsInChildren<Button>(true));
			SceneFiller.Set(settings, "_antiAliasingText", Text(antiAliasing, "AntiAliasingText", ""));
			GameObject resolution = ButtonRow(rows, "Resolution", "DOWN", "UP");
			SceneFiller.Set(settings, "_resolutionButtons", resolution.GetComponentsInChildren<Button>(true));
			SceneFiller.Set(settings, "_resolutionText", Text(resolution, "ResolutionText", ""));
			GameObject windowMode = ButtonRow(rows, "WindowMode", "FULLSCREEN", "WINDOWED", "BORDERLESS");
			SceneFiller.Set(settings, "_windowModeRoot", windowMode.transform);
			GameObject vsync = ButtonRow(rows, "VSync", "OFF", "ON");
			SceneFiller.Set(settings, "_vsyncButtonsRoot", vsync.transform);
			// The five display rows and, just below, the Twitch row form the console-off list. The
			// commentary row is left out of it.
			pcRows.AddRange(new[] { shadows, antiAliasing, resolution, windowMode, vsync });

			SceneFiller.Set(settings, "_commentaryRow", ButtonRow(rows, "Commentary", "ON", "OFF"));
			GameObject twitch = Row(rows, "TwitchInputField");
			SceneFiller.Child(twitch, "Text").AddComponent<TextMeshProUGUI>();
			SceneFiller.Set(settings, "_twitchInputField", twitch.AddComponent<TMP_InputField>());
			pcRows.Add(twitch);
			SceneFiller.Set(settings, "_consoleOffSettingsGOs", pcRows.ToArray());
			// Placed after the thirteen rows above, so Position gives y -1300.
			SceneFiller.Set(settings, "_openRebindMenuButton", NewButton(rows, "ControlsButton", "CONTROLS", Position(rows)));

			// The rebind page starts inactive while the main page is active.
			GameObject rebind = SceneFiller.Child(settings.gameObject, "RebindPage", false);
			SceneFiller.Set(settings, "_rebindPage", rebind);
			Button changeSave = NewButton(rebind, "ChangeRebindSaveButton", "Player 1", new Vector2(0f, 400f));
			// The button's "Label" child is renamed so its label has a name of its own among the
			// page's texts.
			changeSave.GetComponentInChildren<TextMeshProUGUI>(true).name = "ChangeRebindSaveLabel";
			SceneFiller.Set(settings, "_changeRebindSaveButton", changeSave);

			GameObject saves = Content(settings, "_rebindSaveScrollRect", rebind, "RebindSaveScroll");
			// Content returns the content object, whose parent is the scroll view. Hiding that
			// parent hides the whole save list.
			saves.transform.parent.gameObject.SetActive(false);
			SceneFiller.Set(settings, "_rebindSaveButtonTemplate", NewButton(saves, "RebindSaveButtonTemplate", "", Vector2.zero));

			GameObject inputs = Content(settings, "_rebindPageScrollRect", rebind, "RebindScroll");
			// Every input type except NONE gets one rebind button, in enum order.
			PlayerInput.InputType[] inputTypes = ((PlayerInput.InputType[])Enum.GetValues(typeof(PlayerInput.InputType)))
				.Where(t => t != PlayerInput.InputType.NONE).ToArray();
			var rebindButtons = new Button[inputTypes.Length];
			var swingRows = new List<GameObject>();
			for (int i = 0; i < inputTypes.Length; i++)
			{
				// Each button is placed by the number of buttons already in the content, so the
				// i-th lands at y -100*i.
				rebindButtons[i] = NewButton(inputs, "Rebind" + inputTypes[i], "", Position(inputs));
				rebindButtons[i].GetComponentInChildren<TextMeshProUGUI>(true).name = "Rebind" + inputTypes[i] + "Label";
				// Inputs whose names start with "Swing" (ordinal compare) also have their buttons
				// collected as the swing rows.
				if (inputTypes[i].ToString().StartsWith("Swing", StringComparison.Ordinal))
				{
					swingRows.Add(rebindButtons[i].gameObject);
				}
			}
			SceneFiller.Set(settings, "_rebindInputButtons", rebindButtons);
			SceneFiller.Set(settings, "_swingRowContainers", swingRows.ToArray());
			// The reset button comes after all the rebind buttons: with n of them it sits at y
			// -100*n.
			SceneFiller.Set(settings, "_rebindResetButton", NewButton(inputs, "RebindResetButton", "RESET", Position(inputs)));
		}

		/// <summary>A scroll view under the parent, set into the panel's field; returns its layout (the rows' parent).</summary>
		static GameObject Content(PanelSettings settings, string field, GameObject parent, string name)
		{
			// The scroll object carries the ScrollRect. Its child is named by turning Scroll into
			// Content, so "MainScroll" gives "MainContent".
			GameObject scroll = SceneFiller.Ui(parent, name);
			SceneFiller.Set(settings, field, scroll.AddComponent<ScrollRect>());
			GameObject content = SceneFiller.Ui(scroll, name.Replace("Scroll", "Content"));
			content.AddComponent<VerticalLayoutGroup>();
			return content;
		}

		/// <summary>A row of the layout, placed under the rows before it.</summary>
		static GameObject Row(GameObject layout, string name)
		{
			// The position is read before the row is added, so the row does not count itself: the
			// first row sits at 0.
			Vector2 position = Position(layout);
			GameObject row = SceneFiller.Ui(layout, name);
			row.GetComponent<RectTransform>().anchoredPosition = position;
			return row;
		}

		static Vector2 Position(GameObject layout)
		{
			// Moves down 100 units for each child the layout already has.
			return new Vector2(0f, -100f * layout.transform.childCount);
		}

		/// <summary>A row holding one labelled button per option, named row + option (e.g. TextSizeLARGE).</summary>
		static GameObject ButtonRow(GameObject layout, string name, params string[] options)
		{
			GameObject row = Row(layout, name);
			for (int i = 0; i < options.Length; i++)
			{
				// Option buttons sit 200 apart to the right: three options land at x 0, 200 and
				// 400.
				NewButton(row, name + options[i], options[i], new Vector2(200f * i, 0f));
			}
			return row;
		}

		/// <summary>A button with its label as a child text, as a scene's buttons carry.</summary>
		static Button NewButton(GameObject parent, string name, string label, Vector2 position)
		{
			// The object from SceneFiller.Ui must already carry a RectTransform, because it is
			// read below without a check.
			GameObject go = SceneFiller.Ui(parent, name);
			var rect = go.GetComponent<RectTransform>();
			rect.anchoredPosition = position;
			rect.sizeDelta = new Vector2(400f, 80f);
			// The label is a child named "Label". Callers reach it through
			// GetComponentInChildren<TextMeshProUGUI> on the button.
			Text(go, "Label", label);
			return go.AddComponent<Button>();
		}

		static TextMeshProUGUI Text(GameObject parent, string name, string text)
		{
			// Every text made here uses size 36.
			var label = SceneFiller.Ui(parent, name).AddComponent<TextMeshProUGUI>();
			label.text = text;
			label.fontSize = 36f;
			return label;
		}
	}
}
