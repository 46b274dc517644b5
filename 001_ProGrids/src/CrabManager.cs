/*
 * Singleton that tracks active crabs and crab splines and spawns pooled crabs. Crabs and splines
 * add and remove themselves when enabled and disabled. Each spawn snaps a crab to alpha 0 of a
 * spline and has it walk up. Start spawns a first batch. The coroutine started in OnEnable keeps
 * spawning after random waits while fewer than the maximum number of crabs are active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrabManager : Singleton<CrabManager>
{
    [SerializeField]
    Crab _crabPrefab;
    [SerializeField]
    int _numSpawnOnStart = 2;
    [SerializeField]
    int _maxSpawnedCrabs = 4;
    [SerializeField]
    FloatRange _spawnTimeRange = new FloatRange(3f, 5f);

    List<Crab> _activeCrabs = new List<Crab>();
    List<CrabWalkSpline> _activeSplines = new List<CrabWalkSpline>();

    /// <summary>
    /// Reads instance with no existence check, so callers test DoesExist first, as Crab and
    /// CrabWalkSpline do.
    /// </summary>
    public static void RegisterCrab(Crab crab)
    {
        instance._activeCrabs.Add(crab);
    }

    public static void DeregisterCrab (Crab crab)
    {
        instance._activeCrabs.Remove(crab);
    }

    /// <summary>
    /// Returns the manager's own list, and callers iterate it directly.
    /// </summary>
    public static List<CrabWalkSpline> GetActiveSplines()
    {
        return instance._activeSplines;
    }

    public static void RegisterSpline(CrabWalkSpline spline)
    {
        instance._activeSplines.Add(spline);
    }

    public static void DeregisterSpline(CrabWalkSpline spline)
    {
        instance._activeSplines.Remove(spline);
    }

    void OnEnable()
    {
        StartCoroutine(ContinuousSpawnRoutine());
    }

    void Start()
    {
        // Only the first _numSpawnOnStart splines are checked, and a blocked one still uses up its
        // slot. For example, with 2 and splines [blocked, clear, clear], one crab spawns.
        for (int i = 0; i < _numSpawnOnStart && i < _activeSplines.Count; i++)
        {
            if (_activeSplines[i].IsPathClear())
            {
                SpawnCrab(_activeSplines[i]);
            }
        }
    }

    IEnumerator ContinuousSpawnRoutine()
    {
        while (true)
        {
            float timer = 0f;
            float waitTime = _spawnTimeRange.Random;
            while (timer < waitTime)
            {
                timer += Time.deltaTime;
                yield return null;
            }
            if (_activeCrabs.Count < _maxSpawnedCrabs)
            {
                // Spawns at most one crab per cycle, at the first spline that is neither used nor
                // blocked. If no spline qualifies, the cycle passes without a spawn.
                foreach (CrabWalkSpline spline in _activeSplines)
                {
                    if (!spline.used && spline.IsPathClear())
                    {
                        SpawnCrab(spline);
                        break;
                    }
                }
            }
        }
    }
    void SpawnCrab(CrabWalkSpline spline)
    {
        Crab crab = _crabPrefab.Spawn(ObjectPool.instance.transform);
        // In Coinz, a chance to add a coin. The existing-component check matters because
        // pooled crabs keep components they were given earlier.
        if (GameManager.GSM.IsInState(GameStateType.Coinz) &&
            crab.GetComponent<CritterCoin>() == null &&
            UnityEngine.Random.value < Tweakables.GameModes.goldCrabChance)
        {
            crab.AddComponent<CritterCoin>();
        }
        CrabPhysics physics = crab.GetActorPhysics() as CrabPhysics;
        // With up true the walk starts at alpha 0, and with snapTo true the crab is placed there
        // at once.
        physics.ForceChangeState(PhysicsStateType.CritterWalkSpline, new CrabWalkSplineStateParams(spline, true, true));
        crab.SetBallScale(false, true);
    }

    override protected void OnDestroy()
    {
        if (DoesExist())
        {
            // Runs backwards so indices stay valid if recycling removes the crab from this list
            // through Crab.OnDisable.
            for (int i = instance._activeCrabs.Count - 1; i >= 0; --i)
            {
                if (instance._activeCrabs[i] && ObjectPool.IsSpawned(instance._activeCrabs[i].gameObject))
                {
                    instance._activeCrabs[i].Recycle<Crab>();
                }
            }
            instance._activeCrabs.Clear();
        }
        base.OnDestroy();
    }
}
