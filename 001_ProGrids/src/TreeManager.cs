/*
 * Drives a tree's reactions to players. A sensor starts a coroutine when the first player arrives;
 * it posts a rustle sound each interval while any sensed player pushes the left stick, and it
 * stops when the last player leaves. Every frame the manager also writes the positions of all
 * spawned players into the shared material for its shader.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TreeManager : EvreNix {
    [SerializeField]
    private float _moveCheckWaitTime = 0.5f;
    [SerializeField]
    private Material _material;
    private PlayerPhysicsSensor _playerPhysicsSensor;
    private Coroutine _playerMoveCheckRoutine;
    /// <summary>
    /// Created once in Awake, so changing _moveCheckWaitTime afterwards has no effect.
    /// </summary>
    private WaitForSeconds _moveCheckWait;
    /// <summary>
    /// Two entries per player, the physics body and its sausage, giving room for eight players.
    /// </summary>
    private Vector4[] _playerPoses = new Vector4[16];

    private void Awake() {
        _moveCheckWait = new WaitForSeconds(_moveCheckWaitTime);
        _playerPhysicsSensor = GetComponentInChildren<PlayerPhysicsSensor>();
        _playerPhysicsSensor.SensedCallback += OnSensed;
        _playerPhysicsSensor.UnsensedCallback += OnUnsensed;
    }

    private void OnSensed(PlayerPhysics inPlayerPhysics) {
        // Starts only when exactly one player is sensed and no routine is running, so further
        // arrivals do not start duplicates.
        if (_playerPhysicsSensor.GetSensed().Count == 1 && _playerMoveCheckRoutine == null) {
            _playerMoveCheckRoutine = StartCoroutine(PlayerMoveCheckRoutine());
        }
    }

    private void OnUnsensed(PlayerPhysics inPlayerPhysics) {
        if (_playerPhysicsSensor.GetSensed().Count == 0) {
            if (_playerMoveCheckRoutine != null) {
                StopCoroutine(_playerMoveCheckRoutine);
            }

            _playerMoveCheckRoutine = null;
        }
    }

    private IEnumerator PlayerMoveCheckRoutine() {
        while (true) {
            bool anyMoving = false;
            List<PlayerPhysics> sensedPlayerPhysics = _playerPhysicsSensor.GetSensed();
            for (int i = 0; i < sensedPlayerPhysics.Count; i++) {
                PlayerInput input = sensedPlayerPhysics[i].GetPlayer().GetInput();
                // Any stick input above Epsilon counts as moving, and the first such player is
                // enough.
                if (input.GetLeftStick(false).sqrMagnitude > Mathf.Epsilon) {
                    anyMoving = true;
                    break;
                }
            }

            if (anyMoving) {
                GameSounds.PostEvent(GameSound.SFX_TT_TreeRustle, this.gameObject);
            }

            yield return _moveCheckWait;
        }
    }

    private void Update() {
        // update shader
        // director may be destroyed on quit
        if (Singleton<PlayerManager>.DoesExist()) {
            List<Player> spawnedPlayers = PlayerManager.GetSpawnedPlayers();
            // interleave the positions
            for (int i = 0; i < spawnedPlayers.Count; i++) {
                _playerPoses[i * 2] = spawnedPlayers[i].GetPhysics().transform.position;
                _playerPoses[i * 2 + 1] = spawnedPlayers[i].GetPhysics().GetSausage().transform.position;
            }

            // The count sent is array entries, not players, to match the interleaved array: three
            // players give 6.
            _material.SetInt("_NumPlayers", spawnedPlayers.Count * 2);
            _material.SetVectorArray("_PlayerPoses", _playerPoses);
        }
    }

    private void OnDestroy() {
        _playerPhysicsSensor.SensedCallback -= OnSensed;
        _playerPhysicsSensor.UnsensedCallback -= OnUnsensed;
    }
}
