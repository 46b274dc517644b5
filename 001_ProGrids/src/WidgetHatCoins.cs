/*
 * Shows a coin count floating beside a player and animates coins flying into or out of a row of
 * slots. SetPlayer must run before ChangeCoins, which reads the player's saved coin count and
 * either starts ChangeCoinsRoutine or, if one is already running, adds to the shared
 * _totalCoinChange that the routine's loop picks up. Each coin runs its own ChangeCoinRoutine and
 * each floating label its own ShowTextRoutine; once a batch settles, HideRoutine shrinks and
 * deactivates the widget. FixedUpdate separately tilts the coin row against recent movement, and
 * OnEnable/OnDisable recycle leftovers and reset the shared state.
 */
#pragma warning disable 0108

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;

using UnityEngine.UI;

public class WidgetHatCoins : WidgetFollowTarget {
   [SerializeField]
   private Transform _coinRoot;

   private ScaleTween _coinRootTween;

   [SerializeField]
   private GameObject _coinTemplate;

   [SerializeField]
   private Transform[] _coinSlots;

   [SerializeField]
   private TextMeshProUGUI _plusTotalText;

   [SerializeField]
   private ScaleTween _plusTotalTween;

   [SerializeField]
   private GameObject _plusOneTemplate;

   [SerializeField]
   private CameraDistanceScale _distanceScaler;

   [SerializeField]
   private float _coinLeanForce = 0.5f;

   [SerializeField]
   private int _numRecentPoses = 4;

   private Quaternion _coinRootInitRot = Quaternion.identity;

   /// <summary>
   /// Positions sampled once per FixedUpdate, oldest first, trimmed to at most _numRecentPoses
   /// entries.
   /// </summary>
   private List<Vector3> _recentPoses = new List<Vector3>();

   /// <summary>
   /// Spawned coins, including those left resting in slots; OnEnable recycles whatever is still
   /// listed.
   /// </summary>
   private List<ScaleTween> _spawnedCoins = new List<ScaleTween>();
   /// <summary>
   /// Labels still in flight; each ShowTextRoutine removes and recycles its own when it ends.
   /// </summary>
   private List<TextMeshProUGUI> _spawnedPlusOnes = new List<TextMeshProUGUI>();

   private Vector3 _plusOneSpawnOffset = new Vector3(0.424f, 0.199f, 0.019f);

   [SerializeField]
   private float _spawnOffsetDist = 0.1f;
   [SerializeField]
   private float _showPlusOneTime = 0.25f;
   [SerializeField]
   private float _plusOneYOffset = 0.8f;

   /// <summary>
   /// Follow offset captured in Awake so OnEnable can undo the changes HideRoutine makes to
   /// _offset.
   /// </summary>
   private Vector3 _initOffset = Vector3.zero;

   [SerializeField]
   private AnimationCurve _changeCoinTimeCurve = new AnimationCurve();
   [SerializeField]
   private AnimationCurve _showPlusOneCurve = new AnimationCurve();

   private void Awake() {
      _initOffset = _offset;

      _coinRootInitRot = _coinRoot.localRotation;

      _coinRootTween = _coinRoot.GetComponent<ScaleTween>();
      _coinTemplate.gameObject.SetActive(false);

      for (int i = 0; i < _coinSlots.Length; i++) {
         _coinSlots[i].gameObject.SetActive(false);
      }

      _plusOneTemplate.gameObject.SetActive(false);
   }

   protected override void OnEnable()
   {
      base.OnEnable();
      for (int i = 0; i < _spawnedCoins.Count; i++) {
         _spawnedCoins[i].Recycle();
      }

      for (int i = 0; i < _spawnedPlusOnes.Count; i++) {
         _spawnedPlusOnes[i].Recycle();
      }

      _spawnedCoins.Clear();
      _spawnedPlusOnes.Clear();

      _offset = _initOffset;

      // The distance scaler stays off until ShowRoutine finishes showing.
      _distanceScaler.enabled = false;
   }

