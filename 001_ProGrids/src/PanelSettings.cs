/*
 * Runs a settings panel with two pages. The main page holds volume sliders, text size and speed,
 * display options, commentary and a username field. The rebind page edits the control bindings of
 * a chosen player save. OnEnable loads the stored MenuSettings into the widgets, adds listeners
 * and a Select trigger to each selectable, opens the main page and starts the slide-in tween;
 * OnDisable removes the listeners and destroys the generated save buttons and triggers. Main-page
 * handlers write straight into the object from GetSettings, while rebinds change the chosen save's
 * rebind map and reach disk only through SaveAndOpenMainPage. Update handles the back action, and
 * SetActiveScrollRect sets the scroll rect and selectables that the auto-scroll helpers use.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.Serialization;
using UnityEngine.UI;
using InControl;
using Fabric;

/// <summary>
/// Class for handling the settings of the game
/// including:
///     Audio, Controls, Language,
///		Accessibility, Display, and Miscellaneous
/// </summary>
public class PanelSettings : PanelBase
{
	/// <summary>
	/// Device that was active when the panel was enabled. Update reads confirm and back only from
	/// it, rebinding listens only to its controls, and detaching it closes the panel.
	/// </summary>
	private InputDevice _openerDevice = null;

	[SerializeField]
	[Tooltip("Show/Hide tween speed")]
	private float _showTime = 0.3f;

	/// <summary>
	/// Minimum unscaled gap before a volume change restarts that slider's preview sound. Drags
	/// inside the window still store the value but play nothing new.
	/// </summary>
	[SerializeField]
	[Tooltip("The amount of time the previews will play when changing the volumes")]
	private float _volumeChangePreviewTime = 1f;

	[SerializeField]
	private GameObject _mainPage = null;

	[SerializeField]
	private GameObject _rebindPage = null;

	/// <summary>
	/// Deactivated in SetupMainPageButtons on any platform without the PC flag. Nothing in this
	/// class activates them again.
	/// </summary>
	[SerializeField]
	private GameObject[] _consoleOffSettingsGOs = null;


	//Main Page GUI
	[Header("Main Page")]
	[SerializeField]
	private ScrollRect _mainPageScrollRect = null;

	[SerializeField]
	private Slider _musicVolumeSlider = null;

	[SerializeField]
	private Slider _sfxVolumeSlider = null;

	[SerializeField]
	private Slider _dialogueVolumeSlider = null;


	/// <summary>
	/// Timestamps in realtimeSinceStartup of each slider's last preview restart. Starting at 0
	/// means the first change plays once more than _volumeChangePreviewTime has passed since
	/// startup.
	/// </summary>
	private float _changeMusicVolumeTime = 0f;
	private float _changeSFXVolumeTime = 0f;
	private float _changeDialogueVolumeTime = 0f;
	/// <summary>
	/// Set at the end of the first OnEnable and never cleared, so later enables skip the child
	/// searches in SetupMainPageButtons and reuse the cached arrays.
	/// </summary>
	private bool _finishedSetup = false;

	[SerializeField]
	private Transform _textSizeButtonsRoot = null;
	/// <summary>
	/// Filled in hierarchy order. The button index is cast straight to MenuSettings.TextSize, so
	/// child order must follow that enum.
	/// </summary>
	private Button[] _textSizeButtons = null;
	/// <summary>
	/// At least three texts are expected. Index 1 keeps its own font size, and indices 0 and 2 are
	/// scaled from it.
	/// </summary>
	private TextMeshProUGUI[] _textSizeTexts = null;

	[SerializeField]
	private Transform _textSpeedButtonsRoot = null;
	private Button[] _textSpeedButtons = null;
	private TextMeshProUGUI[] _textSpeedTexts = null;

	[SerializeField]
	private Transform _imageEffectsRoot = null;
    /// <summary>
    /// Index 0 turns image effects on and index 1 turns them off, matching imageEffects == (index
    /// == 0).
    /// </summary>
    private Button[] _imageEffectsButtons = null;

    /// <summary>
    /// Two-button stepper: 0 steps down and 1 steps up. The anti-aliasing and resolution arrays
    /// work the same way.
    /// </summary>
    [SerializeField]
    private Button[] _shadowsButtons = null;
    [SerializeField]
    private TextMeshProUGUI _shadowsText = null;

    [SerializeField]
    private Button[] _antiAliasingButtons = null;
    [SerializeField]
    private TextMeshProUGUI _antiAliasingText = null;

    [SerializeField]
    private Button[] _resolutionButtons = null;
    [SerializeField]
    private TextMeshProUGUI _resolutionText = null;

    [SerializeField]
    private Transform _windowModeRoot = null;
    private Button[] _windowModeButtons = null;

    [SerializeField]
    private Transform _vsyncButtonsRoot = null;
    private Button[] _vsyncButtons = null;

    [SerializeField]
    private GameObject _commentaryRow = null;
    /// <summary>
    /// Index 0 enables commentary and index 1 disables it.
    /// </summary>
    private Button[] _commentaryButtons = null;

    [SerializeField]
    private TMP_InputField _twitchInputField = null;
    /// <summary>
    /// Running text-speed preview. It is stopped before a new one starts, so two previews never
    /// write to the same labels at once.
    /// </summary>
    private Coroutine _previewTextSpeedRoutine = null;

	[SerializeField]
	private Button _openRebindMenuButton = null;

	[SerializeField]
	private Button _changeRebindSaveButton = null;
	private TextMeshProUGUI _changeRebindSaveLabel = null;


	//Rebind Page GUI
	[SerializeField]
	[FormerlySerializedAs("_rebindInputScrollRect")]
	private ScrollRect _rebindPageScrollRect = null;

	[SerializeField]
	private Button[] _rebindInputButtons = null;
	/// <summary>
	/// Parallel to _rebindInputButtons and indexed like _rebindInputTypes: label i shows the
	/// binding of type i. Button order must therefore follow the InputType enum with NONE left out.
	/// </summary>
	private TextMeshProUGUI[] _rebindInputLabels = null;

	[SerializeField]
	private GameObject[] _swingRowContainers = null;

	[SerializeField]
	private ScrollRect _rebindSaveScrollRect = null;
	[SerializeField]
	private Button _rebindSaveButtonTemplate = null;
	/// <summary>
	/// Layout that cloned save buttons are parented to. It is null until the first
	/// SetupRebindButtons, which uses that as its first-run check.
	/// </summary>
	private VerticalLayoutGroup _rebindSaveLayout = null;
	/// <summary>
	/// One generated button per player save. The list is rebuilt on each enable and destroyed in
	/// OnDisable.
	/// </summary>
	private List<Button> _rebindSaveButtons = new List<Button>();

	/// <summary>
	/// Flash parameters: total duration in unscaled seconds, then peak scale, then number of pulses
	/// within that duration.
	/// </summary>
	[SerializeField]
	private float _flashRequiredInputTime = 1f;

	[SerializeField]
	private float _flashRequiredInputScale = 1.1f;

	[SerializeField]
	private int _flashRequiredInputCount = 3;

	/// <summary>
	/// Flash coroutines started by FlashMissingRequiredInputs. They are stopped and cleared before
	/// a new set starts.
	/// </summary>
	private List<Coroutine> _flashRequiredInputRoutines = new List<Coroutine>();
	/// <summary>
	/// Every InputType except NONE, in enum order, built once in Awake. Position i pairs with
	/// rebind button i.
	/// </summary>
	private PlayerInput.InputType[] _rebindInputTypes = null;
	private TextMeshProUGUI[] _rebindSaveLabels = null;
	private Coroutine _waitForRebindInputRoutine = null;
	/// <summary>
	/// -1 means no save is chosen, and OnOpenRebindPage then picks save 0. The value is set back to
	/// -1 after saving and on disable.
	/// </summary>
	private int _currentRebindSaveIndex = -1;
	/// <summary>
	/// Set by any rebind or reset. When it is set, leaving the rebind page runs the save flow
	/// instead of a plain page switch.
	/// </summary>
	private bool _dirtySave = false;

	[SerializeField]
	private Button _rebindResetButton = null;

	/// <summary>
	/// Normal color of the first text-size button, captured once. Every option row and the flash
	/// use it as the unselected color, so reading .Value before SetupMainPageButtons has run
	/// throws.
	/// </summary>
	private Color? _buttonInitColor = null;
	private Color _selectedSettingColor = Color.white;


	//Helpers
	private ScrollRect _currentScrollRect = null;
	/// <summary>
	/// Selectables under the active scroll rect's layout, in hierarchy order. An index into this
	/// array sets the scroll target.
	/// </summary>
	private Selectable[] _currentSelectables = null;
	private float _changeSelectionTime = 0.3f;
	private Coroutine _changeSelectionRoutine = null;

	/// <summary>
	/// Called once when the panel closes by back action or device detach, then replaced with an
	/// empty delegate. An opener has to assign it again on every open.
	/// </summary>
	public System.Action OnCloseCallback = () => { };
    private List<EventTrigger> _eventTriggers = new List<EventTrigger>();
    /// <summary>
    /// Copy of the chosen save's rebind map, taken when the save is picked. It is restored onto the
    /// save if the opener device is detached.
    /// </summary>
    private Dictionary<int, int> _startingInputRebindMap = new Dictionary<int, int>();

    /// <summary>
    /// Fetches the settings from the current game save on every call. Handlers assign fields on it
    /// directly, and this class has no separate apply step.
    /// </summary>
    private MenuSettings GetSettings()
    {
       return PlatformServices.GetGameSave().GetSettings();
    }

	private void Awake()
	{
		// The template is kept hidden because it only serves as a clone source for save buttons.
		_rebindSaveButtonTemplate.gameObject.SetActive(false);

		// Drops NONE so each remaining input type has its own rebind row.
		_rebindInputTypes = ((PlayerInput.InputType[])System.Enum.GetValues(typeof(PlayerInput.InputType))).Where(
			(it) => it != PlayerInput.InputType.NONE).ToArray();
		_changeRebindSaveLabel = _changeRebindSaveButton.GetComponentInChildren<TextMeshProUGUI>(true);
	}

	private void OnEnable()
	{
		_openerDevice = InputManager.ActiveDevice;
		// Subscribed here and unsubscribed in OnDisable, so each enable adds exactly one handler.
		InputManager.OnDeviceDetached += OnDeviceDetached;

        UIManager.RefreshPlatformIcons(this, _openerDevice); 
        // Slider values are restored before listeners are added, so loading stored volumes plays
        // no previews and writes nothing back.
        _musicVolumeSlider.normalizedValue = GetSettings().musicVolume;
        _sfxVolumeSlider.normalizedValue = GetSettings().sfxVolume;
        _dialogueVolumeSlider.normalizedValue = GetSettings().dialogueVolume;

		_musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
		_sfxVolumeSlider.onValueChanged.AddListener(OnSFXVolumeChanged);
		_dialogueVolumeSlider.onValueChanged.AddListener(OnDialogueVolumeChanged);

		// These must run before the OnChange calls below, because those read
		// _buttonInitColor.Value, which SetupMainPageButtons captures.
		SetupMainPageButtons();
		SetupRebindButtons();

		// Each selectable under the panel, including inactive ones, gets a Select entry that
		// drives auto-scroll. The triggers are recorded so OnDisable can clear and destroy them.
		var selectables = GetComponentsInChildren<Selectable>(true);
		for (int s = 0; s < selectables.Length; s++)
		{
			var eventTrigger = selectables[s].GetComponent<EventTrigger>(true);
			if (!eventTrigger)
				eventTrigger = selectables[s].AddComponent<EventTrigger>();

			var entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.Select;
			entry.callback.AddListener((eventData) => { OnSelectableSelected(eventData); });
			eventTrigger.triggers.Add(entry);

			_eventTriggers.Add(eventTrigger);
		}

		// OnOpenMainPage fills _currentSelectables, which OnSelectableSelected needs before any
		// select event arrives.
		OnOpenMainPage();

		// Stops any scroll tween left over, then moves the main page to the top. Normalized y = 1
		// is the top, which overrides the bottom position OnOpenMainPage set.
		if (_changeSelectionRoutine != null)
		{
			StopCoroutine(_changeSelectionRoutine);
			_changeSelectionRoutine = null;
		}
		_mainPageScrollRect.normalizedPosition = Vector2.up;

		// Stored values are replayed through the handlers so the highlights match. Booleans map
		// true to button 0. Text speed passes suppressPreview so no typing animation runs on open.
		OnChangeTextSize((int)GetSettings().textSize);
		OnChangeTextSpeed((int)GetSettings().textSpeed, true);
		OnChangeVSync(GetSettings().vsyncCount);
        OnChangeCommentary(GetSettings().commentaryEnabled ? 0 : 1);
		OnChangeImageEffects(GetSettings().imageEffects ? 0 : 1);
		OnChangeTwitchUsername(GetSettings().twitchUsername);
		OnChangeWindowMode((int)GetSettings().windowMode);

		_resolutionText.text = string.Format("{0} x {1}", GetSettings().resolution.width, GetSettings().resolution.height);

		// int.MaxValue marks an unset shadow level and is replaced by the highest quality index;
		// with 6 levels it becomes 5.
		if (GetSettings().shadowQuality == int.MaxValue)
		{
			GetSettings().shadowQuality = QualitySettings.names.Length - 1;
		}
		_shadowsText.text = QualitySettings.names[GetSettings().shadowQuality].SplitIntoWordsByCase();

		// -1 means anti-aliasing is off. Values from 0 up to ExtremeQuality are FxaaPreset
		// members, shown by name split into words.
		if (GetSettings().antiAliasing == -1)
		{
            _antiAliasingText.text = LocUtils.Translate("Off");
		}
		else
		{
			_antiAliasingText.text = ((AntialiasingModel.FxaaPreset)GetSettings().antiAliasing).ToString().SplitIntoWordsByCase();
		}

		EventSystem.current.firstSelectedGameObject = _musicVolumeSlider.gameObject;
		EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
		// Calls OnSelect directly so the slider shows its selected state straight away.
		_musicVolumeSlider.OnSelect(null);

		// Set before Show so later enables know the child lookups are already cached.
		_finishedSetup = true;

		Show();
	}

	/// <summary>
	/// Resets rebind state so the next open starts with no save chosen and nothing pending.
	/// Coroutines on this object stop when HideRoutine deactivates it, so only the handles are
	/// cleared here.
	/// </summary>
	private void OnDisable()
	{
		_showRoutine = null;
		_waitForRebindInputRoutine = null;
		_dirtySave = false;
		_currentRebindSaveIndex = -1;

		InputManager.OnDeviceDetached -= OnDeviceDetached;

		// Removes the runtime listeners added in OnEnable and the setup methods, so re-enabling
		// does not stack duplicates.
		_musicVolumeSlider.onValueChanged.RemoveAllListeners();
		_sfxVolumeSlider.onValueChanged.RemoveAllListeners();
		_dialogueVolumeSlider.onValueChanged.RemoveAllListeners();

		_changeRebindSaveButton.onClick.RemoveAllListeners();
		_openRebindMenuButton.onClick.RemoveAllListeners();
		_twitchInputField.onEndEdit.RemoveAllListeners();

		for (int i = 0; i < _textSizeButtons.Length; i++)
		{
			_textSizeButtons[i].onClick.RemoveAllListeners();
		}

		for (int i = 0; i < _textSpeedButtons.Length; i++)
		{
			_textSpeedButtons[i].onClick.RemoveAllListeners();
		}

		for (int i = 0; i < _vsyncButtons.Length; i++)
		{
			_vsyncButtons[i].onClick.RemoveAllListeners();
		}

        for (int i = 0; i < _resolutionButtons.Length; i++)
        {
            _resolutionButtons[i].onClick.RemoveAllListeners();
        }

        for (int i = 0; i < _windowModeButtons.Length; i++)
        {
            _windowModeButtons[i].onClick.RemoveAllListeners();
        }

        for (int i = 0; i < _shadowsButtons.Length; i++)
        {
            _shadowsButtons[i].onClick.RemoveAllListeners();
        }

        for (int i = 0; i < _imageEffectsButtons.Length; i++)
		{
			_imageEffectsButtons[i].onClick.RemoveAllListeners();
		}

		for (int i = 0; i < _antiAliasingButtons.Length; i++)
		{
			_antiAliasingButtons[i].onClick.RemoveAllListeners();
		}

		for (int i = 0; i < _commentaryButtons.Length; i++)
		{
			_commentaryButtons[i].onClick.RemoveAllListeners();
		}

		for (int i = 0; i < _rebindInputButtons.Length; i++)
		{
			_rebindInputButtons[i].onClick.RemoveAllListeners();
		}

		// Generated save buttons are destroyed because SetupRebindButtons clones a fresh set from
		// the current saves on each enable.
		for (int i = 0; i < _rebindSaveButtons.Count; i++)
		{
			_rebindSaveButtons[i].onClick.RemoveAllListeners();
			Destroy(_rebindSaveButtons[i].gameObject);
		}
		_rebindSaveButtons.Clear();

		// Trigger entries are cleared and the components destroyed; OnEnable adds them again.
		for (int i = 0; i < _eventTriggers.Count; i++)
		{
			_eventTriggers[i].triggers.Clear();
			Destroy(_eventTriggers[i]);
		}
		_eventTriggers.Clear();
	}

	/// <summary>
	/// While the tween runs, navigation is switched off and the pause menu buttons are blocked. All
	/// requests carry this panel as context, so RemoveRequestsWithContext(this) clears only its
	/// own.
	/// </summary>
	public override IEnumerator ShowRoutine()
	{
		UIManager.navigationLens.AddRequest(new LensHandle<bool>(this, false));
		UIManager.GetPanel<PanelPauseMenu>().buttonsInteractableLens.AddRequest(new LensHandle<bool>(this, false));

		// A non-null _showRoutine also blocks Update's input handling until the tween ends.
		_showRoutine = StartCoroutine(ShowTweenRoutine(true));
		yield return _showRoutine;

		// After the tween, navigation is restored and the cursor is shown and unlocked for this
		// panel.
		UIManager.navigationLens.RemoveRequestsWithContext(this);

		UIManager.cursorVisibleLens.AddRequest(new LensHandle<bool>(this, true));
		UIManager.cursorLockLens.AddRequest(new LensHandle<CursorLockMode>(this, CursorLockMode.None));
	}

	public override IEnumerator HideRoutine()
	{
		// Cursor and pause-menu requests are released before the slide-out begins.
		UIManager.cursorVisibleLens.RemoveRequestsWithContext(this);
		UIManager.cursorLockLens.RemoveRequestsWithContext(this);
		UIManager.GetPanel<PanelPauseMenu>().buttonsInteractableLens.RemoveRequestsWithContext(this);

		_showRoutine = StartCoroutine(ShowTweenRoutine(false));
		yield return _showRoutine;

		// Deactivating the object runs OnDisable, which undoes the OnEnable wiring.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Slides the panel between one screen height above its rest position and anchored zero.
	/// LerpUnclamped lets curve values above 1 overshoot the target, and unscaled time keeps it
	/// moving while time is scaled or paused.
	/// </summary>
	public IEnumerator ShowTweenRoutine(bool show)
	{
		var startPos = show ? Vector2.up * UIManager.GetScreenUIRect().rect.height : Vector2.zero;
		var endPos = show ? Vector2.zero : Vector2.up * UIManager.GetScreenUIRect().rect.height;

		var timer = 0f;
		while (timer < _showTime)
		{
			timer += Time.unscaledDeltaTime;
			var bounceAlpha = Tweakables.Common.bounceOverCurve.Evaluate(timer / _showTime);
			rectTransform.anchoredPosition = Vector2.LerpUnclamped(startPos, endPos, bounceAlpha);
			yield return null;
		}

		_showRoutine = null;
	}

	/// <summary>
	/// Acts only while navigation is allowed, so not during the tween or a rebind wait. On a
	/// keyboard device, selection events that come with no left-stick input are ignored. Otherwise
	/// it plays the move sound and restarts the scroll toward the selected item.
	/// </summary>
	private void OnSelectableSelected(BaseEventData eventData)
	{
		if (UIManager.navigationLens)
		{
			if (InputManager.ActiveDevice.Name.Contains("Keyboard"))
			{
				if (InputManager.ActiveDevice.LeftStick.Vector.magnitude < Mathf.Epsilon)
					return;
			}

			GameSounds.PostEvent2D(GameSound.SFX_UI_Move);

			if (_changeSelectionRoutine != null)
			{
				StopCoroutine(_changeSelectionRoutine);
			}

			// If the selected object is not in _currentSelectables, index 0 is used and the view
			// scrolls to the top.
			int selectableIndex = 0;
			for (int s = 0; s < _currentSelectables.Length; s++)
			{
				if (_currentSelectables[s].gameObject == eventData.selectedObject)
				{
					selectableIndex = s;
					break;
				}
			}
			_changeSelectionRoutine = StartCoroutine(ChangeSelectionRoutine(selectableIndex));
		}
	}

	/// <summary>
	/// Maps the selection's world y to a normalized scroll position between the first and last
	/// selectable. Example: first at y=100, last at y=-300, selection at y=-100 gives -200/-400 =
	/// 0.5, so normalized y = 0.5. The first item gives 1 (top) and the last gives 0 (bottom).
	/// </summary>
	private void SnapSelection(int selectionIndex)
	{
		var contentStart = _currentSelectables[0].transform.position.y;
		var selectionHeight = _currentSelectables[selectionIndex].transform.position.y - contentStart;

		var contentHeight = _currentSelectables[_currentSelectables.Length - 1].transform.position.y - contentStart;
		var endNormalizedPos = Vector2.up * (1f - (selectionHeight / contentHeight));

		_currentScrollRect.normalizedPosition = endNormalizedPos;
	}

	/// <summary>
	/// Same mapping as SnapSelection, but the position eases over _changeSelectionTime in unscaled
	/// time and is then set exactly to the end value.
	/// </summary>
	private IEnumerator ChangeSelectionRoutine(int selectionIndex)
	{
		var contentStart = _currentSelectables[0].transform.position.y;
		var selectionHeight = _currentSelectables[selectionIndex].transform.position.y - contentStart;

		var contentHeight = _currentSelectables[_currentSelectables.Length - 1].transform.position.y - contentStart;
		var endNormalizedPos = Vector2.up * (1f - (selectionHeight / contentHeight));

		var startNormalizedPos = _currentScrollRect.normalizedPosition;
		var timer = 0f;
		while (timer < _changeSelectionTime)
		{
			timer += Time.unscaledDeltaTime;
			_currentScrollRect.normalizedPosition = Vector2.Lerp(startNormalizedPos, endNormalizedPos, timer / _changeSelectionTime);
			yield return null;
		}
		_currentScrollRect.normalizedPosition = endNormalizedPos;

		_changeSelectionRoutine = null;
	}

	/// <summary>
	/// Runs on every enable. Child lookups happen only the first time, but listeners and navigation
	/// are set up again each time. Each loop copies i into buttonIndex so every lambda keeps its
	/// own index.
	/// </summary>
	private void SetupMainPageButtons()
	{
		if (!_finishedSetup)
		{
			_textSizeButtons = _textSizeButtonsRoot.GetComponentsInChildren<Button>(true);
			_textSizeTexts = _textSizeButtonsRoot.GetComponentsInChildren<TextMeshProUGUI>(true);
			_textSpeedButtons = _textSpeedButtonsRoot.GetComponentsInChildren<Button>(true);
			_textSpeedTexts = _textSpeedButtonsRoot.GetComponentsInChildren<TextMeshProUGUI>(true);
			_imageEffectsButtons = _imageEffectsRoot.GetComponentsInChildren<Button>(true);
            _windowModeButtons = _windowModeRoot.GetComponentsInChildren<Button>(true);
            _vsyncButtons = _vsyncButtonsRoot.GetComponentsInChildren<Button>(true);
            _commentaryButtons = _commentaryRow.GetComponentsInChildren<Button>(true);
		}

		for (int i = 0; i < _textSizeButtons.Length; i++)
		{
			var buttonIndex = i;
			_textSizeButtons[i].onClick.AddListener(() => { OnChangeTextSize(buttonIndex); });
		}

		// The smallest and largest labels are scaled from the middle label's size by
		// textSizeModOptions. Label 1 itself is not changed, so repeating this on each enable
		// gives the same result.
		_textSizeTexts[0].fontSize = _textSizeTexts[1].fontSize * Tweakables.UI.textSizeModOptions[0];
		_textSizeTexts[2].fontSize = _textSizeTexts[1].fontSize * Tweakables.UI.textSizeModOptions[2];
		ResetTextSizeTexts();

		// Captured only once, so later color changes to button 0 do not alter the unselected
		// color.
		if (!_buttonInitColor.HasValue)
		{
			_buttonInitColor = _textSizeButtons[0].colors.normalColor;
		}

		for (int i = 0; i < _textSpeedButtons.Length; i++)
		{
			var buttonIndex = i;
			_textSpeedButtons[i].onClick.AddListener(() => { OnChangeTextSpeed(buttonIndex); });
		}

		// Two-button rows are wired by fixed index: 0 and 1.
		_imageEffectsButtons[0].onClick.AddListener(() => { OnChangeImageEffects(0); });
		_imageEffectsButtons[1].onClick.AddListener(() => { OnChangeImageEffects(1); });

        _shadowsButtons[0].onClick.AddListener(() => { OnChangeShadows(false); });
        _shadowsButtons[1].onClick.AddListener(() => { OnChangeShadows(true); });

        _antiAliasingButtons[0].onClick.AddListener(() => { OnChangeAntiAliasing(false); });
        _antiAliasingButtons[1].onClick.AddListener(() => { OnChangeAntiAliasing(true); });

		for (int i = 0; i < _vsyncButtons.Length; i++)
		{
			var buttonIndex = i;
			_vsyncButtons[i].onClick.AddListener(() => { OnChangeVSync(buttonIndex); });
		}

        for (int i = 0; i < _windowModeButtons.Length; i++)
        {
            var buttonIndex = i;
            _windowModeButtons[i].onClick.AddListener(() => { OnChangeWindowMode(buttonIndex); });
        }

        _resolutionButtons[0].onClick.AddListener(() => { OnChangeResolution(false); });
        _resolutionButtons[1].onClick.AddListener(() => { OnChangeResolution(true); });

        // The submitted string is ignored and the field's current text is passed instead.
        _twitchInputField.onEndEdit.AddListener((string x) => { OnChangeTwitchUsername(_twitchInputField.text); });

        // The commentary row appears only when commentary is unlocked. In that case its first
        // button and the rebind button are linked up and down.
        var hasCommentaryUnlocked = PlatformServices.GetGameSave().IsCommentaryUnlocked();
        _commentaryRow.gameObject.SetActive(hasCommentaryUnlocked);

		var nav = new Navigation();

		Button lastSelectable = null;

		if (hasCommentaryUnlocked)
		{
			_commentaryButtons[0].onClick.AddListener(() => { OnChangeCommentary(0); });
			_commentaryButtons[1].onClick.AddListener(() => { OnChangeCommentary(1); });

			for (int i = 0; i < _commentaryButtons.Length; i++)
			{
				var buttonColors = _commentaryButtons[i].colors;
				buttonColors.normalColor = GetSettings().commentaryEnabled ? Color.white : _buttonInitColor.Value;
				_commentaryButtons[i].colors = buttonColors;
			}

			lastSelectable = _commentaryButtons[0];

			nav = _commentaryButtons[0].navigation;
			nav.selectOnDown = _openRebindMenuButton;
			_commentaryButtons[0].navigation = nav;

			nav = _openRebindMenuButton.navigation;
			nav.selectOnUp = _commentaryButtons[0];
			_openRebindMenuButton.navigation = nav;
		}
		else
		{
			lastSelectable = _openRebindMenuButton;
		}

		// PlatformID is tested as bit flags; any ID with the PC bit counts as PC.
		var isPC = (PlatformServices.CurrentPlatform.GetPlatformID() & PlatformID.PC) != 0;
        if (isPC)
        {
            // Set select on down for text speed buttons
            // NOTE: This is very important and can leave elements unselectable via games pad
            for (int i = 0; i < _textSpeedButtons.Length; i++)
            {
                nav = _textSpeedButtons[i].navigation;
                // The first two text-speed buttons lead down to image-effects button 0, and the
                // rest to button 1.
                nav.selectOnDown = i < 2 ? _imageEffectsButtons[0] : _imageEffectsButtons[1];
                _textSpeedButtons[i].navigation = nav;
            }

            // On PC the username field sits between the rows above and lastSelectable, linked both
            // ways.
            nav = _twitchInputField.navigation;
            nav.selectOnDown = lastSelectable;
            _twitchInputField.navigation = nav;

            nav = lastSelectable.navigation;
            nav.selectOnUp = _twitchInputField;
            lastSelectable.navigation = nav;
        }
        else
        {
            // On other platforms the PC-only settings are hidden. The text-speed row then links
            // straight down to lastSelectable, and up from it leads to the middle text-speed
            // button.
            for (int i = 0; i < _consoleOffSettingsGOs.Length; i++)
                _consoleOffSettingsGOs[i].SetActive(false);

            for (int i = 0; i < _textSpeedButtons.Length; i++)
            {
                nav = _textSpeedButtons[i].navigation;
                nav.selectOnDown = lastSelectable;
                _textSpeedButtons[i].navigation = nav;
            }

            nav = lastSelectable.navigation;
            nav.selectOnUp = _textSpeedButtons[1];
            lastSelectable.navigation = nav;
        }

		_openRebindMenuButton.onClick.AddListener(OnOpenRebindPage);
	}

	/// <summary>
	/// On the first run the template is moved out of the layout onto the scroll rect. The layout
	/// then holds only clones, which matters because SetActiveScrollRect collects selectables from
	/// the layout.
	/// </summary>
	private void SetupRebindButtons()
	{
		if (!_rebindSaveLayout)
		{
			_rebindSaveLayout = _rebindSaveScrollRect.GetComponentInChildren<VerticalLayoutGroup>(true);
			_rebindSaveButtonTemplate.gameObject.SetActive(false);
			_rebindSaveButtonTemplate.transform.SetParent(_rebindSaveScrollRect.transform);
		}
        var playerSaves = PlatformServices.GetPlayerSaves();
        // At least one player save is expected, since index 0 labels the change-save button.
        _rebindSaveLabels = new TextMeshProUGUI[playerSaves.Count];

        _changeRebindSaveButton.onClick.AddListener(() => { OnChangeRebindSave(); });
		_changeRebindSaveLabel.text = playerSaves[0].GetName();

		_rebindResetButton.onClick.AddListener(() => { OnResetRebindSave(); });

		_rebindInputLabels = new TextMeshProUGUI[_rebindInputButtons.Length];
		for (int i = 0; i < _rebindInputButtons.Length; i++)
		{
			var buttonIndex = i;
			_rebindInputButtons[i].onClick.AddListener(() => { OnSelectInputToRebind(buttonIndex); });
			_rebindInputLabels[i] = _rebindInputButtons[i].GetComponentInChildren<TextMeshProUGUI>(true); 
		}

        for (int i = 0; i < playerSaves.Count; i++)
		{
			// One clone per save, named after it, with its index captured for
			// OnSelectSaveToRebind.
			var rebindSaveButton = Object.Instantiate<Button>(_rebindSaveButtonTemplate, _rebindSaveLayout.transform);
			rebindSaveButton.gameObject.SetActive(true);
			rebindSaveButton.transform.SetAsLastSibling();
			rebindSaveButton.gameObject.name = playerSaves[i].GetName() + "SaveButton";

			var buttonIndex = i;
			rebindSaveButton.onClick.AddListener(() => { OnSelectSaveToRebind(buttonIndex); });

			_rebindSaveButtons.Add(rebindSaveButton);
			_rebindSaveLabels[i] = _rebindSaveButtons[i].GetComponentInChildren<TextMeshProUGUI>(true);
			_rebindSaveLabels[i].text = playerSaves[i].GetName();
		}

		// Explicit vertical navigation that wraps: up from the first goes to the last, and down
		// from the last goes to the first. With one save both directions point to itself.
		for (int i = 0; i < _rebindSaveButtons.Count; i++)
		{
			var nav = _rebindSaveButtons[i].navigation;
			nav.mode = Navigation.Mode.Explicit;

			if (i == 0)
			{
				nav.selectOnUp = _rebindSaveButtons[_rebindSaveButtons.Count - 1];
			}
			else
			{
				nav.selectOnUp = _rebindSaveButtons[i - 1];
			}

			if (i == _rebindSaveButtons.Count - 1)
			{
				nav.selectOnDown = _rebindSaveButtons[0];
			}
			else
			{
				nav.selectOnDown = _rebindSaveButtons[i + 1];
			}

			_rebindSaveButtons[i].navigation = nav;
		}
	}

	private void Update()
	{
		// Input is ignored while a tween or the save flow (both stored in _showRoutine) or a
		// rebind wait is running.
		if (_showRoutine == null && _waitForRebindInputRoutine == null)
		{
			// Handle directly typing in field
			if (_openerDevice.Action1.WasPressed && EventSystem.current.currentSelectedGameObject == _twitchInputField.gameObject)
			{
				// With a non-keyboard device, confirm on the username field ends editing and moves
				// selection to the field's down neighbour.
				if (!_openerDevice.Name.Contains("Keyboard"))
				{
					_twitchInputField.DeactivateInputField();
					EventSystem.current.SetSelectedGameObject(_twitchInputField.navigation.selectOnDown.gameObject, null);
				}
			}

			if (_openerDevice.Action2.WasPressed)
			{
				// Return to main page from rebind page
				if (_rebindPage.gameObject.activeInHierarchy)
				{
					// Back first closes the save list if it is open.
					if (_rebindSaveScrollRect.gameObject.activeInHierarchy)
					{
						FinishRebindSave();
					}
					else
					{
                        // Leaving the rebind page needs every required input bound. Otherwise the
                        // missing rows flash and the page stays open.
                        var missingInputs = GetMissingRequiredInputs();
                        if (missingInputs.Count == 0)
                        {
                            if (_dirtySave)
                            {
                                // The index is reset so the next rebind page open picks save 0
                                // again and takes a fresh snapshot.
                                _currentRebindSaveIndex = -1;

                                // The save flow is stored in _showRoutine so Update ignores input
                                // until it finishes.
                                _showRoutine = StartCoroutine(SaveAndOpenMainPage());
                                _dirtySave = false;
                            }
                            else
                            {
                                OnOpenMainPage();
                            }
                        }
                        else
                        {
                            FlashMissingRequiredInputs(missingInputs);
                        }
					}
				}
				// Exit settings menu
				else
				{
					// While the username field is focused, back from a non-keyboard device leaves
					// the field upward instead of closing. With a keyboard, back does nothing
					// here.
					if (EventSystem.current.currentSelectedGameObject == _twitchInputField.gameObject && _twitchInputField.isFocused)
					{
						if (!_openerDevice.Name.Contains("Keyboard") )
						{
							_twitchInputField.DeactivateInputField();
							EventSystem.current.SetSelectedGameObject(_twitchInputField.navigation.selectOnUp.gameObject, null);
						}
					}
					else
					{
						// The close callback runs once and is then replaced with an empty
						// delegate.
						OnCloseCallback();
						OnCloseCallback = () => { };

						Hide();
					}
				}
			}
		}

		// Make sure there is always a selected object
		if (EventSystem.current.currentSelectedGameObject == null)
		{
			// Falls back to the first active selectable whenever nothing is selected.
			EventSystem.current.firstSelectedGameObject = Selectable.allSelectables.FirstOrDefault().gameObject;
			EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject, null);
		}
	}

	
	#region Main Page
	/// <summary>
	/// The index is cast straight to TextSize and stored, then only the matching button is
	/// highlighted.
	/// </summary>
	public void OnChangeTextSize(int buttonIndex)
	{
		GetSettings().textSize = (MenuSettings.TextSize)buttonIndex;

		for (int i = 0; i < _textSizeButtons.Length; i++)
		{
			var buttonColors = _textSizeButtons[i].colors;
			buttonColors.normalColor = (i == buttonIndex) ? _selectedSettingColor : _buttonInitColor.Value;
			_textSizeButtons[i].colors = buttonColors;
		}
	}

	/// <summary>
	/// Writes the three text-speed labels back to their translated text, which also undoes partial
	/// text left by a stopped preview.
	/// </summary>
	private void ResetTextSizeTexts()
	{
        _textSpeedTexts[0].text = LocUtils.Translate("FAST");
        _textSpeedTexts[1].text = LocUtils.Translate("FASTER");
        _textSpeedTexts[2].text = LocUtils.Translate("FASTEST");
    }

	/// <summary>
	/// The running preview is stopped and the labels reset before a new preview starts, so no label
	/// is left half typed.
	/// </summary>
	public void OnChangeTextSpeed(int buttonIndex, bool suppressPreview = false)
	{
		GetSettings().textSpeed = (MenuSettings.TextSpeed)buttonIndex;

		if (_previewTextSpeedRoutine != null)
		{
			StopCoroutine(_previewTextSpeedRoutine);
		}
		ResetTextSizeTexts();
		if (!suppressPreview)
		{
			_previewTextSpeedRoutine = StartCoroutine(PreviewTextSpeedRoutine(buttonIndex));
		}

		for (int i = 0; i < _textSpeedButtons.Length; i++)
		{
			var buttonColors = _textSpeedButtons[i].colors;
			buttonColors.normalColor = (i == buttonIndex) ? _selectedSettingColor : _buttonInitColor.Value;
			_textSpeedButtons[i].colors = buttonColors;
		}
	}

	/// <summary>
	/// Types the clicked label out three times, one character per step, from empty to full. The
	/// delay is read from textSpeedOptions on every step, so a speed change applies at once.
	/// Example: "FAST" has 4 characters, so each pass takes 5 steps and the whole preview 15 waits.
	/// </summary>
	private IEnumerator PreviewTextSpeedRoutine(int buttonIndex)
	{
		var buttonText = _textSpeedButtons[buttonIndex].GetComponentInChildren<TextMeshProUGUI>();
		var fullText = buttonText.text;
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j <= fullText.Length; j++)
			{
				buttonText.text = fullText.Remove(j, fullText.Length - j);
				yield return new WaitForSecondsRealtime(Tweakables.UI.textSpeedOptions[(int)GetSettings().textSpeed]);
			}
			buttonText.text = fullText;
		}

		_previewTextSpeedRoutine = null;
	}
    
    /// <summary>
    /// Finds the stored size in Screen.resolutions by width and height; if none matches, index 0 is
    /// used. It then steps with wrap-around. Example: 3 entries, current index 2, step up gives 0.
    /// The whole chosen entry is stored, not just the size.
    /// </summary>
    public void OnChangeResolution(bool hitUp)
    {
        int currentIndex = 0;
        for (int i = 0; i < Screen.resolutions.Length; i++)
        {
            if (GetSettings().resolution.width == Screen.resolutions[i].width && GetSettings().resolution.height == Screen.resolutions[i].height)
            {
                currentIndex = i;
                break;
            }
        }

        int newIndex = currentIndex;

        if (hitUp)
        {
            newIndex++;
            if (newIndex >= Screen.resolutions.Length)
            {
                newIndex = 0;
            }
        }
        else
        {
            newIndex--;
            if (newIndex < 0)
            {
                newIndex = Screen.resolutions.Length - 1;
            }
        }

        GetSettings().resolution = Screen.resolutions[newIndex];
        _resolutionText.text = string.Format("{0} x {1}", GetSettings().resolution.width, GetSettings().resolution.height);
    }

    /// <summary>
    /// Button 0 stores true and button 1 stores false; only the clicked button is highlighted.
    /// </summary>
    public void OnChangeImageEffects ( int buttonIndex )
	{
		GetSettings().imageEffects = buttonIndex == 0;

		for (int i = 0; i < _imageEffectsButtons.Length; i++)
		{
			var buttonColors = _imageEffectsButtons[i].colors;
			buttonColors.normalColor = ( i == buttonIndex ) ? _selectedSettingColor : _buttonInitColor.Value;
			_imageEffectsButtons[i].colors = buttonColors;
		}
	}

    /// <summary>
    /// Cycles the stored index through the QualitySettings level names with wrap-around and shows
    /// the level's name. Only the index is stored here.
    /// </summary>
    public void OnChangeShadows(bool hitUp)
    {
        int newIndex = GetSettings().shadowQuality;

        if (hitUp)
        {
            newIndex++;
            if (newIndex >= QualitySettings.names.Length)
            {
                newIndex = 0;
            }
        }
        else
        {
            newIndex--;
            if (newIndex < 0)
            {
                newIndex = QualitySettings.names.Length - 1;
            }
        }

        GetSettings().shadowQuality = newIndex;
        _shadowsText.text = QualitySettings.names[GetSettings().shadowQuality].SplitIntoWordsByCase();
    }

    /// <summary>
    /// Does nothing unless a CameraManager singleton exists. Values cycle from -1 (off) through
    /// ExtremeQuality. Example: stepping up from ExtremeQuality gives -1, and stepping down from -1
    /// gives ExtremeQuality.
    /// </summary>
    public void OnChangeAntiAliasing(bool hitUp)
    {
        if (Singleton<CameraManager>.DoesExist())
        {
			int newIndex = GetSettings().antiAliasing;

            if (hitUp)
            {
                newIndex = newIndex + 1;
                if (newIndex > (int)AntialiasingModel.FxaaPreset.ExtremeQuality)
                {
                    newIndex = -1;
                }
            }
            else
            {
                newIndex = newIndex - 1;
                if (newIndex < -1)
                {
                    newIndex = (int)AntialiasingModel.FxaaPreset.ExtremeQuality;
                }
            }

            GetSettings().antiAliasing = newIndex;

            if (newIndex == -1)
				_antiAliasingText.text = LocUtils.Translate("Off");
			else
				_antiAliasingText.text = ((AntialiasingModel.FxaaPreset)newIndex).ToString().SplitIntoWordsByCase();
        }
    }

    /// <summary>
    /// Removes every occurrence of the channel prefix, puts the result back in the field, and
    /// stores the field text. OnEnable also calls this with the stored name.
    /// </summary>
    public void OnChangeTwitchUsername(string twitchUsername)
    {
		// sanitize
		_twitchInputField.text = twitchUsername.Replace("twitch.tv/", string.Empty);

        GetSettings().twitchUsername = _twitchInputField.text;
    }

    public void OnChangeWindowMode(int buttonIndex)
    {
        GetSettings().windowMode = (MenuSettings.WindowMode)buttonIndex;

        for (int i = 0; i < _windowModeButtons.Length; i++)
        {
            var buttonColors = _windowModeButtons[i].colors;
            buttonColors.normalColor = (i == buttonIndex) ? _selectedSettingColor : _buttonInitColor.Value;
            _windowModeButtons[i].colors = buttonColors;
        }
    }

	/// <summary>
	/// The button index is stored directly as the vsync count, so button order must follow the
	/// count values.
	/// </summary>
	public void OnChangeVSync(int buttonIndex)
	{
        GetSettings().vsyncCount = buttonIndex;

		for (int i = 0; i < _vsyncButtons.Length; i++)
        {
            var buttonColors = _vsyncButtons[i].colors;
            buttonColors.normalColor = (i == buttonIndex) ? _selectedSettingColor : _buttonInitColor.Value;
            _vsyncButtons[i].colors = buttonColors;
        }
	}

    /// <summary>
    /// Selected commentary buttons use Color.white directly rather than _selectedSettingColor.
    /// </summary>
    public void OnChangeCommentary(int buttonIndex)
    {
        GetSettings().commentaryEnabled = buttonIndex == 0;

        for (int i = 0; i < _commentaryButtons.Length; i++)
        {
            var buttonColors = _commentaryButtons[i].colors;
            buttonColors.normalColor = (i == buttonIndex) ? Color.white : _buttonInitColor.Value;
            _commentaryButtons[i].colors = buttonColors;
        }
    }
    #endregion

	#region Rebind Page
	/// <summary>
	/// Ignored while a rebind is waiting for input. Otherwise it swaps the change-save button for
	/// the save list, points the scroll helpers at the list, jumps to its top and selects the first
	/// save.
	/// </summary>
	private void OnChangeRebindSave()
	{
		if (_waitForRebindInputRoutine == null)
		{
			GameSounds.PostEvent2D(GameSound.SFX_UI_Click);

			_changeRebindSaveButton.gameObject.SetActive(false);
			_rebindSaveScrollRect.gameObject.SetActive(true);

			SetActiveScrollRect(_rebindSaveScrollRect);

			SnapSelection(0);

			EventSystem.current.firstSelectedGameObject = _rebindSaveButtons[0].gameObject;
			EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
		}
	}

	/// <summary>
	/// Reverses OnChangeRebindSave: hides the list, shows the button again, and points the scroll
	/// helpers back at the rebind page.
	/// </summary>
	private void FinishRebindSave()
	{
		_rebindSaveScrollRect.gameObject.SetActive(false);
		_changeRebindSaveButton.gameObject.SetActive(true);

		SetActiveScrollRect(_rebindPageScrollRect);

		EventSystem.current.firstSelectedGameObject = _changeRebindSaveButton.gameObject;
		EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
	}

	/// <summary>
	/// Makes the save current, labels it, copies its rebind map into a new dictionary as the
	/// detach-restore snapshot, refreshes the labels and closes the list.
	/// </summary>
	private void OnSelectSaveToRebind(int saveIndex)
	{
		GameSounds.PostEvent2D(GameSound.SFX_UI_Click);

		_currentRebindSaveIndex = saveIndex;

		var selectedSave = PlatformServices.GetPlayerSaves()[saveIndex];
		_changeRebindSaveLabel.text = selectedSave.GetName();

		// cache initial input map
		_startingInputRebindMap = new Dictionary<int, int>(selectedSave.GetControlsRebindMap());

		UpdateRebindInputLabels(selectedSave);

		FinishRebindSave();
	}

	/// <summary>
	/// Resets the current save's map and marks it dirty. The snapshot taken on selection is left as
	/// it was.
	/// </summary>
	private void OnResetRebindSave()
	{
		var selectedSave = PlatformServices.GetPlayerSaves()[_currentRebindSaveIndex];
		selectedSave.ResetControlsRebindMap();
		_dirtySave = true;

		UpdateRebindInputLabels(selectedSave);
	}

	/// <summary>
	/// Each label shows the handle of the active device's control for the stored control type, or
	/// the untranslated text "None" when the type is unbound.
	/// </summary>
	private void UpdateRebindInputLabels(PlayerSave selectedSave)
	{
		for (int i = 0; i < _rebindInputTypes.Length; i++)
		{
			if (selectedSave.GetControlsRebindMap().ContainsKey((int)_rebindInputTypes[i]))
			{
				var inputControlType = (InputControlType)selectedSave.GetControlsRebindMap()[(int)_rebindInputTypes[i]];
				_rebindInputLabels[i].text = InputManager.ActiveDevice.GetControl(inputControlType).Handle;
			}
			else
			{
				_rebindInputLabels[i].text = "None";
			}
		}
	}

	/// <summary>
	/// Only one capture can run at a time. The save list closes, the row shows the waiting text,
	/// and selection is cleared before capture starts.
	/// </summary>
	private void OnSelectInputToRebind(int rebindInputIndex)
	{
		if (_waitForRebindInputRoutine == null)
		{
			GameSounds.PostEvent2D(GameSound.SFX_UI_Click);
			if (_rebindSaveScrollRect.gameObject.activeInHierarchy)
			{
				FinishRebindSave();
			}
			_rebindInputLabels[rebindInputIndex].text = LocUtils.Translate("WAITING FOR INPUT");

			EventSystem.current.firstSelectedGameObject = null;
			EventSystem.current.SetSelectedGameObject(null);

			_waitForRebindInputRoutine = StartCoroutine(WaitForRebindInputRoutine(rebindInputIndex));
		}
	}

	/// <summary>
	/// Each frame, takes the first pressed, non-passive control on the opener device whose target
	/// differs from the current binding. A press of the control already bound is accepted only when
	/// nothing else was pressed that frame. Because the loop yields before its first check, the
	/// press that clicked the row is not read.
	/// </summary>
	private IEnumerator WaitForRebindInputRoutine(int rebindButtonIndex)
	{
		UIManager.navigationLens.AddRequest(new LensHandle<bool>(this, false));

		var selectedSave = PlatformServices.GetPlayerSaves()[_currentRebindSaveIndex];
		var prevInputType = _rebindInputTypes[rebindButtonIndex];

		var rebindMap = selectedSave.GetControlsRebindMap();
		int prevControlTypeID = 0;
		InputControlType prevControlType = InputControlType.None;
		if (rebindMap.TryGetValue((int)prevInputType, out prevControlTypeID))
		{
			prevControlType = (InputControlType)prevControlTypeID;
		}
		InputControl hitControl = null;
		while (hitControl == null)
		{
			yield return null;

			InputControl alreadyUsedControl = null;
			for (int c = 0; c < _openerDevice.Controls.Count; c++)
			{
				var control = _openerDevice.Controls[c];
				if (control.WasPressed && !control.Passive)
				{
					if (control.Target != prevControlType)
					{
						hitControl = _openerDevice.Controls[c];
						break;
					}
					else
					{
						if (alreadyUsedControl == null)
							alreadyUsedControl = control;
					}
				}
			}

			if (hitControl == null && alreadyUsedControl != null)
			{
				// swap with already used control
				hitControl = alreadyUsedControl;
			}
		}

		// Any other input type already bound to the chosen target loses that binding and shows
		// "None", so each target stays bound to at most one type. Example: Jump on A, then
		// rebinding Dash to A unbinds Jump.
		PlayerInput.InputType inputTypeToRemove = PlayerInput.InputType.NONE;
		foreach (var kvp in selectedSave.GetControlsRebindMap())
		{
			if (kvp.Value == (int)hitControl.Target)
			{
				inputTypeToRemove = (PlayerInput.InputType)kvp.Key;
				break;
			}
		}

		if (inputTypeToRemove != PlayerInput.InputType.NONE)
		{
			for (int i = 0; i < _rebindInputTypes.Length; i++)
			{
				if (_rebindInputTypes[i] == inputTypeToRemove)
				{
					_rebindInputLabels[i].text = "None";
					break;
				}
			}

            selectedSave.GetControlsRebindMap().Remove((int)inputTypeToRemove);
		}

		_rebindInputLabels[rebindButtonIndex].text = hitControl.Handle;
		var inputType = _rebindInputTypes[rebindButtonIndex];
        selectedSave.GetControlsRebindMap()[(int)inputType] = (int)hitControl.Target;

		_dirtySave = true;

		// One more frame passes before navigation comes back and the rebound row is selected
		// again.
		yield return null;

		UIManager.navigationLens.RemoveRequestsWithContext(this);

		EventSystem.current.firstSelectedGameObject = _rebindInputButtons[rebindButtonIndex].gameObject;
		EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);

		_waitForRebindInputRoutine = null;
	}

    /// <summary>
    /// Clears selection and waits for the save panel to open in Save mode. It then has spawned
    /// players with manual input re-cache their controls so the new bindings apply, writes to disk,
    /// holds for one real second and returns to the main page. Clearing _showRoutine at the end
    /// lets Update accept input again.
    /// </summary>
    private IEnumerator SaveAndOpenMainPage()
    {
        EventSystem.current.firstSelectedGameObject = null;
        EventSystem.current.SetSelectedGameObject(null);

        yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);

        var spawnedPlayers = PlayerManager.GetSpawnedPlayers();
        for (int i = 0; i < spawnedPlayers.Count; i++)
        {
            if (spawnedPlayers[i].HasManualInput())
            {
                spawnedPlayers[i].GetManualInput().CacheInputControls();
            }
        }

        // need to manually save controls rebind because it's not part of the worldwide save data
        PlatformServices.SaveToDisk();

        yield return new WaitForSecondsRealtime(1f);

        OnOpenMainPage();
        yield return UIManager.GetPanel<PanelLoadSave>().Hide();
        _showRoutine = null;
    }
    #endregion

    #region Missing Inputs
    /// <summary>
    /// Starts from the required list and removes each entry the current save's map satisfies. Jump,
    /// Dash and Pause are met by either their primary or their second slot, while each axis type
    /// needs its own entry. Example: a map holding Jump2 and MoveX leaves Dash, Pause and the other
    /// axes. An empty result means the page may close.
    /// </summary>
    private List<PlayerInput.InputType> GetMissingRequiredInputs()
    {
        var requiredInputs = new List<PlayerInput.InputType>() { PlayerInput.InputType.Jump, PlayerInput.InputType.Dash, PlayerInput.InputType.Pause, PlayerInput.InputType.MoveX, PlayerInput.InputType.MoveX2, PlayerInput.InputType.MoveY, PlayerInput.InputType.MoveY2, PlayerInput.InputType.SwingX, PlayerInput.InputType.SwingX2, PlayerInput.InputType.SwingY, PlayerInput.InputType.SwingY2 };

        var selectedSave = PlatformServices.GetPlayerSaves()[_currentRebindSaveIndex];
        foreach (var kvp in selectedSave.GetControlsRebindMap())
        {
            switch ((PlayerInput.InputType)kvp.Key)
            {
                case PlayerInput.InputType.Jump:
                case PlayerInput.InputType.Jump2:
                    requiredInputs.Remove(PlayerInput.InputType.Jump);
                    break;
                case PlayerInput.InputType.Dash:
                case PlayerInput.InputType.Dash2:
                    requiredInputs.Remove(PlayerInput.InputType.Dash);
                    break;
                case PlayerInput.InputType.Pause:
                case PlayerInput.InputType.Pause2:
                    requiredInputs.Remove(PlayerInput.InputType.Pause);
                    break;
                case PlayerInput.InputType.MoveX:
                    requiredInputs.Remove(PlayerInput.InputType.MoveX);
                    break;
                case PlayerInput.InputType.MoveX2:
                    requiredInputs.Remove(PlayerInput.InputType.MoveX2);
                    break;
                case PlayerInput.InputType.MoveY:
                    requiredInputs.Remove(PlayerInput.InputType.MoveY);
                    break;
                case PlayerInput.InputType.MoveY2:
                    requiredInputs.Remove(PlayerInput.InputType.MoveY2);
                    break;
                case PlayerInput.InputType.SwingX:
                    requiredInputs.Remove(PlayerInput.InputType.SwingX);
                    break;
                case PlayerInput.InputType.SwingX2:
                    requiredInputs.Remove(PlayerInput.InputType.SwingX2);
                    break;
                case PlayerInput.InputType.SwingY:
                    requiredInputs.Remove(PlayerInput.InputType.SwingY);
                    break;
                case PlayerInput.InputType.SwingY2:
                    requiredInputs.Remove(PlayerInput.InputType.SwingY2);
                    break;
            }
        }

        return requiredInputs;
    }

    private void FlashMissingRequiredInputs(List<PlayerInput.InputType> missingRequiredInputs)
    {
        GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);
        // RemoveAt(i--) keeps the index in place, so the loop empties the whole list.
        for (int i = 0; i < _flashRequiredInputRoutines.Count; i++)
        {
            if (_flashRequiredInputRoutines[i] != null)
            {
                StopCoroutine(_flashRequiredInputRoutines[i]);
            }
            _flashRequiredInputRoutines.RemoveAt(i--);
        }

        // Every row whose type is missing flashes, and the view scrolls to the average of those
        // row indices. Example: rows 2 and 6 give (2+6)/2 = 4.
        var selectionIndex = 0;
        for (int s = 0; s < _rebindInputTypes.Length; s++)
        {
            if (missingRequiredInputs.Contains(_rebindInputTypes[s]))
            {
                _flashRequiredInputRoutines.Add(StartCoroutine(FlashRequiredInputRoutine(s)));
                selectionIndex += s;
            }
        }
        selectionIndex = Mathf.FloorToInt((float)selectionIndex / missingRequiredInputs.Count);

        if (_changeSelectionRoutine != null)
        {
            StopCoroutine(_changeSelectionRoutine);
        }
        _changeSelectionRoutine = StartCoroutine(ChangeSelectionRoutine(selectionIndex));
    }

	/// <summary>
	/// alpha = |sin(t/T·π·count)| rises from 0 to 1 and back count times. With T=1 and count 3, the
	/// peaks fall near t = 0.17, 0.5 and 0.83. Both scale and red tint follow alpha.
	/// </summary>
	private IEnumerator FlashRequiredInputRoutine(int inputIndex)
	{
        var maxScale = Vector3.one * _flashRequiredInputScale;
		var timer = 0f;
		while (timer < _flashRequiredInputTime)
		{
			timer += Time.unscaledDeltaTime;
			var alpha = Mathf.Abs(Mathf.Sin((timer / _flashRequiredInputTime) * Mathf.PI * _flashRequiredInputCount));

            _rebindInputButtons[inputIndex].transform.localScale = Vector3.Lerp(Vector3.one, maxScale, alpha);

            var colorBlock = _rebindInputButtons[inputIndex].colors;
            colorBlock.normalColor = Color.Lerp(_buttonInitColor.Value, Color.red, alpha);
            _rebindInputButtons[inputIndex].colors = colorBlock;
			yield return null;
		}
	}
	#endregion

	private void SetActiveScrollRect(ScrollRect scrollRect)
	{
		_currentScrollRect = scrollRect;
        // Collects selectables from the first VerticalLayoutGroup under the scroll rect, including
        // inactive ones.
        _currentSelectables = _currentScrollRect.GetComponentInChildren<VerticalLayoutGroup>().GetComponentsInChildren<Selectable>(true);
	}

	/// <summary>
	/// Sets every rebind row back to the unselected color, shows the swing rows and scrolls to the
	/// top. On the first open, save 0 is picked, and that call sets the active scroll rect through
	/// FinishRebindSave.
	/// </summary>
	private void OnOpenRebindPage()
	{
		_mainPage.SetActive(false);
		_rebindPage.SetActive(true);

		for (int i = 0; i < _rebindInputButtons.Length; i++)
		{
			var buttonColors = _rebindInputButtons[i].colors;
			buttonColors.normalColor = _buttonInitColor.Value;
			_rebindInputButtons[i].colors = buttonColors;
		}

		for (int i = 0; i < _swingRowContainers.Length; i++)
		{
			_swingRowContainers[i].SetActive(true);
		}

		_rebindPageScrollRect.normalizedPosition = Vector2.up;

		if (_currentRebindSaveIndex == -1)
		{
			OnSelectSaveToRebind(0);
		}
		else
		{
			SetActiveScrollRect(_rebindPageScrollRect);
		}

		EventSystem.current.firstSelectedGameObject = _changeRebindSaveButton.gameObject;
		EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
	}

	/// <summary>
	/// Scrolls the main page to the bottom (normalized zero) and selects the rebind button.
	/// </summary>
	private void OnOpenMainPage()
	{
		_rebindPage.SetActive(false);
		_mainPage.SetActive(true);

		_mainPageScrollRect.normalizedPosition = Vector2.zero;

		SetActiveScrollRect(_mainPageScrollRect);

		EventSystem.current.firstSelectedGameObject = _openRebindMenuButton.gameObject;
		EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
	}

	/// <summary>
	/// The value is stored on every change. The preview restarts only when more than
	/// _volumeChangePreviewTime has passed since the last restart. Example with 1 s: changes at
	/// 10.0, 10.4 and 11.2 restart it at 10.0 and 11.2.
	/// </summary>
	private void OnMusicVolumeChanged(float sliderValue)
	{
        GetSettings().musicVolume = sliderValue;
		if ( Time.realtimeSinceStartup - _changeMusicVolumeTime > _volumeChangePreviewTime)
		{
			GameSounds.PostMusicEvent( GameSound.Music_SettingsTest, EventAction.StopSound );
			GameSounds.PostMusicEvent( GameSound.Music_SettingsTest, EventAction.PlaySound );
			_changeMusicVolumeTime = Time.realtimeSinceStartup;
		}
	}

	private void OnSFXVolumeChanged(float sliderValue)
	{
        GetSettings().sfxVolume = sliderValue;
		if ( Time.realtimeSinceStartup - _changeSFXVolumeTime > _volumeChangePreviewTime )
		{
			GameSounds.PostEvent2D( GameSound.SFX_SettingsTest, EventAction.StopSound );
			GameSounds.PostEvent2D( GameSound.SFX_SettingsTest, EventAction.PlaySound );
			_changeSFXVolumeTime = Time.realtimeSinceStartup;
		}
	}

	private void OnDialogueVolumeChanged(float sliderValue)
	{
        GetSettings().dialogueVolume = sliderValue;
		// Same gap test as the other sliders, with the terms rearranged.
		if ( Time.realtimeSinceStartup > _volumeChangePreviewTime + _changeDialogueVolumeTime )
		{
			GameSounds.PostEvent2D( GameSound.SFX_Dialogue_SettingsTest, EventAction.StopSound );
			GameSounds.PostEvent2D( GameSound.SFX_Dialogue_SettingsTest, EventAction.PlaySound );
			_changeDialogueVolumeTime = Time.realtimeSinceStartup;
		}
	}

    #region Input Device Detached
    /// <summary>
    /// Acts only for the device that opened the panel. It puts the snapshot back onto the chosen
    /// save, if one was picked, then runs the close callback and hides the panel.
    /// </summary>
    private void OnDeviceDetached(InputDevice inputDevice)
    {
        if (inputDevice == _openerDevice)
        {
            if (_currentRebindSaveIndex != -1)
            {
                PlatformServices.GetPlayerSaves()[_currentRebindSaveIndex].SetControlsRebindMap(_startingInputRebindMap);
            }

            OnCloseCallback();
            OnCloseCallback = () => { };

            Hide();
        }
    }
    #endregion
}
