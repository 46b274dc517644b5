/*
 * Drives the character-pick stage of a player slot. On enable it spawns a token for the slot's
 * player and, for humans, a cursor, places the token by one of three rules, and destroys both
 * again on disable. SetInfo fills the image, name, team color and change-name buttons from a
 * PlayerInfo, and TryCycleSkin steps the player to another unused unlocked skin of the same
 * character. SetInfo and SetOwnerSlot must run before the object is enabled, because OnEnable
 * reads both.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WidgetPlayerSelectPickCharacter : WidgetCharacterOption {
    WidgetPlayerSelectCursor _activeCursor;
    WidgetPlayerSelectToken _activeToken;
    
    PanelPlayerSelect _ownerPanel;
    WidgetPlayerSlot _ownerSlot;

    PlayerInfo _playerInfo;
    List<SkinData> _characterSkins = new List<SkinData>();

    [SerializeField] WidgetCursorButton[] _changeNameButtons;

    public void SetOwnerSlot(WidgetPlayerSlot ownerSlot) {
        _ownerSlot = ownerSlot;
    }
    /// <summary>
    /// Looks up the panel once and caches it; OnEnable relies on these calls having filled
    /// _ownerPanel before it reads the field directly.
    /// </summary>
    PanelPlayerSelect GetOwnerPanel() {
        if (!_ownerPanel) {
            _ownerPanel = UIManager.GetPanel<PanelPlayerSelect>();
        }
        return _ownerPanel;
    }
    void OnEnable() {
        _activeCursor = null;
        if (_playerInfo.IsHuman()) {
            _activeCursor = Instantiate(GetOwnerPanel().GetCursorTemplate() as WidgetPlayerSelectCursor, GetOwnerPanel().GetCursorRoot());
            _activeCursor.gameObject.SetActive(true);
            _activeCursor.transform.ResetLocals();

            _activeCursor.SetPlayer(_playerInfo);
            _activeCursor.SetTeamColor(_playerInfo.teamID);

            Vec2Range bounds = new Vec2Range();
            _ownerPanel.GetRectTransformBounds(ref bounds, _ownerSlot.rectTransform, 0.5f);
            _activeCursor.transform.position = bounds.Random;
        }
        _activeToken = Instantiate(GetOwnerPanel().GetTokenTemplate() as WidgetPlayerSelectToken, GetOwnerPanel().GetTokenRoot());
        _activeToken.gameObject.SetActive(true);
        _activeToken.transform.ResetLocals();

        _activeToken.SetPlayer(_playerInfo);
        _activeToken.SetTeamColor(_playerInfo.IsHuman() ? _playerInfo.teamID : TeamID.None);

        Vec2Range spawnBounds = new Vec2Range();
        // A player who already has a skin gets the token placed over that character after a frame.
        // A human without one gets the token under the cursor, already grabbed. A bot without one
        // gets it dropped on a random character option.
        if (_playerInfo.skinData) {
            StartCoroutine(WaitAndSetPosition());
        }
        else if (_playerInfo.IsHuman()) {
            _ownerPanel.GetRectTransformBounds(ref spawnBounds, _ownerSlot.rectTransform, 0.35f);
            _activeToken.transform.position = _activeCursor.transform.position;
           
            _activeCursor.ForceGrabToken(_activeToken);
        }
        else {
            _ownerPanel.GetRectTransformBounds(ref spawnBounds, _ownerPanel.GetRandomCharacterOption().rectTransform, 0.05f);
            _activeToken.transform.position = spawnBounds.Random;
            _activeToken.OnDropped();
        }
    }
    /// <summary>
    /// Stick movement moves the token only until it has been picked up; after that this input no
    /// longer steers it.
    /// </summary>
    public void OnMove(Vector2 moveVec) {
        if (!_activeToken.HasBeenPickedUp()) {
            _activeToken.transform.position += (Vector3)moveVec;
        }
    }
    public void TryCycleSkin() {
        if (_playerInfo.skinData != null) {
            _characterSkins.Clear();

            // _characterSkins collects the unused unlocked skins of the player's current character
            // and serves as the wrap-around choice below.
            List<SkinData> unusedUnlockedSkins = PlayerManager.GetAllUnusedUnlockedSkins();

            for (int i = 0; i < unusedUnlockedSkins.Count; i++) {
                if (unusedUnlockedSkins[i].GetCharacter() == _playerInfo.skinData.GetCharacter()) {
                    _characterSkins.Add(unusedUnlockedSkins[i]);
                }
            }

            if (unusedUnlockedSkins.Count > 0) {
                List<SkinType> unlockedSkinTypes = PlatformServices.GetGameSave().GetUnlockedSkinTypes();

                // Takes the first unlocked skin type after the current one, in save order, whose
                // name contains the character's name and which is still unused. Example: with
                // types [A1, B1, A2] and current A1 at index 0, it picks A2 if A2 is unused. With
                // current A2 nothing follows, so the first entry of _characterSkins is used.
                int currSkinIndex = unlockedSkinTypes.IndexOf(_playerInfo.skinData.GetSkinType());

                bool foundSkin = false;
                for (int i = 0; i < unlockedSkinTypes.Count; i++) {
                    bool isCharSkin = unlockedSkinTypes[i].ToString().Contains(_playerInfo.skinData.GetCharacter().ToString());
                    bool isAfterCurrSkin = i > currSkinIndex;

                    if (isCharSkin && isAfterCurrSkin) {
                        for (int j = 0; j < unusedUnlockedSkins.Count; j++) {
                            if (unlockedSkinTypes[i] == unusedUnlockedSkins[j].GetSkinType()) {
                                _playerInfo.skinData = unusedUnlockedSkins[j];
                                foundSkin = true;
                                break;
                            }
                        }
                        if (foundSkin) {
                            break;
                        }
                    }
                }

                // If nothing after the current skin fits and no same-character skin is unused,
                // skinData keeps its value, but the info is still refreshed and the click still
                // plays.
                if (!foundSkin && _characterSkins.Count > 0) {
                    _playerInfo.skinData = _characterSkins[0];
                }

                SetInfo(_playerInfo);

                GameSounds.PostEvent2D(GameSound.SFX_UI_Click);
            }
            else {
                GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);
            }
        }
    }
    /// <summary>
    /// Waits one frame before reading the option rects, then puts the token at a random point over
    /// the option for the skin's character; OnDropped then handles it as a normal placement.
    /// </summary>
    IEnumerator WaitAndSetPosition() {
        yield return null;

        Vec2Range tokenSpawnBounds = new Vec2Range();
        List<WidgetCharacterOption> characterOptions = _ownerPanel.GetCharacterOptions();
        for (int i = 0; i < characterOptions.Count; i++) {
            if (characterOptions[i].GetCharacter() == _playerInfo.skinData.GetCharacter()) {
                _ownerPanel.GetRectTransformBounds(ref tokenSpawnBounds, characterOptions[i].rectTransform, 0.15f);
                break;
            }
        }
        _activeToken.transform.position = tokenSpawnBounds.Random;
        _activeToken.OnDropped();
    }
    public void SetInfo(PlayerInfo playerInfo) {
        _playerInfo = playerInfo;
        _playerImage.sprite = playerInfo.skinData ? playerInfo.skinData.GetSprite() : null;
        _playerImage.gameObject.SetActive(_playerImage.sprite != null);

        _randomText.gameObject.SetActive(false);

        _text.text = _playerInfo.GetDisplayName();

        // Only human players get the change-name buttons, linked to this player, and their own
        // team color; bots get the TeamID.None color.
        if (playerInfo.IsHuman()) {
            for (int i = 0; i < _changeNameButtons.Length; i++) {
                _changeNameButtons[i].gameObject.SetActive(true);
                _changeNameButtons[i].SetLinkedPlayer(_playerInfo);
            }
            SetColor(Tweakables.Common.GetTeamColor(_playerInfo.teamID));
        }
        else {
            for (int i = 0; i < _changeNameButtons.Length; i++) {
                _changeNameButtons[i].gameObject.SetActive(false);
            }
            SetColor(Tweakables.Common.GetTeamColor(TeamID.None));
        }
    }
    public void OnClickChangeBotLevel() {
    }
    public void OnClickChangeName() {
        _ownerSlot.SetState(WidgetPlayerSlot.SlotState.PickName);
    }
    public override void SetRandom() {
        _character = null;

        _playerImage.gameObject.SetActive(false);
        _randomText.gameObject.SetActive(true);
    }
    /// <summary>
    /// Each enable spawns a fresh cursor and token, so both are destroyed here rather than left
    /// behind in the panel roots.
    /// </summary>
    void OnDisable() {
        if (_activeCursor) {
            Destroy(_activeCursor.gameObject);
        }
        if (_activeToken) {
            Destroy(_activeToken.gameObject);
        }
    }
}
