/*
 * Game-over state. On entry it takes match results from params, or uses an empty MatchResults. It
 * adds one matches-played stat, blocks pausing, and adds one matches-won stat if any human is on
 * the winner's team. The routine shows the results panel, waits until that panel deactivates, then
 * pops itself and pushes the next-match-select state. Pause and unpause are forwarded to the
 * active game-mode state, if there is one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameStateGameOver : SSCGameState
{
	private MatchResults _matchResults;

	public override GameStateType GetAssociatedGameStateType()
	{
		return GameStateType.GameOver;
	}

	public override void OnEnterState(GameStateParams gameStateParams = null)
	{
		if (gameStateParams is GameStateGameOverParams)
		{
			_matchResults = (gameStateParams as GameStateGameOverParams).matchResults;
		}
		else
		{
			_matchResults = new MatchResults();
		}
		PlatformServices.GetGameSave().UpdateStat(GameStats.MatchesPlayed, 1f);
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, false));
		// The break limits the won stat to one increment per match, however many humans share the
		// winning team.
		if ((bool)_matchResults.GetWinner())
		{
			List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
			for (int i = 0; i < playerInfos.Count; i++)
			{
				if (playerInfos[i].IsHuman() && playerInfos[i].teamID == _matchResults.GetWinner().teamID)
				{
					PlatformServices.GetGameSave().UpdateStat(GameStats.MatchesWon, 1f);
					break;
				}
			}
		}
		// The base entry runs only after the stats and pause block are applied.
		base.OnEnterState(gameStateParams);
	}

	public override IEnumerator OnEnterStateRoutine()
	{
		PanelGameOver gameOverPanel = UIManager.GetPanel<PanelGameOver>();
		gameOverPanel.SetMatchResults(_matchResults);
		gameOverPanel.gameObject.SetActive(value: true);
		// Checked every frame; the panel turning itself inactive is the only signal that leads on.
		while (gameOverPanel.gameObject.activeSelf)
		{
			yield return null;
		}
		GameManager.GSM.PopGameState();
		GameManager.GSM.PushGameState<GameStateNextMatchSelect>();
	}

	public override void OnPauseState(GameStateType toStateType)
	{
		// Forwards the pause only when the state machine returns a game-mode state; otherwise
		// nothing happens.
		GameStateGameMode activeState = GameManager.GSM.GetActiveState<GameStateGameMode>();
		if ((bool)activeState)
		{
			activeState.OnPauseState(toStateType);
		}
	}

	public override void OnUnpauseState(GameStateType fromStateType)
	{
		GameStateGameMode activeState = GameManager.GSM.GetActiveState<GameStateGameMode>();
		if ((bool)activeState)
		{
			activeState.OnUnpauseState(fromStateType);
		}
	}

	public override void OnExitState()
	{
		base.OnExitState();
		UIManager.GetPanel<PanelPauseMenu>().pauseAllowedLens.RemoveRequestsWithContext(this);
	}
}
