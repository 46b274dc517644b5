/*
 * Ties one character's info, physics, input, hats, carried flag, hat coins and facial blend shapes
 * into a single component. Physics is found lazily in the parent chain and anchors most other
 * lookups. Awake moves every HatTag into a separate cache object, and SetHat later moves one of
 * them onto the head collider. Eye-blend requests on a lens drive a short lerp, and a looping
 * blink runs only while no request or lerp is active. Awake must fill the hat pose map before
 * OnEnable calls SetHat, and Start must cache bone tags and the coin collector before
 * GetBoneLocationTag and GetCoinCollector are used.
 */
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Equality and hashing both use the Unity instance ID, so two references compare equal only when
/// they are the same component object.
/// </summary>
public class Player : Actor, IPlayerPart, IEquatable<Player>
{
	/// <summary>
	/// The callbacks start as empty lambdas, so they can be invoked without a null check.
	/// </summary>
	public Action<Player> OnScoreChangedCallback = a => {};
	public Action<Player> OnDamageRatingChangedCallback = a => {};

	[SerializeField] private PlayerInfo _info = null;

	protected bool _hasPhysics = false;
	protected PlayerPhysics _physics = null;

	private bool _hasInput = false;
	private PlayerInput _playerInput = null;

	private bool _hasManualInput = false;

	private bool _hasPlayerPayload = false;
	private PlayerPayload _playerPayload = null;

	private CoinCollector _coinCollector = null;

	[SerializeField] private int _defaultPlayerScore = 0;
	[SerializeField] private float _maxDamage = 200;
	private float _damageRating = 0;

	private bool _hasCarryingFlag = false;
	private Flag _carryingFlag = null;
	/// <summary>
	/// Set by CaptureFlag; DropFlag subtracts it from Time.time to get how long the flag was
	/// carried.
	/// </summary>
	private float _itemPickupTime = 0;

	// Face
	[Header("Body/Face")]
	[SerializeField] private SkinnedMeshRenderer _playerMeshRenderer = null;
	/// <summary>
	/// OnEnable subscribes OnChangeEyeBlend to this lens's evaluation, and BlinkRoutine skips
	/// blinking while the lens holds any request.
	/// </summary>
	public LensManager<float> eyeBlendLens = new LensManager<float>(requests => LensUtils.Min(requests, 1));
	/// <summary>
	/// Each wait between blinks is drawn at random from 3.5 to 4.5 seconds.
	/// </summary>
	private FloatRange _blinkIntervalRange = new FloatRange(3.5f, 4.5f);
	// Eye Blend
	private bool _hasMouthBlend = false;
	private bool _hasEyeBlend = false;
	[SerializeField] private float _overrideEyeBlendTime = .2f;
	/// <summary>
	/// Non-null while a lerp is running; BlinkRoutine checks it so a blink never overwrites a lerp
	/// in progress.
	/// </summary>
	private Coroutine _changeEyeBlendRoutine = null;
	// Blinking
	[SerializeField] private float _blinkTime = .15f;

	// Hats
	public struct HatPose
	{
		/// <summary>
		/// Captured in Awake while the hat is still under its authored parent; SetHat reapplies
		/// these local values after moving the hat onto the head bone.
		/// </summary>
		public HatTag	hatTag;
		public Vector3 	localPosition;
		public Quaternion	localRotation;
		public Vector3 	localScale;

		public HatPose(HatTag inHatTag)
		{
			hatTag = inHatTag;
			localPosition = inHatTag.transform.localPosition;
			localRotation = inHatTag.transform.localRotation;
			localScale = inHatTag.transform.localScale;
		}
	}
	
	private HatTag[] _hatTags = null;
	/// <summary>
	/// Keyed by the cast hat type, so two HatTags with the same type would make Dictionary.Add
	/// throw in Awake.
	/// </summary>
	private Dictionary<int, HatPose> _hatPoseMap = new Dictionary<int, HatPose>();

	/// <summary>
	/// Holds the hats that are not being worn; created in Awake and destroyed in OnDestroy.
	/// </summary>
	private Transform _hatCache = null;
	private List<HatTag>	_activeHats = new List<HatTag>();

	// Cached ball tracking bones
	private BoneLocationTag[] _boneLocationTags = null;