   private void FixedUpdate() {
      Vector3 movement = Vector3.zero;

      // Sums the step-to-step displacement up to the current position. With four stored positions
      // p0..p3 and current c, the sum is (c-p3)+(p3-p2)+(p2-p1) = c-p1, which is then divided by
      // 4.
      for (int i = _recentPoses.Count - 1; i > 0; i--) {
         if (i == _recentPoses.Count - 1) {
            movement += transform.position - _recentPoses[i];
         } else {
            movement += _recentPoses[i + 1] - _recentPoses[i];
         }
      }

      if (_numRecentPoses > 0) {
         movement /= _numRecentPoses;
      }

      movement *= _coinLeanForce;

      // The result becomes pitch (from z) and roll (from x) on top of the initial rotation. It is
      // eased at Time.deltaTime * 12, and inside FixedUpdate Time.deltaTime is the fixed timestep.
      movement = CameraManager.instance.transform.TransformDirection(movement);
      //rotate it so it moves relative to camera backwards

      _coinRoot.localRotation = Quaternion.Lerp(_coinRoot.localRotation, Quaternion.Euler(movement.z, 0f, movement.x) * _coinRootInitRot, Time.deltaTime * 12f);
      // Recorded after the tilt, so the current position is compared against the previous samples;
      // removing from the front keeps only the newest ones.
      _recentPoses.Add(transform.position);
      while (_recentPoses.Count > _numRecentPoses) {
         _recentPoses.RemoveAt(0);
      }
   }

   protected override IEnumerator ShowRoutine(bool show, Vector3? startScaleOverride = null) {
      // Starts the show from the current scale, and enables the distance scaler only after the
      // show completes.
      yield return StartCoroutine(base.ShowRoutine(show, transform.localScale));
      if (show) {
         _distanceScaler.enabled = true;
      }
   }

   private Player _player;

   public void SetPlayer(Player player) {
      _player = player;
      SetTarget(player.GetBoneLocationTag(BoneLocation.SpineMiddle).transform, _offset);
   }

   private Coroutine _coinRoutine = null;

   private Coroutine _hideRoutine = null;

   /// <summary>
   /// Absolute number of coins queued for the running batch, including amounts merged in by later
   /// ChangeCoins calls.
   /// </summary>
   private int _totalCoinChange = 0;
   /// <summary>
   /// Direction of the running batch, +1 or -1.
   /// </summary>
   private float _coinChangeSign = 1f;
   /// <summary>
   /// Count on display, seeded from save data and stepped by one as each coin lands; it never
   /// writes back to save data.
   /// </summary>
   private int _cachedCoinCount;

   public Coroutine ChangeCoins(int numCoins, bool fast, Transform coinSource = null) {
      gameObject.SetActive(true);

      // Cancels a hide in progress. Toggling active runs OnDisable and then OnEnable, which stop
      // every coroutine, clear the counters and recycle spawned coins and labels.
      if (_hideRoutine != null) {
         StopCoroutine(_hideRoutine);
         _hideRoutine = null;
         gameObject.SetActive(false);
         gameObject.SetActive(true);
      }

      // A request in the opposite direction abandons the current batch loop; coin routines it
      // already started keep running.
      if (_totalCoinChange != 0 && (Mathf.Sign(numCoins) != _coinChangeSign)) {
         Debug.LogWarning("Somehow started losing coins during giving coins. Should be impossible.");
         if (_coinRoutine != null) {
            StopCoroutine(_coinRoutine);
            _coinRoutine = null;
         }
         _totalCoinChange = 0;
      }

      // Mathf.Sign treats zero as positive, so 0 counts as adding. While a batch runs, only the
      // amount is merged and the existing coroutine is returned, so callers can wait on the whole
      // batch.
      if (_coinRoutine == null) {
         _cachedCoinCount = _player.GetInfo().saveData.hatCoins;
         _plusTotalText.text = _cachedCoinCount.ToString();
         _coinChangeSign = Mathf.Sign(numCoins);
         _coinRoutine = StartCoroutine(ChangeCoinsRoutine(numCoins, fast, coinSource));
      } else {
         _totalCoinChange += Mathf.Abs(numCoins);
      }
      return _coinRoutine;
   }

