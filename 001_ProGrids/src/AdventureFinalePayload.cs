/*
 * Scene-side data holder for the adventure finale. It keeps inspector-assigned player poses,
 * camera groups, VFX spawn boxes, host and character dialogue, award data and timing values, and
 * each lookup method hands one out by switching on an enum. Callers receive the serialized objects
 * and arrays themselves, so changes they make affect this component's data. Its only behaviour of
 * its own is the stage curtain, animated by one tracked coroutine that OpenCurtain restarts on
 * every call.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Collections;

public class AdventureFinalePayload : EvreNix
{

	//EDITOR
	[Header("Player Poses")]
	[SerializeField]
	Transform _speakerStandPose;
	[SerializeField]
	Transform _medalFirstPlacePose;
	[SerializeField]
	Transform _medalSecondPlacePose;
	[SerializeField]
	Transform _medalThirdPlacePose;
	[SerializeField]
	Transform _tieBreakerAPose;
	[SerializeField]
	Transform _tieBreakerBPose;

	[Header("Cameras")]
	[SerializeField]
	Camera[] _speakerCams;
	[SerializeField]
	Camera[] _contestantCams;
	[SerializeField]
	Camera[] _everyoneCams;
	[SerializeField]
	Camera[] _tieBreakerCams;

	[Header("VFX Poses")]
	[SerializeField]
	BoxCollider _stageFrontVFXPose;
	[SerializeField]
	BoxCollider _speakerStandVFXPose;
	[SerializeField]
	BoxCollider _medalStandVFXPose;

    [Header("Dirk")]

	[SerializeField]
    DialogueChunk[] _dirkWelcomeDialogue;
	[SerializeField]
    DialogueChunk[] _dirkPumpUpDialogue;
	[SerializeField]
    DialogueChunk[] _dirkTiePauseDialogue;
	[SerializeField]
    DialogueChunk[] _dirkTieAnnounceDialogue;
	[SerializeField]
    DialogueChunk[] _tieBreakOverDialogue;

    [Header("Tie Breaker")]

	[SerializeField]
    TieDialogueSet _confidentTieDialogueSet;
	[SerializeField]
    TieDialogueSet _nervousTieDialogueSet;
	[SerializeField]
    TieDialogueSet _sarcasticTieDialogueSet;


	[Header("Winner Descriptions")]

	[SerializeField]
    DialogueChunk[] _scoutWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _piotrWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _peckWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _bonbonWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _allieWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _remmyWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _youngWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _jawsWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _sniffWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _spitWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _hedgieWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _flopWinDescriptionDialogue;
	[SerializeField]
    DialogueChunk[] _budWinDescriptionDialogue;

	[Header("Curtain")]
	[SerializeField]
	Transform _leftCurtain;
	[SerializeField]
	Transform _rightCurtain;
	/// <summary>
	/// Holds the running curtain coroutine so a new OpenCurtain call can stop it; set back to null
	/// when the routine finishes.
	/// </summary>
	Coroutine _openCurtainRoutine = null;

	[Header("Awards")]
	[SerializeField]
	List<FinaleNPCAwardWeights> _npcAwardWeights = new List<FinaleNPCAwardWeights>();
	[SerializeField]
	FinaleAward _athleticismAward = new FinaleAward();
	[SerializeField]
	FinaleAward _sportsmanshipAward = new FinaleAward();
	[SerializeField]
	FinaleAward _curiosityAward = new FinaleAward();
	[SerializeField]
	FinaleAward _styleAward = new FinaleAward();

	[SerializeField]
	float _cameraTweenTime = 0.6f;
	[SerializeField]
	float _surpriseCameraTweenTime = 0.3f;
	[SerializeField]
	float _slowZoomCameraTweenTime = 3.0f;
	[SerializeField]
	float _drumRollTime = 3.0f;

	/// <summary>
	/// Local Z offset the left curtain moves to when opened; the right curtain uses the negated
	/// value.
	/// </summary>
	[SerializeField]
	float _curtainOffsetDist = 4.0f;
	/// <summary>
	/// Duration in seconds of a non-instant curtain move, and the divisor that turns elapsed time
	/// into the easing input.
	/// </summary>
	[SerializeField]
	float _openCurtainTime = 0.7f;
	[SerializeField]
	float _fireworkPauseTime = 0.35f;

	//CODE

	public Transform GetPlayerPose( FinalePlayerPose playerPose )
	{
		// The left and right tie-breaker poses map to the A and B transforms; unlisted values
		// return null.
		switch( playerPose )
		{
			case FinalePlayerPose.SpeakerStand:
				return _speakerStandPose;
			case FinalePlayerPose.MedalFirstPlace:
				return _medalFirstPlacePose;
			case FinalePlayerPose.MedalSecondPlace:
				return _medalSecondPlacePose;
			case FinalePlayerPose.MedalThirdPlace:
				return _medalThirdPlacePose;
			case FinalePlayerPose.TieBreakerLeft:
				return _tieBreakerAPose;
			case FinalePlayerPose.TieBreakerRight:
				return _tieBreakerBPose;
			default:
				return null;
		}
	}

	public Camera[] GetCamerasOfType( FinaleCameraType cameraType )
	{
		// Returns the serialized array itself, which may be empty; unlisted values return null.
		switch( cameraType )
		{
			case FinaleCameraType.Speaker:
				return _speakerCams;
			case FinaleCameraType.Contestant:
				return _contestantCams;
			case FinaleCameraType.Everyone:
				return _everyoneCams;
			case FinaleCameraType.TieBreaker:
				return _tieBreakerCams;
			default:
				return null;
		}
	}

	public Vector3 GetRandomVFXPose( FinaleVFXPose vfxPose )
	{
		BoxCollider spawnVolume = null;

		switch( vfxPose )
		{
			case FinaleVFXPose.SpeakerStand:
				spawnVolume = _speakerStandVFXPose;
				break;
			case FinaleVFXPose.MedalStand:
				spawnVolume = _medalStandVFXPose;
				break;
			case FinaleVFXPose.StageFront:
				spawnVolume = _stageFrontVFXPose;
				break;
			default:
				break;
		}

		// Takes a random point inside the unit sphere, scales each axis by the box size, offsets
		// it by the box center and converts it from the box's local space to world space. Example:
		// sample (0.5, -0.2, 0.1) with size (2, 1, 4) and center (0, 1, 0) gives local (1, 0.8,
		// 0.4) before the transform.
		Vector3 randomVFXPose = UnityEngine.Random.insideUnitSphere;
		randomVFXPose.Scale( spawnVolume.size );
		randomVFXPose = spawnVolume.transform.TransformPoint( spawnVolume.center + randomVFXPose );

		return randomVFXPose;
	}

	//---------------------AWARD MANAGEMENT-------------------------//

	public float GetAwardWeight( CharacterType character, AwardType awardType )
	{
		// Linear search: a character with several entries uses the first one, and a character with
		// none gets weight 0.
		for( int i = 0; i < _npcAwardWeights.Count; i++ )
		{
			if( _npcAwardWeights[ i ].enumType == character )
				return _npcAwardWeights[ i ].GetWeight( awardType );
		}

		return 0;
	}

	public FinaleAward GetAward( AwardType awardType )
	{
		// Any value other than the first three falls through to the style award.
		switch( awardType )
		{
			case AwardType.Athleticism:
				return _athleticismAward;
			case AwardType.Sportsmanship:
				return _sportsmanshipAward;
			case AwardType.Curiosity:
				return _curiosityAward;
			default:
				return _styleAward;
		}
	}

	//------------------DIRK DIALOGUE MANAGEMENT--------------------//

	public DialogueChunk[] GetDirkDialogue( FinaleDirkDialogue dirkDialogue )
	{
		switch( dirkDialogue )
		{
			case FinaleDirkDialogue.Welcome:
				return _dirkWelcomeDialogue;
			case FinaleDirkDialogue.PumpUp:
				return _dirkPumpUpDialogue;
			case FinaleDirkDialogue.TiePause:
				return _dirkTiePauseDialogue;
			case FinaleDirkDialogue.TieAnnounce:
				return _dirkTieAnnounceDialogue;
			case FinaleDirkDialogue.TieBreakOver:
				return _tieBreakOverDialogue;
			default:
				return null;
		}
	}

	//-------------------TIE DIALOGUE MANAGEMENT--------------------//

	public TieDialogueSet GetCharacterTieDialogueSet( CharacterType character )
	{
		// Groups characters into three tones: six confident, three nervous, three sarcastic. Any
		// other value, None included, logs an error and returns null.
		switch( character )
		{
			case CharacterType.Scout:
			case CharacterType.Piotr:
			case CharacterType.Jaws:
			case CharacterType.Allie:
			case CharacterType.Young:
			case CharacterType.Flop:
				return _confidentTieDialogueSet;
			case CharacterType.Peck:
			case CharacterType.Hedgie:
			case CharacterType.Sniff:
				return _nervousTieDialogueSet;
			case CharacterType.Remmy:
			case CharacterType.BonBon:
			case CharacterType.Spit:
				return _sarcasticTieDialogueSet;
			default:
				Debug.LogError( "No associated Tie Dialogue Set found!", this );
				return null;
		}
	}

	//------------------WIN DIALOGUE MANAGEMENT---------------------//

	public DialogueChunk[] GetCharacterWinDescriptionDialogue( CharacterType character )
	{
		// CharacterType.None maps to the Bud description; any value not listed logs an error and
		// returns null.
		switch( character )
		{
			case CharacterType.Allie:
				return _allieWinDescriptionDialogue;
			case CharacterType.Young:
				return _youngWinDescriptionDialogue;
			case CharacterType.Jaws:
				return _jawsWinDescriptionDialogue;
			case CharacterType.Flop:
				return _flopWinDescriptionDialogue;
			case CharacterType.Piotr:
				return _piotrWinDescriptionDialogue;
			case CharacterType.Scout:
				return _scoutWinDescriptionDialogue;
			case CharacterType.Peck:
				return _peckWinDescriptionDialogue;
			case CharacterType.Hedgie:
				return _hedgieWinDescriptionDialogue;
			case CharacterType.Sniff:
				return _sniffWinDescriptionDialogue;
			case CharacterType.Spit:
				return _spitWinDescriptionDialogue;
			case CharacterType.Remmy:
				return _remmyWinDescriptionDialogue;
			case CharacterType.BonBon:
				return _bonbonWinDescriptionDialogue;
			case CharacterType.None:
				return _budWinDescriptionDialogue;
			default:
				Debug.LogError( "No associated Tie Dialogue Set found!", this );
				return null;
		}
	}

	//-------------CAMERA & DIALOGUE TRANSITIONS--------------------//


	public float GetCameraTweenTime()
    {
		// These getters only expose inspector values; nothing here changes them at runtime.
		return _cameraTweenTime;
	}

	public float GetSurpriseCameraTweenTime()
    {
		return _surpriseCameraTweenTime;
	}

	public float GetSlowZoomCameraTweenTime()
	{
		return _slowZoomCameraTweenTime;
	}

	public float GetDrumRollTime()
	{
		return _drumRollTime;
	}

	public float GetFireworkPauseTime()
	{
		return _fireworkPauseTime;
	}

	//-------------------MISC FUNCTIONALITY-------------------------//

	void OnValidate()
	{
		// Unity calls OnValidate in the editor when the component loads or an inspector value
		// changes, so this check runs on the award-weight list while editing.
		EnumelUtils.ValidateData<CharacterType, FinaleNPCAwardWeights>( _npcAwardWeights );
	}

	//-------------------CURTAIN MANAGEMENT-------------------------//

	public Coroutine OpenCurtain( bool open, bool instant = false )
	{
		// Stopping the running routine first keeps two routines from writing the curtain positions
		// in the same frame.
		if( _openCurtainRoutine != null)
        { 
			StopCoroutine( _openCurtainRoutine );
		}

		// Returns the new coroutine so callers can yield on it until the curtain finishes moving.
		_openCurtainRoutine = StartCoroutine( OpenCurtainRoutine( open, instant ) );

		return _openCurtainRoutine;
	}

	IEnumerator OpenCurtainRoutine(bool open, bool instant)
    {

		// Starts from the current positions, so a move interrupted by another call continues from
		// where the curtains stopped rather than jumping.
		Vector3 leftStartPos = _leftCurtain.transform.localPosition;
		// Opening targets Z = _curtainOffsetDist for the left curtain and its negation for the
		// right; closing targets Z = 0 for both.
		Vector3 leftEndPos = WadeUtils.SetZ( leftStartPos, open ? _curtainOffsetDist : 0.0f );
	
		Vector3 rightStartPos = _rightCurtain.transform.localPosition;
		Vector3 rightEndPos = rightStartPos;

		rightEndPos = WadeUtils.SetZ( rightStartPos, open ? -_curtainOffsetDist : 0.0f );

		float timer = 0;

		// With the timer already at the full duration, the loop body runs once and the ratio
		// passed to the curve is at least 1, so the curtains land at their end positions in one
		// frame.
		if(instant)
        {
			timer = _openCurtainTime;
        }
		
		// Example with duration 0.7: once frames total 0.35 the curve is evaluated at 0.5, and the
		// loop ends on the first frame whose timer passes 0.7. The timer makes no progress while
		// Time.deltaTime is 0.
		while( timer <= _openCurtainTime )
        {
			timer = timer + Time.deltaTime;

			float alpha = Tweakables.Common.slowInCurve.Evaluate( timer / _openCurtainTime );

			_leftCurtain.transform.localPosition = Vector3.Lerp( leftStartPos, leftEndPos, alpha );
			_rightCurtain.transform.localPosition = Vector3.Lerp( rightStartPos, rightEndPos, alpha );

			yield return null;
        }

		// Clearing the handle tells OpenCurtain there is no routine left to stop.
		_openCurtainRoutine = null;
	}


	/// <summary>
	/// Serializable so each tone's three dialogue arrays (enter, pick-mode and win) can be filled
	/// in the inspector.
	/// </summary>
	[System.Serializable]
	public class TieDialogueSet
	{
        public DialogueChunk[] enterDialogue;
        public DialogueChunk[] pickModeDialogue;
        public DialogueChunk[] winDialogue;
	}
}
