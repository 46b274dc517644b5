/*
 * Turns damage taken by a player into a spray of coins and scores the coins that player collects.
 * Start subscribes OnDamaged to the player's physics, and OnDestroy unsubscribes it. OnDamaged
 * scales the damage into a coin value and rolls tiers until that value is used up. It then
 * launches the coins from this position. A Coin calls CollectCoin when it reaches this object,
 * which adds to the stats and score.
 */
using System.Collections.Generic;

using UnityEngine;

public class CoinCollector : EvreNix, IPlayerPart
{
  private bool _hasPlayerPhysics;
  private PlayerPhysics _playerPhysics;

  private Dictionary<int, CoinDefinition> _coinDefinitionMap = new Dictionary<int, CoinDefinition>();

  List<CoinDefinition> _coinsToSpawn = new List<CoinDefinition>();
  List<Coin> _spawnedCoins = new List<Coin>();

  public Player GetPlayer()
  {
    return _playerPhysics.GetPlayer();
  }

  public PlayerPhysics GetPhysics()
  {
    if( !_hasPlayerPhysics )
    {
      _playerPhysics = GetComponent<PlayerPhysics>();
      // Unity's object-to-bool conversion is true only when the component was found, so the lookup
      // repeats until it succeeds.
      _hasPlayerPhysics = _playerPhysics;
    }
    return _playerPhysics;
  }

  private void Start()
  {
    // The keys match the coin values rolled in OnDamaged.
    _coinDefinitionMap.Add( 1, CoinDefinition.Bronze );
    _coinDefinitionMap.Add( 3, CoinDefinition.Silver );
    _coinDefinitionMap.Add( 5, CoinDefinition.Gold );

    GetPhysics().OnDamagedCallback += OnDamaged;
  }

	public void CollectCoin(Coin inCoin) {
    GameSounds.PostEvent(GameSound.SFX_Mode_CoinPickup, gameObject);
    GetPlayer().GetInfo().UpdateStat(GameStats.CoinsCollected, 1f);
    GetPlayer().ChangeScore(inCoin.coinDefinition.scoreValue);
  }

  private void OnDamaged(int inDamage) {
    // The cast truncates, so 3 damage × 1.5 gives 4. Rolls of 3 then 1 use up exactly 4, while a
    // single 5 overshoots to −1.
    inDamage = (int) ( inDamage * Tweakables.GameModes.coinzDamageToCoinNumFactor );
    int damageToDrop = inDamage;
    _coinsToSpawn.Clear();

    while( inDamage > 0 )
    {
      float diceRoll = Random.value;
      int coinValue = 1;

      // Gives 10% value 5, 15% value 3 and 75% value 1.
      if( diceRoll > 0.9f )
      {
        coinValue = 5;
      }
      else if( diceRoll > 0.75f )
      {
        coinValue = 3;
      }

      _coinsToSpawn.Add( _coinDefinitionMap[coinValue] );
      inDamage -= coinValue;
    }

    int score = GameManager.GetTeam( GetPlayer().GetInfo().teamID ).currentScore;
    // The dropped stat is capped by the team's current score.
    GetPlayer().GetInfo().UpdateStat( GameStats.CoinsDropped, Mathf.Min(damageToDrop, score) );
    _spawnedCoins.Clear();

    for(int coinIndex = 0; coinIndex < _coinsToSpawn.Count; ++coinIndex)
    {
      Coin spawnedCoin = Tweakables.GameModes.coinPrefab.Spawn( ObjectPool.instance.transform, transform.position, Quaternion.Euler( 0, Random.value * 360, 0 ) );
      spawnedCoin.coinDefinition = _coinsToSpawn[coinIndex];

      Vector2 randomInCircle = Random.insideUnitCircle * Tweakables.GameModes.hitLaunchHorizontalForceRange.Random;

      Vector3 launchForce = new Vector3( randomInCircle.x, Tweakables.GameModes.hitLaunchVerticalForceRange.Random, randomInCircle.y );

      spawnedCoin.rigidbody.AddForce( launchForce, ForceMode.VelocityChange );
      spawnedCoin.rigidbody.AddTorque( 0f, Mathf.Sign(Random.Range(-1f, 1f)) * Tweakables.GameModes.spinForceRange.Random, 0f );

      _spawnedCoins.Add(spawnedCoin);

      // Each new coin ignores every earlier coin of the same burst. Its index equals coinIndex
      // because the list was cleared before the loop.
      for( int spawnedCoinIndex = 0; spawnedCoinIndex < _spawnedCoins.Count; ++spawnedCoinIndex )
      {
        if( coinIndex != spawnedCoinIndex )
        {
          Physics.IgnoreCollision( _spawnedCoins[coinIndex].collider, _spawnedCoins[spawnedCoinIndex].collider );
        }
      }
    }
  }

  private void OnDestroy()
  {
    GetPhysics().OnDamagedCallback -= OnDamaged;
  }
}
