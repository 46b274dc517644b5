/*
 * Scripts a trailer shot with four camera zones, where _selectionIndex (0 to 3) picks the single
 * active one. Start shows the first zone and caches the bug's active hand bones, turns AI off
 * after 0.2 s, and after 5 s more swaps the human player's input for a PlayerBugKickAI aimed at
 * the repositioned ball. GrabBall and ThrowBall jump to zone 1 or 2 and need Start to have
 * finished; FixedUpdate tracks the hands in zone 1 and moves from 2 to 3 once the ball nears the
 * ground.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrailerBugShot : Singleton<TrailerBugShot> 
{
	[SerializeField] SimpleCameraZone _bugZone;
	[SerializeField] SimpleCameraZone _bugZone2;
	[SerializeField] SimpleCameraZone _soccerZone;
	[SerializeField] SimpleCameraZone _soccerZone2;
	[SerializeField] RhinoBug _rhinoBug;
	Transform[] _hands;

	[SerializeField] Transform _kickerStart;
	[SerializeField] Transform _ballStart;
	Ball _ball;
	Player _player;

	int _selectionIndex;

	RaycastHit[] _groundHits = new RaycastHit[10];
	[SerializeField]
	float _groundHitDist = 1.2f;
	[SerializeField]
	LayerMask _groundHitLayer;

	IEnumerator Start()
	{
		_bugZone.gameObject.SetActive(true);
		_bugZone2.gameObject.SetActive(false);
		_soccerZone.gameObject.SetActive(false);
		_soccerZone2.gameObject.SetActive(false);
		_selectionIndex = 0;
		//cache Hands
		_hands = _rhinoBug.GetComponentsInChildren<BoneLocationTag>()
            .Where(bl => bl.boneLocation == BoneLocation.Hand)
            .Select(t => t.transform)
            .ToArray();
		yield return new WaitForSeconds(0.2f);
		PlayerManager.SetAIActive(false);

		yield return new WaitForSeconds(5f);
		// First throws if no human player has spawned; after the input is destroyed the player has
		// no control until the kick AI is added.
		_player = PlayerManager.GetSpawnedPlayers().Where(p => p.GetInfo().IsHuman()).First();
		Destroy(_player.GetInput());
		_player.GetPhysics().transform.position = _kickerStart.position;

		// The ball is the first active objective that is a Ball; the kick AI on the player's
		// parent steers toward it.
		_ball = GameManager.GetActiveObjectivesList().Where(a => a is Ball).Select(a=> a as Ball).FirstOrDefault();
		_ball.transform.position = _ballStart.position;
		var crabKickAI = _player.transform.parent.AddComponent<PlayerBugKickAI>();
		crabKickAI.ball = _ball;
	}
	
	void Update () 
	{
		if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			// Key 2 cycles 0, 1, 2, 3 and back to 0, leaving only the matching zone active.
			_selectionIndex++;
			if (_selectionIndex > 3)
			{
				_selectionIndex = 0;
			}
			_bugZone.gameObject.SetActive(_selectionIndex == 0);
			_bugZone2.gameObject.SetActive(_selectionIndex == 1);
			_soccerZone.gameObject.SetActive(_selectionIndex == 2);
			_soccerZone2.gameObject.SetActive(_selectionIndex == 3);

		}
	}

	void FixedUpdate()
	{
		//assign average hand position to animal override focus
		if (_selectionIndex == 1)
		{
			Vector3 handCenter = Vector3.zero;
			for (int i = 0; i < _hands.Length; i++)
			{
				handCenter += _hands[i].position;
			}
			// Averages the hand positions, e.g. hands at (1,0,0) and (3,2,0) give (2,1,0);
			// InverseTransformDirection then applies only the zone's rotation before the result
			// becomes the focus override.
			handCenter *= 1f / _hands.Length;
			_bugZone2.overrideTarget = null;
			_bugZone2.GetSettings().overrideFocusPos.value = _bugZone2.transform.InverseTransformDirection(handCenter);
		}
		else if (_selectionIndex == 2)
		{
			//if ball hits something increment index
			int hits = Physics.RaycastNonAlloc(_ball.transform.position, Vector3.down, _groundHits, _groundHitDist, _groundHitLayer, QueryTriggerInteraction.Ignore);
			// Any non-trigger hit within _groundHitDist below the ball counts; the 10-slot buffer
			// caps the count, but only a count above zero matters.
			if (hits > 0)
			{
				_selectionIndex++;
				_bugZone.gameObject.SetActive(false);
				_bugZone2.gameObject.SetActive(false);
				_soccerZone.gameObject.SetActive(false);
				_soccerZone2.gameObject.SetActive(true);

			}
		}
	}

	public static void GrabBall()
	{
		Singleton<TrailerBugShot>.instance._soccerZone.gameObject.SetActive(false);
		Singleton<TrailerBugShot>.instance._soccerZone2.gameObject.SetActive(false);
		Singleton<TrailerBugShot>.instance._bugZone.gameObject.SetActive(false);
		Singleton<TrailerBugShot>.instance._bugZone2.gameObject.SetActive(true);
		// Index 1 makes FixedUpdate follow the hands; AI is re-enabled and the kick AI is replaced
		// by the player's soccer AI.
		Singleton<TrailerBugShot>.instance._selectionIndex = 1;
		PlayerManager.SetAIActive(true);
		Destroy(Singleton<TrailerBugShot>.instance._player.transform.parent.GetComponent<PlayerBugKickAI>());
		// Gives the player soccer AI again in place of the kick AI.
		PlayerManager.AssignAIForMode(Singleton<TrailerBugShot>.instance._player, GameStateType.Soccer);
	}

	public static void ThrowBall()
	{
		Singleton<TrailerBugShot>.instance._soccerZone.gameObject.SetActive(true);
		Singleton<TrailerBugShot>.instance._soccerZone2.gameObject.SetActive(false);
		Singleton<TrailerBugShot>.instance._bugZone.gameObject.SetActive(false);
		Singleton<TrailerBugShot>.instance._bugZone2.gameObject.SetActive(false);
		// Index 2 arms the ground check in FixedUpdate, while the soccer zone keeps the ball in
		// focus.
		Singleton<TrailerBugShot>.instance._selectionIndex = 2;
		Singleton<TrailerBugShot>.instance._soccerZone.overrideTarget = Singleton<TrailerBugShot>.instance._ball.transform;
		Singleton<TrailerBugShot>.instance._soccerZone.GetSettings().overrideFocusPos.canUse = true;
	}

}
