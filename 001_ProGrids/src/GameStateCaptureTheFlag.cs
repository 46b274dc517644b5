/*
 * Sets up a capture-the-flag match. SetupTeams registers at most four teams, taking TeamID values
 * in enum order and skipping None. SetupPayload reads the resulting _teams list, so it relies on
 * SetupTeams having filled it. It hands each flag goal in the payload to a team by index and
 * destroys any spare goals. It then spawns the payload and the players and locks each player's
 * bottom controls. The payload prefab is chosen by level and by whether more than two teams are
 * registered.
 */
using System.Collections;
using LinqTools;
using UnityEngine;

public class GameStateCaptureTheFlag : GameStateGameMode
{
    public override GameStateType GetAssociatedGameStateType() { return GameStateType.CaptureTheFlag; }

    protected override IEnumerator SetupPayload()
    {
        // Keeps only the spawn-on-start entries that hold a FlagGoal somewhere in their children.
        var flagGoals = GetArenaModePayload().spawnsOnStart.Where(s => s.GetComponentInChildren<FlagGoal>()).ToList();

        for (int i = 0; i < flagGoals.Count; i++)
        {
            // Goals pair with teams by position. For example, with four goals and two teams, goals
            // 0 and 1 get those two team IDs and goals 2 and 3 are destroyed. DestroyImmediate
            // removes them before Spawn runs below.
            if (i < _teams.Count)
                flagGoals[i].GetComponentInChildren<FlagGoal>().SetTeamID(_teams[i].teamID);
            else
                DestroyImmediate(flagGoals[i].gameObject);
        }

        GetArenaModePayload().Spawn();

        var playerInfos = PlayerManager.GetPlayerInfos();
        GetArenaModePayload().arenaSpawnPayload.SetupTeamSpawns(playerInfos);
        _spawnedPlayers = PlayerManager.SpawnPlayersOnTeams(playerInfos, GetArenaModePayload().arenaSpawnPayload.teamSpawnMap, GetAssociatedGameStateType());

        for (int i = 0; i < _spawnedPlayers.Count; i++)
        {
            var player = _spawnedPlayers[i];
            // The request uses this state as its context, so it can later be removed by that
            // context.
            player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
        }

        yield break;
    }

    protected override IEnumerator SetupTeams()
    {
        GameManager.ClearTeams();
        _teams.Clear();

        // force generate teams for each existing team
        foreach (TeamID val in System.Enum.GetValues(typeof(TeamID)))
        {
            // None is never registered, and the loop stops once four teams exist, even if the enum
            // has more values.
            if (val != TeamID.None)
                _teams.Add(GameManager.RegisterTeam(new Team(val)));

            if (_teams.Count >= 4)
                break;
        }

        yield return StartCoroutine(TeamSelectRoutine());
    }

    public override void OnExitState()
    {
        base.OnExitState();
        GameEvents.RemoveListener<GameEventPlayerKilled>(OnPlayerDeath);
    }

    protected override GameModePayload GetGameModePayloadPrefab() { return GetArenaModePayloadPrefab() as GameModePayload; }

    protected override ArenaModePayload SpawnArenaModePayload()
    {
        return Instantiate(GetArenaModePayloadPrefab() as CaptureTheFlagPayload);
    }

    protected override ArenaModePayload GetArenaModePayloadPrefab()
    {
        // More than two registered teams selects the four-team payload variant for this level.
        bool hasFourTeams = GameManager.GetTeamList().Count > 2;
        return GameManager.GSM.GetPayloadFromModeAndScene(GameStateType.CaptureTheFlag, _level, hasFourTeams);
    }
}
