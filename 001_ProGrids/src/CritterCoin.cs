/*
 * Turns a BallCritter into a coin dropper. Awake swaps the renderer's shared material for a gold
 * one, and OnEnable subscribes to the critter's hit callback and spawns cash VFX on it. Each hit
 * outside a 0.5 s cooldown draws a total from _coinValueSpawnRange and splits it into bronze,
 * silver and gold coins. It launches each coin from the pool with random force and spin, and stops
 * the coins from colliding with each other or with this object. OnDisable unsubscribes, restores
 * the material and destroys the component, so the effect lasts for one enable.
 */
using System.Collections.Generic;
using UnityEngine;

public class CritterCoin : EvreNix
{
    private IntRange _coinValueSpawnRange = new IntRange(6, 10);
    private BallCritter _ballCritter;
    private ParticleSystem _cashVFX;
    private Material _sharedMat;
    private List<CoinDefinition> _coinsToSpawn = new List<CoinDefinition>();
    private List<Coin> _spawnedCoins = new List<Coin>();
    /// <summary>
    /// Keys are the coin values OnHit picks; any other value would make the lookup throw.
    /// </summary>
    private Dictionary<int, CoinDefinition> _coinDefinitionMap = new Dictionary<int, CoinDefinition>();
    private float _lastHitTime = 0f;
    private float _hitCooldownTime = 0.5f;

    private void Awake()
    {
        _coinDefinitionMap.Add(1, CoinDefinition.Bronze);
        _coinDefinitionMap.Add(3, CoinDefinition.Silver);
        _coinDefinitionMap.Add(5, CoinDefinition.Gold);
        renderer = GetComponentInChildren<Renderer>();
        _sharedMat = renderer.sharedMaterial;
        renderer.sharedMaterial = Tweakables.GameModes.goldCritterMat;
    }

    private void OnEnable()
    {
        _ballCritter = GetComponent<BallCritter>();
        _ballCritter.OnHitCallback += OnHit;
        _cashVFX = Tweakables.GameModes.cashCritterVFX.Spawn(transform, Vector3.zero);
    }

    private void OnHit()
    {
        if (Time.time - _lastHitTime > _hitCooldownTime)
        {
            int coinSum = _coinValueSpawnRange.Random;
            _spawnedCoins.Clear();
            _coinsToSpawn.Clear();
            // Subtracts coins until the total is used up, so the last coin can overshoot; for a
            // total of 7, gold then silver gives 5 + 3 = 8 and ends at -1.
            while (coinSum > 0)
            {
                float val = Random.value;
                int coinVal = 1; // Bronze
                // Roughly 10% gold, 15% silver and 75% bronze.
                if (val > 0.9f)
                {
                    coinVal = 5; // Gold
                }
                else if (val > 0.75f)
                {
                    coinVal = 3; // Silver
                }
                _coinsToSpawn.Add(_coinDefinitionMap[coinVal]);
                coinSum -= coinVal;
            }
            for (int i = 0; i < _coinsToSpawn.Count; i++)
            {
                // Spawn the coin
                Coin spawnedCoin = Tweakables.GameModes.coinPrefab.Spawn(ObjectPool.instance.transform, transform.position, Quaternion.Euler(0, Random.value * 360, 0));
                // Set it to the correct coin definition
                spawnedCoin.coinDefinition = _coinsToSpawn[i];
                // Set its velocity to a random value
                Vector2 xzVelocity = Random.insideUnitCircle * Tweakables.GameModes.hitLaunchHorizontalForceRange.Random;
                // A random direction in the XZ plane, scaled by the horizontal range, plus an
                // upward component from the vertical range.
                Vector3 launchForce = new Vector3(xzVelocity.x, Tweakables.GameModes.hitLaunchVerticalForceRange.Random, xzVelocity.y);
                // VelocityChange ignores the coin's mass.
                spawnedCoin.rigidbody.AddForce(launchForce, ForceMode.VelocityChange);

                // Set its spin velocity to a random value
                spawnedCoin.rigidbody.AddTorque(0, Mathf.Sign(Random.Range(-1.0f, 1.0f) * Tweakables.GameModes.spinForceRange.Random), 0);

                // Handle collision ignoring
                _spawnedCoins.Add(spawnedCoin);
                // The newest coin ignores collisions with every coin spawned earlier in this hit
                // and with this object's collider.
                for (int j = 0; j < _spawnedCoins.Count; j++)
                {
                    if (i != j)
                    {
                        Physics.IgnoreCollision(_spawnedCoins[i].collider, _spawnedCoins[j].collider);
                    }
                    Physics.IgnoreCollision(_spawnedCoins[i].collider, this.collider);
                }
            }
            // Stamped only when coins were spawned, so hits inside the cooldown do not extend it.
            _lastHitTime = Time.time;
        }
    }

    private void OnDisable()
    {
        _ballCritter.OnHitCallback -= OnHit;
        renderer.sharedMaterial = _sharedMat;
        Destroy(this);
    }

    private void OnDestroy()
    {
        // Returns the cash VFX to the pool if it still exists.
        if (_cashVFX)
            _cashVFX.Recycle();
    }
}
