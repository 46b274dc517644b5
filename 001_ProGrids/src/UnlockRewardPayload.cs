/*
 * Holds inspector-assigned scene references for a reward presentation: several root transforms, a
 * loot box animator, particle effects, side stars and a light. Each reference is exposed through a
 * getter. On Awake it caches the loot box's ScaleTween and its starting local scale and rotation,
 * so other code can read the box's original pose. Until Awake runs, those cached getters return
 * null, Vector3.zero and Quaternion.identity.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnlockRewardPayload : EvreNix
{
    [SerializeField]
    private Transform _arenaRoot;
    public Transform GetArenaRoot() { return _arenaRoot; }
    [SerializeField]
    private Transform _playerRoot;
    public Transform GetPlayerRoot() { return _playerRoot; }
    [SerializeField]
    private Transform _cameraRoot;
    public Transform GetCameraRoot() { return _cameraRoot; }
    [SerializeField]
    private Animator _lootBoxAnim;
    public Animator GetLootBoxAnim() {  return _lootBoxAnim; }
    private Vector3 _lootBoxInitScale = Vector3.zero;
    private Quaternion _lootBoxInitLocalRot = Quaternion.identity;
    public Vector3 GetLootBoxInitScale() { return _lootBoxInitScale; }
    public Quaternion GetLootBoxInitLocalRot() { return _lootBoxInitLocalRot; }
    private ScaleTween _lootBoxScaleTween;
    public ScaleTween GetLootBoxScaleTween() {  return _lootBoxScaleTween; }

    [SerializeField]
    private ParticleSystem _smashHitVFX;
    public ParticleSystem GetSmashHitVFX() { return _smashHitVFX; }
    [SerializeField]
    private ParticleSystem[] _lootBoxOpenVFXs;
    public ParticleSystem[] GetLootBoxOpenVFXs() { return _lootBoxOpenVFXs; }
    [SerializeField]
    private Transform[] _sideStars;
    public Transform[] GetSideStars() { return _sideStars; }
    [SerializeField]
    private Transform _light;
    public Transform GetLight() { return _light; }

    private void Awake()
    {
        // Needs _lootBoxAnim to be assigned in the inspector; without it Awake fails before the
        // starting scale and rotation are cached.
        _lootBoxScaleTween = _lootBoxAnim.GetComponent<ScaleTween>();
        _lootBoxInitScale = _lootBoxAnim.transform.localScale;
        _lootBoxInitLocalRot = _lootBoxAnim.transform.localRotation;
    }
}
