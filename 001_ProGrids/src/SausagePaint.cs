/*
 * Paints surfaces in the player's team colour by raycasting from the head and body every frame.
 * The player and physics are reached through a PlayerSausage on the same object, found lazily.
 * Start disables the component when the player, physics or head bone is missing. It also tints the
 * payload's spray particles and hooks a larger foot paint to the pound state. Update alternates
 * between even and odd ray indices each frame for the five face rays and four foot rays, and casts
 * one forward ray from the body every frame. Every hit goes to PaintManager, and sounds are
 * throttled by time and by distance moved. Frames with any hit add delta time to the PaintUsed
 * stat.
 */
using System.Collections.Generic;
using UnityEngine;

public class SausagePaint : EvreNix, IPlayerPart
{
    public bool HasSausage()
    {
        // Only a false cache triggers the lookup; once a PlayerSausage is found it is never looked
        // up again.
        if (!_hasSausage)
        {
            GetSausage();
        }

        return _hasSausage;
    }
    private bool _hasSausage;

    private PlayerSausage GetSausage()
    {
        if (!_hasSausage)
        {
            _playerSausage = GetComponent<PlayerSausage>();
            // Unity's object-to-bool conversion: true when the component was found.
            _hasSausage = _playerSausage;
        }

        return _playerSausage;
    }

    private PlayerSausage _playerSausage;

    private Transform _headCollider;
    /// <summary>
    /// Shared buffer for every raycast; each cast keeps at most 10 hits.
    /// </summary>
    private RaycastHit[] _rayHits = new RaycastHit[10];
    private Vector3[] _facePaintDirs = new Vector3[5];
    private Vector3[] _feetPaintDirs = new Vector3[4];
    private Dictionary<int, Renderer> _hitRendererMap = new Dictionary<int, Renderer>();
    private float _lastHeadPaintSoundTime;
    private float _lastFootPaintSoundTime;
    private float _paintSoundCooldownTime = 0.3f;
    [SerializeField]
    private float _minPaintSoundMovePos = 0.1f;
    private Vector3 _prevHeadPos = Vector3.zero;
    private Vector3 _prevBodyPos = Vector3.zero;
    /// <summary>
    /// Starts empty so the loops in Update and OnDestroy do nothing if Start exits before filling
    /// it.
    /// </summary>
    private ParticleSystem[] _sprayVFXs = new ParticleSystem[0];

    public Player GetPlayer()
    {
        return HasSausage() ? GetSausage().GetPlayer() : null;
    }

    public PlayerPhysics GetPhysics()
    {
        return HasSausage() ? GetPlayer().GetPhysics() : null;
    }

    private void Start()
    {
        _hitRendererMap.Clear();

        if (!GetPlayer())
        {
            enabled = false;
            return;
        }

        // get vfx
        _sprayVFXs = GetPlayer().GetPayload().GetPaintSprayVFX().GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < _sprayVFXs.Length; i++)
        {
            var main = _sprayVFXs[i].main;
            // Spray particles take the colour of the player's team.
            main.startColor = Tweakables.Common.GetTeamColor(GetPlayer().GetInfo().teamID);
            var emission = _sprayVFXs[i].emission;
            emission.enabled = true;
        }

        _prevHeadPos = transform.position;
        _prevBodyPos = GetPlayer().transform.position;

