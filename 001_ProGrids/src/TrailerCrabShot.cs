/*
 * Runs a crab-kick trailer shot. Start hides the screen UI, switches from the first crab zone to
 * the second after 0.2 s and turns AI off, then 3 s later gives the first human player a
 * PlayerCrabKickAI aimed at _crab. That AI calls OnKick when it dashes; once the crab is
 * destroyed, Update moves to the game zone and hands the player Sumo AI.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrailerCrabShot : Singleton<TrailerCrabShot>
{
    [SerializeField]
    GameObject _crabZone;

    [SerializeField]
    GameObject _crabZone2;
    [SerializeField]
    GameObject _gameZone;
    [SerializeField]
    Crab _crab;
    [SerializeField]
    Transform _kickerStart;
    Player _player;

    IEnumerator Start()
    {

        _crabZone.SetActive(true);
        _crabZone2.SetActive(false);
        _gameZone.SetActive(false);

        UIManager.GetScreenUICanvas().gameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        _crabZone.SetActive(false);
        _crabZone2.SetActive(true);
        _gameZone.SetActive(false);

        PlayerManager.SetAIActive(false);


        yield return new WaitForSeconds(3f);
        _player = PlayerManager.GetSpawnedPlayers().Where(p => p.GetInfo().IsHuman()).First();
        Destroy(_player.GetInput());
        _player.GetPhysics().transform.position = _kickerStart.position;

        var crabKickAI = _player.transform.parent.AddComponent<PlayerCrabKickAI>();
        crabKickAI.crab = _crab;
    }

    void Update()
    {
        // Unity's null check passes once _crab is destroyed; disabling this component at the end
        // makes the switch happen once.
        if (!_crab)
        {
            _crabZone.SetActive(false);
            _crabZone2.SetActive(false);
            _gameZone.SetActive(true);


            Destroy(_player.transform.parent.GetComponent<PlayerCrabKickAI>());
            PlayerManager.AssignAIForMode(_player, GameStateType.Sumo);

            // FindObjectsOfType skips inactive GameObjects but returns disabled components, so
            // each MoveOnPath on an active object is started.
            MoveOnPath[] paths = FindObjectsOfType<MoveOnPath>();
            foreach (MoveOnPath path in paths)
                path.enabled = true;

            enabled = false;
        }
    }

    public void OnKick()
    {
        CrabManager.instance.enabled = true;
        PlayerManager.SetAIActive(true);
    }
}
