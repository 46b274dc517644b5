/*
 * Drives a non-player character through the player AI input layer: it steers toward targets each
 * frame with MoveToTarget, snaps to the ground or to quest locations, walks a biome spline,
 * follows an actor and turns to face directions. Each behaviour runs as a coroutine whose handle
 * is kept in a field, and IsGoingToTarget and IsFollowing read those handles. GoToLocation,
 * GoToPosition, PatrolSpline and SetFollowedActor call ClearRoutines first, which stops the
 * earlier movement before the new one starts. While moving or turning, the NPC adds a request
 * keyed to this component to its chat trigger's enabled lens and removes it when done. The
 * rigidbody is non-kinematic while moving and goes kinematic once the NPC is grounded.
 */
using System.Collections;
using System.Collections.Generic;
using LinqTools;
using DG.Tweening;
using UnityEngine;

using UnityEngine.AI;

public class PlayerNPCInput : PlayerAIInput
{
    /// <summary>
    /// Quest this NPC belongs to. It supplies the NPC's widget on disable and enable, and the biome
    /// whose spline is patrolled.
    /// </summary>
    public Quest owner;

    /// <summary>
    /// When this is None, GetLocationTag returns null, so any path that reads a sub-location tag
    /// needs a real location first.
    /// </summary>
    public QuestLocation location = QuestLocation.None;
    
    /// <summary>
    /// Stays Random unless a specific tag is claimed. OnEnable uses a non-Random value to claim the
    /// matching tag again.
    /// </summary>
    private QuestSubLocation _subLocation = QuestSubLocation.Random;
    
    /// <summary>
    /// Tag currently held by this NPC, with its used flag set to true. SetSubLocationTag is the
    /// only place that changes it.
    /// </summary>
    private QuestSubLocationTag _subLocationTag;
    
    /// <summary>
    /// Compared against horizontal (XZ) distance only, so height differences such as slopes or
    /// steps never block arrival.
    /// </summary>
    private static float _maxDistToReachTarget = 0.6f; // Max distance to reach target location
    
    /// <summary>
    /// Follow distance beyond which the NPC is moved to an offscreen point instead of walking.
    /// </summary>
    private float _maxDistBeforeTeleport = 20.0f;
    
    /// <summary>
    /// Search radius for NavMesh.SamplePosition when projecting the start and end of a path onto
    /// the nav mesh.
    /// </summary>
    private float _edgeSnapSampleDist = 8.0f;
    
    /// <summary>
    /// Turn duration in seconds, picked at random per turn so several NPCs don't rotate in
    /// lockstep.
    /// </summary>
    private FloatRange _faceDirectionTimeRange = new FloatRange(0.4f, 0.75f);
    
    /// <summary>
    /// Spline alpha advanced per patrol waypoint. With 0.015, a full 0 to 1 pass takes about 67
    /// waypoints.
    /// </summary>
    private float _splineFollowChunkSize = 0.015f;
    
    /// <summary>
    /// Outer coroutine for GoToLocation and GoToPosition. It is null once arrival and any final
    /// turn are done.
    /// </summary>
    private Coroutine _goToTargetRoutine;
    
    /// <summary>
    /// Inner coroutine that does the walking and grounding. The outer routine yields on it.
    /// </summary>
    private Coroutine _goToTargetSubRoutine;
    
    private Coroutine _followActorRoutine;
    
    private Coroutine _settleRoutine;
    
    private Coroutine _followSplineRoutine;
    
    /// <summary>
    /// Restarted by TweenLookDirection. ClearRoutines does not stop it.
    /// </summary>
    private Coroutine _tweenLookRoutine;
    
    private Actor _followActor = null;

    /// <summary>
    /// Interaction types banned on a followed player's manual input for as long as the follow
    /// lasts.
    /// </summary>
    private List<System.Type> _followInteractTypeBans = new List<System.Type>
    {
        typeof(GoToLevelTrigger),
        typeof(ModeSelectTrigger)
    };
    
    private bool _hasNPCPayload;
    
