/*
 * Player-select state. It takes its root type from the params, starts the menu music, reloads
 * cached player infos and shows the player-select panel while hiding the quick-load and load-save
 * panels. Exit hides the panel and stops the music.
 */
using TMPro;
using UnityEngine;

public class GameStatePlayerSelect : SSCGameState
{
	private PanelPlayerSelect _playerSelectPanel;

	#region Native Getters & Setters

	protected PanelPlayerSelect GetPlayerSelectPanel()
	{
		// The panel is looked up lazily and cached after the first successful lookup.
		if(!_playerSelectPanel)
			_playerSelectPanel = UIManager.GetPanel<PanelPlayerSelect>();

		return _playerSelectPanel;
	}

	#endregion

	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.PlayerSelect;
	}

	#region Life Cycle

	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		SSCGameStateParams sscParams = gameStateParams as SSCGameStateParams;
		if(sscParams)
		{
			_rootGameStateType = sscParams.rootGameStateType;
		}

		GameSounds.PostMusicEvent(GameSound.Music_GenericMenu, Fabric.EventAction.PlaySound);

		//PlayerInfos may have had a preBuilt list here
		PlayerManager.LoadCachedPlayerInfos();

		GetPlayerSelectPanel().gameObject.SetActive(true);
		GetQuickLoadPanel().gameObject.SetActive(false);
		GetLoadSavePanel().Hide();
	}

	public override void OnExitState()
	{
		base.OnExitState();

		GetPlayerSelectPanel().gameObject.SetActive(false);

		GameSounds.PostMusicEvent(GameSound.Music_GenericMenu, Fabric.EventAction.StopSound);
	}

	#endregion
}
