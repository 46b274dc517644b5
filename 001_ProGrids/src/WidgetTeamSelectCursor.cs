/*
 * Team-select cursor whose owner panel is the PanelTeamSelect from UIManager, looked up once and
 * cached.
 */
using UnityEngine;

public class WidgetTeamSelectCursor : WidgetCursor
{
    private PanelTeamSelect _panelTeamSelect;

    protected override PanelCursorTokenBase GetOwnerPanel()
    {
        if (!_panelTeamSelect)
        {
            _panelTeamSelect = UIManager.GetPanel<PanelTeamSelect>();
        }

        return _panelTeamSelect;
    }
}
