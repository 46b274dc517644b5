/*
 * Coin-collecting AI. Each frame it lists enemy players and counts those nearby, may start a pound
 * or a dash at random, and then steers toward _targetPos with MoveToTarget. _targetPos is chosen
 * again only once _findTargetCooldown seconds have passed, and between choices the old position is
 * kept. The order of preference is the nearest gold coin in range, then the cash cloud while it
 * drops coins, then the nearest silver or bronze coin, then the closest player of the
 * highest-scoring enemy team.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerAICoinz : PlayerAIInput {
    float _lastFindTargetTime = 0f;
    /// <summary>
    /// Set in Start to the first CashCloud among the active objectives. It stays null when there is
    /// none, and Update tests it before use.
    /// </summary>
    CashCloud _cashCloud;
    float _goodCoinHuntRange = 2f;
    float _crapCoinHuntRange = 2.5f;
    int _minNearbyEnemiesToStomp = 2;
    float _maxNearbyEnemyDistance = 3.5f;

    float _manyEnemiesNearbyPoundChance = 0.002f;
    float _dashChance = 0.003f;
    float _jumpChanceWhenTargetOffNavmesh = 0.02f;
    float _findTargetCooldown = 0.6f;

    /// <summary>
    /// Kept between frames so the bot keeps walking toward the last chosen point until the next
    /// target refresh.
    /// </summary>
    Vector3 _targetPos = Vector3.zero;
    List<Player> _otherTeamPlayers = new List<Player>();
    List<Coin> _nearbyGoldCoins = new List<Coin>();
    List<Coin> _nearbySilverCoins = new List<Coin>();
    List<Coin> _nearbyBronzeCoins = new List<Coin>();

    protected override void Start() {
        base.Start();
        List<Actor> objectives = GameManager.GetActiveObjectivesList();
        for (int i = 0; i < objectives.Count; i++) {
            CashCloud cashCloud = objectives[i] as CashCloud;
            if (cashCloud) {
                _cashCloud = cashCloud;
                break;
            }
        }
    }

    protected override void Update() {
        base.Update();

        // While the stick is overridden, no scanning, targeting or random actions run this frame.
        if (leftStickOverridenLens) {
            return;
        }

        // These lists are cleared and refilled rather than allocated anew each frame.
        _otherTeamPlayers.Clear();
        _nearbyGoldCoins.Clear();
        _nearbySilverCoins.Clear();
        _nearbyBronzeCoins.Clear();

        int numberOfEnemiesNearby = 0;
        List<Player> players = PlayerManager.GetSpawnedPlayers();
        for (int i = 0; i < players.Count; i++) {
            if (players[i].GetInfo().teamID != GetPlayer().GetInfo().teamID) {
                _otherTeamPlayers.Add(players[i]);

                if (Vector3.Distance(players[i].transform.position, transform.position) < _maxNearbyEnemyDistance) {
                    numberOfEnemiesNearby++;
                }
            }
        }

        // A pound needs no running jump, at least 2 enemies within 3.5 units and a 0.2% roll. When
        // any of these fail, a 0.3% dash roll is made instead. Both rolls happen once per frame,
        // so how often they fire depends on frame rate.
        if (_poundRoutine == null && _dashRoutine == null) {
            if (_jumpRoutine == null && numberOfEnemiesNearby >= _minNearbyEnemiesToStomp && Random.value < _manyEnemiesNearbyPoundChance) {
                _poundRoutine = StartCoroutine(PoundRoutine());
            }
            else if (Random.value < _dashChance) {
                _dashRoutine = StartCoroutine(DashRoutine());
            }
        }

        // _lastFindTargetTime starts at 0, so the first target choice happens once Time.time
        // passes 0.6 seconds.
        if (Time.time > _lastFindTargetTime + _findTargetCooldown) {
            List<Actor> objectives = GameManager.GetActiveObjectivesList();
            int numberOfGoldCoinsNearby = 0;
            int numberOfSilverCoinsNearby = 0;
            for (int i = 0; i < objectives.Count; i++) {
                if (objectives[i] is Coin) {
                    Coin c = objectives[i] as Coin;
                    float coinDistance = Vector3.Distance(c.transform.position, transform.position);
                    // Coins are sorted by comparing their scoreValue with the gold, silver and
                    // bronze definitions. A coin matching none of them is ignored.
                    if (coinDistance < _goodCoinHuntRange) {
                        if (c.coinDefinition.scoreValue == CoinDefinition.Gold.scoreValue) {
                            _nearbyGoldCoins.Add(c);
                            numberOfGoldCoinsNearby++;
                        }
                        else if (c.coinDefinition.scoreValue == CoinDefinition.Silver.scoreValue) {
                            _nearbySilverCoins.Add(c);
                            numberOfSilverCoinsNearby++;
                        }
                        else if (c.coinDefinition.scoreValue == CoinDefinition.Bronze.scoreValue && coinDistance < _crapCoinHuntRange) {
                            _nearbyBronzeCoins.Add(c);
                            numberOfSilverCoinsNearby++;
                        }
                    }
                }
            }

            if (numberOfGoldCoinsNearby > 0) {
                Coin nearestGoldCoin = null;
                if (GetClosestInGroup(_nearbyGoldCoins, out nearestGoldCoin)) {
                    _targetPos = nearestGoldCoin.transform.position;
                }
            }
            else if (_cashCloud && _cashCloud.GetDroppingCoins()) {
                _targetPos = _cashCloud.transform.position;
            }
            else if (numberOfSilverCoinsNearby > 0) {
                bool foundCoin = false;
                Coin target = null;
                if (_nearbySilverCoins.Count > 0) {
                    foundCoin = GetClosestInGroup(_nearbySilverCoins, out target);
                }
                else if (_nearbyBronzeCoins.Count > 0) {
                    foundCoin = GetClosestInGroup(_nearbyBronzeCoins, out target);
                }

                if (foundCoin) {
                    _targetPos = target.transform.position;
                }
            }
            else {
                // NOTE: Attack leading team if no loot nearby
                TeamID leadTeam = TeamID.None;
                // The leading team is the enemy team with the highest currentScore, and on a tie
                // the first team seen is kept. With no enemy players both loops are empty,
                // closestPlayer stays null and _targetPos keeps its old value.
                int leadScore = int.MinValue;
                for (int i = 0; i < _otherTeamPlayers.Count; i++) {
                    Team t = GameManager.GetTeam(_otherTeamPlayers[i].GetInfo().teamID);
                    if (t != null && t.teamID != leadTeam && t.currentScore > leadScore) {
                        leadTeam = t.teamID;
                        leadScore = t.currentScore;
                    }
                }

                Player closestPlayer = null;
                float closestPlayerDist = float.PositiveInfinity;
                for (int i = 0; i < _otherTeamPlayers.Count; i++) {
                    if (_otherTeamPlayers[i].GetInfo().teamID == leadTeam) {
                        float newDistance = Vector3.Distance(_otherTeamPlayers[i].transform.position, transform.position);
                        if (newDistance < closestPlayerDist) {
                            closestPlayerDist = newDistance;
                            closestPlayer = _otherTeamPlayers[i];
                        }
                    }
                }

                if (closestPlayer) {
                    _targetPos = closestPlayer.transform.position;
                }
            }

            // Stamped after every refresh, even one that found no target, so the next search waits
            // a full cooldown.
            _lastFindTargetTime = Time.time;
        }

        // A false result from MoveToTarget allows a 2% per-frame jump, but only when no jump
        // routine is already running.
        if (!MoveToTarget(_targetPos) && Random.value < _jumpChanceWhenTargetOffNavmesh && _jumpRoutine == null) {
            _jumpRoutine = StartCoroutine(JumpRoutine());
        }

        // avoid falling into the sludge
        TryAndRecoverIfOverPit();
    }

}