    private NPCPayload _npcPayload;

    /// <summary>
    /// Set on disable and read on enable, so a widget that was showing is shown again when the NPC
    /// returns.
    /// </summary>
    private bool _npcWidgetWasActive;
    
    private WidgetTextFollowTarget _npcWidget;
    
    /// <summary>
    /// Single handle owned by this component. Each chat lens request uses it, so
    /// RemoveRequestsWithContext(this) removes them all at once.
    /// </summary>
    private LensHandle<bool> _chatEnabledLens;

    public QuestLocationTag GetLocationTag() => location != QuestLocation.None ? AdventureManager.GetLocationTag(location) : null;
    
    public QuestSubLocationTag GetSubLocationTag() => _subLocationTag;

    /// <summary>
    /// Releases the old tag before claiming the new one, so swapping tags never leaves a stale used
    /// flag. For example, going from tag A to tag B sets A.used to false and B.used to true, and
    /// _subLocation becomes B's sub-location. Passing null releases A and resets _subLocation to
    /// Random.
    /// </summary>
    private void SetSubLocationTag(QuestSubLocationTag subLocationTag)
    {
        if (_subLocationTag)
        {
            _subLocationTag.used = false;
        }
        
        _subLocationTag = subLocationTag;
        
        if (_subLocationTag)
        {
            _subLocation = subLocationTag.GetSubLocation(); // If specified manually, ensure any calls to SnapToLocation use the same sub
            _subLocationTag.used = true;
        }
        else
        {
            _subLocation = QuestSubLocation.Random;
        }
    }
    
    public static float MaxDistToReachTarget => _maxDistToReachTarget;
    public Actor GetFollowActor() => _followActor;
    public NPCPayload GetPayload() => _npcPayload;
    
    /// <summary>
    /// True from GoToLocation or GoToPosition until the outer routine clears its handle after
    /// arrival.
    /// </summary>
    public bool IsGoingToTarget() => _goToTargetRoutine != null;
    public bool IsFollowing() => _followActorRoutine != null || _followSplineRoutine != null;

    #region MonoBehaviour

    /// <summary>
    /// Finds the optional NPC payload under this object, gives its chat trigger a reference back to
    /// this NPC, and parents the emote root to the head bone with zeroed local transform so emotes
    /// follow the head.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _chatEnabledLens = new LensHandle<bool>(this);
        
        _npcPayload = GetComponentInChildren<NPCPayload>();
        _hasNPCPayload = _npcPayload != null;
        
        if (_hasNPCPayload)
        {
            _npcPayload.GetChatTrigger().SetNPC(this);
            _npcPayload.GetEmoteRoot().SetParent(BoneLocationUtils.GetBoneTagInChildren(transform, BoneLocation.Head).transform);
            _npcPayload.GetEmoteRoot().ResetLocals();
        }
        
