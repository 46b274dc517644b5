/*
 * Handles a player-select token being grabbed and dropped on the character grid. Grabbing marks it
 * picked up and clears the player's skin. Dropping it over a placeable character option sets the
 * player's character and skin, or marks a random pick, and refreshes the owning slot. Both paths
 * can then ask the panel whether play may start.
 */
using UnityEngine;
using System.Collections.Generic;

public class WidgetPlayerSelectToken : WidgetToken {
    PanelPlayerSelect _panelPlayerSelect;
    WidgetCharacterOption _occupiedCharacterOption;
    bool _beenPickedUp;

    protected override PanelCursorTokenBase GetOwnerPanel() {
        if (!_panelPlayerSelect) {
            _panelPlayerSelect = UIManager.GetPanel<PanelPlayerSelect>();
        }
        return _panelPlayerSelect;
    }
    public WidgetCharacterOption GetOccupiedCharacterOption() {
        return _occupiedCharacterOption;
    }
    public bool HasBeenPickedUp() {
        return _beenPickedUp;
    }
    public override void OnGrabbed(WidgetCursor inGrabber) {
        _beenPickedUp = true;

        // When a slot owns this token, taking it off a character clears the skin, so the slot
        // shows no character until the next drop.
        WidgetPlayerSlot widgetPlayerSlot = _panelPlayerSelect.GetOwningSlot(this);
        if (widgetPlayerSlot) {
            _linkedPlayer.skinData = null;
            widgetPlayerSlot.SetInfo(_linkedPlayer);

            (GetOwnerPanel() as PanelPlayerSelect).CheckIfReadyToStart();
        }

        _occupiedCharacterOption = null;

        base.OnGrabbed(inGrabber);
    }
    public override void OnDropped() {
        // A token dropped while its player already has a skin counts as picked up, so
        // WidgetPlayerSelectPickCharacter.OnMove stops steering it.
        if (_linkedPlayer.skinData) {
            _beenPickedUp = true;
        }

        Vec2Range bounds = new Vec2Range();
        List<WidgetCharacterOption> allCharacterOptions = (GetOwnerPanel() as PanelPlayerSelect).GetCharacterOptions();
        // The first placeable option whose bounds contain the token wins. If none does, only the
        // base drop runs.
        for (int w = 0; w < allCharacterOptions.Count; w++) {
            if (allCharacterOptions[w].CanPlace()) {
                GetOwnerPanel().GetRectTransformBounds(ref bounds, allCharacterOptions[w].rectTransform, 0.05f);

                if (bounds.Contains(transform.position)) {
                    _occupiedCharacterOption = allCharacterOptions[w];

                    bool justRandomChosen = true;
                    if (!allCharacterOptions[w].IsRandom()) {
                        justRandomChosen = false;

                        CharacterType character = _occupiedCharacterOption.GetCharacter().Value;
                        _linkedPlayer.character = character;

                        // The skin is replaced only when it is missing or belongs to another
                        // character, using the first unused unlocked skin of the new character; if
                        // none is unused, the skin stays as it was.
                        if (!_linkedPlayer.skinData || _linkedPlayer.character != _linkedPlayer.skinData.GetCharacter()) {
                            List<SkinData> allUnusedSkins = PlayerManager.GetAllUnusedUnlockedSkins();
                            for (int i = 0; i < allUnusedSkins.Count; i++) {
                                if (allUnusedSkins[i].GetCharacter() == character) {
                                    _linkedPlayer.skinData = allUnusedSkins[i];
                                    break;
                                }
                            }
                        }
                    }

                    WidgetPlayerSlot widgetPlayerSlot = _panelPlayerSelect.GetOwningSlot(this);
                    if (widgetPlayerSlot) {
                        widgetPlayerSlot.PlayBounce();
                        // Dropping on the random option clears the skin and puts the slot into its
                        // random state.
                        if (justRandomChosen) {
                            _beenPickedUp = true;

                            _linkedPlayer.skinData = null;
                            widgetPlayerSlot.SetRandom();
                        }
                        else {
                            widgetPlayerSlot.SetInfo(_linkedPlayer);
                        }
                    }

                    (GetOwnerPanel() as PanelPlayerSelect).CheckIfReadyToStart();
                    break;
                }
            }
        }
        base.OnDropped();
    }
    /// <summary>
    /// Deregisters from the panel whenever the token is disabled, which includes when it is
    /// destroyed.
    /// </summary>
    void OnDisable() {
        GetOwnerPanel().DeregisterToken(this);
    }
}