	/// <summary>
	/// Reused as the out target of NavMesh.SamplePosition.
	/// </summary>
	private NavMeshHit _navHit = default(NavMeshHit);

	// Coin Gain/Loss
	public Action<Player> OnCoinsChanged = a => {};
	/// <summary>
	/// Spawned on the first coin change and recycled in OnDestroy.
	/// </summary>
	private WidgetHatCoins _hatCoinWidget = null;

	public PlayerInfo GetInfo()
	{
		return _info;
	}
	
	public bool HasPhysics()
	{
		return _hasPhysics;
	}

	/// <summary>
	/// Searches this object and its parents. While nothing is found the flag stays false, so every
	/// later call searches again.
	/// </summary>
	public PlayerPhysics GetPhysics()
	{
		if(!_hasPhysics)
		{
			_physics = GetComponentInParent<PlayerPhysics>();

			_hasPhysics = _physics != null;
		}

		return _physics;
	}

	public bool HasInput()
	{
		return _hasInput;
	}

	public PlayerInput GetInput()
	{
		return _playerInput;
	}

	public bool HasManualInput()
	{
		return _hasManualInput;
	}

	public PlayerManualInput GetManualInput()
	{
		return _playerInput as PlayerManualInput;
	}

	/// <summary>
	/// The manual flag is true only when the input is a PlayerManualInput or a subclass of it.
	/// </summary>
	public void SetInput(PlayerInput playerInput)
	{
		_playerInput = playerInput;

		_hasInput = _playerInput != null;
		_hasManualInput = _playerInput as PlayerManualInput != null;
	}

	/// <summary>
	/// Searches under the physics object, so it depends on GetPhysics finding one.
	/// </summary>
	public PlayerPayload GetPayload()
	{
		if(!_hasPlayerPayload)
		{
			_playerPayload = GetPhysics().GetComponentInChildren<PlayerPayload>();

			_hasPlayerPayload = _playerPayload != null;
		}

		return _playerPayload;
	}

	public CoinCollector GetCoinCollector()
	{
		return _coinCollector;
	}

	public float GetDamageRating()
	{
		return _damageRating;
	}

	public float maxDamage { get { return _maxDamage; } }

	public bool HasCarryingFlag()
	{
		return _hasCarryingFlag;
	}

	public Flag GetCarriedFlag()
	{
		return _carryingFlag;
	}

	public SkinnedMeshRenderer GetSkinnedMeshRenderer()
	{
		return _playerMeshRenderer;
	}

	public bool HasMouthBlend()
	{
		return _hasMouthBlend;
	}

	public bool HasEyeBlend()
	{
		return _hasEyeBlend;
	}

	/// <summary>
	/// The listed characters swap eye and mouth slots: Scout uses eye 0 and mouth 1, while other
	/// characters use eye 1 and mouth 0 (see GetMouthBlendIndex).
	/// </summary>
	public int GetEyeBlendIndex()
	{
		switch(GetInfo().skinData.GetCharacter())
		{
			case CharacterType.Scout:
			case CharacterType.Jaws:
			case CharacterType.BonBon:
            case CharacterType.Dirk:
                return 0;
			default:
				return 1;
		}
	}

	public int GetMouthBlendIndex()
	{
		switch(GetInfo().skinData.GetCharacter())
		{
			case CharacterType.Scout:
			case CharacterType.Jaws:
			case CharacterType.BonBon:
            case CharacterType.Dirk:
                return 1;
			default:
				return 0;
		}
	}
    
	private HatTag[] GetHatTags()
	{
		if(_hatTags == null)
		{
			// Passing true includes inactive children, so hats that start hidden are still found.
			_hatTags = GetComponentsInChildren<HatTag>(true);
		}

		return _hatTags;
	}

	public Transform GetHatCache()
	{
		return _hatCache;
	}

	public List<HatTag> GetActiveHats()
	{
		return _activeHats;
	}

	public Player GetPlayer()
	{
		return this;
	}

