/*
 * Switches to another game mode. Interact starts a coroutine that records the level and root state
 * type from the active arena state and waits for the load panel to open in load mode. It then
 * replaces the current game state with _modeToLoad. _selectModeRoutine blocks CanBeUsed while the
 * switch is pending.
 */
using System.Collections;
using UnityEngine;

public class ModeSelectTrigger : InteractTrigger
{
	private Coroutine _selectModeRoutine;
	[SerializeField] private GameStateType _modeToLoad = GameStateType.Soccer;

	public override string GetInteractionName()
	{
		return WadeUtils.SplitIntoWordsByCase(_modeToLoad.ToString()).ToUpper();
	}

	public override bool CanBeUsed(PlayerManualInput input)
	{
		return base.CanBeUsed(input) && _selectModeRoutine == null;
	}

	public override Coroutine Interact(PlayerManualInput input)
	{
		_selectModeRoutine = StartCoroutine(SelectModeRoutine());
		base.Interact(input);
		return _selectModeRoutine;
	}

	private IEnumerator SelectModeRoutine()
	{
		GameStateGameModeParams modeParams = new GameStateGameModeParams();
		modeParams.level = GameManager.GSM.GetActiveState<GameStateArenaMode>().GetLevelToLoad();
		modeParams.rootGameStateType = GameManager.GSM.GetActiveState().GetRootGameStateType();

		yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Load);

		// Pops the current state before pushing the new mode; the params were captured earlier,
		// while the arena state was still active.
		GameManager.GSM.PopGameState();
		GameManager.GSM.PushGameState(_modeToLoad, modeParams);

		_selectModeRoutine = null;
	}
}