   private IEnumerator ChangeCoinsRoutine(int numCoins, bool fast, Transform coinSource) {
      bool isAdding = Mathf.Sign(numCoins) > 0;

      _totalCoinChange += Mathf.Abs(numCoins);

      // When removing, every slot is shown first so coins can fly out of them.
      if (!isAdding) {
         for (int i = 0; i < _coinSlots.Length; i++) {
            _coinSlots[i].gameObject.SetActive(true);
         }
      }

      var scoreWidget = ScoreManager.GetPlayerFollowWidget(_player);
      if (scoreWidget) {
         scoreWidget.Hide();
      }

      yield return new WaitForSeconds(fast ? 0.3f : 0.5f);
      int prevCoinAmount = 0;
      while (true) {
         Coroutine lastPlusOneRoutine = null;
         if (!isAdding) {
            lastPlusOneRoutine = StartCoroutine(ShowTextRoutine("-" + _totalCoinChange, false));
         }

         // Spreads the curve's duration for this call's count over its coins: a curve value of 1.0
         // for 4 coins gives 0.25s each, or 0.125s when fast. Coins merged in later reuse the
         // first call's numCoins.
         float timePerCoin = _changeCoinTimeCurve.Evaluate(Mathf.Abs(numCoins)) / Mathf.Abs(numCoins);
         if (fast) {
            timePerCoin *= 0.5f;
         }
         WaitForSeconds waitBetweenCoins = new WaitForSeconds(timePerCoin);

         for (int i = prevCoinAmount; i < _totalCoinChange; i++) {
            // Adding fills slots from index 0 upward; removing empties them from the last slot
            // down. With 5 slots, removing 2 uses slots 4 and 3.
            int slotIndex = isAdding ? i : (_coinSlots.Length - 1 - i);
            StartCoroutine(ChangeCoinRoutine(slotIndex, timePerCoin, coinSource, isAdding));

            if (isAdding) {
               lastPlusOneRoutine = StartCoroutine(ShowTextRoutine("+1", true));
            }
            yield return waitBetweenCoins;
         }

         prevCoinAmount = _totalCoinChange;

         yield return lastPlusOneRoutine;

         yield return new WaitForSeconds(0.1f);
         GameSounds.PostEvent(GameSound.SFX_Mode_CoinPickup, gameObject);

         yield return _coinRootTween.Play(true);

         // If ChangeCoins merged more coins during this pass, the loop runs again starting at
         // prevCoinAmount.
         if (prevCoinAmount == _totalCoinChange) {
            break;
         }
      }

      _hideRoutine = StartCoroutine(HideRoutine());

      if (scoreWidget) {
         scoreWidget.gameObject.SetActive(true);
      }

      // Cleared so the next ChangeCoins starts a fresh routine instead of merging.
      _totalCoinChange = 0;
      _coinRoutine = null;
   }

   private IEnumerator HideRoutine() {
      Vector3 startScale = transform.localScale;
      Vector3 startOffset = _offset;
      _distanceScaler.enabled = false;

      float timer = 0f;
      while (timer < _showTime) {
         timer += Time.deltaTime;
         float alpha = Tweakables.Common.slowInCurve.Evaluate(timer / _showTime);

         // LerpUnclamped follows slowInCurve without clamping. The offset moves to zero
         // horizontally and keeps 30% of its height.
         transform.localScale = Vector3.LerpUnclamped(startScale, Vector3.zero, alpha);
         _offset = Vector3.Lerp(startOffset, Vector3.zero.SetY(startOffset.y * 0.3f), alpha);

         yield return null;
      }

      // Deactivating runs OnDisable, which stops the remaining coroutines.
      gameObject.SetActive(false);
      _showRoutine = null;
      _hideRoutine = null;
   }

