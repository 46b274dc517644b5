/*
 * Draws an editor gizmo icon, chosen by gizmo type, at a world position.
 */
using UnityEngine;

public static class GizmoManager {
    public enum GizmoTypes {
        None,
        PlayerSpawn,
    }

    public static void DrawGizmoIcon(Vector3 position, GizmoTypes gizmoType) {
        if(gizmoType == GizmoTypes.None)
            return;
            
        // PlayerSpawn gives "PlayerSpawnGizmo.png".
        var fileName = gizmoType.ToString() + "Gizmo.png";
        Gizmos.DrawIcon(position, fileName);
    }
}
