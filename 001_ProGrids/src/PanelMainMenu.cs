/*
 * Runs the main menu panel: a title screen that gives way to a three-page menu (mode, adventure,
 * arena) with a preview pane describing the highlighted option. Awake calls Init on each
 * serialized MenuPage, which caches each button's label, rect and resting position. OnSelect and
 * ChangeSelectionRoutine later use those cached values as tween targets whenever the selection
 * changes. ChangeMenuPage is where the visible page is swapped and a starting object is picked for
 * controller navigation. The button listeners wired in Awake either switch pages or pop the menu
 * game state and push a play state. Every tween is tagged with this panel as its id so
 * DOTween.Kill can stop or complete them as a group, and input is gated by a shared time stamp in
 * OnInputCooldown.
 */
using DG.Tweening;
using Fabric;
using I2.Loc;
using InControl;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PanelMainMenu : PanelBase {
    #region Fields
    /// <summary>
    /// Stays true until OnCloseTitle runs; OnEnable reads it to choose between showing the title
    /// screen and going straight to the menu.
    /// </summary>
    private static bool _firstOpen = true; // Static because this is a scene load hack to avoid adding a manager.
    /// <summary>
    /// Values other than None double as indexes into _menuPages (ModePage 0, AdventurePage 1,
    /// ArenaPage 2), so this order must match the array Awake builds; None is -1 and is never used
    /// as an index.
    /// </summary>
    private enum MenuPages {
        None = -1,
        ModePage = 0,
        AdventurePage,
        ArenaPage
    }
    /// <summary>
    /// One page's option data; the arrays are parallel and indexed by a button's position in
    /// _optionButtons, so previews, move extents and terms need at least as many entries as there
    /// are buttons.
    /// </summary>
    [Serializable]
    private class MenuPage {
        #region Field(s)
        [SerializeField] private string _name = string.Empty;
        public GameObject page;
        /// <summary>
        /// Each button's label as authored, captured by Init so the arena page can restore the real
        /// name after showing LOCKED.
        /// </summary>
        private string[] _initOptionButtonTexts;
        [SerializeField] [TermsPopup] private string[] _optionNameTerms;
        [SerializeField] [FormerlySerializedAs("optionButtons")] private List<Button> _optionButtons = new List<Button>();
        [SerializeField] [FormerlySerializedAs("optionPreviews")] private Image[] _optionPreviews;
        /// <summary>
        /// Resting anchored position of each preview image, captured by Init; the drift tween in
        /// OnSelect moves around this point.
        /// </summary>
        private Vector2[] _optionPreviewInitPoses;
        /// <summary>
        /// Per-option drift range; OnSelect scales each axis by a random point in the unit circle.
        /// </summary>
        [SerializeField] private Vector2[] _optionPreviewMoveExtents;
        [SerializeField] [TermsPopup] private string[] _optionDescriptionTerms;
        private RectTransform[] _optionButtonRects;
        private TextMeshProUGUI[] _optionButtonTexts;
        /// <summary>
        /// Resting anchored positions of the button rects, which ChangeSelectionRoutine returns to
        /// or offsets from.
        /// </summary>
        private Vector2[] _optionButtonInitPoses;
        /// <summary>
        /// Size of the first button, read by Init and used as the base size for every button on the
        /// page.
        /// </summary>
        private Vector2 _initButtonSizeDelta = Vector2.one;
        #endregion
        #region Property/Properties
        public string GetName() {
            return _name;
        }
        public List<Button> GetOptionButtons() {
            return _optionButtons;
        }
        public Button GetOptionButton(int index) {
            return _optionButtons[index];
        }
        public string GetInitOptionButtonText(int index) {
            return _initOptionButtonTexts[index];
        }
        public string GetOptionNameTerm(int index) {
            return _optionNameTerms[index];
        }
        public Image[] GetOptionPreviews() {
            return _optionPreviews;
        }
        public Image GetOptionPreview(int index) {
            return _optionPreviews[index];
        }
        public Vector2 GetOptionPreviewInitPose(int index) {
            return _optionPreviewInitPoses[index];
        }
        public Vector2 GetOptionPreviewMoveExtent(int index) {
            return _optionPreviewMoveExtents[index];
        }
        public string GetOptionDescriptionTerm(int index) {
            return _optionDescriptionTerms[index];
        }
        public RectTransform GetOptionRect(int index) {
            return _optionButtonRects[index];
        }
        public TextMeshProUGUI GetOptionText(int index) {
            return _optionButtonTexts[index];
        }
        public Vector2 GetOptionInitPose(int index) {
            return _optionButtonInitPoses[index];
        }
        public Vector2 GetInitButtonSizeDelta() {
            return _initButtonSizeDelta;
        }
        #endregion
        /// <summary>
        /// Must run before any getter that reads the cached arrays. It needs at least one button,
        /// because the base size comes from index 0. GetComponentInChildren also checks the
        /// button's own object first, so the rect found is the button's own RectTransform.
        /// </summary>
        public void Init() {
            _optionButtonTexts = new TextMeshProUGUI[_optionButtons.Count];
            _initOptionButtonTexts = new string[_optionButtons.Count];
            _optionButtonRects = new RectTransform[_optionButtons.Count];
            _optionButtonInitPoses = new Vector2[_optionButtons.Count];
            _optionPreviewInitPoses = new Vector2[_optionButtons.Count];
            for (int i = 0; i < _optionButtons.Count; ++i) {
                _optionButtonTexts[i] = _optionButtons[i].GetComponentInChildren<TextMeshProUGUI>(true);
                _initOptionButtonTexts[i] = _optionButtonTexts[i].text;
                _optionButtonRects[i] = _optionButtons[i].GetComponentInChildren<RectTransform>(true);
                _optionButtonInitPoses[i] = _optionButtonRects[i].anchoredPosition;
                _optionPreviewInitPoses[i] = _optionPreviews[i].rectTransform.anchoredPosition;
            }
            // Every button on the page tweens relative to this one size, so buttons authored at
            // other sizes are brought to it.
            _initButtonSizeDelta = _optionButtonRects[0].sizeDelta;
        }
    }
    /// <summary>
    /// The page currently shown; None while the title screen is up. Cast to int to index
    /// _menuPages.
    /// </summary>
    private MenuPages _openPage = MenuPages.None;
    [SerializeField] [Header("Title Panel")] private GameObject _titlePanel;
    [SerializeField] private Animator _titleAnimator;
    [SerializeField] private Button _closeTitleButton;
    [SerializeField] private RawImage[] _rawImages;
    [SerializeField] [Header("Menu Panel")] private GameObject _menuPanel;
    [SerializeField] private TextMeshProUGUI _menuLabel;
    [SerializeField] private Animator _menuAnimator;
    [SerializeField] private Button _backButton;
    /// <summary>
    /// Back button label and rect, cached in Awake so OnSelect can rotate and resize them.
    /// </summary>
    private TextMeshProUGUI _backButtonText;
    private RectTransform _backButtonRect;
    [SerializeField] private MenuPage _modePage;
    [SerializeField] private MenuPage _adventurePage;
    [SerializeField] private MenuPage _arenaPage;
    private MenuPage[] _menuPages;
    [SerializeField] [Header("Preview Pane")] private RectTransform _previewPane;
    [SerializeField] [FormerlySerializedAs("_previewText")] private TextMeshProUGUI _previewDescription;
    [SerializeField] private TextMeshProUGUI _previewName;
    /// <summary>
    /// Handle of the running ChangeSelectionRoutine, kept so the next selection change can stop it.
    /// </summary>
    private Coroutine _changeSelectionRoutine;
    /// <summary>
    /// Time of the last accepted navigation; OnInputCooldown blocks input until
    /// Tweakables.UI.inputCooldownTime has passed since it.
    /// </summary>
    private float _lastInputTime;
    /// <summary>
    /// Preview image shown for the previous selection; OnSelect restarts the drift and pulse only
    /// when the image changes.
    /// </summary>
    private Image _prevPreviewImage;
    private PanelSettings _panelSettings;
    [SerializeField] private Image _lockedPreviewImage;
    private PanelLoadSave _loadSavePanel;
    /// <summary>
    /// Back button size captured in Awake; the selected enlargement multiplies this value.
    /// </summary>
    private Vector2 _backButtonInitSizeDelta = Vector2.zero;
    /// <summary>
    /// Peak scale of the preview pane pulse; with two yoyo loops the pane grows to this and returns
    /// to its start scale.
    /// </summary>
    [SerializeField] private float _previewPanelScaleMod = 1.03f;
    /// <summary>
    /// Seconds for one leg of the looping preview drift.
    /// </summary>
    [SerializeField] private float _previewMoveTime = 5f;
    [SerializeField] [Header("Tweens")] private float _selectedAngleOffset = 7f;
    [SerializeField] private float _selectedScaleMod = 1.3f;
    /// <summary>
    /// Distance that unselected buttons are pushed vertically away from the selected one.
    /// </summary>
    [SerializeField] private float _notSelectedOffset = 50f;
    [SerializeField] private float _buttonTweenTime = 0.2f;
    [SerializeField] [TermsPopup] private string _backTerm = string.Empty;
    [SerializeField] [TermsPopup] private string _quitTerm = string.Empty;
    #endregion
    #region Method(s)
    #region Unity
    /// <summary>
    /// Builds _menuPages and initializes each page, caches the back button parts, then wires every
    /// option button to its action.
    /// </summary>
    private void Awake() {
        _loadSavePanel = UIManager.GetPanel<PanelLoadSave>();

        // Filled in MenuPages order so (int)_openPage picks the matching page.
        _menuPages = new MenuPage[3];
        _menuPages[0] = _modePage;
        _menuPages[1] = _adventurePage;
        _menuPages[2] = _arenaPage;

        foreach (MenuPage page in _menuPages) {
            page.Init();
        }

        _backButtonRect = _backButton.GetComponent<RectTransform>();
        _backButtonText = _backButton.GetComponentInChildren<TextMeshProUGUI>(true);
        _backButtonInitSizeDelta = _backButtonRect.sizeDelta;

        _panelSettings = UIManager.GetPanel<PanelSettings>();

        // Mode option 0: if adventure progress exists (current day above zero), it opens the
        // adventure page to choose continue or new; otherwise it starts a new adventure at once.
        // Completing the tweens snaps the old layout to its end state, and the fresh time stamp
        // keeps the same press from acting on the new page.
        _modePage.GetOptionButton(0).onClick.AddListener(() => {
            if (SceneManager.GetActiveScene().isLoaded && !OnInputCooldown()) {
                if (AdventureManager.GetCurrentDay() > 0) {
                    ChangeMenuPage(MenuPages.AdventurePage);

                    DOTween.Kill(this, true);
                    StopCoroutine(_changeSelectionRoutine);
                    _changeSelectionRoutine = null;

                    _lastInputTime = Time.time;
                }
                else StartAdventure(true);
            }
        });
        // Adventure option 0 continues the existing save and option 1 clears it; StartAdventure
        // checks the cooldown itself.
        _adventurePage.GetOptionButton(0).onClick.AddListener(() => {
            StartAdventure(false);
        });
        _adventurePage.GetOptionButton(1).onClick.AddListener(() => {
            StartAdventure(true);
        });
        // Mode option 1 turns adventure mode off, allows eight player slots and resets the player
        // list, then replaces the menu state with the overworld state, passing MainMenu as the
        // root state type.
        _modePage.GetOptionButton(1).onClick.AddListener(() => {
            if (SceneManager.GetActiveScene().isLoaded && !OnInputCooldown()) {
                GameSounds.PostEvent2D(GameSound.SFX_UI_Move);

                SausageSoccerPrefs.adventureMode = false;
                UIManager.GetPanel<PanelPlayerSelect>().SetMaxSlots(8);

                // Clear, register, then cache, so the cached player infos contain only the device
                // that made this press.
                PlayerManager.ClearPlayersAndCache();
                PlayerManager.RegisterDevice(InputManager.ActiveDevice);
                PlayerManager.CachePlayerInfos();

                GameManager.GSM.PopGameState();
                GameManager.GSM.PushGameState<GameStateOverworld>(new GameStatePlayModeParams { rootGameStateType = GameStateType.MainMenu });
            }
        });
        // Mode option 2 only opens the arena page with eight slots and adventure mode off; the
        // game state changes when an arena is picked.
        _modePage.GetOptionButton(2).onClick.AddListener(() => {
            if (SceneManager.GetActiveScene().isLoaded && !OnInputCooldown()) {
                UIManager.GetPanel<PanelPlayerSelect>().SetMaxSlots(8);

                SausageSoccerPrefs.adventureMode = false;
                ChangeMenuPage(MenuPages.ArenaPage);

                DOTween.Kill(this, true);
                StopCoroutine(_changeSelectionRoutine);
                _changeSelectionRoutine = null;

                _lastInputTime = Time.time;
            }
        });
        // Listed in consecutive scene order, matching the index-to-scene mapping used in OnEnable
        // and OnSelect.
        RegisterArenaButton(_arenaPage.GetOptionButton(0), GameScenes.AQUARIUM);
        RegisterArenaButton(_arenaPage.GetOptionButton(1), GameScenes.BUG_MUSEUM);
        RegisterArenaButton(_arenaPage.GetOptionButton(2), GameScenes.JUNKYARD);
        RegisterArenaButton(_arenaPage.GetOptionButton(3), GameScenes.TINY_TOKYO);

        // Mode option 3 opens settings. It disables the mode buttons, back button and label so
        // input reaches only the settings panel. It then toggles the settings object off and on so
        // its enable logic runs again.
        _modePage.GetOptionButton(3).onClick.AddListener(() => {
            if (SceneManager.GetActiveScene().isLoaded && !OnInputCooldown()) {
                GameSounds.PostEvent2D(GameSound.SFX_UI_Move);
                foreach (Button button in _modePage.GetOptionButtons()) {
                    button.interactable = false;
                }
                _backButton.interactable = false;
                _menuLabel.enabled = false;
                PanelSettings panelSettings = UIManager.GetPanel<PanelSettings>();
                panelSettings.gameObject.SetActive(false);
                panelSettings.gameObject.SetActive(true);
                // When settings closes, the controls come back and this option is selected again
                // so controller navigation resumes where it left off.
                panelSettings.OnCloseCallback += () => {
                    foreach (Button button in _modePage.GetOptionButtons()) {
                        button.interactable = true;
                    }
                    _backButton.interactable = true;
                    _menuLabel.enabled = true;

                    EventSystem.current.firstSelectedGameObject = _modePage.GetOptionButton(3).gameObject;
                    EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
                };
            }
        });
    }
    /// <summary>
    /// Refreshes platform icons, assigns shuffled pattern textures, updates arena lock state, then
    /// shows either the title or the menu.
    /// </summary>
    private void OnEnable() {
        UIManager.RefreshPlatformIcons(this);

        // Randomize pattern textures to look nice
        List<int> patternTextureIndexes = new List<int>();
        // Shuffling a list of indexes gives each raw image a different texture. There must be at
        // least as many textures as images; for example, five textures and three images gives
        // three distinct picks.
        for (int i = 0; i < Tweakables.UI.patternTextures.Length; ++i) {
            patternTextureIndexes.Add(i);
        }
        patternTextureIndexes.Shuffle();
        for (int i = 0; i < _rawImages.Length; ++i) {
            _rawImages[i].texture = Tweakables.UI.patternTextures[patternTextureIndexes[i]];
        }

        for (int i = 0; i < _arenaPage.GetOptionButtons().Count; ++i) {
            // Arena buttons map by position to consecutive GameScenes values starting at AQUARIUM.
            // So the arena page's button order, and the four RegisterArenaButton calls, must
            // follow that enum order.
            GameScenes scene = (GameScenes)(i + (int)GameScenes.AQUARIUM);
            // Locked arenas cannot be clicked and show LOCKED; unlocked ones get back the label
            // Init captured. Both go through Translate.
            bool unlocked = PlatformServices.GetGameSave().IsArenaUnlocked(scene);
            _arenaPage.GetOptionButton(i).interactable = unlocked;
            string lockItem = ((unlocked) ? _arenaPage.GetInitOptionButtonText(i) : "LOCKED");
            _arenaPage.GetOptionText(i).text = lockItem.Translate();
        }

        // The first open shows the title with the menu hidden; page None makes the close-title
        // button the selection. Later opens skip the title and call OnSelect to lay out the
        // current selection. Completing the tweens straight away makes the menu appear already
        // settled.
        if (_firstOpen) {
            _menuAnimator.Play("TitleIdle");
            _menuPanel.SetActive(false);
            _titlePanel.SetActive(true);
            _closeTitleButton.enabled = true;
            ChangeMenuPage(MenuPages.None);
        }
        else {
            SkipToMenu();
            OnSelect();
            DOTween.Kill(this, true);
            StopCoroutine(_changeSelectionRoutine);
            _changeSelectionRoutine = null;
        }
        // Starts the cooldown so the press that opened this panel does not also trigger a menu
        // option.
        _lastInputTime = Time.time;
    }
    /// <summary>
    /// Hides all three pages, then shows the requested one with its label and back text. The mode
    /// page labels the back button with the quit term and the other pages with the back term. The
    /// default case is the mode page.
    /// </summary>
    private void ChangeMenuPage(MenuPages newPage) {
        _openPage = newPage;
        _adventurePage.page.SetActive(false);
        _arenaPage.page.SetActive(false);
        _modePage.page.SetActive(false);
        switch (newPage) {
            case MenuPages.None:
                // Do nothing
                break;
            case MenuPages.AdventurePage:
                _adventurePage.page.SetActive(true);
                _menuLabel.text = "ADVENTURE".Translate();
                _backButton.gameObject.SetActive(true);
                _backButtonText.text = _backTerm.Translate();
                break;
            case MenuPages.ArenaPage:
                _arenaPage.page.SetActive(true);
                _menuLabel.text = "QUICK PLAY".Translate();
                _backButton.gameObject.SetActive(true);
                _backButtonText.text = _backTerm.Translate();
                break;
            default:
                _modePage.page.SetActive(true);
                _menuLabel.text = "MAIN MENU".Translate();
                _backButton.gameObject.SetActive(true);
                _backButtonText.text = _quitTerm.Translate();
                break;
        }
        // For example, ArenaPage (2) selects the arena page's first option, giving controller
        // navigation a starting point.
        EventSystem.current.firstSelectedGameObject = ((_openPage == MenuPages.None) ? _closeTitleButton.gameObject : _menuPages[(int)_openPage].GetOptionButton(0).gameObject);
        EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
    }
    /// <summary>
    /// Runs only while the settings panel is inactive: the device's Action2 goes back, and a lost
    /// selection is restored to the open page's first option.
    /// </summary>
    private void Update() {
        if (_panelSettings.isActiveAndEnabled == false) {
            if (InputManager.ActiveDevice.Action2.WasPressed) {
                // Passing true means this press never quits from the mode page; only the on-screen
                // back path, which passes false, calls Application.Quit.
                OnBack(true);
            }
            if (EventSystem.current.currentSelectedGameObject == null) {
                EventSystem.current.firstSelectedGameObject = ((_openPage == MenuPages.None) ? _closeTitleButton.gameObject : _menuPages[(int)_openPage].GetOptionButton(0).gameObject);
                EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
            }
        }
    }
    /// <summary>
    /// A new game clears the adventure save and enters the tutorial state; otherwise it goes to the
    /// overworld. Adventure uses four player slots.
    /// </summary>
    private void StartAdventure(bool newGame) {
        if (!OnInputCooldown()) {
            if (newGame) {
                AdventureManager.ClearSave();
            }
            SausageSoccerPrefs.adventureMode = true;
            UIManager.GetPanel<PanelPlayerSelect>().SetMaxSlots(4);

            // With skipMenu set, the existing player list is kept instead of being reset to the
            // active device.
            if (!SausageSoccerPrefs.skipMenu) {
                PlayerManager.ClearPlayersAndCache();
                PlayerManager.RegisterDevice(InputManager.ActiveDevice);
                PlayerManager.CachePlayerInfos();
            }
            // Adds to the additional-season stat only once adventure mode has been completed at
            // least once.
            if (PlatformServices.GetGameSave().GetGlobalStat(GameStats.CompleteAdventureMode) > 0) {
                PlatformServices.GetGameSave().UpdateStat(GameStats.StartAdditionalSeason, 1);
            }
            GameManager.GSM.PopGameState();
            GameStatePlayModeParams gameStateParams = new GameStatePlayModeParams { rootGameStateType = GameStateType.MainMenu };
            GameStateType gameState = ((newGame) ? GameStateType.AdventureTutorial : GameStateType.Overworld);
            GameManager.GSM.PushGameState(gameState, gameStateParams);
        }
    }
    /// <summary>
    /// Does nothing on the title, and only quits from the mode page. Other pages return to the mode
    /// page with the same tween completion and cooldown reset as forward navigation.
    /// </summary>
    public void OnBack(bool fromInputDevice) {
        if (!OnInputCooldown()) {
            if (_openPage == MenuPages.None) { }
            else if (_openPage == MenuPages.ModePage) {
                if (!fromInputDevice) {
                    Application.Quit();
                }
            }
            else {
                GameSounds.PostEvent2D(GameSound.SFX_UI_Move);
                ChangeMenuPage(MenuPages.ModePage);

                DOTween.Kill(this, true);
                if (_changeSelectionRoutine != null) {
                    StopCoroutine(_changeSelectionRoutine);
                    _changeSelectionRoutine = null;
                }
                _lastInputTime = Time.time;
            }
        }
    }
    #endregion
    #region Misc
    /// <summary>
    /// For example, with a cooldown of 0.3 and the last input at 10.0, input is blocked until 10.3.
    /// Input is also blocked whenever the load/save panel's CanShow returns false.
    /// </summary>
    private bool OnInputCooldown() {
        return (Time.time < _lastInputTime + Tweakables.UI.inputCooldownTime || !_loadSavePanel.CanShow());
    }
    /// <summary>
    /// The lambda captures arenaScene, so each button launches its own level through the arena mode
    /// select state.
    /// </summary>
    private void RegisterArenaButton(Button button, GameScenes arenaScene) {
        button.onClick.AddListener(() => {
            if (!OnInputCooldown()) {
                GameSounds.PostEvent2D(GameSound.SFX_UI_Move);

                if (!SausageSoccerPrefs.skipMenu) {
                    PlayerManager.ClearPlayersAndCache();
                    PlayerManager.RegisterDevice(InputManager.ActiveDevice);
                    PlayerManager.CachePlayerInfos();
                }
                GameManager.GSM.PopGameState();
                GameManager.GSM.PushGameState<GameStateArenaModeSelect>(new GameStatePlayModeParams { level = arenaScene });
            }
        });
    }
    /// <summary>
    /// Hides every preview on every page plus the locked image, so the one OnSelect then enables is
    /// the only one visible.
    /// </summary>
    private void ClearPreviews() {
        for (int i = 0; i < _menuPages.Length; i++) {
            for (int j = 0; j < _menuPages[i].GetOptionPreviews().Length; j++) {
                _menuPages[i].GetOptionPreview(j).gameObject.SetActive(false);
            }
        }
        _lockedPreviewImage.gameObject.SetActive(false);
    }
    #endregion
    #region Called from Buttons
    /// <summary>
    /// Goes straight to the mode page and restarts the MenuIdle animation from its first frame.
    /// </summary>
    public void SkipToMenu() {
        _titlePanel.SetActive(false);
        _menuPanel.SetActive(true);
        ChangeMenuPage(MenuPages.ModePage);
        _menuAnimator.Play("MenuIdle", 0, 0f);
        _closeTitleButton.enabled = true;
    }
    /// <summary>
    /// Disabling the button blocks repeat presses during the transition; clearing _firstOpen makes
    /// later OnEnable calls skip the title.
    /// </summary>
    public void OnCloseTitle() {
        _closeTitleButton.enabled = false;
        StartCoroutine(CloseTitleRoutine());
        GameSounds.PostEvent2D(GameSound.SFX_UI_Move);
        GameSounds.PostEvent2D(GameSound.SFX_UI_Confirm);
        _firstOpen = false;
    }
    private IEnumerator CloseTitleRoutine() {
        _titleAnimator.Play("LogoHide");
        // Gives the logo hide animation 0.18 seconds before the menu panel appears.
        yield return new WaitForSeconds(0.18f);
        _menuPanel.SetActive(true);
        ChangeMenuPage(MenuPages.ModePage);
        _menuAnimator.Play("TitleToMenu");
        yield return new WaitForSeconds(_menuAnimator.GetCurrentAnimatorClipInfo(0).Length);
    }
    /// <summary>
    /// Called when the selection changes; it highlights the selected control and updates the
    /// preview pane.
    /// </summary>
    public void OnSelect() {
        // Tweens are killed without completing, so the new ones start from the current
        // mid-animation values instead of snapping.
        DOTween.Kill(this, false);
        if (_changeSelectionRoutine != null) {
            StopCoroutine(_changeSelectionRoutine);
            _changeSelectionRoutine = null;
        }
        GameSounds.PostEvent2D(GameSound.SFX_UI_Move);
        GameObject selectedObject = EventSystem.current.currentSelectedGameObject;

        int pageIndex = (int)_openPage;
        int buttonIndex = -1;
        Vector2 desiredBackButtonSizeDelta = _backButtonInitSizeDelta;
        if (selectedObject == _backButton.gameObject) {
            desiredBackButtonSizeDelta *= _selectedScaleMod;
            // The button rotates by minus the angle and its label by plus the angle locally, so
            // with 7 the button tilts -7 degrees and the text stays level.
            Vector3 rotation = Vector3.forward * _selectedAngleOffset;
            _backButtonRect.transform.DORotate(-rotation, _buttonTweenTime).SetId(this);
            _backButtonText.transform.DOLocalRotate(rotation, _buttonTweenTime).SetId(this);
        }
        else {
            MenuPage newPage = _menuPages[pageIndex];
            _backButtonRect.transform.DORotate(Vector3.zero, _buttonTweenTime).SetId(this);
            _backButtonText.transform.DOLocalRotate(Vector3.zero, _buttonTweenTime).SetId(this);
            // IndexOf gives -1 if the selected object is not one of the open page's options.
            buttonIndex = newPage.GetOptionButtons().IndexOf(selectedObject.GetComponent<Button>());

            bool optionUnlocked = true;
            Image previewImage = newPage.GetOptionPreview(buttonIndex);
            if (newPage == _arenaPage) {
                // Same index-to-scene mapping as OnEnable: button i is the scene i steps after
                // AQUARIUM.
                GameScenes arenaScene = (GameScenes)((int)GameScenes.AQUARIUM + buttonIndex);
                if (!PlatformServices.GetGameSave().IsArenaUnlocked(arenaScene)) {
                    optionUnlocked = false;
                    previewImage = _lockedPreviewImage;
                }
            }
            // Re-selecting an option that shows the same preview keeps its drift running instead
            // of restarting it.
            if (previewImage != _prevPreviewImage) {
                ClearPreviews();
                previewImage.gameObject.SetActive(true);
                DOTween.Kill(this);

                if (optionUnlocked == true) {
                    // Animate image back and forth
                    Vector2 pos1 = Vector2.zero, pos2;
                        pos2 = newPage.GetOptionPreviewMoveExtent(buttonIndex);
                        pos1 = newPage.GetOptionPreviewInitPose(buttonIndex);
                    Vector2 tempPos1 = pos2;
                    tempPos1.Scale(UnityEngine.Random.insideUnitCircle);
                    pos1 = pos1 + tempPos1;
                    Vector2 tempPos2 = tempPos1;
                    // Both offsets start equal (distance 0), so at least one roll always happens.
                    while ((tempPos1 - tempPos2).magnitude < pos2.magnitude / 1.5f) {
                        tempPos2 = pos2;
                        tempPos2.Scale(UnityEngine.Random.insideUnitCircle);
                    }
                    pos2 = newPage.GetOptionPreviewInitPose(buttonIndex) + tempPos2;
                    // Yoyos between the two points forever with sine easing, starting at pos1
                    // rather than the image's current position.
                    DOTween.To(() => { return previewImage.rectTransform.anchoredPosition; }, x => { previewImage.rectTransform.anchoredPosition = x; }, pos2, _previewMoveTime).ChangeStartValue(pos1, -1).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).SetId(this);
                }

                // Animate the preview panel
                _previewPane.transform.localScale = Vector3.one;
                _previewPane.transform.DOScale(_previewPanelScaleMod, _buttonTweenTime).SetLoops(2, LoopType.Yoyo).SetId(this);
                _prevPreviewImage = previewImage;
            }
            // A locked arena hides its name and shows a placeholder description.
            if (optionUnlocked == true) {
                _previewName.text = newPage.GetOptionNameTerm(buttonIndex).Translate();
                _previewDescription.text = newPage.GetOptionDescriptionTerm(buttonIndex).Translate();
            }
            else {
                _previewName.text = string.Empty;
                _previewDescription.text = "???";
            }
        }
        // Also runs when the back button is selected, with buttonIndex -1, which returns every
        // option to its base size and rest position.
        _changeSelectionRoutine = StartCoroutine(ChangeSelectionRoutine(pageIndex, buttonIndex));

        // Update back button size
        DOTween.To(() => { return _backButtonRect.sizeDelta; }, x => { _backButtonRect.sizeDelta = x; }, desiredBackButtonSizeDelta, _buttonTweenTime).SetId(this);
    }
    /// <summary>
    /// Tweens every option: the selected one grows by _selectedScaleMod and tilts, while the rest
    /// return to the base size, straighten and move away from it. It then waits on the last text
    /// rotation tween.
    /// </summary>
    private IEnumerator ChangeSelectionRoutine(int pageIndex, int buttonIndex) {
        MenuPage page = _menuPages[pageIndex];

        Tween tween = null;
        for (int i = 0; i < page.GetOptionButtons().Count; ++i) {
            Vector2 desiredButtonSizeDelta = page.GetInitButtonSizeDelta();
            if (buttonIndex == i) {
                desiredButtonSizeDelta *= _selectedScaleMod;
                Vector3 rotation = Vector3.forward * _selectedAngleOffset;
                page.GetOptionButton(i).transform.DORotate(-rotation, _buttonTweenTime).SetId(this);
                tween = page.GetOptionText(i).transform.DOLocalRotate(rotation, _buttonTweenTime).SetId(this);
            }
            else {
                page.GetOptionButton(i).transform.DORotate(Vector3.zero, _buttonTweenTime).SetId(this);
                tween = page.GetOptionText(i).transform.DOLocalRotate(Vector3.zero, _buttonTweenTime).SetId(this);
            }
            // Copying the index gives each lambda its own value; the for loop variable is shared
            // across iterations.
            int rectIndex = i; // stupid c#
            DOTween.To(() => { return page.GetOptionRect(rectIndex).sizeDelta; }, x => { page.GetOptionRect(rectIndex).sizeDelta = x; }, desiredButtonSizeDelta, _buttonTweenTime).SetId(this);

            Vector2 desiredPos = page.GetOptionInitPose(rectIndex);
            // For example, with the selected button at rest y 0 and this one at 100, direction is
            // -100 and the target y becomes 150, so buttons above move up and buttons below move
            // down. Mathf.Sign returns 1 for 0, so a button at the same height moves down.
            if (buttonIndex >= 0 && i != buttonIndex) {
                float direction = page.GetOptionInitPose(buttonIndex).y - page.GetOptionInitPose(rectIndex).y;
                desiredPos.y -= Mathf.Sign(direction) * _notSelectedOffset;
            }
            DOTween.To(() => { return page.GetOptionRect(rectIndex).anchoredPosition; }, x => { page.GetOptionRect(rectIndex).anchoredPosition = x; }, desiredPos, _buttonTweenTime).SetId(this);
        }
        yield return tween.WaitForCompletion();
    }
    /// <summary>
    /// Completing the tweens on disable leaves buttons and previews at their end values for the
    /// next enable.
    /// </summary>
    private void OnDisable() {
        StopAllCoroutines();
        DOTween.Kill(this, true);
    }
    #endregion
    #endregion
}
