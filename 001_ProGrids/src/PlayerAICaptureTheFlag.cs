/*
 * Capture-the-flag AI that rebuilds its lists of flags, flag goals and opponents every Update from
 * the active objectives and spawned players, then picks one move target and sets the jump and dash
 * presses. While carrying a flag, it chases an opponent who holds its own flag. If no one does, it
 * walks to its own flag when its goal's spawner holds none, and otherwise heads to its goal.
 * Without a flag, it heads for the nearest enemy flag unless an opponent holding its flag is
 * closer, in which case it pounds down on or jumps up at that opponent. Wall and ground checks can
 * then add a jump.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerAICaptureTheFlag : PlayerAIInput
{
    private float _dashChance             = 0.005f;
    private float _poundChance            = 0.015f;
    private float _minDistanceToSlam      = 3.0f;
    private float _onTopOfTargetHeight    = 0.7f;
    private float _maxSlamDistance        = 2.0f;
    private List<Flag> _flags             = new List<Flag>();
    private List<Flag> _otherTeamFlags    = new List<Flag>();
    private List<FlagGoal> _flagGoals     = new List<FlagGoal>();
    private List<Player> _playersOnOtherTeams = new List<Player>();

    public PlayerAICaptureTheFlag()
    {
    }

    protected override void Update()
    {
        base.Update();

        // When leftStickOverridenLens is set, only the base update runs, and none of the decisions
        // below are made this frame.
        if (leftStickOverridenLens)
        {
            return;
        }

        // The lists are reused across frames, so they must be emptied first or they would keep
        // every earlier frame's entries as duplicates.
        _flags.Clear();
        _otherTeamFlags.Clear();
        _flagGoals.Clear();
        _playersOnOtherTeams.Clear();

        bool foundMyFlag  = false;
        FlagGoal myTeamsFlagGoal = null;
        Flag myFlag = null;
        List<Actor> activeObjectives = GameManager.GetActiveObjectivesList();
        for (int iObjective = 0; iObjective < activeObjectives.Count; iObjective++)
        {
            if (activeObjectives[iObjective] is FlagGoal)
            {
                FlagGoal flagGoal   = activeObjectives[iObjective] as FlagGoal;
                _flagGoals.Add( flagGoal );

                if (flagGoal.GetTeamID() == GetPlayer().GetInfo().teamID )
                {
                    myTeamsFlagGoal = flagGoal;
                }
            }

            if (activeObjectives[iObjective] is Flag)
            {
                Flag flag = activeObjectives[iObjective] as Flag;
                _flags.Add( flag );

                if (flag.GetTeamID() == GetPlayer().GetInfo().teamID)
                {
                    foundMyFlag = true;
                    myFlag      = flag;
                }
                else
                {
                    _otherTeamFlags.Add( flag );
                }
            }
        }

        // With no flag of its own team among the objectives, the AI stops here, and the jump and
        // dash flags keep whatever the previous frame set.
        if (!foundMyFlag)
        {
            return;
        }

        for (int i = 0; i < PlayerManager.GetSpawnedPlayers().Count; i++ )
        {
            if (PlayerManager.GetSpawnedPlayers()[i].GetInfo().teamID != GetPlayer().GetInfo().teamID)
            {
                _playersOnOtherTeams.Add( PlayerManager.GetSpawnedPlayers()[i] );
            }
        }

        // Presses are cleared each frame and only set again by the rules below.
        _jumpPressed = false;
        _dashPressed = false;

        Vector3     moveTarget = Vector3.zero;

        Player playerHoldingMyFlag = null;
        // Only the first opponent found carrying this team's flag is tracked.
        for (int i = 0; i < _playersOnOtherTeams.Count; i++)
        {
            if (_playersOnOtherTeams[i].GetCarriedFlag() == myFlag)
            {
                playerHoldingMyFlag = _playersOnOtherTeams[i];
                break;
            }
        }

        if (GetPlayer().HasCarryingFlag())
        {
            if (playerHoldingMyFlag)
            {
                // Horizontal distance only; within 3.0 units of the opponent holding its flag, the
                // carrier also jumps.
                Vector3 unitDelta = (playerHoldingMyFlag.transform.position - transform.position).SetY( 0 );
                if (unitDelta.magnitude < _minDistanceToSlam)
                {
                    _jumpPressed = true;
                }

                moveTarget = playerHoldingMyFlag.transform.position;
            }
            else if (!myTeamsFlagGoal.GetFlagSpawner().GetHeldFlag())
            {
                moveTarget = myFlag.transform.position; // Go to the flag so that it is returned this teams area
            }
            else
            {
                moveTarget = myTeamsFlagGoal.transform.position;
            }
        }
        else
        {
            Flag targetFlag;
            // This branch needs no running pound and an enemy flag to find; otherwise moveTarget
            // stays at Vector3.zero.
            if (_poundRoutine == null && GetClosestInGroup( _otherTeamFlags, out targetFlag ))
            {
                // The enemy flag wins when no opponent holds this team's flag, or when the flag is
                // strictly nearer than that opponent.
                if (targetFlag && (!playerHoldingMyFlag || Vector3.Distance( targetFlag.transform.position, transform.position ) < Vector3.Distance( playerHoldingMyFlag.transform.position, transform.position) ) )
                {
                    moveTarget = targetFlag.transform.position;
                }
                else
                {
                    moveTarget = playerHoldingMyFlag.transform.position;

                    Vector3 deltaToTarget = moveTarget - transform.position;
                    // Within 2.0 units horizontally, a y delta below -0.7 means the AI is above
                    // the opponent, so it may start a pound, at a 1.5% chance per Update; a delta
                    // above +0.7 means the opponent is higher, so it jumps.
                    if (deltaToTarget.SetY( 0 ).magnitude < _maxSlamDistance)
                    {
                        if (deltaToTarget.y < -_onTopOfTargetHeight && Random.value < _poundChance)
                        {
                            _poundRoutine = StartCoroutine( PoundRoutine() );
                        }
                        else if (deltaToTarget.y > _onTopOfTargetHeight )
                        {
                            _jumpPressed = true;
                        }
                    }
                    else
                    {
                        // Farther away, the chase dashes with double the base chance, 1%.
                        _dashPressed = Random.value < _dashChance * 2;
                    }
                }
                // Any frame not already dashing gets the base 0.5% dash chance as well.
                if (!_dashPressed)
                {
                    _dashPressed = Random.value < _dashChance;
                }
            }
        }

        MoveToTarget( moveTarget );

        // The ray starts 0.3 units above the feet so low ground bumps don't count as walls; a hit
        // while grounded triggers a jump.
        Vector3 wallCheckPosition = transform.position + Vector3.up * 0.3f;
        bool isNearWall = Physics.RaycastNonAlloc( wallCheckPosition, transform.forward, _rayHits, _wallCheckDistance, Tweakables.AI.wallCheckLayer ) > 0;
        if (GetPlayer().GetPhysics().IsGrounded() && isNearWall)
        {
            _jumpPressed = true;
        }

        // A jump is also pressed when IsGrounded reports true but a fresh CheckIsGrounded does
        // not.
        if (!GetPlayer().GetPhysics().CheckIsGrounded() && GetPlayer().GetPhysics().IsGrounded())
        {
            _jumpPressed = true;
        }

        _prevDashPressed = false;
        // A flag carrier never dashes, whatever was rolled above.
        if (GetPlayer().HasCarryingFlag())
        {
            _dashPressed = false;
        }
    }
}
