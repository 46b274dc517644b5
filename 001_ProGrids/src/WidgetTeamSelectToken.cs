/*
 * Draggable player token on the team-select panel that shows the linked player's portrait and
 * short name; dropping it assigns that player to the team under the token.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WidgetTeamSelectToken : WidgetToken
{
    [SerializeField]
    private Image _portraitImage = null;

    private PanelTeamSelect _panelTeamSelect;

    protected override PanelCursorTokenBase GetOwnerPanel()
    {
        if (!_panelTeamSelect)
        {
            _panelTeamSelect = UIManager.GetPanel<PanelTeamSelect>();
        }

        return _panelTeamSelect;
    }

    public override void OnDropped()
    {
        // The team is stored on the shared player info before any recoloring, so every cursor
        // linked to that player, and this token, show the new team; the base drop handling runs
        // last.
        TeamID teamID = (GetOwnerPanel() as PanelTeamSelect).GetTeamIDAtPosition(transform.position);
        _linkedPlayer.teamID = teamID;

        var cursors = GetOwnerPanel().GetActiveCursors();
        //Set others cursor's ids from shared player info
        for (int i = 0; i < cursors.Count; i++)
        {
            if (cursors[i].GetLinkedPlayer() == _linkedPlayer)
            {
                cursors[i].SetTeamColor(_linkedPlayer.teamID);
            }
        }

        SetTeamColor(_linkedPlayer.teamID);

        base.OnDropped();
    }

    public override void SetPlayer(PlayerInfo inPlayerInfo)
    {
        _linkedPlayer = inPlayerInfo;
        // skinData must be set here; this override does not call the base SetPlayer.
        _portraitImage.sprite = inPlayerInfo.skinData.GetSprite();
        GetPlayerText().text = inPlayerInfo.GetShortName();
    }
}
