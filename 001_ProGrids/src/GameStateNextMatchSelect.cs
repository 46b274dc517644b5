/*
 * Next-match-select state. It places the options panel two panel heights above its anchor and
 * toggles it off and on, then one frame later returns it to zero offset and toggles it again. Only
 * after that does it block pausing and show and unlock the cursor. Exit hides the panel and
 * removes this state's requests.
 */
using System.Collections;
using UnityEngine;

public class GameStateNextMatchSelect : SSCGameState
{
	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.NextMatchSelect;
	}

	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		StartCoroutine(OpenAndFixRoutine());
	}

	private IEnumerator OpenAndFixRoutine()
	{
		PanelNextMatchOptions nextMatchOptions = UIManager.GetPanel<PanelNextMatchOptions>();
		// Example: a panel 300 units tall is first placed at y = 600.
		nextMatchOptions.rectTransform.anchoredPosition = Vector2.up * nextMatchOptions.rectTransform.rect.height * 2f;
		// Deactivating then activating the object runs the disable and enable callbacks of its
		// components at the new position.
		nextMatchOptions.gameObject.SetActive(value: false);
		nextMatchOptions.gameObject.SetActive(value: true);
		yield return null;
		nextMatchOptions.rectTransform.anchoredPosition = Vector2.zero;
		nextMatchOptions.gameObject.SetActive(value: false);
		nextMatchOptions.gameObject.SetActive(value: true);
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, false));
		UIManager.cursorVisibleLens.AddRequest(new LensHandle<bool>(this, true));
		UIManager.cursorLockLens.AddRequest(new LensHandle<CursorLockMode>(this, CursorLockMode.None));
	}

	public override void OnExitState()
	{
		base.OnExitState();
		UIManager.GetPanel<PanelNextMatchOptions>().gameObject.SetActive(value: false);
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this);
		UIManager.cursorVisibleLens.RemoveRequestsWithContext(this);
		UIManager.cursorLockLens.RemoveRequestsWithContext(this);
	}
}