	protected override void Awake ()
	{
		base.Awake();

		// Create the hat cache
		_hatCache = new GameObject(gameObject.name + "_HatCache").transform;
		// The cache is parented to the physics object's parent, so it sits beside the physics root
		// rather than under it.
		_hatCache.SetParent(GetPhysics().transform.parent);

		// Cache the hats, init the map with inactive data, & put them in the cache
		for(int i = 0; i < GetHatTags().Length; i++)
		{
			HatTag hatTag = GetHatTags()[i];

			// The pose is captured before SetParent. SetParent keeps world placement by default
			// and so changes the local values.
			_hatPoseMap.Add((int)hatTag.hatType, new HatPose(hatTag));
			hatTag.transform.SetParent(_hatCache);
			hatTag.gameObject.SetActive(false);
		}
	}

	public void Start()
	{
		// Cache bone location tags
		_boneLocationTags = GetPhysics().GetComponentsInChildren<BoneLocationTag>(true);

		_coinCollector = GetPhysics().GetComponentInChildren<CoinCollector>(true);

		ResetToDefaultScore();

		// A blend exists only when its index is below blendShapeCount. A default character with
		// one blend shape gets mouth index 0, so a mouth blend, and eye index 1, so no eye blend
		// and no blink loop.
		if(GetSkinnedMeshRenderer().sharedMesh)
		{
			_hasEyeBlend = GetSkinnedMeshRenderer().sharedMesh.blendShapeCount > GetEyeBlendIndex();
			_hasMouthBlend = GetSkinnedMeshRenderer().sharedMesh.blendShapeCount > GetMouthBlendIndex();

			if(HasEyeBlend())
			{
				StartCoroutine(BlinkRoutine());
			}
		}
	}

	/// <summary>
	/// The hat stored in the info is re-applied every time the component is enabled.
	/// </summary>
	protected override void OnEnable ()
	{
		base.OnEnable();

		eyeBlendLens.evaluateCallback += OnChangeEyeBlend;

		SetHat(_info.hat);

		// On the first enable Start has not run yet, so this flag is still false and Start starts
		// the blink loop; this branch covers later re-enables.
		if(HasEyeBlend())
		{
			StartCoroutine(BlinkRoutine());
		}
	}

	/// <summary>
	/// The material is always replaced, but the skin data is stored only when info exists.
	/// </summary>
	public void SetSkin(SkinType skinType)
	{
		SkinData skinData = PlayerManager.GetSkinData(skinType);

		// Check to make sure player has info, some characters exist without info
		if(_info)
		{
			_info.skinData = skinData;
		}

		GetSkinnedMeshRenderer().sharedMaterial = skinData.GetMaterial();
	}

	/// <summary>
	/// Returns false, leaving a default pose, when no HatTag of that type was cached.
	/// </summary>
	public bool GetHatPose(HatType hatType, ref HatPose hatPose)
	{
		return _hatPoseMap.TryGetValue((int)hatType, out hatPose);
	}

	/// <summary>
	/// A valid save records the new hat. The currently worn hat of the info's type goes back to the
	/// cache, and the new type is stored. If a pose exists, the hat is placed on the head collider.
	/// HatType.None, or any type with no tag, leaves the head bare. Without info no old hat is
	/// removed.
	/// </summary>
	public void SetHat(HatType hatType)
	{
		if(_info)
		{
			PlayerSave saveData = _info.saveData;

			if(PlayerSave.IsValid(saveData))
			{
				saveData.lastWornHat = hatType;
				saveData.SetHatWorn(hatType);
			}

			HatType activeHatType = _info.hat;

			// If the current player is wearing a hat
			if(activeHatType != HatType.None)
			{
				for(int i = 0; i < _activeHats.Count; i++)
				{
					if(_activeHats[i].hatType == activeHatType)
					{
						_activeHats[i].gameObject.SetActive(false);
						_activeHats[i].transform.SetParent(_hatCache);

						_activeHats.RemoveAt	(	i	);
						i--;
						break;
					}
				}
			}

			_info.hat = hatType;
		}

		HatPose hatPose = new HatPose();
		if(_hatPoseMap.TryGetValue((int)hatType, out hatPose))
		{
			// Set the active hat
			Transform headBone = GetPhysics().GetSausage().GetHeadCollider().transform;
			HatTag			nextHat		= hatPose.hatTag;
			nextHat.transform.SetParent(headBone);
			nextHat.transform.localPosition = hatPose.localPosition;
			nextHat.transform.localRotation = hatPose.localRotation;
			nextHat.transform.localScale = hatPose.localScale;
			nextHat.gameObject.SetActive(true);

			// Make sure that we can equip hats (training lab hack)
			if(GetInfo() && GetInfo().teamID != TeamID.None)
			{
				nextHat.SetTeam(GetInfo().teamID);
			}

			_activeHats.Add(nextHat);
		}
	}

