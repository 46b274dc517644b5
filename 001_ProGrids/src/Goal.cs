/*
 * Base class for team-owned goals. On Start a goal registers as an objective actor and as a camera
 * follow target. OnDestroy undoes both registrations while the managers still exist. SetTeamID
 * tints the goal during play. IMovable allows one move per physics step, and subclasses use
 * CelebrateRoutine to spawn confetti and fireworks.
 */
using System.Collections;

using UnityEngine;

public abstract class Goal : Actor, IMovable {

	[SerializeField] protected TeamID _teamID = TeamID.None;
	[SerializeField] protected int _scoreValue = 1;
	[SerializeField] private float _fireworkWaitTime = 0.4f;
	[SerializeField] private float _fireworkOffsetDist = 0.7f;
  [SerializeField] private FloatRange _fireworkYOffsetRange = new FloatRange(1.7f, 2.3f);
  protected CameraTarget _camTarget;
	protected float _camWeight = 0.3f;
	private bool _movedThisFrame = false;

	public TeamID GetTeamID() { return _teamID; }

	public virtual void SetTeamID(TeamID inTeamID) {
		_teamID = inTeamID;
		if(Application.isPlaying) {
			// Reading renderer.material gives this goal its own material instance, so the tint
			// does not affect other goals.
			renderer.material.SetColor("_Color", Tweakables.Common.GetTeamColor(_teamID));
		}
	}

	private void Start() {
		GameManager.RegisterObjectiveActor(this);
		_camTarget = CameraManager.RegisterFollowTarget(transform, _camWeight);
	}

  private void FixedUpdate() {
    _movedThisFrame = false;
  }

  #region IMovable

	public bool IsNull() {
		return this == null || !gameObject.activeInHierarchy;
	}

	public bool CanBeMoved() {
		return !_movedThisFrame;
	}

	public void Move(Vector3 offset) {
    transform.position += offset;
		_movedThisFrame = true;
	}

  #endregion

  protected IEnumerator CelebrateRoutine( Vector3 celebratePos, int numFireworks = 2 ) {

    Tweakables.VFX.confetti.Spawn(ObjectPool.instance.transform, celebratePos);

    for(int i = 0; i < numFireworks; ++i) {
      yield return new WaitForSeconds(_fireworkWaitTime);

      // insideUnitCircle fills x and y, and y is then replaced by a height from the range, so
      // fireworks spread along x only at that height.
      Vector3 fireworkOffset = (Vector3)(Random.insideUnitCircle * _fireworkOffsetDist);
      fireworkOffset.y = _fireworkYOffsetRange.Random;

      Tweakables.VFX.fireworks.Random().Spawn(ObjectPool.instance.transform, celebratePos + fireworkOffset);
    }
  }

	private void OnDestroy() {
		if(GameManager.DoesExist()) {
			GameManager.DeregisterObjectiveActor(this);
		}
		if(CameraManager.DoesExist()) {
			CameraManager.DeregisterFollowTarget(transform);
		}
	}

}
