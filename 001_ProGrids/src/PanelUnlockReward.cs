/*
 * Runs the unlock-reward screen. Players mash buttons to smash a loot box until a hit counter
 * fills a bar. The box then opens and the next unlock from the game save is shown as a spinning
 * trophy or a skinned dummy player, with a reward pane. OnEnable builds a payload under
 * Trash.Pile, attaches the payload and its light to the camera, and resets all smash state, while
 * ShowRoutine slides the smash widgets in and hangs the camera on a spring joint. Update feeds
 * device presses into Smash, which shakes the camera, box and vignette and plays layered step
 * sounds, and starts FinishSmashRoutine once the bar is full. That routine swaps the smash widgets
 * for the reward widgets, an Action1 press calls Hide, HideRoutine restores the players and pops
 * the game state, and OnDisable returns the camera and calls Trash.TakeOut.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Rendering;
using TMPro;
using Fabric;

public class PanelUnlockReward : PanelBase
{
    /// <summary>
    /// Prefab cloned into Trash.Pile on each OnEnable. The clone, held in _unlockPayload, supplies
    /// the loot box, camera root, light, stars and the trophy roots that the routines below use.
    /// </summary>
    [SerializeField] UnlockRewardPayload _unlockScreenPayloadPrefab = default(UnlockRewardPayload);
    UnlockRewardPayload _unlockPayload;

    [SerializeField] Image _smashBackground = null;
    [Header("Smash Bar")]
    [SerializeField] ScaleTween _smashBarTween = null;
    [SerializeField] Image _smashFillColored = null;
    [SerializeField] Image _smashFillWhite = null;
    /// <summary>
    /// Computed in OnEnable as hits per player times the number of human players, with at least one
    /// player counted. The bar is full when _smashNumHits reaches it.
    /// </summary>
    private int _smashRequiredHits = 0;
    [SerializeField] float _smashBackgroundSwirlTime = 0.3f;
    [SerializeField] float _smashFillLerpSpeed = 5f;
    [SerializeField] int _smashRequiredHitsPerPlayer = 12;
    /// <summary>
    /// Minimum seconds between accepted hit frames. Update compares Time.time with
    /// _smashHitLastTime, which starts at -1, so the first press passes the check.
    /// </summary>
    [SerializeField] float _smashHitCooldownTime = 0.15f;
    int _smashNumHits = 0;
    float _smashHitLastTime = -1f;
    /// <summary>
    /// Captured from the colored fill in OnEnable and restored when the bar fills, after
    /// SmashColorRoutine has been tinting it.
    /// </summary>
    Color _defaultSmashFillColor = Color.black;
    [SerializeField] Color[] _smashBarColors = null;
    Coroutine _smashBarColorRoutine = null;
    [SerializeField] float _smashBarColorTweenTime = 0.15f;
    [SerializeField] RectTransform _smashBarInAnchor = null;
    [SerializeField] RectTransform _smashBarOutAnchor = null;
    [Header("Smash Vignette")]
    [SerializeField] Image _smashVignette = null;
    Coroutine _smashVignetteFlashRoutine = null;
    [SerializeField] float _smashVignetteFlashTime = 0.2f;
    Coroutine _lootBoxShakeRoutine = null;
    [Header("Smash Shake Box")]
    [SerializeField] float _lootBoxShakeTime = 0.15f;
    [SerializeField] float _lootBoxShakeForce = 5f;
    [SerializeField] AnimationCurve _lootBoxShakeCurve = new AnimationCurve();
    Coroutine _smashSquashRoutine = null;
    [Header("Smash Squash")]
    [SerializeField] float _smashSquashTime = 0.3f;
    [SerializeField] float _lootBoxFallHeight = 6.5f;
    /// <summary>
    /// Fixed local rotation given to the payload light once OnEnable parents the light to the
    /// camera.
    /// </summary>
    Vector3 _unlockLightEulers = new Vector3(164f, 169.7f, 0.3f);
    [Header("Smash Instruction")]
    [SerializeField] ScaleTween _smashInstructionTween = null;
    [SerializeField] RectTransform _smashInstructionInAnchor = null;
    [SerializeField] RectTransform _smashInstructionOutAnchor = null;
    Coroutine _finishSmashRoutine = null;
    /// <summary>
    /// Set when the bar first fills, so Update starts FinishSmashRoutine only once, even after that
    /// routine clears its own handle.
    /// </summary>
    bool _finishedSmash = false;

    Coroutine _showWidgetsRoutine = null;
    [Header("Show Widgets")]
    [SerializeField] float _showWidgetsTime = 0.5f;
    [SerializeField] AnimationCurve _showWidgetsTweenCurve = new AnimationCurve();

    [Header("Reward Pane")]
    [SerializeField] RectTransform _rewardPane = null;    
    [SerializeField] TextMeshProUGUI _rewardPaneText = null;
    float _rewardPaneDefaultX = 0f;

    [Header("Continue Button")]
    [SerializeField] RectTransform _continueWidget = null;
    float _continueWidgetDefaultX = 0f;

    Transform _trophyTransform = null;
    SkinData _playerSkinData = null;
    PlayerPhysics _skinPlayerPhysics = null;

    SpringJoint _cameraSpring;
    [SerializeField] float _cameraSpringStrength = 500f;
    [SerializeField] float _cameraSpringDamper = 8f;
    [SerializeField] float _screenShakeForce = 50f;
    /// <summary>
    /// Field of view of the UI VFX camera. Min is used while smashing and is where the reward
    /// reveal ends; max is the zoomed-out value that the reveal starts from and the hide returns
    /// to.
    /// </summary>
    FloatRange _uiCamFOVRange = new FloatRange(55f, 120f);
    [SerializeField] float _unlockRotateSpeed = 5f;
    [SerializeField] float _trophyStartRot = 90f;
    [SerializeField] float _trophyScale = 13f;

    [SerializeField] Transform _commentaryPayload;

    VibrationData _lootBoxHitVibration = default(VibrationData);
    VibrationData _lootUnlockStepVibration = default(VibrationData);

    /// <summary>
    /// Each spawned player's activeSelf from before ShowRoutine forced them active. HideRoutine
    /// restores these values and clears the map.
    /// </summary>
    Dictionary<Player, bool> _playersToPrevActiveMap = new Dictionary<Player, bool>();

    /// <summary>
    /// Reference time for the synced step sounds. Smash subtracts it from
    /// Time.realtimeSinceStartup, so the value set here should come from that clock.
    /// </summary>
    float _unlockStepStartTime = 0f;

    public void SetUnlockStepStartTime(float setTime)
    {
        _unlockStepStartTime = setTime;
    }

    void Awake()
    {
        // The designed X positions are the shown positions. X of 0 is the hidden one that OnEnable
        // and ShowRewardWidgetsRoutine slide from and to.
        _rewardPaneDefaultX = _rewardPane.anchoredPosition.x;
        _continueWidgetDefaultX = _continueWidget.anchoredPosition.x;
    }

    void OnEnable()
    {
        // With nothing to unlock the panel switches itself off. Leaving _unlockPayload null tells
        // OnDisable that there is nothing to undo.
        if(!PlatformServices.GetGameSave().HasNextUnlock())
        {
            _unlockPayload = null;
            gameObject.SetActive(false);
            return;   
        }

        PlayerManager.SetPlayersLocked(true, this);
        UIManager.RefreshPlatformIcons(this);
        // A false request on the notifications lens, held under this context until HideRoutine
        // removes it.
        UIManager.GetPanel<PanelGameNotifications>().showOffscreenWidgetsLens.AddRequest(new LensHandle<bool>(this, false));

        int numHumanPlayers = 0;
        for(int p = 0; p < PlayerManager.GetPlayerInfos().Count; p++)
        {
            if(PlayerManager.GetPlayerInfos()[p].IsHuman())
            {
                numHumanPlayers++;
            }
        }

        // With 12 hits per player and 3 human players, 36 hits are needed. With no human players
        // the Max still asks for 12.
        _smashRequiredHits = _smashRequiredHitsPerPlayer * Mathf.Max(1, numHumanPlayers);

        // The payload must exist before SetUnlock runs, because SetUnlock parents trophies under
        // its roots.
        _unlockPayload = GameObject.Instantiate<UnlockRewardPayload>(_unlockScreenPayloadPrefab, Trash.Pile);
        SetUnlock(PlatformServices.GetGameSave().GetNextUnlock());

        CameraManager cameraManager = Singleton<CameraManager>.instance;

        // A non-kinematic camera body lets the forces from Smash and the spring added in
        // ShowRoutine move the camera. OnDisable makes it kinematic again.
        cameraManager.rigidbody.isKinematic = false;
        cameraManager.GetUIVFXCam().gameObject.SetActive(true);
        Singleton<CameraManager>.instance.GetUIVFXCam().fieldOfView = _uiCamFOVRange.min;
        UIManager.RefreshPlatformIcons(this);

        // The camera is briefly snapped onto the payload's camera root and then detached, so the
        // light and payload parented to it next keep their offset from that root. Restoring the
        // saved pose carries them along, which leaves the camera root exactly where the camera
        // already was.
        Vector3 tempPos = cameraManager.transform.position;
        Quaternion tempRot = cameraManager.transform.rotation;
        cameraManager.transform.SetParent(_unlockPayload.GetCameraRoot());
        cameraManager.transform.ResetLocals(WadeUtils.ResetType.LocalPosAndRot);
        cameraManager.transform.SetParent(null);

        _unlockPayload.GetLight().SetParent(cameraManager.transform);
        _unlockPayload.GetLight().localRotation = Quaternion.Euler(_unlockLightEulers);

        _unlockPayload.GetPlayerRoot().localScale = Vector3.one * _trophyScale;
        _unlockPayload.transform.SetParent(cameraManager.transform);

        cameraManager.transform.position = tempPos;
        cameraManager.transform.rotation = tempRot;

        // The stars keep their world pose but follow the camera from here on. OnDisable puts them
        // back under the payload.
        foreach(Transform star in _unlockPayload.GetSideStars())
        {
            star.SetParent(cameraManager.transform, worldPositionStays: true);   
        }

		// X of 0 is the hidden position of the reward pane.
		_rewardPane.anchoredPosition = _rewardPane.anchoredPosition.SetX(0f);
        _smashBackground.gameObject.SetActive(true);
        _smashBackground.fillAmount = 1f;
        _smashFillColored.fillAmount = 0f;
        _smashFillWhite.fillAmount = 0f;
        _smashNumHits = 0;
        _defaultSmashFillColor = _smashFillColored.color;

        _smashVignette.color = _smashVignette.color.SetA(0f);

        // Coroutines stopped when the panel was last disabled would leave these handles set.
        // Update and Smash test them for null, so they are cleared here.
        _showWidgetsRoutine = null;
        _finishSmashRoutine = null;
        _smashBarColorRoutine = null;
        _smashSquashRoutine = null;
        _smashVignetteFlashRoutine = null;
        _lootBoxShakeRoutine = null;
        _finishedSmash = false;

        // The bar and the instruction start at their off-screen anchors, and
        // ShowSmashWidgetsRoutine slides them in.
        _smashBarTween.transform.position = _smashBarOutAnchor.transform.position;
        _smashInstructionTween.transform.position = _smashInstructionOutAnchor.transform.position;

        _smashBarTween.ResetToDefault();
        _smashInstructionTween.ResetToDefault();

        _rewardPane.gameObject.SetActive(false);
        _continueWidget.gameObject.SetActive(false);

        // Update stops this coroutine when the bar fills.
        _smashBarColorRoutine = StartCoroutine(SmashColorRoutine());

        PanelGameNotifications gameNotificationsPanel = UIManager.GetPanel<PanelGameNotifications>();
        gameNotificationsPanel.gameObject.SetActive(false);

        Show();
    }

    void Update()
    {
        // _showRoutine is set while ShowRoutine or HideRoutine runs, and both clear it at their
        // end, so all input here waits for them.
        if(_showRoutine == null)
        {
            // Smash input counts only while the smash background is up and _showWidgetsRoutine
            // marks no running widget slide.
            if(_smashBackground.gameObject.activeInHierarchy && _showWidgetsRoutine == null)
            {
                // The cooldown is checked once per frame. Several devices pressing in the same
                // frame therefore each add a hit, and the count can pass _smashRequiredHits.
                if((Time.time - _smashHitLastTime) > _smashHitCooldownTime && _smashNumHits < _smashRequiredHits)
                {
                    for(int i = 0; i < InControl.InputManager.Devices.Count; i++)
                    {
                        if(InControl.InputManager.Devices[i].AnyButtonWasPressed)
                        {
                            Smash(InControl.InputManager.Devices[i]);
                        }
                    }
                }

                // Clamp01 covers that overshoot. The white fill jumps to the true progress while
                // the colored fill eases toward it. For example, at 6 of 12 hits the white fill
                // shows 0.5, and the colored fill closes a share of the remaining gap each frame.
                float fillAmount = Mathf.Clamp01((float)_smashNumHits / (float)_smashRequiredHits);
                _smashFillWhite.fillAmount = fillAmount;
                _smashFillColored.fillAmount = Mathf.Lerp(_smashFillColored.fillAmount, fillAmount, _smashFillLerpSpeed * Time.deltaTime);

                // The cycling color is stopped first, so the default color restored below is not
                // overwritten on the next frame.
                if(_smashFillWhite.fillAmount >= 0.999f && _finishSmashRoutine == null && !_finishedSmash)
                {
                    if(_smashBarColorRoutine != null)
                        StopCoroutine(_smashBarColorRoutine);

                    _finishSmashRoutine = StartCoroutine(FinishSmashRoutine());
                    _smashFillColored.color = _defaultSmashFillColor;
                    _finishedSmash = true;
                }
            }

            // The reward pane is activated only by FinishSmashRoutine, so this continue press
            // becomes possible only after the smash, once no widget slide is tracked.
            if(_rewardPane.gameObject.activeInHierarchy && _showWidgetsRoutine == null && InControl.InputManager.ActiveDevice.Action1.WasPressed)
            {
                Hide();
            }
        }

        if(_trophyTransform)
        {
            // Rotate takes degrees, so the turn rate is _unlockRotateSpeed degrees per second.
            // After a skin reveal, _trophyTransform points at the dummy player, so this branch
            // covers that case as well.
            _trophyTransform.Rotate(Vector3.up, _unlockRotateSpeed * Time.deltaTime);
        }
        else if(_skinPlayerPhysics)
        {
            _skinPlayerPhysics.transform.Rotate(Vector3.up, _unlockRotateSpeed * Time.deltaTime);
        }
    }

    public override IEnumerator ShowRoutine()
    {
        // Holding the handle keeps Update from taking smash input until the widgets have slid in.
        _showWidgetsRoutine = StartCoroutine(ShowSmashWidgetsRoutine(true));
        yield return _showWidgetsRoutine;

        // Every spawned player is forced active for the screen, and the prior state is recorded
        // first so HideRoutine can put it back. Clear drops the entries left by an earlier run.
        _playersToPrevActiveMap.Clear();
        List<Player> players = PlayerManager.GetSpawnedPlayers();
        for(int p = 0; p < players.Count; p++)
        {
            _playersToPrevActiveMap.Add(players[p], players[p].gameObject.activeSelf);
            players[p].gameObject.SetActive(true);
        }

        // The payload leaves the camera and keeps its world pose. The camera is then parented to
        // the payload's camera root, which OnEnable placed at the camera's own pose, so the camera
        // does not jump.
        _unlockPayload.transform.SetParent(Trash.Pile);

        CameraManager cm = Singleton<CameraManager>.instance;
        cm.transform.SetParent(_unlockPayload.GetCameraRoot());
        cm.transform.ResetLocals(WadeUtils.ResetType.LocalPosAndRot);
        // OnDisable removes this false enableLens request.
        cm.enableLens.AddRequest(new LensHandle<bool>(this, false));

        // With no connected body the SpringJoint ties the camera to a fixed world point. The
        // pushes from Smash swing the camera, and the spring and damper pull it back. OnDisable
        // destroys the joint.
        _cameraSpring = cm.AddComponent<SpringJoint>();
        _cameraSpring.spring = _cameraSpringStrength;
        _cameraSpring.damper = _cameraSpringDamper;


        _showRoutine = null;
    }

    /// <summary>
    /// Slides the smash bar and instruction between their out and in anchors. When showing, it
    /// scales the loot box up from nearly zero; when hiding, it scales the box down while dropping
    /// it by _lootBoxFallHeight. The curve value is left unclamped for the widgets, so a curve that
    /// goes past 1 makes them overshoot, while the hiding box uses the clamped value.
    /// </summary>
    IEnumerator ShowSmashWidgetsRoutine(bool show)
    {
        Vector2 barStartPos = show ? _smashBarOutAnchor.anchoredPosition : _smashBarInAnchor.anchoredPosition;
        Vector2 barEndPos = show ? _smashBarInAnchor.anchoredPosition : _smashBarOutAnchor.anchoredPosition;
        Vector2 instructionStartPos = show ? _smashInstructionOutAnchor.anchoredPosition : _smashInstructionInAnchor.anchoredPosition;
        Vector2 instructionEndPos = show ? _smashInstructionInAnchor.anchoredPosition : _smashInstructionOutAnchor.anchoredPosition;

        Vector3 lootBoxStartScale = show ? Vector3.one * 0.0001f : _unlockPayload.GetLootBoxInitScale();
        Vector3 lootBoxEndScale = show ? _unlockPayload.GetLootBoxInitScale() : Vector3.one * 0.0001f;
        Vector3 lootBoxStartPos = _unlockPayload.GetLootBoxAnim().transform.position;
        // The box keeps its world position when showing; only the hide drops it.
        Vector3 lootBoxEndPos = lootBoxStartPos;

        if(!show)
        {
            lootBoxEndPos -= Vector3.up*_lootBoxFallHeight;
        }

        _unlockPayload.GetLootBoxAnim().gameObject.SetActive(true);
        float timer = 0f;
        while(timer < _showWidgetsTime)
        {
            timer += Time.deltaTime;

            // An Action1 press skips the rest of the slide, and the lines after the loop snap
            // everything to its end values.
            if(InControl.InputManager.ActiveDevice.Action1.WasPressed)
            {
                break;
            }

            float alpha = _showWidgetsTweenCurve.Evaluate(timer / _showWidgetsTime);
            _smashBarTween.rectTransform.anchoredPosition = Vector2.LerpUnclamped(barStartPos, barEndPos, alpha);
            _smashInstructionTween.rectTransform.anchoredPosition = Vector2.LerpUnclamped(instructionStartPos, instructionEndPos, alpha);

            if(!show)
            {
                alpha = Mathf.Clamp01(alpha);
            }

            _unlockPayload.GetLootBoxAnim().transform.localScale = Vector3.LerpUnclamped(lootBoxStartScale, lootBoxEndScale, alpha);

            if(!show) 
            {
                _unlockPayload.GetLootBoxAnim().transform.position = Vector3.Lerp(lootBoxStartPos, lootBoxEndPos, alpha);
            }

            yield return null;
        }

        _smashBarTween.rectTransform.anchoredPosition = barEndPos;
        _smashInstructionTween.rectTransform.anchoredPosition = instructionEndPos;
        _unlockPayload.GetLootBoxAnim().transform.localScale = lootBoxEndScale;

        // After a hide the box is switched off; the start of this routine switches it back on.
        if(!show)
        {
            _unlockPayload.GetLootBoxAnim().gameObject.SetActive(false);
        }

        // Clears the handle the caller stored. Update and the continue check wait on this handle.
        _showWidgetsRoutine = null;
    }

    public override IEnumerator HideRoutine()
    {
        // A fixed wait before any cleanup starts.
        yield return new WaitForSeconds(0.55f);

        foreach(KeyValuePair<Player, bool> playerActiveKvp in _playersToPrevActiveMap)
        {
            // Players destroyed while the screen was up compare equal to null and are skipped.
            if(playerActiveKvp.Key != null)
            {
                playerActiveKvp.Key.gameObject.SetActive(playerActiveKvp.Value);
            }
        }

        _playersToPrevActiveMap.Clear();

        UIManager.GetPanel<PanelGameNotifications>().showOffscreenWidgetsLens.RemoveRequestsWithContext(this);

        for(int i = 0; i < _unlockPayload.GetLootBoxOpenVFXs().Length; i++)
        {
            // Stops and clears the open effects that FinishSmashRoutine started.
            _unlockPayload.GetLootBoxOpenVFXs()[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        PlayerManager.SetPlayersLocked(false, this);
        _showWidgetsRoutine = StartCoroutine(ShowRewardWidgetsRoutine(false));
        yield return _showWidgetsRoutine;

        // The game state is popped last, once the reward widgets are off screen.
        GameManager.GSM.PopGameState();

        _showRoutine = null;
    }

    /// <summary>
    /// Slides the reward pane and continue widget between X 0 and their designed X. When showing,
    /// it zooms the UI VFX camera from max to min field of view, and it does the reverse when
    /// hiding. For a skin reward it first builds the dummy player that serves as the trophy. Unlike
    /// the smash slide, this one cannot be skipped and its curve value is clamped.
    /// </summary>
    IEnumerator ShowRewardWidgetsRoutine(bool show)
    {
        Vector2 rewardPaneStartPos = _rewardPane.anchoredPosition.SetX(show ? 0f : _rewardPaneDefaultX);
        Vector2 rewardPaneEndPos = _rewardPane.anchoredPosition.SetX(show ? _rewardPaneDefaultX : 0f);
        Vector2 continueStartPos = _continueWidget.anchoredPosition.SetX(show ? 0f : _continueWidgetDefaultX);
        Vector2 continueEndPos = _continueWidget.anchoredPosition.SetX(show ? _continueWidgetDefaultX : 0f);

        _rewardPane.anchoredPosition = rewardPaneStartPos;
        _continueWidget.anchoredPosition = continueStartPos;

        float startFOV = show ? _uiCamFOVRange.max : _uiCamFOVRange.min; 
        float endFOV = show ? _uiCamFOVRange.min : _uiCamFOVRange.max; 
        Singleton<CameraManager>.instance.GetUIVFXCam().fieldOfView = startFOV;
        _continueWidget.gameObject.SetActive(true);

        // Only skin and character unlocks reach this point with no trophy and with skin data set.
        // The dummy is spawned on the show pass, and the hide pass finds it in _trophyTransform.
        if(_trophyTransform == null && _playerSkinData != null)
        {
            if(show)
            {
                Player dummyPlayer = PlayerManager.SpawnDummyPlayer(new PlayerInfo(_playerSkinData));
                _skinPlayerPhysics = dummyPlayer.GetPhysics();
                // The dummy is made kinematic and parented under the player root, whose scale
                // OnEnable set to _trophyScale, so it holds still inside the payload at that size.
                _skinPlayerPhysics.rigidbody.isKinematic = true;
                _skinPlayerPhysics.transform.SetParent(_unlockPayload.GetPlayerRoot());
                _skinPlayerPhysics.transform.ResetLocals(WadeUtils.ResetType.LocalPosAndRot);
                _skinPlayerPhysics.transform.localRotation = Quaternion.Euler(0f, _trophyStartRot, 0f);

                // Every renderer object goes onto the UICamera layer, the same layer the trophy
                // root gets below.
                int uiCameraLayer = LayerMask.NameToLayer("UICamera");
                Renderer[] childRends = _skinPlayerPhysics.GetComponentsInChildren<Renderer>();
                for(int i = 0; i < childRends.Length; i++)
                {
                    childRends[i].gameObject.layer = uiCameraLayer;
                }

                // Colliders are disabled now and again after one frame, so that any collider
                // enabled or added during that frame is caught as well.
                Collider[] bodyColliders = _skinPlayerPhysics.GetComponentsInChildren<Collider>();
                for(int i = 0; i < bodyColliders.Length; i++)
                {
                    bodyColliders[i].enabled = false;
                }

                yield return null;

                bodyColliders = _skinPlayerPhysics.GetComponentsInChildren<Collider>();
                for(int i = 0; i < bodyColliders.Length; i++)
                {
                    bodyColliders[i].enabled = false;
                }

                // The physics state is set to Dummy and the component is disabled before the
                // reveal continues.
                _skinPlayerPhysics.ChangeState(PhysicsStateType.Dummy);
                _skinPlayerPhysics.enabled = false;
            }

            _trophyTransform = _skinPlayerPhysics.transform;
        }

        if(show)
        {
            // Each show restarts the spin at _trophyStartRot degrees about Y.
            _trophyTransform.localRotation = Quaternion.Euler(0f, _trophyStartRot, 0f);
        }


        _trophyTransform.gameObject.SetActive(true);
        // Only the root object's layer is set here; its children keep their own layers.
        _trophyTransform.gameObject.layer = LayerMask.NameToLayer("UICamera");
        float timer = 0f;
        while(timer < _showWidgetsTime)
        {
            timer += Time.deltaTime;

            float alpha = Mathf.Clamp01(_showWidgetsTweenCurve.Evaluate(timer / _showWidgetsTime));
            _rewardPane.anchoredPosition = Vector2.LerpUnclamped(rewardPaneStartPos, rewardPaneEndPos, alpha);
            _continueWidget.anchoredPosition = Vector2.LerpUnclamped(continueStartPos, continueEndPos, alpha);     

            // The FOV follows the same clamped curve. With no trophy the FOV stays at startFOV.
            if(_trophyTransform)
            {
                if(!show)
                {
                    alpha = Mathf.Clamp01(alpha);
                }

                Singleton<CameraManager>.instance.GetUIVFXCam().fieldOfView = Mathf.Lerp(startFOV, endFOV, alpha);
            }
            yield return null;
        }

        // Only the positions are snapped at the end. The FOV keeps the value from the last frame.
        _rewardPane.anchoredPosition = rewardPaneEndPos;
        _continueWidget.anchoredPosition = continueEndPos;
        _showWidgetsRoutine = null;
    }


    /// <summary>
    /// Fills the reward text and prepares the model for an unlock, and must run after
    /// _unlockPayload exists, which OnEnable ensures. Arena and commentary models are built here
    /// and kept inactive until ShowRewardWidgetsRoutine shows them. Skin and character models are
    /// spawned there from the stored skin data. Any other unlock type changes nothing.
    /// </summary>
    public void SetUnlock(UnlockReward reward)
    {
        switch(reward.unlockType)
        {
            case UnlockType.Arena:

                // The arena enum name is split into words by letter case before translation. The
                // same name plus Trophy is loaded from Resources under ArenaDioramas.
                _rewardPaneText.text = LocUtils.Translate(WadeUtils.SplitIntoWordsByCase(reward.arena.ToString()));

                _trophyTransform = GameObject.Instantiate<GameObject>(
                    Resources.Load<GameObject>($"ArenaDioramas/{reward.arena.ToString()}Trophy"), 
                    _unlockPayload.transform).transform;
                _trophyTransform.transform.SetParent(_unlockPayload.GetArenaRoot());
                _trophyTransform.transform.ResetLocals(WadeUtils.ResetType.LocalPosAndRot);
                _trophyTransform.gameObject.SetActive(false);
            break;

            case UnlockType.Skin:
            case UnlockType.Character:
                _rewardPaneText.text = LocUtils.Translate(reward.skinData.GetDisplayName().ToUpper());
                // Only the skin data is stored here; the model is spawned later.
                _playerSkinData = reward.skinData;
            break;

            case UnlockType.Commentary:
                _rewardPaneText.text = LocUtils.Translate("DEVELOPER COMMENTARY");
                // The commentary model is cloned from a serialized transform rather than loaded
                // from Resources.
                _trophyTransform = Transform.Instantiate<Transform>(_commentaryPayload);
                _trophyTransform.transform.SetParent(_unlockPayload.GetArenaRoot());
                _trophyTransform.transform.ResetLocals(WadeUtils.ResetType.LocalPosAndRot);
                _trophyTransform.gameObject.SetActive(false);
            break;
        }
    }

    /// <summary>
    /// Handles one accepted hit from inputDevice. The effects, sounds and vibration are sent before
    /// the hit is counted in the step calculation below.
    /// </summary>
    void Smash(InControl.InputDevice inputDevice)
    {
        // A random push with its Z zeroed, turned from camera space into world space, so the
        // camera shakes within the screen plane.
        Vector3 force = (UnityEngine.Random.insideUnitSphere * _screenShakeForce).SetZ(0f); 
        force = Singleton<CameraManager>.instance.transform.TransformDirection(force);
        Singleton<CameraManager>.instance.rigidbody.AddForce(force);

        // Each effect coroutine is stopped before it is restarted, so only one of each drives its
        // target.
        if(_smashVignetteFlashRoutine != null)
            StopCoroutine(_smashVignetteFlashRoutine);
        _smashVignetteFlashRoutine = StartCoroutine(SmashVignetteFlashRoutine());

        if(_lootBoxShakeRoutine != null)
            StopCoroutine(_lootBoxShakeRoutine);
        _lootBoxShakeRoutine = StartCoroutine(LootBoxShakeRoutine(force));

        if(_smashSquashRoutine != null)
            StopCoroutine(_smashSquashRoutine);
        // SmashSquashRoutine starts before _smashNumHits is incremented below, and StartCoroutine
        // runs it to its first yield at once, so it reads the count from before this hit. With 12
        // hits required and 5 previous hits, the squash plays from 4/12 to 5/12 of the animation.
        _smashSquashRoutine = StartCoroutine(SmashSquashRoutine());

        GameSounds.PostEvent2D(GameSound.SFX_Misc_LootBoxSmack);
        VibrationData vibData = new VibrationData(inputDevice, _lootBoxHitVibration);
        vibData.gameSound = GameSound.SFX_Misc_LootBoxSmack;
        Vibrator.instance.Vibrate(vibData);

        _unlockPayload.GetSmashHitVFX().Play();
        _unlockPayload.GetLootBoxScaleTween().Play(restart: true);
        _smashBarTween.Play(restart: true);
        _smashInstructionTween.Play(restart: true);

        // Maps progress into one of nine sound steps 0..8; the post-increment uses the hit count
        // before this hit. Example: 12 required hits, 11 hits so far gives floor(11/12*9)=8. The
        // Min keeps a full bar from reaching step 9, which would run past SFX_Misc_UnlockStep9.
        int step = Mathf.Min(8, Mathf.FloorToInt((float)(_smashNumHits++)/(float)(_smashRequiredHits) * 9f));
        // Relies on SFX_Misc_UnlockStep1..9 being consecutive enum values, so step is added to the
        // first one.
        GameSound gs0 = (GameSound)((int)GameSound.SFX_Misc_UnlockStep1 + step);

        // The plain step is posted only when it is not already playing. Any other active step in
        // the range is then stopped, which leaves gs0 as the one playing step.
        if(!GameSounds.IsEventActive(gs0))
        {
            GameSounds.PostEvent2D(gs0);

            for(int i = (int)GameSound.SFX_Misc_UnlockStep1; i <= (int)GameSound.SFX_Misc_UnlockStep9; i++)
            {
                if(i != (int)gs0 && GameSounds.IsEventActive((GameSound)i))
                {
                    GameSounds.PostEvent2D((GameSound)i, Fabric.EventAction.StopSound);
                }
            }    
        }

        // Same offset applied to the second layer, which relies on SFX_Misc_UnlockSyncedStep1..9 also
        // being consecutive.
        GameSound gs1 = (GameSound)((int)GameSound.SFX_Misc_UnlockSyncedStep1 + step);
        if(!GameSounds.IsEventActive(gs1))
        {
            GameSounds.PostEvent2D(gs1);
            // Sends the seconds elapsed since _unlockStepStartTime, measured on
            // Time.realtimeSinceStartup, to the synced event as a float.
            GameSounds.PostEvent2D(gs1, EventAction.SetFloat, Time.realtimeSinceStartup - _unlockStepStartTime);

            // Other synced steps are stopped only if the new one actually became active, so a
            // failed post leaves the current step playing.
            if(GameSounds.IsEventActive(gs1))
            {
                for(int i = (int)GameSound.SFX_Misc_UnlockSyncedStep1; i <= (int)GameSound.SFX_Misc_UnlockSyncedStep9; i++)
                {
                    if(i != (int)gs1 && GameSounds.IsEventActive((GameSound)i))
                    {
                        GameSounds.PostEvent2D((GameSound)i, Fabric.EventAction.StopSound);
                    }
                }    
            }
        }

        VibrationData vibData2 = new VibrationData(inputDevice, _lootUnlockStepVibration);
        // The step vibration is tagged with the same plain step sound.
        vibData2.gameSound = gs0;
        Vibrator.instance.Vibrate(vibData2);

        // Used by Update's cooldown check.
        _smashHitLastTime = Time.time;
    }

    /// <summary>
    /// Loops through _smashBarColors, blending each color into the next over
    /// _smashBarColorTweenTime and wrapping at the end until Update stops it. With colors A, B and
    /// C it blends A to B, B to C, then C to A. Fewer than two colors leaves the fill color alone.
    /// </summary>
    IEnumerator SmashColorRoutine()
    {
        if(_smashBarColors == null || _smashBarColors.Length < 2)
        {
            yield break;
        }

        int currentIndex = 0;

        while(true)
        {
            int nextIndex = currentIndex + 1;
            if(nextIndex >= _smashBarColors.Length)
            {
                nextIndex = 0;
            }

            Color startColor = _smashBarColors[currentIndex];
            Color endColor = _smashBarColors[nextIndex];

            float timer = 0f;
            while(timer < _smashBarColorTweenTime)
            {
                timer += Time.deltaTime;

                // Alpha can pass 1 on the last frame; Color.Lerp clamps it.
                float alpha = timer / _smashBarColorTweenTime;
                _smashFillColored.color = Color.Lerp(startColor, endColor, alpha);
                // The vignette takes the fill's hue but keeps its own alpha, so a running flash is
                // not overridden.
                _smashVignette.color = _smashFillColored.color.SetA(_smashVignette.color.a);
                yield return null;
            }

            currentIndex++;
            if(currentIndex >= _smashBarColors.Length)
            {
                currentIndex = 0;
            }
        }
    }

    /// <summary>
    /// Scrubs the BigSquash state from (hits - 1)/required to hits/required of its normalized time
    /// over _smashSquashTime, so each hit moves the animation one step further.
    /// </summary>
    IEnumerator SmashSquashRoutine()
    {
        float startTime = (float)(_smashNumHits-1)/(float)(_smashRequiredHits);
        float endTime = (float)(_smashNumHits)/(float)(_smashRequiredHits);

        // Speed 0 stops the animator from advancing on its own. FinishSmashRoutine sets it to 0.7
        // for the open animation.
        _unlockPayload.GetLootBoxAnim().speed = 0f;

        float timer = 0f;        
        while(timer < _smashSquashTime)
        {
            timer += Time.deltaTime;
            float alpha = Mathf.Lerp(startTime, endTime, timer/_smashSquashTime);
            _unlockPayload.GetLootBoxAnim().Play("BigSquash", 0, alpha);
            yield return null;
        }

        _smashSquashRoutine = null;
    }

    /// <summary>
    /// Flashes the vignette in the fill's color and peaks at alpha 0.5. Traced from a start alpha
    /// of 0: at 0.25 of the time, sin(pi/4) is 0.707, giving alpha 0.354; at 0.5 the else branch
    /// gives 0.5; at 0.75 alpha falls to 0.354; at the end it reaches 0. A flash restarted mid-way
    /// begins at half the current alpha.
    /// </summary>
    IEnumerator SmashVignetteFlashRoutine()
    {
        float startAlpha = _smashVignette.color.a;

        float timer = 0f;
        while(timer < _smashVignetteFlashTime)
        {
            timer += Time.deltaTime;

            float alpha = timer / _smashVignetteFlashTime;
            if(alpha < 0.5f)
            {
                alpha = Mathf.Lerp(startAlpha, 1f, Mathf.Sin(alpha * (float)Math.PI));
                _smashVignette.color = _smashFillColored.color.SetA(alpha * 0.5f);
            }
            else
            {
                _smashVignette.color = _smashFillColored.color.SetA(Mathf.Sin(alpha * (float)Math.PI) * 0.5f);      
            }

            yield return null;
        }

        _smashVignetteFlashRoutine = null;
    }

    /// <summary>
    /// Tilts the box from its initial local rotation about the horizontal axis given by up cross
    /// the push direction, using Euler angles of that axis times _lootBoxShakeForce. SlerpUnclamped
    /// lets the shake curve overshoot and swing back past the rest pose. A push straight along
    /// world up gives a zero axis and no tilt.
    /// </summary>
    IEnumerator LootBoxShakeRoutine(Vector3 shakeDir)
    {
        Quaternion startLocalRot = _unlockPayload.GetLootBoxInitLocalRot();
        Vector3 shakeAxis = Vector3.Cross(Vector3.up, shakeDir.normalized);
        Quaternion endLocalRot = startLocalRot * Quaternion.Euler(shakeAxis * _lootBoxShakeForce);

        float timer = 0f;
        while(timer < _lootBoxShakeTime)
        {
            timer += Time.deltaTime;

            float alpha = _lootBoxShakeCurve.Evaluate(timer / _lootBoxShakeTime);
            _unlockPayload.GetLootBoxAnim().transform.localRotation = Quaternion.SlerpUnclamped(startLocalRot, endLocalRot, alpha);
            yield return null;
        }

        _lootBoxShakeRoutine = null;
    }

    IEnumerator FinishSmashRoutine()
    {
        // Squash and shake are stopped so they no longer drive the animator or the box rotation
        // while it opens.
        if(_smashSquashRoutine != null)
        {
            StopCoroutine(_smashSquashRoutine);
        }

        if(_lootBoxShakeRoutine != null)
        {
            StopCoroutine(_lootBoxShakeRoutine);
        }

        _lootBoxShakeRoutine = null;
        _smashSquashRoutine = null;

        GameSounds.PostEvent2D(GameSound.SFX_Misc_UnlockFinish);
        GameSounds.PostEvent2D(GameSound.SFX_UI_MeterStop_Filled, EventAction.StopSound);
        _unlockPayload.GetLootBoxAnim().speed = 0.7f;
        _unlockPayload.GetLootBoxAnim().Play("BigOpen", 0);

        for(int i = 0; i < _unlockPayload.GetLootBoxOpenVFXs().Length; i++)
        {
            _unlockPayload.GetLootBoxOpenVFXs()[i].Play();
        }

        StartCoroutine(BackgroundSwirlRoutine());
        // With a _showWidgetsTime of 0.5, the smash widgets start leaving after 0.5 seconds, and
        // the reward pane starts sliding in 0.3 seconds later while the smash slide is still
        // running.
        yield return new WaitForSeconds(0.5f);

        _showWidgetsRoutine = StartCoroutine(ShowSmashWidgetsRoutine(false));
        yield return new WaitForSeconds(_showWidgetsTime*0.6f);

        _rewardPane.gameObject.SetActive(true);
        _showWidgetsRoutine = StartCoroutine(ShowRewardWidgetsRoutine(true));
        yield return _showWidgetsRoutine;

        // This range assumes that both step layers are contiguous from SFX_Misc_UnlockStep1 to
        // SFX_Misc_UnlockSyncedStep9.
        for(int i = (int)GameSound.SFX_Misc_UnlockStep1; i <= (int)GameSound.SFX_Misc_UnlockSyncedStep9; i++)
        {
            if(GameSounds.IsEventActive((GameSound)i))
            {
                GameSounds.PostEvent2D((GameSound)i, Fabric.EventAction.StopSound);
            }
        }  

        _finishSmashRoutine = null;
    }

    /// <summary>
    /// Empties the smash background fill from 1 to 0 over _smashBackgroundSwirlTime, running
    /// alongside FinishSmashRoutine.
    /// </summary>
    IEnumerator BackgroundSwirlRoutine()
    {
        float timer = 0f;
        while(timer < _smashBackgroundSwirlTime)
        {
            timer += Time.deltaTime;

            float alpha = timer / _smashBackgroundSwirlTime;
            _smashBackground.fillAmount = 1f - alpha;

            yield return null;
        }
    }

    void OnDisable()
    {
        // Clearing the reference also makes ShowRewardWidgetsRoutine build a fresh skin dummy on
        // the next run.
        _trophyTransform = null;

        // Nothing was set up when the panel turned itself off without an unlock.
        if(_unlockPayload == null)
        {
            return;
        }

        // The singletons are checked before use, since this can run when they no longer exist.
        if(Singleton<CameraManager>.DoesExist() && Singleton<GameManager>.DoesExist())
        {
            CameraManager cameraManager = Singleton<CameraManager>.instance;

            // The camera goes back under the parent of the GameManager object and becomes
            // kinematic again, undoing OnEnable and ShowRoutine.
            cameraManager.transform.SetParent(Singleton<GameManager>.instance.transform.parent);
            cameraManager.rigidbody.isKinematic = true;
            cameraManager.GetUIVFXCam().gameObject.SetActive(false);
            cameraManager.enableLens.RemoveRequestsWithContext(this);

            // The light and stars were moved onto the camera in OnEnable. Parenting them back
            // under the payload makes them stay with it instead of with the camera.
            _unlockPayload.GetLight().SetParent(_unlockPayload.transform);
            foreach(Transform star in _unlockPayload.GetSideStars())
            {
                star.SetParent(_unlockPayload.transform);
            }

            if(_cameraSpring)
            {
                GameObject.Destroy(_cameraSpring);
            }
        }

        if(AutoSingleton<UIManager>.DoesExist())
        {
            PanelGameNotifications gameNotificationsPanel = UIManager.GetPanel<PanelGameNotifications>();
            gameNotificationsPanel.gameObject.SetActive(false);
        }

        if(Singleton<Trash>.DoesExist())
        {
            // The payload was created under Trash.Pile.
            Trash.TakeOut();
        }
    }
}