	/// <summary>
	/// These ContextMenu entries let the Unity editor grant coins for testing, with no source
	/// transform.
	/// </summary>
	[ContextMenu("Add 5 Coins")]
	void Add5CoinTest()
	{
		ChangeHatCoinsFast(5, null);
	}

	[ContextMenu("Add 10 Coins")]
	void Add10CoinTest()
	{
		ChangeHatCoinsFast(10, null);
	}

	[ContextMenu("Add 25 Coins")]
	void Add25CoinTest()
	{
		ChangeHatCoinsFast(25, null);
	}

	[ContextMenu("Add 50 Coins")]
	void Add50CoinTest()
	{
		ChangeHatCoinsFast(50, null);
	}

	/// <summary>
	/// Slow and fast differ only in the flag passed to the widget's ChangeCoins animation.
	/// </summary>
	public Coroutine ChangeHatCoinsSlow(int numCoins, Transform coinSource = null)
	{
		return ChangeHatCoins(numCoins, false, coinSource);
	}

	public Coroutine ChangeHatCoinsFast(int numCoins, Transform coinSource = null)
	{
		return ChangeHatCoins(numCoins, true, coinSource);
	}

	/// <summary>
	/// Does nothing and returns null without save data. Otherwise it starts the widget animation
	/// and returns that coroutine.
	/// </summary>
	Coroutine ChangeHatCoins(int numCoins, bool fast, Transform coinSource)
	{
		if(GetInfo().saveData)
		{
			// Lazy Init
			if(this._hatCoinWidget == null)
			{
				Tweakables.UI.hatCoinsPrefab.gameObject.SetActive(false);
				this._hatCoinWidget = ObjectPoolExtensions.Spawn(Tweakables.UI.hatCoinsPrefab, UIManager.GetWorldUICanvas().transform);
				// The widget starts at zero scale.
				this._hatCoinWidget.transform.localScale = Vector3.zero;
				this._hatCoinWidget.SetPlayer(this);
			}

			int newCoinCount	=	GetInfo().saveData.hatCoins;

			// Make sure we never go negative
			numCoins = Mathf.Max(-GetInfo().saveData.hatCoins, numCoins);

			// Do the pretty
			Coroutine routine	=	this._hatCoinWidget.ChangeCoins(numCoins, fast, coinSource);

			// Actual change
			GetInfo().saveData.hatCoins += numCoins;

			// Some internal save stat updates
			if(newCoinCount < 100 && GetInfo().saveData.hatCoins >= 100)
			{
				PlatformServices.GetGameSave().UpdateStat(GameStats.Hold100Coins, 1);
			}

			this.OnCoinsChanged(this);

			return routine;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// The new info's stored hat is shown at once.
	/// </summary>
	public void SetInfo(PlayerInfo info)
	{
		_info = info;
		SetHat(_info.hat);
	}

	/// <summary>
	/// The callback fires only when the score actually changes.
	/// </summary>
	public void ResetToDefaultScore()
	{
		if(_info && _info.score != _defaultPlayerScore)
		{
			_info.score = _defaultPlayerScore;
			OnScoreChangedCallback(this);
		}
	}

	/// <summary>
	/// A zero change returns before any callback. Other changes are also added to the team if one
	/// exists, and only a positive change on a human player vibrates the controller.
	/// </summary>
	public void ChangeScore(int inScoreChange)
	{
		if(inScoreChange == 0) return;

		GetInfo().score += inScoreChange;
		OnScoreChangedCallback(this);

		Team team = GameManager.GetTeam(GetInfo().teamID);
		if(team)
		{
			team.ChangeScore(inScoreChange);
		}

		// Controller rumble
		if(inScoreChange > 0 && GetInfo().IsHuman())
		{
			Tweakables.Player.scoreVibration.inputDevice = GetInfo().inputDevice;
			Vibrator.instance.Vibrate(Tweakables.Player.scoreVibration);
		}
	}

	public Coroutine MovePlayerToListenPose(PlayerNPCInput npc)
	{
		return StartCoroutine(MovePlayerToListenPoseRoutine(npc));
	}

	private IEnumerator MovePlayerToListenPoseRoutine(PlayerNPCInput npc)
	{
		Vector3? playerTargetPos = null;

		QuestLocationTag locationTag = npc.GetLocationTag();
		if(locationTag)
		{
			// First, find out where this player is assigned
			QuestSubLocation questSubLocation = (QuestSubLocation)System.Enum.Parse(typeof(QuestSubLocation), "Player" + (GetInfo().playerNumber + 1));
			QuestSubLocationTag questSubLocationTag = locationTag.GetSubLocationTag(questSubLocation);
			if(questSubLocationTag)
			{
				playerTargetPos = questSubLocationTag.transform.position;
			}
		}
		
		// Second, default answer
		if(playerTargetPos == null)
		{
			// Fallback spot: two units in front of the NPC and one unit to its left.
			playerTargetPos = npc.transform.position + npc.transform.forward * 2 + (-npc.transform.right);
		}

		Gizmos.color = Color.red;
		GizmosImmediate.DrawSphere(playerTargetPos.Value, .1f, "TargetPos", 3);

		// If no NavMesh point lies within 5 units, the raw target is kept.
		if(NavMesh.SamplePosition(playerTargetPos.Value, out _navHit, 5, NavMesh.AllAreas))
		{
			playerTargetPos = _navHit.position;

			Gizmos.color = Color.green;
			GizmosImmediate.DrawSphere(playerTargetPos.Value, .1f, "ResampledTargetPos", 3);
		}

		// If we're not close, move the player to the right spot
		if(Vector3.Distance(GetPhysics().transform.position, playerTargetPos.Value) > 	PlayerNPCInput.MaxDistToReachTarget)
		{
			// Record who was controlling this player earlier
			bool wasHuman 			= GetInfo().IsHuman();
			var fullControlLens		= GetInput().fullControlLens;
			var topControlLens 		= GetInput().topControlLens;
			var bottomControlLens	= GetInput().bottomControlLens;
			var flipSticksLens 		= GetInput().flipSticksLens;

			// Remove that input while the player is moving
			Destroy(GetInput());

			// Add an NPC input, moving to the location
			PlayerNPCInput tempNPCInput = GetPhysics().AddComponent<PlayerNPCInput>();
			yield return tempNPCInput.GoToPosition(playerTargetPos.Value);

			// Ease towards the npc
			Vector3 lookAtPos = npc.transform.position;
			if(npc.GetSubLocationTag())
			{
				lookAtPos = npc.GetSubLocationTag().transform.position;
			}
			Vector3 lookDirection = (lookAtPos - tempNPCInput.transform.position).SetY(0);
			yield return tempNPCInput.TweenLookDirection(lookDirection);

			// Kill the NPC system
			Destroy(tempNPCInput);

			// Repair the user's ability to control the player
			PlayerInput restoredPlayerInput = wasHuman	?	(PlayerInput)	GetPhysics().AddComponent<PlayerManualInput>() 
														:	(PlayerInput)	GetPhysics().AddComponent<PlayerAIOverworld>();
			restoredPlayerInput.fullControlLens 	= 	fullControlLens;
			restoredPlayerInput.topControlLens 		= 	topControlLens;
			restoredPlayerInput.bottomControlLens 	= 	bottomControlLens;
			restoredPlayerInput.flipSticksLens 		= 	flipSticksLens;
		}
	}

	/// <summary>
	/// Returns false if a flag is already held. On success it listens for actor-killed events, so
	/// DropFlag runs if the carried flag itself is killed.
	/// </summary>
	public bool CaptureFlag(Flag flag)
	{
		// You can't pick up a flag if you're already carrying one
		if(!_hasCarryingFlag)
		{
			_itemPickupTime = Time.time;
			_hasCarryingFlag = true;
			_carryingFlag = flag;

			GameEvents.AddListener<GameEventActorKilled>(OnActorDestroyed);

			if(GetInfo().HasInputDevice())
			{
				Tweakables.Player.pickupVibration.inputDevice = GetInfo().inputDevice;
				Vibrator.instance.Vibrate(Tweakables.Player.pickupVibration);
			}

			// The flag is parented to the middle spine bone using the flag's own rotation and
			// position offsets.
			Transform flagPole = BoneLocationUtils.GetBoneTagInChildren(GetPhysics().transform, BoneLocation.SpineMiddle).transform;
			if(flagPole)
			{
				flag.transform.SetParent(flagPole);
				flag.transform.localRotation = flag.GetParentRotationOffset();
				flag.transform.localPosition = flag.GetParentPositionOffset();
			}
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Expects a carried flag. It undoes CaptureFlag, including removing the listener, and records
	/// stats.
	/// </summary>
	public void DropFlag()
	{
		if(_carryingFlag.isActiveAndEnabled)
		{
			_carryingFlag.OnDrop();
		}

		float timeCarryingFlag = Time.time - _itemPickupTime;
		// Truncates to two decimals: 3.4567 seconds gives floor(345.67) = 345, which is 3.45.
		timeCarryingFlag = Mathf.FloorToInt(timeCarryingFlag * 100.0f) / 100.0f;

		GetInfo().UpdateStat(GameStats.TimeCarryingFlag, timeCarryingFlag);
		GetInfo().UpdateStat(GameStats.FlagsDropped, 1);

		_hasCarryingFlag = false;
		_carryingFlag = null;

		GameEvents.RemoveListener<GameEventActorKilled>(OnActorDestroyed);
	}

	/// <summary>
	/// Linear search over the tags cached in Start, returning the first match or null.
	/// </summary>
	public BoneLocationTag GetBoneLocationTag(BoneLocation boneLocation)
	{
		for(int i = 0; i < _boneLocationTags.Length; i++)
		{
			if(_boneLocationTags[i].boneLocation == boneLocation)
			{
				return _boneLocationTags[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Any running lerp is stopped so only one routine writes the weight; the new lerp starts from
	/// the current weight.
	/// </summary>
	private void OnChangeEyeBlend(float eyeBlend)
	{
		if(HasEyeBlend())
		{
			if(_changeEyeBlendRoutine != null)
			{
				StopCoroutine(_changeEyeBlendRoutine);
			}
			_changeEyeBlendRoutine = StartCoroutine(ChangeEyeBlendRoutine(eyeBlend));
		}
	}

	/// <summary>
	/// With a duration of 0.2 and frames of 0.05 this takes four steps. The last timer can pass the
	/// duration, but Mathf.Lerp clamps t to 1.
	/// </summary>
	IEnumerator ChangeEyeBlendRoutine(float endBlend)
	{
		float startBlend = GetSkinnedMeshRenderer().GetBlendShapeWeight(GetEyeBlendIndex());

		float timer = 0f;
		while(timer < _overrideEyeBlendTime)
		{
			timer += Time.deltaTime;

			float eyeBlendWeight = Mathf.Lerp(startBlend, endBlend, timer / _overrideEyeBlendTime);

			if(HasEyeBlend())
			{
				GetSkinnedMeshRenderer().SetBlendShapeWeight(GetEyeBlendIndex(), eyeBlendWeight);
			}

			yield return null;
		}

		_changeEyeBlendRoutine = null;
	}

	private IEnumerator BlinkRoutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(_blinkIntervalRange.Random);

			//do not blink if eye blend is overridden
#pragma warning disable RECS0029 // Warns about property or indexer setters and event adders or removers that do not use the value parameter
			if (eyeBlendLens.GetRequestCount() == 0 && _changeEyeBlendRoutine == null)
			{
				// do the blinking
				float timer = 0f;

				while (timer < _blinkTime)
				{
					timer += Time.deltaTime;

					// A half sine wave takes the weight from 0 up to 100 and back over _blinkTime;
					// at 0.075 of 0.15 seconds it peaks at 100.
					float eyeBlendWeight = Mathf.Sin(timer / _blinkTime * Mathf.PI) * 100;

					GetSkinnedMeshRenderer().SetBlendShapeWeight(GetEyeBlendIndex(), eyeBlendWeight);

					yield return null;
				}
			}
		}
	}

	private void OnActorDestroyed(GameEventActorKilled inEvent)
	{
		Actor destroyedActor = inEvent.GetActor();

		// Reacts only to the death of the flag this player carries.
		if(_hasCarryingFlag && _carryingFlag == destroyedActor)
		{
			DropFlag();
		}
	}

	// Overridden from base implementation
	public override void Kill(bool spawnVFX = true)
	{
		if(GetInfo().HasInputDevice())
		{
			Tweakables.Player.deathRattle.inputDevice = GetInfo().inputDevice;
			Vibrator.instance.Vibrate(Tweakables.Player.deathRattle);
		}

		// Spawn death effect
		if(spawnVFX)
		{
			ObjectPoolExtensions.Spawn(Tweakables.VFX.genericExplosion, ObjectPool.instance.transform, transform.position + (transform.up * .5f));
			GameSounds.PostEvent(GameSound.SFX_Misc_SmokePoof, gameObject);
		}

		// Stop interacting
		if(HasManualInput())
		{
			GetManualInput().SetInteracting(false);
			GetManualInput().DeselectInteract();
		}

		// Log who killed me
		GetInfo().UpdateStat(GameStats.Deaths, 1);
		if(GetPhysics().lastDashHitter)
		{
			GetPhysics().lastDashHitter.GetInfo().UpdateStat(GameStats.DashKills, 1);
		}
		else if(GetPhysics().lastPoundHitter)
		{
			GetPhysics().lastPoundHitter.GetInfo().UpdateStat(GameStats.PoundKills, 1);
		}
		else
		{
			GetInfo().UpdateStat(GameStats.Suicides, 1);
		}

		// Drop flag 
		if(_hasCarryingFlag)
		{
			DropFlag();
		}

		// Recycle active Respawn bubble
		PlayerRespawnState respawnState = GetPhysics().GetState<PlayerRespawnState>();
		if(respawnState.GetBubble())
		{
			ObjectPoolExtensions.Recycle(respawnState.GetBubble());
		}

		GetPhysics().gameObject.SetActive(false);

		ClearRegistration();

		// Notify that we're destroyed
		if(GameEvents.DoesExist())
		{
			GameEvents.Dispatch(GameEventActorKilled.Create(this));
			GameEvents.Dispatch(GameEventPlayerKilled.Create(this));
		}
	}

	/// <summary>
	/// Each manager is checked for existence first, so deregistration also works while scenes tear
	/// down.
	/// </summary>
	protected override void ClearRegistration()
	{
		if(GameManager.DoesExist())						GameManager.DeregisterActor(this);
		if(CameraManager.DoesExist()) 					CameraManager.DeregisterFollowTarget(transform);
		if(ScoreManager.DoesExist())					ScoreManager.DeregisterPlayer(this);
		if(PlayerManager.DoesExist())					PlayerManager.DeregisterSpawnedPlayer(this);
		if(UIManager.DoesExist())						UIManager.GetPanel<PanelGameNotifications>().DeregisterPlayer(this);
	}

	/// <summary>
	/// Undoes the OnEnable subscription and clears the lerp handle so the blink loop is not left
	/// blocked.
	/// </summary>
	private void OnDisable()
	{
		_changeEyeBlendRoutine = null;
		eyeBlendLens.evaluateCallback -= OnChangeEyeBlend;
	}

	// Cleanup
	private void OnDestroy()
	{
		if(_hatCache)
		{
			Destroy(_hatCache.gameObject);
		}

		// Recycle an active respawn bubble, if one exists
		if(GetPhysics() && GetPhysics().GetState<PlayerRespawnState>() && GetPhysics().GetState<PlayerRespawnState>().GetBubble())
		{
			ObjectPoolExtensions.Recycle(GetPhysics().GetState<PlayerRespawnState>().GetBubble());
		}

		if(_hatCoinWidget != null)
		{
			ObjectPoolExtensions.Recycle(_hatCoinWidget);
		}

		if(!_hasQuit)
		{
			// Notify that we're destroyed
			if(GameEvents.DoesExist())
			{
				GameEvents.Dispatch(GameEventPlayerDestroyed.Create(this));
			}

			ClearRegistration();
		}
	}

	public bool Equals (Player other)
	{
		if(other == null)
		{
			return false;
		}
		else
		{
			return GetInstanceID() == other.GetInstanceID();
		}
	}
	
	public override int GetHashCode()
	{
		return GetInstanceID().GetHashCode();
	}
}
