/*
 * Pause state. On entry it takes full control from every spawned player, toggles the pause panel
 * off and on across a frame, and then stops time with a lens request keyed to this state. A human
 * pressing pause while paused resumes the game through the panel. Exit removes the control and
 * time requests this state made and the cursor requests made by the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameStatePauseMenu : SSCGameState
{
	/// <summary>
	/// Looked up once in Awake and reused by every later call.
	/// </summary>
	private PanelPauseMenu _panelPauseMenu;

	#region Life Cycle

	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.PauseMenu;
	}

	private void Awake()
	{
		_panelPauseMenu = UIManager.GetPanel<PanelPauseMenu>();
	}

	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		StartCoroutine(OpenAndFixRoutine());
	}

	private IEnumerator OpenAndFixRoutine()
	{
		List<Player> spawnedPlayers = PlayerManager.GetSpawnedPlayers();
		for (int i = 0; i < spawnedPlayers.Count; i++)
			spawnedPlayers[i].GetInput().fullControlLens.AddRequest(new LensHandle<bool>(this, false));

		// Refreshes particles incorporating timeModifier which they ignored before
		_panelPauseMenu.gameObject.SetActive(false);
		_panelPauseMenu.gameObject.SetActive(true);

		// Time is stopped only after a frame has passed and the panel has been re-enabled a second
		// time.
		yield return null;

		// Refreshes EchoParameter in SkinnedMeshRender which is being nulled out
		_panelPauseMenu.gameObject.SetActive(false);
		_panelPauseMenu.gameObject.SetActive(true);
		TimeManager.timeLens.AddRequest(new LensHandle<float>(this, 0f));
	}

	public override void OnUpdateState()
	{
		List<Player> players = PlayerManager.GetSpawnedPlayers();
		for (int i = 0; i < players.Count; i++)
		{
			Player player = players[i];
			// Only the first human found pressing pause triggers resume; the break stops later
			// players from calling it again.
			if (player.GetInfo().IsHuman() && player.GetInput().AnyPausePressed())
			{
				_panelPauseMenu.OnClickResume();
				break;
			}
		}
	}

	public override void OnExitState()
	{
		base.OnExitState();

		List<Player> spawnedPlayers = PlayerManager.GetSpawnedPlayers();
		for (int i = 0; i < spawnedPlayers.Count; i++)
			spawnedPlayers[i].GetInput().fullControlLens.RemoveRequestsWithContext(this);

		_panelPauseMenu.gameObject.SetActive(false);
		TimeManager.timeLens.RemoveRequestsWithContext(this);
		// The cursor requests are keyed to the panel, not this state, so they are removed by the
		// panel's context.
		UIManager.cursorVisibleLens.RemoveRequestsWithContext(_panelPauseMenu);
		UIManager.cursorLockLens.RemoveRequestsWithContext(_panelPauseMenu);
	}

	#endregion
}
