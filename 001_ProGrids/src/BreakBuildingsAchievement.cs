/*
 * Counts distinct breaks among the listed BreakableBuildings. Once every one has broken, it
 * records the all-buildings stat in the game save and clears the tally so the set can be completed
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakBuildingsAchievement : MonoBehaviour
{
    [SerializeField]
    private List<BreakableBuilding> _buildings = new List<BreakableBuilding>();
    private List<BreakableBuilding> _brokenBuildings = new List<BreakableBuilding>();

    private void OnEnable()
    {
        for ( int i = 0; i < _buildings.Count; i++ )
            _buildings[ i ].OnBreak += OnBreakBuilding;
    }
    
    private void OnDisable()
    {
        for ( int i = 0; i < _buildings.Count; i++ )
            _buildings[ i ].OnBreak -= OnBreakBuilding;
    }

    private void OnBreakBuilding( BreakableBuilding building )
    {
        // Repeat breaks of an already counted building are ignored, so the count reflects distinct
        // buildings only.
        if (!_brokenBuildings.Contains( building ) )
        {
            _brokenBuildings.Add( building );
            if ( _brokenBuildings.Count == _buildings.Count )
            {
                PlatformServices.GetGameSave().UpdateStat( GameStats.DestroyAllTinyTokyoBuildings );
                _brokenBuildings.Clear();
            }
        }
    }
}
