/*
 * Soccer variant of the timed match with two teams and sudden-death ball spawning. SetupTeams
 * registers the first two non-None TeamID values instead of calling the base setup, and
 * SetupPayload hooks every BallSpawner to a counter. Once the clock nears zero, OnUpdateState
 * starts one endless coroutine that periodically tops balls up to a cap, and OnExitState compares
 * ball counts with final scores for a stat before stopping it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LinqTools;

public class GameStateSoccer : GameStateGameMode
{
    /// <summary>
    /// Balls from the sudden-death routine; destroyed or inactive ones are pruned before each
    /// top-up.
    /// </summary>
    private List<Ball> _spawnedBalls = new List<Ball>();
    private int _maxSpawnedBalls = 15;
    private BallSpawner[] _ballSpawners;
    /// <summary>
    /// Non-null once sudden death starts, so OnUpdateState starts it once; OnExitState resets it.
    /// </summary>
    private Coroutine _spawnSuddenDeathBallsRoutine;
    /// <summary>
    /// Plus one per spawner OnSpawn event, minus one per sudden-death ball.
    /// </summary>
    private int _totalSpawnedBalls;

    public override GameStateType GetAssociatedGameStateType()
    {
        return GameStateType.Soccer;
    }

    public override void OnUpdateState()
    {
        base.OnUpdateState();
        if (_startedMatch && _modeTimeRemaining < 0.01f && _spawnSuddenDeathBallsRoutine == null)
        {
            _spawnSuddenDeathBallsRoutine = StartCoroutine(SuddenDeathSpawnBallsRoutine());
        }
    }

    public override void OnExitState()
    {
        // Scores are read before base.OnExitState, which clears the teams.
        Team leftTeam = GameManager.GetTeam(TeamID.Red);
        Team rightTeam = GameManager.GetTeam(TeamID.Blue);

        if (leftTeam && rightTeam)
        {
            int setScore = leftTeam.currentScore + rightTeam.currentScore;

            // Example: 6 spawn events less 2 sudden-death balls leaves 4; scores 3 and 1 plus 2
            // tracked balls make 6, so 4 <= 6 updates the stat on the aquarium level.
            if (_totalSpawnedBalls <= setScore + _spawnedBalls.Count)
            {
                if(_level == GameScenes.AQUARIUM && Singleton<PlatformServices>.DoesExist())
                {
                    PlatformServices.GetGameSave().UpdateStat(GameStats.AquariumSoccerLostNoBalls, 1);
                }
            }
        }

        base.OnExitState();

        _spawnedBalls.Clear();

        StopAllCoroutines();
        _spawnSuddenDeathBallsRoutine = null;
    }

    protected override IEnumerator SetupPayload()
    {
        yield return StartCoroutine(base.SetupPayload());

        _ballSpawners = GetArenaModePayload().GetComponentsInChildren<BallSpawner>();
        for (int i = 0; i < _ballSpawners.Length; ++i)
        {
            _ballSpawners[i].OnSpawn += BallSpawner_OnSpawn;
        }

        _totalSpawnedBalls = 0;
    }

    void BallSpawner_OnSpawn(ActorSpawner spawner, Actor ball)
    {
        _totalSpawnedBalls++;
    }

    protected override IEnumerator SetupTeams()
    {
        GameManager.ClearTeams();
        _teams.Clear();

        // Enum.GetValues lists values by underlying value; None is skipped and the loop stops at
        // two teams.
        foreach (TeamID team in System.Enum.GetValues(typeof(TeamID)))
        {
            if (team != TeamID.None)
            {
                _teams.Add(GameManager.RegisterTeam(new Team(team)));
            }
            if (_teams.Count >= 2)
            {
                break;
            }
        }

        yield return StartCoroutine(TeamSelectRoutine());
    }

    private IEnumerator SuddenDeathSpawnBallsRoutine()
    {
        while (true)
        {
            float spawnTime = Tweakables.GameModes.soccerSuddenDeathBallSpawnTimeRange.Random;
            yield return new WaitForSeconds(spawnTime);

            for (int i = 0; i < _spawnedBalls.Count; ++i)
            {
                if (!_spawnedBalls[i] || !_spawnedBalls[i].gameObject.activeInHierarchy)
                {
                    _spawnedBalls.RemoveAt(i--);
                }
            }

            if (_spawnedBalls.Count < _maxSpawnedBalls)
            {
                // Spawners are used in array order, one ball each, until the cap: 13 balls and 4
                // spawners spawns from the first two only.
                for (int i = 0; i < _ballSpawners.Length && _spawnedBalls.Count < _maxSpawnedBalls; ++i)
                {
                    _spawnedBalls.Add(_ballSpawners[i].SpawnActor() as Ball);

                    _totalSpawnedBalls--;
                }
            }
        }
    }

    protected override ArenaModePayload SpawnArenaModePayload()
    {
        return Instantiate(GetArenaModePayloadPrefab() as SoccerPayload) as SoccerPayload;
    }

    protected override ArenaModePayload GetArenaModePayloadPrefab()
    {
        // More than four player infos, e.g. five, selects the 4v4 payload.
        bool is4v4Game = PlayerManager.GetPlayerInfos().Count > 4;
        return GameManager.GSM.GetPayloadFromModeAndScene(GameStateType.Soccer, _level, is4v4Game);
    }
}