        GetPlayer().GetSkinnedMeshRenderer().material.SetFloat("_Stencil", 0.0f); // Fix external bug where stencil outline on quest NPC ended up lower than it should have been
    }

    /// <summary>
    /// When a specific sub-location was held before disabling, it claims that tag again from the
    /// current location. A widget saved by OnDisable is shown again and the saved reference is
    /// dropped. The stick vector is zeroed so the NPC does not resume old steering.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        
        if (_subLocation != QuestSubLocation.Random && location != QuestLocation.None)
        {
            SetSubLocationTag(GetLocationTag().GetSubLocationTag(_subLocation));
        }
        
        if (_npcWidgetWasActive && _npcWidget)
        {
            owner.SetNPCWidgetActive(this, true, "?");
            _npcWidget = null;
        }
        
        leftStickVec = Vector2.zero;
    }

    /// <summary>
    /// Saves whether the quest's widget for this NPC was active and hides it. OnEnable uses both
    /// values to restore it.
    /// </summary>
    private void OnDisable()
    {
        if (owner)
        {
            _npcWidget = owner.GetWidgetForNPC(this);
            if (_npcWidget)
            {
                _npcWidgetWasActive = _npcWidget.gameObject.activeSelf;
                owner.SetNPCWidgetActive(this, false);
            }
        }
    }

    #endregion // MonoBehaviour

    /// <summary>
    /// Stops every movement coroutine, nulls the handles so IsGoingToTarget and IsFollowing report
    /// false, and removes the chat and interact-ban requests this component added.
    /// </summary>
    public void ClearRoutines()
    {
        if (_followActorRoutine != null)
        {
            StopCoroutine(_followActorRoutine);
        }
        
        if (_followSplineRoutine != null)
        {
            StopCoroutine(_followSplineRoutine);
        }
        
        if (_goToTargetRoutine != null)
        {
            StopCoroutine(_goToTargetRoutine);
        }
        
        if (_goToTargetSubRoutine != null)
        {
            StopCoroutine(_goToTargetSubRoutine);
        }
        
        if (_settleRoutine != null)
        {
            StopCoroutine(_settleRoutine);
        }
        
        _followActorRoutine = null;
        _followSplineRoutine = null;
        _goToTargetRoutine = null;
        _goToTargetSubRoutine = null;
        _settleRoutine = null;
        
        if (_hasNPCPayload)
        {
            _npcPayload.GetChatTrigger().enabledLens.RemoveRequestsWithContext(this);
        }
        
        if (_followActor != null)
        {
            if (_followActor is Player player && player.HasManualInput())
            {
                player.GetManualInput().bannedInteractTypeLens.RemoveRequestsWithContext(this);
            }
            
            _followActor = null;
        }
        
        ResetInputs(); // Reset inputs in case player is stopped mid-jump
    }

    /// <summary>
    /// Reads the body's visibility lens as a bool.
    /// </summary>
    public bool IsVisible() => GetPlayer().GetPhysics().GetBody().visibilityLens;

    /// <summary>
    /// Casts a ray down from 0.3 above the source position on the common ground layer, with
    /// unlimited range, and takes the hit nearest the source. If nothing is hit, the source
    /// position is used unchanged. With a copyTransform, its rotation is copied too. For example, a
    /// tag at y = 2 over ground at y = 0 places the NPC at y = 0.
    /// </summary>
    public void SnapToGround(Transform copyTransform = null, bool setKinematic = true)
    {
        ResetInputs();

        bool useCopiedTransform = copyTransform != null;
        Vector3 pos = useCopiedTransform ? copyTransform.position : transform.position;
        int rayHits = Physics.RaycastNonAlloc(pos + (Vector3.up * 0.3f), Vector3.down, _rayHits, Mathf.Infinity, Tweakables.Common.commonGroundLayer);
        
        if (rayHits > 0)
        {
            pos = _rayHits.GetNearestTo(pos, rayHits).point;
        }
        
        if (useCopiedTransform)
        {
            transform.SetPositionAndRotation(pos, copyTransform.rotation);
        }
        else
        {
            transform.position = pos;
        }
        
        rigidbody.isKinematic = setKinematic;
    }

    /// <summary>
    /// Keeps the rigidbody's current kinematic state instead of forcing it kinematic.
    /// </summary>
    public void SnapToOffscreenPos(LocationSortType sortType = LocationSortType.Random)
    {
        QuestLocation snapLocation = AdventureManager.GetOffscreenLocationTag(sortType).GetLocation();
        bool setKinematic = rigidbody.isKinematic;
        SnapToLocation(snapLocation, QuestSubLocation.Random, setKinematic);
    }
    
    /// <summary>
    /// First snaps to an offscreen location, then plans a nav mesh path from there to the target,
    /// or to the camera focus point when there is no target. Both ends are projected onto the nav
    /// mesh within 8 units.
    /// </summary>
    public void SnapToNearestOffscreenPos(Transform target = null, LocationSortType sortType = LocationSortType.Nearest)
    {
        QuestLocation snapLocation = AdventureManager.GetOffscreenLocationTag(sortType).GetLocation();
        bool setKinematic = rigidbody.isKinematic;
        SnapToLocation(snapLocation, QuestSubLocation.Random, setKinematic);
        
        Vector3 sourcePos = transform.position;
        if (NavMesh.SamplePosition(sourcePos, out _navMeshHit, _edgeSnapSampleDist, NavMesh.AllAreas))
        {
            sourcePos = _navMeshHit.position;
        }
        
        Vector3 targetPos = target ? target.position : CameraManager.GetFocusPoint();
        if (NavMesh.SamplePosition(targetPos, out _navMeshHit, _edgeSnapSampleDist, NavMesh.AllAreas))
        {
            targetPos = _navMeshHit.position;
        }
        
        if (NavMesh.CalculatePath(sourcePos, targetPos, NavMesh.AllAreas, _navMeshPath))
        {
            int cornerCount = _navMeshPath.GetCornersNonAlloc(_navMeshCorners);
            if (cornerCount >= 2)
            {
                // Scans corners backward from the second-to-last one and takes the first offscreen
                // corner, which is the offscreen point closest to the target end of the path. For
                // corners c0 to c4, it checks c3 first; if c3 is offscreen, the NPC is placed at
                // c3 facing c4. If none is offscreen, the NPC stays where the first snap put it.
                for (int i = cornerCount - 2; i >= 0; i--)
                {
                    GizmosImmediate.DrawSphere(_navMeshCorners[i], 0.1f, string.Empty, 3.0f);
                    
                    if (CameraManager.IsOffscreen(_navMeshCorners[i])) // First point offscreen
                    {
                        Vector3 pos = _navMeshCorners[i];
                        Vector3 targetDir = (_navMeshCorners[i + 1] - _navMeshCorners[i]).SetY(0.0f);
                        Quaternion rot = Quaternion.LookRotation(targetDir, Vector3.up);
                        transform.SetPositionAndRotation(pos, rot);
                        break;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// With None, it keeps the current location and picks a random sub-location tag there.
    /// Otherwise it switches location and takes the requested sub-location. The chosen tag is
    /// claimed and the NPC is grounded at its transform.
    /// </summary>
    public void SnapToLocation(QuestLocation snapLocation = QuestLocation.None, QuestSubLocation snapSubLocation = QuestSubLocation.Random, bool setKinematic = true)
    {
        if (snapLocation != QuestLocation.None)
        {
            location = snapLocation;
        }

        QuestSubLocationTag subLocationTag = null;
        
        if (snapLocation == QuestLocation.None) // Stay in previous location, get random point
        {
            subLocationTag = GetLocationTag().GetSubLocationTag(QuestSubLocation.Random);
        }
        else // Specific location specified
        {
            location = snapLocation;
            subLocationTag = GetLocationTag().GetSubLocationTag(snapSubLocation);
        }
        
        SetSubLocationTag(subLocationTag);
        SnapToGround(_subLocationTag.transform, setKinematic);
    }

    /// <summary>
    /// Claims the target sub-location tag before walking, so OnEnable and later snaps use the same
    /// spot. Heading to the Player1 sub-location skips the final turn.
    /// </summary>
    public Coroutine GoToLocation(QuestLocation inLocation, QuestSubLocation inSubLocation = QuestSubLocation.Random)
    {
        ClearRoutines();
        
        location = inLocation;
        SetSubLocationTag(GetLocationTag().GetSubLocationTag(inSubLocation));
        
        bool suppressLookTween = inSubLocation == QuestSubLocation.Player1;
        
        _goToTargetRoutine = StartCoroutine(GoToLocationRoutine(_maxDistToReachTarget, suppressLookTween));
        return _goToTargetRoutine;
    }
    
    /// <summary>
    /// After arrival, turns on the horizontal plane toward the location's Player1 sub-location.
    /// </summary>
    private IEnumerator GoToLocationRoutine(float maxDistToTarget, bool suppressLookTween = false)
    {
        _goToTargetSubRoutine = StartCoroutine(GoToTargetSubRoutine(GetSubLocationTag().transform.position, maxDistToTarget));
        yield return _goToTargetSubRoutine;
        
        if (!suppressLookTween)
        {
            yield return TweenLookDirection((GetLocationTag().GetSubLocationTag(QuestSubLocation.Player1).transform.position - transform.position).SetY(0.0f));
        }
        
        _goToTargetRoutine = null;
    }
    
    public Coroutine GoToTarget(Transform target, float? maxDistToTarget = null) => GoToPosition(target.position, maxDistToTarget);
    
    /// <summary>
    /// Releases any held sub-location tag, since a raw position has none, and uses
    /// MaxDistToReachTarget when no threshold is given.
    /// </summary>
    public Coroutine GoToPosition(Vector3 position, float? maxDistToTarget = null)
    {
        ClearRoutines();
        
        SetSubLocationTag(null);
        
        if (maxDistToTarget == null)
        {
            maxDistToTarget = _maxDistToReachTarget;
        }

        _goToTargetRoutine = StartCoroutine(GoToTargetRoutine(position, maxDistToTarget.Value));
        return _goToTargetRoutine;
    }
    
    private IEnumerator GoToTargetRoutine(Vector3 targetPos, float maxDistToTarget)
    {
        _goToTargetSubRoutine = StartCoroutine(GoToTargetSubRoutine(targetPos, maxDistToTarget));
        yield return _goToTargetSubRoutine;
        
        _goToTargetRoutine = null;
    }

    /// <summary>
    /// Steers each frame until horizontal distance is within the threshold. It then stops input and
    /// waits until the NPC is grounded and no jump is running before going kinematic, so it never
    /// freezes in mid-air.
    /// </summary>
    private IEnumerator GoToTargetSubRoutine(Vector3 targetPos, float maxDistToTarget)
    {
        if (_hasNPCPayload)
        {
            _npcPayload.GetChatTrigger().enabledLens.AddRequest(_chatEnabledLens);
        }
        
        rigidbody.isKinematic = false;
        float distToLocation = (targetPos - transform.position).SetY(0.0f).magnitude;
        while (distToLocation > maxDistToTarget)
        {
            MoveToTarget(targetPos);
            yield return null;
            distToLocation = (targetPos - transform.position).SetY(0.0f).magnitude;
        }

        ResetInputs(); // Reset inputs
        GetPlayer().GetPhysics().CheckIsGrounded(true); // Single physics call to force update on grounded status
        
        while (!GetPlayer().GetPhysics().IsGrounded() || _jumpRoutine != null) // Wait for physics to catch up
        {
            yield return null;
        }
        
        rigidbody.isKinematic = true;
        
        if (_hasNPCPayload)
        {
            _npcPayload.GetChatTrigger().enabledLens.RemoveRequestsWithContext(this);
        }
        
        _goToTargetSubRoutine = null;
    }
    
    /// <summary>
    /// Resets inputs so movement steering doesn't fight the rotation, and replaces any turn already
    /// in progress.
    /// </summary>
    public Coroutine TweenLookDirection(Vector3 lookDirection)
    {
        ResetInputs();
        
        if (_tweenLookRoutine != null)
        {
            StopCoroutine(_tweenLookRoutine);
        }

        _tweenLookRoutine = StartCoroutine(TweenLookDirectionRoutine(lookDirection));
        return _tweenLookRoutine;
    }

    private IEnumerator TweenLookDirectionRoutine(Vector3 lookDirection)
    {
        if (_hasNPCPayload)
        {
            _npcPayload.GetChatTrigger().enabledLens.AddRequest(_chatEnabledLens);
        }
        
        lookDirection.y = 0.0f;
        
        float turnAngle = Vector3.Angle(GetPlayer().GetPhysics().transform.forward.SetY(0.0f), lookDirection);
        // Turns within 5 degrees of the horizontal direction are skipped, but the chat request is
        // still added and removed.
        if (turnAngle > 5.0f) // Not already looking in relatively the correct direction
        {
            Quaternion rotToTarget = Quaternion.FromToRotation(GetPlayer().GetPhysics().transform.forward,lookDirection);
            float yRotDiff = Mathf.Abs(rotToTarget.eulerAngles.y);
            float minRotDiffForTurnAnim = 30.0f;
            
            if (yRotDiff > minRotDiffForTurnAnim) // Only play anim if we're looking away
            {
                GetPlayer().animator.SetBool("isTurning", true);
            }
            
            float faceDirectionTime = _faceDirectionTimeRange.Random;
            Quaternion startRotation = GetPlayer().GetPhysics().transform.rotation;
            // A zero look direction can't build a LookRotation, so identity is the end rotation
            // instead.
            Quaternion endRotation = Quaternion.identity;
            if (lookDirection != Vector3.zero)
            {
                endRotation = Quaternion.LookRotation(lookDirection, Vector3.up);
            }
            
            float timer = 0.0f;
            // Interpolates over the chosen duration. With 0.6 s, timer 0.3 gives the halfway
            // rotation. The last frame's ratio goes past 1, and Quaternion.Lerp clamps it to the
            // end rotation.
            while (timer < faceDirectionTime)
            {
                timer += Time.deltaTime;
                GetPlayer().GetPhysics().transform.rotation = Quaternion.Lerp(startRotation, endRotation, timer / faceDirectionTime);
                yield return null;
            }

            if (yRotDiff > minRotDiffForTurnAnim) // Only play anim if we're looking away
            {
                GetPlayer().animator.SetBool("isTurning", false); // Cancels looking away animation
            }
        }
        
        if (_hasNPCPayload)
        {
            _npcPayload.GetChatTrigger().enabledLens.RemoveRequestsWithContext(this);
        }
    }

    /// <summary>
    /// Clears the location and sub-location tag, since patrol positions come from the spline and
    /// not from quest locations.
    /// </summary>
    public Coroutine PatrolSpline()
    {
        ClearRoutines();
        
        location = QuestLocation.None; // Ignore location
        SetSubLocationTag(null);
        
        _followSplineRoutine = StartCoroutine(PatrolSplineRoutine());
        return _followSplineRoutine;
    }

    /// <summary>
    /// Starts at the spline alpha nearest the NPC, picks a random direction, walks to each point,
    /// then steps alpha by the chunk size. It runs until ClearRoutines or another movement call
    /// stops it.
    /// </summary>
    private IEnumerator PatrolSplineRoutine()
    {
        rigidbody.isKinematic = false;
        
        BiomeSplineTag biomeSplineTag = BiomeSplineTag.GetBiomeSpline(owner.GetAssignedBiome());
        bool upSpline = UnityEngine.Random.value > 0.5f;
        float nearestAlpha = biomeSplineTag.GetSpline().GetNearestAlpha(transform.position);
        
        while (true) // End manually from unity
        {
            Vector3 nearestPoint = biomeSplineTag.GetSpline().GetPoint(nearestAlpha);
            float distToLocation = (nearestPoint - transform.position).SetY(0.0f).magnitude;
            while (distToLocation > _maxDistToReachTarget)
            {
                MoveToTarget(nearestPoint);
                yield return null;
                distToLocation = (nearestPoint - transform.position).SetY(0.0f).magnitude;
            }
            
            nearestAlpha += _splineFollowChunkSize * (upSpline ? 1 : -1);
            
            // Looping splines wrap alpha, for example 1.01 to 0.01. Open splines reflect at the
            // ends and reverse direction, so 1.01 going up becomes 0.99 going down, and -0.005
            // going down becomes 0.005 going up.
            if (biomeSplineTag.GetSpline().Loop)
            {
                nearestAlpha = Mathf.Repeat(nearestAlpha, 1.0f);
            }
            else
            {
                if (upSpline && nearestAlpha > 1.0f)
                {
                    upSpline = !upSpline;
                    nearestAlpha = 1.0f - (nearestAlpha - 1.0f);
                }
                else if (!upSpline && nearestAlpha < 0.0f)
                {
                    upSpline = !upSpline;
                    nearestAlpha = -nearestAlpha;
                }
            }
        }
    }
    
    /// <summary>
    /// Starts the emote through AdventureManager.StartQuestRoutine, not this component's
    /// StartCoroutine, so ClearRoutines does not stop it.
    /// </summary>
    public void PlayEmote(EmoteType emoteType, bool loop = false)
    {
        AdventureManager.StartQuestRoutine(PlayEmoteRoutine(emoteType, loop));
    }
    
    /// <summary>
    /// Finishes when the emote's root effect stops playing.
    /// </summary>
    private IEnumerator PlayEmoteRoutine(EmoteType emoteType, bool loop)
    {
        EmoteTag emoteTag = GetPayload().GetEmote(emoteType);
        emoteTag.Play(loop);
        
        while (emoteTag.GetRootVFX().isPlaying)
        {
            yield return null;
        }
    }

    public void StopEmote(EmoteType emoteType)
    {
        GetPayload().GetEmote(emoteType).Stop();
    }

    /// <summary>
    /// A non-null actor starts following. Null ends following and runs SettleRoutine, which makes
    /// the rigidbody kinematic once the NPC is grounded. The location is cleared in both cases.
    /// </summary>
    public void SetFollowedActor(Actor actor)
    {
        ClearRoutines();

        location = QuestLocation.None;
        SetSubLocationTag(null);

        if (_hasNPCPayload)
        {
            _npcPayload.GetChatTrigger().enabledLens.AddRequest(_chatEnabledLens);
        }

        if (actor)
        {
            _followActor = actor;
            
            if (actor is Player player && player.HasManualInput())
            {
                // Request keyed to this component. ClearRoutines removes it when the follow ends
                // or another movement starts.
                player.GetManualInput().bannedInteractTypeLens.AddRequest(new LensHandle<List<System.Type>>(this, _followInteractTypeBans));
            }
            
            _followActorRoutine = StartCoroutine(FollowActorRoutine());
        }
        else
        {
            // Had to do this for now, since the collider just stops working with the rigidbody.
            // We need the rigidbody kinematic for the powerup teleport
            _settleRoutine = StartCoroutine(SettleRoutine());
            
            if (_hasNPCPayload)
            {
                _npcPayload.GetChatTrigger().enabledLens.RemoveRequestsWithContext(this);
            }
        }
    }
    
    /// <summary>
    /// Picks a band each frame from horizontal distance: beyond 20 it teleports offscreen toward
    /// the actor, beyond 0.6 it walks toward the actor, and otherwise it stands still. For example,
    /// 25 teleports, 5 walks and 0.4 stops. The loop ends when the followed actor becomes null or
    /// is destroyed.
    /// </summary>
    private IEnumerator FollowActorRoutine()
    {
        rigidbody.isKinematic = false;
        
        while (_followActor)
        {
            float distToActor = (_followActor.transform.position - transform.position).SetY(0.0f).magnitude;
            if (distToActor > _maxDistBeforeTeleport)
            {
                SnapToNearestOffscreenPos(_followActor.transform);
            }
            else if (distToActor > _maxDistToReachTarget)
            {
                MoveToTarget(_followActor.transform.position);
            }
            else
            {
                leftStickVec = Vector2.zero;
            }
            
            yield return null;
        }
        
        _followActorRoutine = null;
    }
    
    /// <summary>
    /// Resets inputs first so no steering or jump carries on while waiting to land.
    /// </summary>
    private IEnumerator SettleRoutine()
    {
        ResetInputs();
        
        // Waits while not grounded, so the switch to kinematic happens only once the grounded check
        // reports true.
        while (!GetPlayer().GetPhysics().IsGrounded()) // Additional delay before setting kinematic
        {
            yield return null;
        }
        
        rigidbody.isKinematic = true;
        _settleRoutine = null;
    }
    
    /// <summary>
    /// Checks that PlayerManager still exists before deregistering, since it may already be gone
    /// during teardown.
    /// </summary>
    private void OnDestroy()
    {
        if (PlayerManager.DoesExist())
        {
            PlayerManager.DeregisterNPC(this);
        }
    }
}
