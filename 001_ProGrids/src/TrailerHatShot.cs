/*
 * Films a hat-swapping trailer shot: it disables every active camera zone, opens on _outZone, and
 * after 6 s poses each spawned player at the matching entry of _playerPoses, which must hold at
 * least as many entries as there are players. The camera then focuses on the first player's
 * sausage through the in and end zones while that player's hat is changed twelve times, timed to
 * the turns of its swing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrailerHatShot : EvreNix
{
    [SerializeField]
    SimpleCameraZone _outZone;
    [SerializeField]
    SimpleCameraZone _inZone;
    [SerializeField]
    SimpleCameraZone _endZone;
    [SerializeField]
    Transform[] _playerPoses;


    IEnumerator Start()
    {
        var zones = FindObjectsOfType<CameraSettingsZone>();
        foreach (var z in zones)
            z.gameObject.SetActive(false);

        _outZone.gameObject.SetActive(true);
        CameraManager.SnapToTarget();
        //wait for intro, sheep to finish
        yield return new WaitForSeconds(6f);

        List <PlayerPhysics> playerPhysics = PlayerManager.GetSpawnedPlayers().Select(p=> p.GetPhysics() ).ToList();
        for (int i = 0; i < playerPhysics.Count; i++)
        {
            playerPhysics[i].transform.position = _playerPoses[i].position;
            playerPhysics[i].transform.rotation = _playerPoses[i].rotation;
        }

        _outZone.overrideTarget = playerPhysics[0].GetSausage().transform;
        _outZone.GetSettings().overrideFocusPos.canUse = true;
        CameraManager.SnapToTarget();
        _outZone.gameObject.SetActive(false);

        _inZone.gameObject.SetActive(true);
        _endZone.gameObject.SetActive(true);
        _inZone.overrideTarget = playerPhysics[0].GetSausage().transform;
        _inZone.GetSettings().overrideFocusPos.canUse = true;

        HatType[] hatTypes = new HatType[]
        {
            HatType.CheeseHead,
            HatType.KarateHelmet,
            HatType.TopHat,
            HatType.ScubaGoggles,
            HatType.CowboyHat,
            HatType.Shades,
            HatType.Sombrero,
            HatType.FootballHelmet,
            HatType.Halo,
            HatType.DevilHorns,
            HatType.Beard,
            HatType.ChefHat
        };

        //wait for up peak then swap
        float swingSpeed = playerPhysics[0].GetComponent<PlayerAIInput>().GetSwingSpeed();

        bool goingUp = true;
        float timeOffset = -.2f;

        // The swing is modelled as sin((time - 0.2) * swingSpeed); a hat changes when the sine
        // turns around, first after a peak, then after a trough, alternating.
        float prevWagSine = Mathf.Sin((Time.time+timeOffset) * swingSpeed);
        for (int i = 0; i < hatTypes.Length;)
        { 
            bool nextHat = false;
            float wagSine = Mathf.Sin((Time.time + timeOffset) * swingSpeed);

            if (goingUp)
            {
                if (wagSine < prevWagSine)
                {
                    nextHat = true;
                }
            }
            else
            {
                if(wagSine > prevWagSine)
                {
                    nextHat = true;
                }
            }

            // Time.time stays fixed within a frame, so after a swap the loop recomputes the same
            // sine, sees no turn and yields; at most one hat changes per frame. With swingSpeed 2,
            // swaps come about π/2 ≈ 1.57 s apart.
            if(nextHat) 
            {
                playerPhysics[0].GetPlayer().SetHat(hatTypes[i]);
                i++;
                goingUp = !goingUp;
            }
            else
            {
                yield return null;
            }
            prevWagSine = wagSine;
        }
    }
}
