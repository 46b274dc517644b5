/*
 * Implements a capture-the-flag pickup. Each frame, and whenever a player enters its sensor, the
 * flag lets an enemy capture it through Player.CaptureFlag, or lets a teammate return it by
 * killing it once it has been carried. OnDrop detaches the flag, records the drop time and starts
 * a coroutine that waits for it to rest on the ground. That coroutine then makes the flag
 * kinematic and starts a ten-second auto-return. Pickup is blocked while the flag is carried,
 * during the cooldown after a drop, and while the settle coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

public class Flag : Actor {
    [SerializeField]
    private Vector3 _parentPositionOffset = Vector3.zero;
    [SerializeField]
    private Vector3 _parentRotationOffset = Vector3.zero;
    [SerializeField]
    private TeamID _teamID;
    [SerializeField]
    private PlayerSensor _playerSensor;
    [SerializeField]
    private float _carryCooldownTime = 0.7f;
    /// <summary>
    /// True once a player has picked the flag up since it was last disabled; a teammate can only
    /// return a flag that has been carried.
    /// </summary>
    private bool _hasBeenCarried;
    private bool _hasCarrier;
    private Player _carrier;
    private float _lastDropTime;
    private float _groundSettleTime = 0.15f;
    /// <summary>
    /// Non-null while the drop settle coroutine runs, which CanPickupOrReturn treats as busy.
    /// </summary>
    private Coroutine _groundSettleRoutine;
    private float _autoReturnTime = 10f;
    private Coroutine _autoReturnRoutine;
    private WaitForFixedUpdate _waitFixedUpdate = new WaitForFixedUpdate();

    /// <summary>
    /// Starts as an empty delegate so Invoke needs no null check.
    /// </summary>
    public System.Action PickedUpCallback = delegate { };

    public TeamID GetTeamID() {
        return _teamID;
    }

    public void SetTeamID(TeamID teamID) {
        _teamID = teamID;

        // Only the second material slot takes the team color, so a renderer with one material
        // keeps its look.
        if (renderer.materials.Length > 1) {
            renderer.materials[1].color = Tweakables.Common.GetTeamColor(_teamID);
        }
    }

    public bool HasCarrier() {
        return _hasCarrier;
    }

    public Player GetCarryingPlayer() {
        return _carrier;
    }

    private void SetCarryingPlayer(Player player) {
        _carrier = player;
        // Cached through Unity's object-to-bool conversion, so a destroyed Player also counts as
        // no carrier.
        _hasCarrier = _carrier;
        if (_hasCarrier) {
            _hasBeenCarried = true;
        }
    }

    private bool CanPickupOrReturn() {
        return !_hasCarrier &&
            !OnCarryCooldown() &&
            _groundSettleRoutine == null;
    }

    public Vector3 GetParentPositionOffset() {
        return _parentPositionOffset;
    }

    public Quaternion GetParentRotationOffset() {
        return Quaternion.Euler(_parentRotationOffset);
    }

    private bool OnCarryCooldown() {
        // Example: if the flag is dropped at 12.0 s with the 0.7 s default, pickup and return stay
        // blocked until 12.7 s.
        return Time.time < _lastDropTime + _carryCooldownTime;
    }

    protected override void Awake() {
        base.Awake();
        _actorPhysics = GetComponent<ActorPhysics>();
    }

    protected override void OnEnable() {
        base.OnEnable();
        GameManager.RegisterObjectiveActor(this);
        _playerSensor.SensedCallback += OnPlayerEntered;
    }

    private void Update() {
        // Polling each frame catches players who were already inside the sensor when the flag
        // became available again, which the entry callback alone would miss; the loop stops at the
        // first success.
        List<Player> sensedPlayers = _playerSensor.GetSensed();
        if (sensedPlayers.Count > 0 && CanPickupOrReturn()) {
            for (int i = 0; i < sensedPlayers.Count; i++) {
                if (TryPickupOrReturn(sensedPlayers[i])) {
                    break;
                }
            }
        }

        // Measured from the world origin, not from the spawn point.
        if (Vector3.Distance(transform.position, Vector3.zero) > 45f) {
            Debug.LogError("Flag fell through the ground");
            Kill(true);
        }
    }

    private void OnPlayerEntered(Player player) {
        if (CanPickupOrReturn()) {
            TryPickupOrReturn(player);
        }
    }

    private bool TryPickupOrReturn(Player player) {
        bool isTeammate = player.GetInfo().teamID == _teamID;
        if (isTeammate) {
            // A teammate touching a never-carried flag, such as one still at its spawner, gets
            // false here, so the next sensed player is tried.
            if (_hasBeenCarried) {
                Return(player);
                return true;
            }
        }
        else {
            if (player.CaptureFlag(this)) {
                OnPickup(player);
                return true;
            }
        }
        return false;
    }

    protected virtual void OnPickup(Player inPlayer) {
        SetCarryingPlayer(inPlayer);
        GameSounds.PostEvent(GameSound.SFX_Mode_CTFPickup, this.gameObject);
        PickedUpCallback.Invoke();

        // Cancels a pending auto-return so a flag picked up again after a drop is not killed in
        // the carrier's hands.
        if (_autoReturnRoutine != null) {
            StopCoroutine(_autoReturnRoutine);
        }
        _autoReturnRoutine = null;
    }

    public virtual void OnDrop() {
        SetCarryingPlayer(null);
        GameSounds.PostEvent(GameSound.SFX_Mode_CTFDrop, this.gameObject);
        transform.SetParent(ObjectPool.instance.transform);
        // Keeps only the yaw so the dropped flag stands upright.
        transform.eulerAngles = Vector3.zero.SetY(transform.eulerAngles.y);
        rigidbody.velocity = Vector3.zero;
        _lastDropTime = Time.time;
        _groundSettleRoutine = StartCoroutine(GroundSettleRoutine());
    }

    private void Return(Player player) {
        player.GetInfo().UpdateStat(GameStats.FlagsReturned, 1f);
        Kill(true);
    }

    private IEnumerator GroundSettleRoutine() {
        rigidbody.isKinematic = false;

        float startTime = Time.time;
        // The loop ends when CheckIsGrounded is true, or once the flag has stayed IsGrounded and
        // slower than 0.1 for a full 0.15 s window; any airborne or moving fixed step restarts the
        // window.
        while (!GetActorPhysics().CheckIsGrounded(Tweakables.GameModes.flagPhysicsVars, false) &&
            Time.time < startTime + _groundSettleTime) {

            if (!GetActorPhysics().IsGrounded() || rigidbody.velocity.magnitude > 0.1f) {
                startTime = Time.time;
            }

            yield return _waitFixedUpdate;
        }

        rigidbody.isKinematic = true;

        // The auto-return countdown starts only after the flag has settled.
        _autoReturnRoutine = StartCoroutine(AutoReturnRoutine());

        // Cleared last, which is what lets CanPickupOrReturn succeed again.
        _groundSettleRoutine = null;
    }

    private IEnumerator AutoReturnRoutine() {
        float startTime = Time.time;
        while (Time.time < startTime + _autoReturnTime) {
            yield return null;
        }

        Kill(true);
        _autoReturnRoutine = null;
    }

    private void OnDisable() {
        // Resets carry and transform state so the next enable of this object starts as a fresh,
        // never-carried flag.
        if (!_hasQuit) {
            SetCarryingPlayer(null);
            _hasBeenCarried = false;
            transform.localScale = Vector3.one;
            transform.eulerAngles = Vector3.zero.SetY(transform.eulerAngles.y);
            rigidbody.isKinematic = true;
            _groundSettleRoutine = null;
            _autoReturnRoutine = null;
            _playerSensor.SensedCallback -= OnPlayerEntered;
            if (Singleton<GameManager>.DoesExist()) {
                GameManager.DeregisterObjectiveActor(this);
            }
        }
    }
}
