/*
 * Main menu state. It shows the menu panel, makes the cursor visible and unlocked through requests
 * keyed to this state, hides the quick-load and dialogue panels, and starts menu music one frame
 * later. Exit reverses this: it re-shows quick-load, hides the menu, removes its cursor requests
 * and stops the music.
 */
using System.Collections;
using UnityEngine;

public class GameStateMainMenu : SSCGameState
{
	private PanelMainMenu _mainMenuPanel;

	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.MainMenu;
	}

	protected PanelMainMenu GetMenuPanel()
	{
		if (!_mainMenuPanel)
		{
			_mainMenuPanel = UIManager.GetPanel<PanelMainMenu>();
		}
		return _mainMenuPanel;
	}

	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		// Using this state as the request context lets OnExitState remove exactly these requests.
		UIManager.cursorVisibleLens.AddRequest(new LensHandle<bool>(this, true));
		UIManager.cursorLockLens.AddRequest(new LensHandle<CursorLockMode>(this, CursorLockMode.None));
		GetMenuPanel().gameObject.SetActive(value: true);
		GetQuickLoadPanel().gameObject.SetActive(value: false);
		GetDialoguePanel().gameObject.SetActive(value: false);
		StartCoroutine(OnEnterStateRoutine());
	}

	public override IEnumerator OnEnterStateRoutine()
	{
		// Waits one frame before the menu music starts.
		yield return null;
		GameSounds.PostMusicEvent(GameSound.Music_MainMenu);
	}

	public override void OnExitState()
	{
		base.OnExitState();
		GetQuickLoadPanel().gameObject.SetActive(value: true);
		GetMenuPanel().gameObject.SetActive(value: false);
		UIManager.cursorVisibleLens.RemoveRequestsWithContext(this);
		UIManager.cursorLockLens.RemoveRequestsWithContext(this);
		GameSounds.PostMusicEvent(GameSound.Music_MainMenu, Fabric.EventAction.StopSound);
	}
}