        if (GetPlayer() && GetPhysics())
        {
            _headCollider = BoneLocationUtils.GetBoneTagInChildren(GetPhysics().transform, BoneLocation.Head).transform;
            if (!_headCollider)
            {
                enabled = false;
            }

            // Pound landings paint with size 5, one larger than the per-frame foot paint.
            GetPhysics().GetState<PlayerPoundState>().OnPoundCallback += delegate { PaintFeet(5); };
        }
        else
        {
            enabled = false;
        }
    }

    private void Update()
    {
        _facePaintDirs[0] = _headCollider.forward;
        if (GetPlayer() && GetPlayer().GetInput())
        {
            Vector3 intendedDirection = GetPlayer().GetInput().GetLeftStick(true);
            // Copies the stick's vertical axis into z and leaves x and y as they are. With no
            // input the normalized vector is zero, so the face ray is 0.7 times the head's
            // forward.
            intendedDirection = intendedDirection.SetZ(intendedDirection.y);
            _facePaintDirs[0] = _headCollider.forward * 0.7f + intendedDirection.normalized * 0.3f;
        }

        for (int i = 0; i < _sprayVFXs.Length; i++)
        {
            ParticleSystem.EmissionModule emission = _sprayVFXs[i].emission;
            // Spray emits only while the body is grounded.
            emission.enabled = GetPhysics().IsGrounded();
        }

        Vector3 right = _headCollider.right;
        Vector3 up = _headCollider.up;
        // Four diagonal rays, each 70% the central face direction and 30% toward one corner of the
        // head's right and up axes.
        _facePaintDirs[1] = _facePaintDirs[0] * 0.7f + (right + up).normalized * 0.3f;
        _facePaintDirs[2] = _facePaintDirs[0] * 0.7f + (-right + up).normalized * 0.3f;
        _facePaintDirs[3] = _facePaintDirs[0] * 0.7f + (right - up).normalized * 0.3f;
        _facePaintDirs[4] = _facePaintDirs[0] * 0.7f + (-right - up).normalized * 0.3f;

        Vector3 paintOrigin = transform.position + Vector3.up * 0.2f;
        // shuffle who casts first, to get better accuracy when shots are close to one another
        bool frameFirst = Time.frameCount % 2 == 0;
        int hitCount = 0;
        for (int i = 0; i < _facePaintDirs.Length; i++)
        {
            bool evenCast = i % 2 == 0;
            if ((frameFirst && evenCast) || (!frameFirst && !evenCast))
            {
                hitCount += PaintRay(paintOrigin, _facePaintDirs[i], 3, Tweakables.GameModes.paintHitMaxDistance);
            }
        }

        bool readyForSound = Time.time - _lastHeadPaintSoundTime > _paintSoundCooldownTime;
        // Measured from where the last face sound played, not from the previous frame.
        bool moveFarEnough = (transform.position - _prevHeadPos).magnitude > _minPaintSoundMovePos;
        if (hitCount > 0 && readyForSound && moveFarEnough)
        {
            GameSounds.PostEvent(GameSound.SFX_Mode_PaintFace, gameObject);
            _lastHeadPaintSoundTime = Time.time;
            _prevHeadPos = transform.position;
        }

        // Depends only on hits and distance from the last sound position, not on the cooldown, so
        // it can spawn on many frames in a row.
        if (hitCount > 0 && moveFarEnough)
        {
            // spawn vfx
            var vfx = Tweakables.GameModes.paintSmackVFX.Spawn(ObjectPool.instance.transform, _rayHits[0].point + _rayHits[0].normal*0.33f);
            var main = vfx.main;
            main.startColor = Tweakables.Common.GetTeamColor(GetPlayer().GetInfo().teamID);
        }

        // Holds the foot and forward ray hits from PaintFeet.
        int handHitCount = 0;

        // paint feet
        handHitCount += PaintFeet(4);

        readyForSound = Time.time - _lastFootPaintSoundTime > _paintSoundCooldownTime;
        moveFarEnough = (GetPhysics().transform.position - _prevBodyPos).magnitude > _minPaintSoundMovePos;
        if (handHitCount > 0 && readyForSound && moveFarEnough)
        {
            GameSounds.PostEvent(GameSound.SFX_Mode_PaintFloor, GetPhysics().gameObject);
            _lastFootPaintSoundTime = Time.time;
            _prevBodyPos = GetPhysics().transform.position;
        }

        if (hitCount + handHitCount > 0)
        {
            GetPlayer().GetInfo().UpdateStat(GameStats.PaintUsed, Time.deltaTime);
        }
    }

    private int PaintFeet(int paintSize)
    {
        int hitCount = 0;

        if (GetPhysics())
        {
            Vector3 forward = GetPhysics().transform.forward;
            Vector3 right = GetPhysics().transform.right;
            Vector3 paintOrigin = GetPhysics().transform.position + Vector3.up * 0.3f;
            // Each foot ray is 60% straight down plus 40% toward one horizontal diagonal of the
            // body.
            _feetPaintDirs[0] = Vector3.down * 0.6f + (forward + right).normalized * 0.4f;
            _feetPaintDirs[1] = Vector3.down * 0.6f + (forward - right).normalized * 0.4f;
            _feetPaintDirs[2] = Vector3.down * 0.6f + (-forward + right).normalized * 0.4f;
            _feetPaintDirs[3] = Vector3.down * 0.6f + (-forward - right).normalized * 0.4f;

            // shuffle who casts first, to get better accuracy when shots are close to one another
            bool frameFirst = Time.frameCount % 2 == 0;
            for (int i = 0; i < _feetPaintDirs.Length; i++)
            {
                bool evenCast = i % 2 == 0;
                if ((frameFirst && evenCast) || (!frameFirst && !evenCast))
                {
                    hitCount += PaintRay(paintOrigin, _feetPaintDirs[i], paintSize, Tweakables.GameModes.paintHitMaxDistance);
                }
            }

            // Forward ray from just above the body's base, cast on every call rather than on
            // alternate frames.
            Vector3 tieOrigin = GetPhysics().transform.position + Vector3.up * 0.17f;
            hitCount += PaintRay(tieOrigin, forward, paintSize, Tweakables.GameModes.paintHitMaxDistance);
        }

        return hitCount;
    }

    private void OnDrawGizmos()
    {
        // Lines start 0.1 above each object, so they show ray directions rather than the exact
        // cast origins.
        Vector3 paintOrigin = transform.position + Vector3.up * 0.1f;
        for (int i = 0; i < _facePaintDirs.Length; i++)
        {
            Gizmos.DrawLine(paintOrigin, paintOrigin + _facePaintDirs[i]);
        }

        paintOrigin = GetPhysics().transform.position + Vector3.up * 0.1f;
        for (int i = 0; i < _feetPaintDirs.Length; i++)
        {
            Gizmos.DrawLine(paintOrigin, paintOrigin + _feetPaintDirs[i]);
        }

    }

    private int PaintRay(Vector3 origin, Vector3 direction, int size, float distance)
    {
        // Uses the tweakable paint layer mask and ignores triggers; the result is capped at the
        // buffer length of 10.
        int hitCount = Physics.RaycastNonAlloc(origin, direction, _rayHits, distance, (int)Tweakables.GameModes.paintCollisionLayer, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hitCount; i++)
        {
            // Each hit is painted at the given size in the player's team colour.
            PaintManager.PaintRenderer(_rayHits[i].transform, _rayHits[i], size, GetPlayer().GetInfo().teamID);
        }
        return hitCount;
    }

    private void OnDestroy()
    {
        // Turns off the spray emission that Start and Update enabled.
        for (int i = 0; i < _sprayVFXs.Length; i++)
        {
            var emission = _sprayVFXs[i].emission;
            emission.enabled = false;
        }
    }
}
