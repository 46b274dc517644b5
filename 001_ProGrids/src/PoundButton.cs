/*
 * Drives a floor button that players press while in the Pound physics state. The child
 * PlayerSensor reports players, and a press plays a click, fires the UnityEvent and animates the
 * first child downward. A single-press button stays down and ignores later presses; a multi-press
 * button rises again after a delay and can be pressed again once its animation ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PoundButton : EvreNix {
    [SerializeField]
    private float _pressHeightOffset = 0.075f;
    [SerializeField]
    private float _pressAnimTime = 0.3f;
    [SerializeField]
    private float _pressRecoverTime = 0.7f;
    [SerializeField]
    private UnityEvent _onPressEvent = new UnityEvent();
    [SerializeField]
    private bool _multiPress;
    private bool _wasPressed;
    
    private Transform _buttonTop;
    private PlayerSensor _playerSensor;
    
    private Coroutine _pressTopRoutine;
    
    private void Awake() {
        _buttonTop = transform.GetChild(0);
        _playerSensor = GetComponentInChildren<PlayerSensor>();
        _playerSensor.SensedCallback += OnSensed;
    }
    
    private void OnPress() {
        GameSounds.PostEvent(GameSound.SFX_UI_Click, gameObject);
        if(_onPressEvent != null) {
            _onPressEvent.Invoke();
        }
        _wasPressed = true;
        _pressTopRoutine = StartCoroutine(PressTopRoutine());
    }
    
    private void OnSensed(Player player) {
        if(_multiPress || !_wasPressed) {
            // A press needs no animation running, a live player, and that player in the Pound
            // state.
            if(_pressTopRoutine == null && player && player.GetPhysics().IsInState(PhysicsStateType.Pound)) {
                OnPress();
            }
        }
    }
    
    private IEnumerator PressTopRoutine() {
        var startPos = _buttonTop.transform.position;
        // The top moves to _pressHeightOffset below the button root, and with _multiPress it
        // returns to the root's position rather than to its own starting position.
        var endPos = transform.position - (Vector3.up * _pressHeightOffset);
        yield return StartCoroutine(MoveTopRoutine(startPos, endPos));
        if(_multiPress) {
            yield return new WaitForSeconds(_pressRecoverTime);
            startPos = _buttonTop.transform.position;
            endPos = transform.position;
            yield return StartCoroutine(MoveTopRoutine(startPos, endPos));
        }
        // Cleared only after the whole animation, so a new press waits for it.
        _pressTopRoutine = null;
    }
    
    private IEnumerator MoveTopRoutine(Vector3 startPos, Vector3 endPos) {
        var pressTimer = 0f;
        while(pressTimer < _pressAnimTime) {
            // Stepped in physics time, one fixedDeltaTime per fixed update, so 0.3 s at 0.02 s
            // takes 15 steps; the lerp clamps at the end.
            pressTimer += Time.fixedDeltaTime;
            _buttonTop.transform.position = Vector3.Lerp(startPos, endPos, pressTimer/_pressAnimTime);
            yield return new WaitForFixedUpdate();
        }
    }
}