   private IEnumerator ChangeCoinRoutine(int slotIndex, float timePerCoin, Transform coinSource, bool isAdding = true) {
      Vector3 spawnPos = transform.position + (Vector3.up * 3f);
      // The default spawn point is 3 units above the widget, jittered horizontally within
      // _spawnOffsetDist; a coinSource replaces it.
      spawnPos += Random.insideUnitSphere.SetY(0f) * _spawnOffsetDist;

      if (coinSource) {
         spawnPos = coinSource.position;
      }

      var newCoin = _coinTemplate.Spawn(_coinRoot).GetComponent<ScaleTween>();
      newCoin.transform.position = spawnPos;
      newCoin.transform.localScale = _coinTemplate.transform.localScale;
      newCoin.gameObject.SetActive(true);
      _spawnedCoins.Add(newCoin);

      // Out-of-range indices land on the nearest end slot: overflow when adding goes to the last
      // slot, and negative indices go to slot 0.
      int clampedSlotIndex = Mathf.Clamp(slotIndex, 0, _coinSlots.Length - 1);

      // The slot stays hidden because the flying coin takes its place, both when it arrives and
      // when it leaves.
      _coinSlots[clampedSlotIndex].gameObject.SetActive(false);

      if (!isAdding) {
         GameSounds.PostEvent2D(GameSound.SFX_UI_ChangeCoins);
      }

      Vector3 coinStartPos = newCoin.transform.position;
      Quaternion coinStartRot = newCoin.transform.rotation;

      Transform coinEndSlot = _coinSlots[clampedSlotIndex];

      float timer = 0f;
      while (timer < timePerCoin) {
         timer += Time.deltaTime;
         float alpha = timer / timePerCoin;

         // When removing, alpha runs from 1 to 0, so the coin starts at the slot and flies back to
         // the spawn point. Vector3.Lerp clamps, so the final overshooting frame lands exactly on
         // the end.
         if (!isAdding) {
            alpha = 1f - alpha;
         }

         newCoin.transform.position = Vector3.Lerp(coinStartPos, coinEndSlot.position, alpha);
         newCoin.transform.rotation = Quaternion.Lerp(coinStartRot, coinEndSlot.rotation, alpha);

         yield return null;
      }

      if (isAdding) {
         GameSounds.PostEvent2D(GameSound.SFX_UI_ChangeCoins);
      }

      _cachedCoinCount += isAdding ? 1 : -1;

      _plusTotalText.text = _cachedCoinCount.ToString();
      _plusTotalTween.Play(true);

      // Overflow and removed coins are recycled. The others stay under _coinRoot as the visible
      // coin in their slot, with their particles stopped.
      if (slotIndex >= _coinSlots.Length || !isAdding) {
         _spawnedCoins.Remove(newCoin);
         newCoin.Recycle();
      } else {
         newCoin.transform.SetParent(_coinRoot);
         newCoin.GetComponentInChildren<ParticleSystem>().Stop();
      }
   }

   private IEnumerator ShowTextRoutine(string text, bool up) {
      var newPlusOne = _plusOneTemplate.Spawn(transform).GetComponent<TextMeshProUGUI>();
      newPlusOne.text = text;
      newPlusOne.color = up ? Color.white : Color.red;
      newPlusOne.transform.localPosition = _plusOneSpawnOffset;
      // Sideways jitter of up to 0.06 from a sine of game time with a 0.4s period, so labels
      // spawned close together don't stack.
      newPlusOne.transform.localPosition += Vector3.right * Mathf.Sin(Time.time * Mathf.PI * 5f) * 0.06f;
      newPlusOne.transform.localScale = _plusOneTemplate.transform.localScale;
      newPlusOne.gameObject.SetActive(true);
      _spawnedPlusOnes.Add(newPlusOne);

      float plusOneStartLocalY = newPlusOne.transform.localPosition.y;
      float plusOneEndLocalY = plusOneStartLocalY + (up ? _plusOneYOffset : -_plusOneYOffset);

      float showTime = _showPlusOneTime;

      // Falling labels (removals) last twice as long.
      if (!up) {
         showTime *= 2f;
      }

      float timer = 0f;
      while (timer < showTime) {
         timer += Time.deltaTime;
         float alpha = _showPlusOneCurve.Evaluate(timer / showTime);
         newPlusOne.transform.localPosition = newPlusOne.transform.localPosition.SetY(Mathf.Lerp(plusOneStartLocalY, plusOneEndLocalY, alpha));

         yield return null;
      }

      _spawnedPlusOnes.Remove(newPlusOne);
      newPlusOne.Recycle();
   }


   /// <summary>
   /// Spawned coins and labels are left in place here; the next OnEnable recycles them.
   /// </summary>
   protected override void OnDisable()
   {
      base.OnDisable();
      _coinRoutine = null;
      _showRoutine = null;
      _totalCoinChange = 0;
      StopAllCoroutines();
   }
}
