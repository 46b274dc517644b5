/*
 * Reward state. It blocks pausing with a request keyed to itself and shows the reward panel; exit
 * removes that request and hides the panel.
 */
using UnityEngine;


public class GameStateUnlockReward : SSCGameState
{
	#region Life Cycle

	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.UnlockReward;
	}

	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, false));
		UIManager.GetPanel<PanelUnlockReward>().gameObject.SetActive(true);
	}

	public override void OnExitState()
	{
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this);
		UIManager.GetPanel<PanelUnlockReward>().gameObject.SetActive(false);
	}

	#endregion
}
