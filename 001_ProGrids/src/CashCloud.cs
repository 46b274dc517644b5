/*
 * Moves a cash cloud along a Bezier path in the scene and makes it drop coins while it crosses
 * that path's drop range. On Start it picks a random CashCloudPath, or destroys itself if the
 * scene has none. FollowPathRoutine walks the spline once, waits a cooldown and then starts again
 * from the spline's first point, so the cloud loops for as long as it is enabled. While progress
 * is inside the path's coin drop range, the cloud registers with the camera and game managers and
 * starts DropCoinsRoutine. The two coroutines share _dropCoinsRoutine and _droppingCoins, so only
 * one drop routine runs at a time.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CashCloud : Actor {

	/// <summary>
	/// Holds the coins of the current burst and is cleared when each burst starts.
	/// </summary>
	private List<Coin> _spawningCoins = new List<Coin>();
	private Coroutine _followPathRoutine;
	/// <summary>
	/// Stays true from the start of a burst until its drop cooldown ends, not just while coins are
	/// falling.
	/// </summary>
	private bool _droppingCoins = false;
	private Coroutine _dropCoinsRoutine;
	private Animator _cloudAnimator;

	private WaitForSeconds _waitFollowCooldownTime;
	private WaitForSeconds _waitCoinDropCooldownTime;
	/// <summary>
	/// Yield instructions are cached so the coroutines reuse them instead of allocating new ones on
	/// each wait.
	/// </summary>
	private WaitForSeconds _waitStartShakeTime = new WaitForSeconds(1.3f);
	private WaitForSeconds[] _waitMicroDropOptions = new WaitForSeconds[5];
	private WaitForFixedUpdate _waitFixedUpdate = new WaitForFixedUpdate();

	public bool GetDroppingCoins() {
		return _droppingCoins;
	}

	private void Start() {
		_cloudAnimator = GetComponentInChildren<Animator>();
		_waitFollowCooldownTime = new WaitForSeconds(Tweakables.GameModes.cloudFollowCooldownTime);
		_waitCoinDropCooldownTime = new WaitForSeconds(Tweakables.GameModes.cloudCoinDropCooldownTime);

		for(int waitTimeOptionIndex = 0; waitTimeOptionIndex < _waitMicroDropOptions.Length; ++waitTimeOptionIndex) {
			// The five micro-drop pauses are drawn once here, so the set of pause lengths stays
			// fixed for this cloud's life.
			_waitMicroDropOptions[waitTimeOptionIndex] = new WaitForSeconds(Tweakables.GameModes.cloudCoinMicroDropRange.Random);
		}

		GameManager.RegisterObjectiveActor(this);

		CashCloudPath[] cashCloudPaths = FindObjectsOfType<CashCloudPath>();
		if(cashCloudPaths.Length > 0) {
			FollowPath(cashCloudPaths[Random.Range(0, cashCloudPaths.Length)]);
		} else { 
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Removes the cloud from both the camera follow list and the objective list.
	/// </summary>
	private void UnsubscribeCamera() {
		CameraManager.DeregisterFollowActor(this);
		GameManager.DeregisterObjectiveActor(this);
	}

	/// <summary>
	/// Stopping the running routine first keeps a single path walk active.
	/// </summary>
	public void FollowPath(CashCloudPath inCloudPath) {
		if(_followPathRoutine != null) {
			StopCoroutine(_followPathRoutine);
		}
		_followPathRoutine = StartCoroutine(FollowPathRoutine(inCloudPath));
	}

	private IEnumerator FollowPathRoutine(CashCloudPath inCloudPath) {
		BezierSpline cloudSpline = inCloudPath.bezierSpline;
		transform.position = cloudSpline.GetPoint(0f);

		float percentTraveled = 0f;
		bool cameraFollowing = false;

		// A burst left over from an earlier lap is cancelled before the new lap starts.
		if(_dropCoinsRoutine != null) {
			StopCoroutine(_dropCoinsRoutine);
			_droppingCoins = false;
			_dropCoinsRoutine = null;
		}

		while(percentTraveled < 1f) {
			// Progress advances by spline speed × frame time × cloudSplineDelta; for example 10 ×
			// 0.02 × 0.1 gives 0.02 of the path per target.
			float pathDelta = cloudSpline.GetVelocity(percentTraveled).magnitude * Time.deltaTime * Tweakables.GameModes.cloudSplineDelta;
			Vector3 targetPos = cloudSpline.GetPoint(percentTraveled + pathDelta);
			float moveSpeed = Tweakables.GameModes.cloudMoveSpeed * Time.deltaTime;

			// Steps toward the target by a fixed moveSpeed once per physics tick until it is
			// within one step, then snaps to the target; for example 0.1 × 0.02 moves 0.002 units
			// per step.
			while(Vector3.Distance(transform.position, targetPos) > moveSpeed) {

				//look towards center
				Vector3 cameraPos = CameraManager.instance.transform.position.SetY(transform.position.y);
				// The camera position is flattened to the cloud's height, so the cloud only turns
				// around its vertical axis as it faces the camera.
				rigidbody.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation((cameraPos - transform.position).normalized, Vector3.up), Time.deltaTime * Tweakables.GameModes.cloudLookLerpSpeed);

				//move on spline
				rigidbody.position += (targetPos - transform.position).normalized * moveSpeed;

				// With the default range of 0.3 to 0.7, coins drop over the middle 40% of the
				// path; cameraFollowing makes registration happen once on each entry.
				if(inCloudPath.coinDropPercentRange.Contains(percentTraveled)) {
					if(!cameraFollowing) {
						CameraManager.RegisterFollowActor(this, Tweakables.GameModes.cloudCameraFocusWeight);
						GameManager.RegisterObjectiveActor(this);
						cameraFollowing = true;
					}
					if(_dropCoinsRoutine == null) { 
						_dropCoinsRoutine = StartCoroutine(DropCoinsRoutine());
					}
				} else {
					if(cameraFollowing) {
						UnsubscribeCamera();
						cameraFollowing = false;
					}

					// Leaving the range cuts a burst short, even during its cooldown, so a new one
					// can start on the next entry.
					if(_droppingCoins) {
						_cloudAnimator.SetBool("IsShaking", false);
						StopCoroutine(_dropCoinsRoutine);
						_droppingCoins = false;
						_dropCoinsRoutine = null;
					}
				}

				yield return _waitFixedUpdate;
			}

			transform.position = targetPos;
			percentTraveled += pathDelta;
		}

		if(cameraFollowing) {
			UnsubscribeCamera();
			cameraFollowing = false;
		}

		yield return _waitFollowCooldownTime;
		// A fresh routine takes over the handle and this one ends; the new routine teleports the
		// cloud back to the spline start.
		_followPathRoutine = StartCoroutine(FollowPathRoutine(inCloudPath));
	}

	private IEnumerator DropCoinsRoutine() {
		_droppingCoins = true;
		_cloudAnimator.SetBool("IsShaking", true);

		// The cloud shakes for 1.3 s before the first coin appears.
		yield return _waitStartShakeTime;

		_spawningCoins.Clear();
		float dropCoinsTimer = 0f;
		while(dropCoinsTimer < Tweakables.GameModes.cloudCoinMacroDropTime) {
			// Gives 10% gold (above 0.9), 20% silver (0.7 to 0.9) and 70% bronze.
			float diceRoll = Random.value;
			CoinDefinition coinToSpawn = CoinDefinition.Bronze;

			if(diceRoll > 0.9f) {
				coinToSpawn = CoinDefinition.Gold;
			} else if(diceRoll > 0.7f) {
				coinToSpawn = CoinDefinition.Silver;
			}
			
			Coin spawnedCoin = Tweakables.GameModes.coinPrefab.Spawn(ObjectPool.instance.transform, transform.position);
			spawnedCoin.coinDefinition = coinToSpawn;

			Vector2 randomInCircle = Random.insideUnitCircle * Tweakables.GameModes.hitLaunchHorizontalForceRange.Random;
			Vector3 launchDirection = new Vector3(randomInCircle.x, Tweakables.GameModes.cloudLaunchVerticalForceRange.Random, randomInCircle.y);
			// VelocityChange sets the launch speed directly, whatever the coin's mass.
			spawnedCoin.rigidbody.AddForce(launchDirection, ForceMode.VelocityChange);
			spawnedCoin.rigidbody.AddTorque(0f, Mathf.Sign(Random.Range(-1f, 1f)) * Tweakables.GameModes.spinForceRange.Random, 0f);

			spawnedCoin.transform.SetPositionAndRotation(transform.position, Quaternion.Euler(0f, Random.value * 360f, 0f));
			spawnedCoin.renderer.material = coinToSpawn.material;

			_spawningCoins.Add(spawnedCoin);
			// Coins are spawned inside the cloud, so collisions between them and the cloud are
			// turned off.
			Physics.IgnoreCollision(spawnedCoin.collider, collider);

			// The timer advances by this newly drawn value, while the actual pause is one of the
			// five cached waits picked at random. The loop stops before a draw that would pass the
			// macro drop time.
			float waitTime = Tweakables.GameModes.cloudCoinMicroDropRange.Random;
			if(dropCoinsTimer + waitTime > Tweakables.GameModes.cloudCoinMacroDropTime) {
				break;
			}

			yield return _waitMicroDropOptions[Random.Range(0, _waitMicroDropOptions.Length)];

			dropCoinsTimer += waitTime;
		}
		
		_cloudAnimator.SetBool("IsShaking", false);
		yield return _waitCoinDropCooldownTime;

		// Clearing the handle only after the cooldown stops FollowPathRoutine from starting a new
		// burst sooner.
		_dropCoinsRoutine = null;
		_droppingCoins = false;
	}

	private void OnDisable() {
    StopAllCoroutines();
    // Deregistration is skipped when the camera manager no longer exists.
    if(CameraManager.DoesExist()) {
      UnsubscribeCamera();
    }
  }
}
