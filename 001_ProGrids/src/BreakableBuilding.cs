/*
 * Turns a building into a breakable prop. Hits from the Hittable callback, or from collisions with
 * players or a ball, are counted, and the hit that reaches the break count hides the building,
 * throws physics pieces outward with an impulse and shrinks them. A polling coroutine waits until
 * every piece is asleep, kinematic or far away, then starts the repair coroutine. That coroutine
 * sinks the pieces, restores their saved local poses, waits a mode-dependent time and raises
 * either the building or the spike trap with a shake. While _repairRoutine is set, collision hits
 * are ignored, and its end resets the hit count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BreakableBuilding : EvreNix {
    [SerializeField]
    private Transform _building;
    [SerializeField]
    private Rigidbody[] _breakPieces;
    [SerializeField]
    private Transform _spikeTrap;
    /// <summary>
    /// Cached transforms of _breakPieces with the same indexes, filled in Awake and used by the
    /// sleep check and the repair routine.
    /// </summary>
    private Transform[] _breakPieceTransforms;
    
    private struct InitPose {
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale;
    }
    /// <summary>
    /// Authored local pose of each piece, captured in Awake before any physics runs, so
    /// RepairRoutine can put every piece back exactly.
    /// </summary>
    private InitPose[] _breakPieceInitPoses;
    
    /// <summary>
    /// Counts hits since the last repair. The break fires only when this equals _numHitsToBreak, so
    /// hits past that count do nothing more until RepairRoutine resets it to zero.
    /// </summary>
    private int _numHits = 0;
    /// <summary>
    /// Time of the latest hit from either path; collisions within _breakHitCooldown seconds of it
    /// are ignored.
    /// </summary>
    private float _lastHitTime = 0f;
    /// <summary>
    /// True while WaitForSleepRoutine is polling; cleared when repair starts, which ends that loop.
    /// </summary>
    private bool _broken = false;
    
    /// <summary>
    /// Set while RepairRoutine runs and reset to null at its end; collision hits are dropped while
    /// it is set.
    /// </summary>
    private Coroutine _repairRoutine;
    
    [SerializeField]
    private Hittable _hittable;
    
    [SerializeField, Range (0f, 1f)]
    private float _minHeadHitSpeed = 0.75f;
    [SerializeField, Range (0f, 1f)]
    private float _hitForceYAdd = 0.3f;
    
    [Header("Break")]
    [SerializeField]
    private int _numHitsToBreak = 3;
    [SerializeField]
    private float _breakHitForce = 5f;
    [SerializeField]
    private float _breakHitCooldown = 0.7f;
    [SerializeField]
    private float _breakPieceScaleMod = 0.7f;
    [SerializeField]
    private float _breakPieceScaleTime = 0.7f;
    
    [Header("Repair")]
    [SerializeField]
    private float _repairTime = 2f;
    [SerializeField]
    private float _repairHeightOffset = 3f;
    [SerializeField]
    private float _repairWaitTime = 8f;
    [SerializeField]
    private float _soccerRepairWaitTime = 15f;
    [SerializeField]
    private float _repairFallTime = 2f;
    [SerializeField]
    private int _repairShakeCount = 6;
    [SerializeField]
    private Vector2 _repairShakeVFXOffset = new Vector2(0.5f, 0.3f);
    [SerializeField]
    private float _repairShakeForce = 15f;
    [SerializeField]
    private float _spikeRepairHeight = 0.45f;
    [SerializeField]
    private float _spikeRepairShakeForce = 13f;
    
    [SerializeField]
    private float _sleepCheckWaitTime = 1f;
    private WaitForSeconds _sleepCheckWait;
    
    // delegates
    public System.Action<BreakableBuilding> OnBreak = (a) => { };
    
    #region Builtin Methods
    
    private void Awake() {
        // Cached once so the sleep poll does not allocate a new wait every second; changing
        // _sleepCheckWaitTime after Awake has no effect.
        _sleepCheckWait = new WaitForSeconds(_sleepCheckWaitTime);
        _building.gameObject.SetActive(true);
        var waterSplash = FindObjectOfType<WaterSplash>();
        if(waterSplash != null) {
            // Includes inactive children so colliders that are hidden now still ignore the water
            // splash box.
            var ignoreColliders = _building.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < ignoreColliders.Length; i++) {
                Physics.IgnoreCollision(waterSplash.GetComponent<BoxCollider>(), ignoreColliders[i]);
            }
        }

        _breakPieceTransforms = new Transform[_breakPieces.Length];
        _breakPieceInitPoses = new InitPose[_breakPieces.Length];
        for (int i = 0; i < _breakPieces.Length; i++) {
            // set up init poses
            _breakPieceTransforms[i] = _breakPieces[i].transform;
            _breakPieceInitPoses[i].localPosition = _breakPieceTransforms[i].localPosition;
            _breakPieceInitPoses[i].localRotation = _breakPieceTransforms[i].localRotation;
            _breakPieceInitPoses[i].localScale = _breakPieceTransforms[i].localScale;
            
            // Pieces stay hidden until the building breaks.
            _breakPieces[i].gameObject.SetActive(false);
        }
        // The spike trap starts hidden; RepairRoutine shows it in Sumo mode.
        _spikeTrap.gameObject.SetActive(false);
    }
    
    // Hookup listeners
    private void OnEnable() {
        if(_hittable != null) {
            _hittable.HitCallback += OnHit;
        }
    }
    
    // Cleanup
    private void OnDisable() {
        if(_hittable != null) {
            _hittable.HitCallback -= OnHit;
        }
    }
    /// <summary>
    /// Hit from the Hittable callback. Example: building at (4,0,0) and hitVec (2,0,0) give hitPos
    /// (3,0,0) and normal (-2,0,0). Unlike collisions, this path skips the cooldown and repair
    /// checks.
    /// </summary>
    private void OnHit(Hittable hittable, Vector3 hitVec) {
        var hitPos = (transform.position + hitVec) * 0.5f;
        OnBreakHit(hitPos, -hitVec);
    }
    
    private void OnCollisionEnter(Collision collision) {
        // Both checks apply to all three kinds of collider below: a hit within the cooldown or
        // during a repair is dropped.
        if (Time.time - _lastHitTime > _breakHitCooldown && _repairRoutine == null) {
            var playerP = collision.rigidbody.GetComponent<PlayerPhysics>();
            if(playerP != null) {
                OnBreakHit(collision.contacts, playerP.transform.position);
            } else {
                var playerS = collision.rigidbody.GetComponent<PlayerSausage>();
                if(playerS != null) {
                    // A sausage player only counts when its normalized hit speed exceeds
                    // _minHeadHitSpeed and its right stick is held away from center.
                    if(playerS.GetNormalizedHitSpeed() > _minHeadHitSpeed) {
                        if(playerS.GetPlayer().GetInput().GetRightStick().magnitude > Mathf.Epsilon) {
                            OnBreakHit(collision.contacts, playerS.transform.position);
                        }
                    }
                } else {
                    BallPhysics ball = collision.rigidbody.GetComponent<BallPhysics>();
                    if (ball != null) {
                        OnBreakHit(collision.contacts, ball.transform.position);
                    }
                }
            }
        }
    }
    
    #endregion
    
    /// <summary>
    /// Averages the contact points into one hit center, and points the normal from that center
    /// toward the hitter. Example: contacts (0,1,0) and (2,1,0) average to (1,1,0), and a player at
    /// (1,1,3) gives normal (0,0,1). With no contacts, the center stays at the world origin.
    /// </summary>
    private void OnBreakHit(ContactPoint[] contacts, Vector3 hitPos) {
        var hitCenter = Vector3.zero;
        for (int i = 0; i < contacts.Length; i++) {
            hitCenter += contacts[i].point;
        }
        if (contacts.Length > 0) {
            hitCenter /= contacts.Length;
        }
        var hitNormal = (hitPos - hitCenter).normalized;
        OnBreakHit(hitCenter, hitNormal);
    }
    
    /// <summary>
    /// Every hit spawns hit VFX facing along hitNormal and plays a sound. Only the hit that makes
    /// _numHits equal _numHitsToBreak breaks the building.
    /// </summary>
    private void OnBreakHit(Vector3 hitPos, Vector3 hitNormal) {
        _numHits++;
        var spawnHit = Tweakables.VFX.buildingHit.Spawn(ObjectPool.instance.transform, hitPos); 
        spawnHit.LookAt(spawnHit.position + hitNormal);
        GameSounds.PostEvent(GameSound.SFX_TT_BuildingHit, spawnHit.gameObject);
        if (_numHits == _numHitsToBreak) {
            OnBreak((this));
            GameSounds.PostEvent(GameSound.SFX_TT_BuildingDestroy, spawnHit.gameObject);
            _building.gameObject.SetActive(false);
            for (int i = 0; i < _breakPieces.Length; i++) {
                var breakPieceT = _breakPieces[i].transform;
                Tweakables.VFX.buildingDestroy.Spawn(ObjectPool.instance.transform, breakPieceT.position);
                _breakPieces[i].gameObject.SetActive(true);
                _breakPieces[i].isKinematic = false;
                // Each piece is pushed away from the hit point with an upward bias: the direction
                // is normalized, y is raised by _hitForceYAdd, then it is normalized again and
                // scaled by _breakHitForce. The impulse acts at the building's position rather
                // than the piece's center, so pieces also spin.
                var pieceDir = (breakPieceT.position - hitPos).normalized;
                pieceDir.y += _hitForceYAdd;
                _breakPieces[i].AddForceAtPosition(pieceDir.normalized * _breakHitForce, _building.position, ForceMode.Impulse);
            }
            // Shrinking and sleep polling run side by side.
            StartCoroutine(PieceScaleRoutine());
            StartCoroutine(WaitForSleepRoutine());
        }
        _lastHitTime = Time.time;
    }
    
    /// <summary>
    /// Polls once per _sleepCheckWait until every piece has settled, then starts RepairRoutine once
    /// and stops.
    /// </summary>
    private IEnumerator WaitForSleepRoutine() {
        _broken = true;
        while (_broken) {
            yield return _sleepCheckWait;
            
            var allLockedOrAsleep = true;
            for (int i = 0; i < _breakPieces.Length; i++) {
                var isDone = false;
                if (_breakPieces[i].IsSleeping() || _breakPieces[i].isKinematic) {
                    isDone = true;
                } else if (_breakPieceTransforms[i].position.sqrMagnitude > 900) { // out of bounds
                    // A piece more than 30 units from the world origin (squared distance 900) is
                    // frozen, so it counts as settled instead of keeping the poll alive.
                    _breakPieces[i].isKinematic = true;
                    isDone = true;
                }
                if (!isDone) {
                    allLockedOrAsleep = false;
                }
            }
            if (allLockedOrAsleep) {
                _repairRoutine = StartCoroutine(RepairRoutine());
                _broken = false;
            }
        }
    }
    
    /// <summary>
    /// Runs in three phases: sink the pieces, wait, then raise the restored object.
    /// </summary>
    private IEnumerator RepairRoutine() {
        // make pieces fall
        var breakPieceFallPoses = new Vector3[_breakPieces.Length];
        var breakPieceFallHeights = new float[_breakPieces.Length];
        for (int i = 0; i < _breakPieces.Length; i++) {
            breakPieceFallPoses[i] = _breakPieceTransforms[i].position;
            // Each piece sinks by its own renderer height over _repairFallTime; for example, a
            // piece 0.4 high moves 0.4 down. Physics and collisions are turned off so the piece
            // slides through the ground.
            breakPieceFallHeights[i] = _breakPieces[i].GetComponent<Renderer>().bounds.extents.y * 2f;
            _breakPieces[i].isKinematic = true;
            _breakPieces[i].detectCollisions = false;
        }
        
        var timer = 0f;
        while (timer < _repairFallTime) {
            timer += Time.deltaTime;
            var alpha = (timer / _repairFallTime);
            for (int i = 0; i < _breakPieces.Length; i++) {
                _breakPieceTransforms[i].position = breakPieceFallPoses[i] + (Vector3.down * breakPieceFallHeights[i] * alpha);
            }
            yield return null;
        }
        // Poses are restored while the pieces are hidden, so the next break starts from the
        // authored layout.
        for (int i = 0; i < _breakPieces.Length; i++) {
            _breakPieceTransforms[i].localPosition = _breakPieceInitPoses[i].localPosition;
            _breakPieceTransforms[i].localRotation = _breakPieceInitPoses[i].localRotation;
            _breakPieceTransforms[i].localScale = _breakPieceInitPoses[i].localScale;
            _breakPieces[i].gameObject.SetActive(false);
            _breakPieces[i].detectCollisions = true;
        }
        
        // wait
        var soccerMode = GameManager.GSM.GetCurrentModeType() == GameStateType.Soccer;
        yield return new WaitForSeconds(soccerMode ? _soccerRepairWaitTime : _repairWaitTime);
        
        // repair
        var sumoMode = GameManager.GSM.GetCurrentModeType() == GameStateType.Sumo;
        var repairHeight = sumoMode ? _repairHeightOffset : _spikeRepairHeight;
        var repairShakeForce = sumoMode ? _repairShakeForce : _spikeRepairShakeForce;
        var repairTransform = sumoMode ? _spikeTrap : _building;
        repairTransform.gameObject.SetActive(true);
        
        // Random horizontal axis between right and forward, not normalized: Random.value 0.5 gives
        // (0.5,0,0.5), which halves the shake angle on each axis.
        var shakeAxis = Vector3.Lerp(Vector3.right, Vector3.forward, UnityEngine.Random.value);
        StartCoroutine(RepairVFXRoutine());
        
        timer = 0f;
        while (timer < _repairTime) {
            timer += Time.deltaTime;
            var alpha = Mathf.Clamp01(timer / _repairTime);
            
            // The object climbs from repairHeight below its parent's origin up to local zero.
            repairTransform.localPosition = Vector3.down * Mathf.Lerp(repairHeight, 0f, alpha);
            
            // Sine over _repairShakeCount half-cycles: with 6 it swings three full times and ends
            // at sin(6π)=0, upright.
            var shakeAngle = Mathf.Sin(alpha * Mathf.PI * _repairShakeCount) * repairShakeForce;
            repairTransform.localRotation = (Quaternion.identity * Quaternion.Euler(shakeAxis * shakeAngle));
            yield return null;
        }
        
        // Only from here can collisions hit again, counting from zero.
        _numHits = 0;
        _repairRoutine = null;
    }
    
    /// <summary>
    /// Spawns a grow effect every two shake intervals. Example: _repairTime 2 and _repairShakeCount
    /// 6 wait 0.333 s per interval, giving 3 bursts at about 0.67, 1.33 and 2 s.
    /// </summary>
    private IEnumerator RepairVFXRoutine() {
        var waitForShake = new WaitForSeconds(_repairTime/_repairShakeCount);
        for (int i = 0; i < _repairShakeCount / 2; i++) {
            yield return waitForShake;
            yield return waitForShake;
            var vfxPos = transform.position + (Vector3.up * _repairShakeVFXOffset.y);
            // The effect sits _repairShakeVFXOffset.y above the building and .x out from it in a
            // random horizontal direction.
            vfxPos += WadeUtils.SetY((UnityEngine.Random.insideUnitSphere), 0).normalized * _repairShakeVFXOffset.x;
            Tweakables.VFX.buildingGrow.Spawn(ObjectPool.instance.transform, vfxPos);
        }
    }
    
    /// <summary>
    /// Shrinks each piece to _breakPieceScaleMod of its x scale over _breakPieceScaleTime, e.g.
    /// from 1 to 0.7 in 0.7 s. The x scale is applied on all axes; RepairRoutine later restores the
    /// saved scale.
    /// </summary>
    private IEnumerator PieceScaleRoutine() {
        var startScales = new float[_breakPieces.Length];
        var endScales = new float[_breakPieces.Length];
        var pieceTransforms = new Transform[_breakPieces.Length];
        for (int i = 0; i < pieceTransforms.Length; i++) {
            pieceTransforms[i] = _breakPieces[i].GetComponent<Transform>();
            startScales[i] = _breakPieces[i].transform.localScale.x;
            endScales[i] = startScales[i] * _breakPieceScaleMod;
        }
        var timer = 0f;
        while (timer < _breakPieceScaleTime) {
            timer += Time.deltaTime;
            for (int i = 0; i < pieceTransforms.Length; i++) {
                pieceTransforms[i].localScale = Vector3.one * Mathf.Lerp(startScales[i], endScales[i], timer / _breakPieceScaleTime);
            }
            yield return null;
        }
    }
}
