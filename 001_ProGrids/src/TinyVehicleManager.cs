/*
 * Spawns small vehicles from a weighted list onto the Road navmesh area around the world origin,
 * and drives them kinematically along navmesh paths each physics step. Each vehicle's route lives
 * in a VehicleData entry, and when its corners run out a new random target and path are found. A
 * hit moves the vehicle's rigidbody from the active list to the damaged list, where it is no
 * longer driven. A periodic check recycles damaged vehicles that sleep or stray far away and
 * spawns a small explosion, while a coroutine adds one vehicle per interval as long as the total
 * stays under the cap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LinqTools;

public class TinyVehicleManager : EvreNix {
    [SerializeField]
    private int _initActiveVehicles = 2;
    [SerializeField]
    private int _maxTotalVehicles = 12;
    [SerializeField]
    private float _maxSampleDist = 12f;
    [SerializeField]
    private float _vehicleSpawnWaitTime = 4f;
    [SerializeField]
    private float _lookLerpSpeed = 7f;
    [SerializeField]
    private float _explosionScale = 0.2f;
    [SerializeField]
    private TinyVehicleManager.VehicleOptions[] _vehicleOptions;
    private WaitForSeconds _vehicleSpawnWait;
    
    [System.Serializable]
    public struct VehicleOptions {
        public TinyVehicle vehiclePrefab;
        [Range(0.01f, 1f)]
        public float weight;
        [Range(0.5f, 5f)]
        public float moveSpeed;
    }
    
    /// <summary>
    /// Route state for one active vehicle. It is a struct, so FixedUpdate copies it out, edits the
    /// copy and writes it back.
    /// </summary>
    [System.Serializable]
    private struct VehicleData {
        public DynamicOnHit dynamicOnHit;
        /// <summary>
        /// Fixed buffer of 20 path corners; numCorners says how many are valid.
        /// </summary>
        public Vector3[] corners;
        public int numCorners;
        /// <summary>
        /// Index of the corner being driven to; -1 or numCorners means a new path is needed.
        /// </summary>
        public int currentCorner;
        public int vehicleIndex;
        
        public Vector3 GetCurrentCorner() {
            return corners[currentCorner];
        }
    }
    
    // dynamic data
    private List<VehicleData> _activeVehicleData = new List<VehicleData>();
    private List<Rigidbody> _damagedVehicles = new List<Rigidbody>();
    private int _sampleArea;
    
    // temporary param hoisting
    private UnityEngine.AI.NavMeshHit _navMeshHit = new UnityEngine.AI.NavMeshHit();
    private UnityEngine.AI.NavMeshPath _tempPath;
    
    // sleep and out of bounds stuff
    [SerializeField]
    private float _sleepOrFarCheckCooldown = 1f;
    private float _timeSinceSleepOrFarCheck = 0;
    /// <summary>
    /// Damaged vehicles beyond 30 units of the world origin are recycled.
    /// </summary>
    private float _maxSqrDistance = 30 * 30;
    
    private void Start() {
        _vehicleSpawnWait = new WaitForSeconds(_vehicleSpawnWaitTime);
        _tempPath = new UnityEngine.AI.NavMeshPath();
        // Navmesh area index; 1 << _sampleArea builds the mask that limits sampling and paths to
        // roads.
        _sampleArea = UnityEngine.AI.NavMesh.GetAreaFromName("Road");
        for (int i = 0; i < _initActiveVehicles; i++) {
            SpawnVehicle();
        }
        StartCoroutine(VehicleSpawnerRoutine());
    }
    
    private void SpawnVehicle() {
        // Weighted pick: each option scores its weight times a random value and the highest score
        // wins. With weights 1 and 0.5, the lighter one wins only when 0.5*u2 > u1, which happens
        // 25% of the time.
        var vehiclePrefab = _vehicleOptions.OrderByDescending((vo) => { return vo.weight * UnityEngine.Random.value; }).First().vehiclePrefab;
        // The prefab is deactivated so the spawned copy starts inactive and is placed before it is
        // enabled.
        vehiclePrefab.gameObject.SetActive(false);
        
        var tinyVehicle = vehiclePrefab.Spawn(ObjectPool.instance.transform);
        for (int i = 0; true; i++) {
            // Random point in a horizontal disc of radius _maxSampleDist around the world origin,
            // snapped to a road within 2 units.
            var spawnPos = (WadeUtils.SetY(UnityEngine.Random.insideUnitSphere, 0) * _maxSampleDist);
            if (UnityEngine.AI.NavMesh.SamplePosition(spawnPos, out _navMeshHit, 2f, 1 << _sampleArea)) {
                tinyVehicle.transform.position = _navMeshHit.position;
                break;
            } else if (i >= 10) {
                Debug.LogError("Road paths aren't baked into navmesh.");
            }
        }
        tinyVehicle.gameObject.SetActive(true);
        
        var dynamicOnHit = tinyVehicle.GetDynamicOnHit();
        dynamicOnHit.HitCallback += OnVehicleHit;
        
        // Recovers the option index by instance id so FixedUpdate can read that option's
        // moveSpeed.
        var vIndex = 0;
        for (int i = 0; i < _vehicleOptions.Length; i++) {
            if (_vehicleOptions[i].vehiclePrefab.GetInstanceID() == vehiclePrefab.GetInstanceID()) {
                vIndex = i;
                break;
            }
        }
        
        // currentCorner -1 makes the first FixedUpdate plan a path.
        var vehicleData = new VehicleData() {
            dynamicOnHit = tinyVehicle.GetDynamicOnHit(),
            vehicleIndex = vIndex,
            corners = new Vector3[20],
            numCorners = 0,
            currentCorner = -1
        };
        _activeVehicleData.Add(vehicleData);
    }
    
    private void FixedUpdate() {
        for (int i = 0; i < _activeVehicleData.Count; i++) {
            VehicleData vehicleData = _activeVehicleData[i];
            var vehicleT = vehicleData.dynamicOnHit.transform;
            if (vehicleData.currentCorner < 0 || vehicleData.currentCorner >= vehicleData.numCorners) {
                // find a new spot
                for (int j = 0; true; ) {
                    var newWorldPos = (WadeUtils.SetY(UnityEngine.Random.insideUnitSphere, 0) * _maxSampleDist);
                    if (UnityEngine.AI.NavMesh.SamplePosition(newWorldPos, out _navMeshHit, 2f, 1 << _sampleArea)) {
                        var newResult = UnityEngine.AI.NavMesh.CalculatePath(vehicleT.position, _navMeshHit.position, 1 << _sampleArea, _tempPath);
                        if (newResult) {
                            break;
                        } else if(++j > 10) {
                            vehicleT.position = newWorldPos;
                            break;
                        }
                    }
                }
                
                // The path is copied into the vehicle's buffer, up to its 20 slots.
                vehicleData.numCorners = _tempPath.GetCornersNonAlloc(vehicleData.corners);
                vehicleData.currentCorner = 0;
            } else {
                var nextPosition = vehicleT.position;
                // Distance budget for this step, e.g. moveSpeed 2 and deltaTime 0.02 give 0.04,
                // spent across as many corners as it reaches.
                var moveRemaining = _vehicleOptions[vehicleData.vehicleIndex].moveSpeed * Time.deltaTime;
                while(moveRemaining > 0 && vehicleData.currentCorner < vehicleData.numCorners) {
                    var dirToCorner = vehicleData.GetCurrentCorner() - nextPosition;
                    // Distance is measured flat, but reaching a corner snaps to its full position,
                    // height included.
                    dirToCorner.y = 0;
                    var distToCorner = dirToCorner.magnitude;
                    if(distToCorner < moveRemaining) {
                        nextPosition = vehicleData.GetCurrentCorner();
                        moveRemaining -= distToCorner;
                        vehicleData.currentCorner++;
                    } else {
                        nextPosition += (dirToCorner.normalized * moveRemaining);
                        moveRemaining = 0;
                    }
                }
                var lookDir = nextPosition - vehicleT.position;
                var lookRot = Quaternion.identity;
                if (lookDir != Vector3.zero) {
                    lookRot = Quaternion.LookRotation(lookDir, Vector3.up);
                }
                // Turns toward the travel direction gradually, by deltaTime * _lookLerpSpeed of
                // the gap each step; when the vehicle does not move, it turns toward identity.
                var nextRot = Quaternion.Slerp(vehicleT.rotation, lookRot, Time.deltaTime * _lookLerpSpeed);
                vehicleT.SetPositionAndRotation(nextPosition, nextRot);
            }
            // Writes the edited copy back; without this the route changes would be lost.
            _activeVehicleData[i] = vehicleData;
        }
        
        // check far or sleeping
        if (Time.time - _timeSinceSleepOrFarCheck > _sleepOrFarCheckCooldown) {
            for (int i = 0; i < _damagedVehicles.Count; i++) {
                var vehicleR = _damagedVehicles[i];
                if (vehicleR.IsSleeping() || vehicleR.transform.position.sqrMagnitude > _maxSqrDistance) {
                    vehicleR.gameObject.Recycle();
                    var pos = vehicleR.transform.position;
                    var explosionT = Tweakables.VFX.genericExplosion.Spawn(ObjectPool.instance.transform, pos, Quaternion.identity).GetComponent<Transform>();
                    explosionT.localScale = Vector3.one * _explosionScale;
                    // i-- keeps the loop on the entry that slid into this slot.
                    _damagedVehicles.RemoveAt(i--);
                }
            }
            _timeSinceSleepOrFarCheck = Time.time;
        }
    }
    
    private IEnumerator VehicleSpawnerRoutine() {
        while (true) {
            yield return _vehicleSpawnWait;
            // Damaged vehicles count toward the cap until they are recycled.
            var numVehicles = _activeVehicleData.Count + _damagedVehicles.Count;
            if (numVehicles < _maxTotalVehicles) {
                SpawnVehicle();
            }
        }
    }
    
    #region On-Hit
    private void OnVehicleHit(Hittable hittable, Vector3 hitVec) {
        // Handles each vehicle's first hit only. After this the manager stops driving it and waits
        // for its rigidbody to sleep or leave range.
        hittable.HitCallback -= OnVehicleHit;
        for (int i = 0; i < _activeVehicleData.Count; i++) {
            if(_activeVehicleData[i].dynamicOnHit == hittable) {
                _damagedVehicles.Add(hittable.rigidbody);
                _activeVehicleData.RemoveAt(i);
                break;
            }
        }
    }
    #endregion
    
    #region Cleanup
    /// <summary>
    /// Unsubscribes and recycles active vehicles that the pool still reports as spawned; entries in
    /// _damagedVehicles are left as they are.
    /// </summary>
    private void OnDestroy() {
        for (int i = 0; i < _activeVehicleData.Count; i++) {
            if(_activeVehicleData[i].dynamicOnHit) {
                _activeVehicleData[i].dynamicOnHit.HitCallback -= OnVehicleHit;
                var foundGO = _activeVehicleData[i].dynamicOnHit.gameObject;
                if(ObjectPool.IsSpawned(foundGO)) {
                    foundGO.Recycle();
                }
            }
        }
    }
    #endregion
}
