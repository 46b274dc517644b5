/*
 * Editor helper, run from the component's context menu, that replaces its child colliders with a
 * row of box colliders spaced evenly along a spline, each facing the spline direction.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

public class TrainCollisionPlacer : EvreNix {
    [SerializeField]
    private BezierSpline _spline;
    [SerializeField]
    private int _numColliders = 50;
    [SerializeField]
    private Vector3 _boxDimensions = Vector3.one;

    [ContextMenu("Place Colliders")]
    private void PlaceColliders() {
        // clear previous colliders
        Collider[] colliders = transform.GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++) {
            // Removes the whole GameObject of each child collider, not only the component.
            DestroyImmediate(colliders[i].gameObject);
        }

        for (int i = 0; i < _numColliders; i++) {

            // Example: 50 colliders give t = 0, 0.02, and so on up to 0.98, so no box is placed at
            // t = 1.
            float step = (float)i / (float)_numColliders;
            Vector3 point = _spline.GetPoint(step);
            Vector3 forwardDir = _spline.GetDirection(step);

            GameObject go = new GameObject ("GameObject (" + i.ToString () + ")", new [] { typeof(BoxCollider) });
            BoxCollider boxCollider = go.GetComponent<BoxCollider>();
            boxCollider.size = _boxDimensions;
            boxCollider.transform.SetParent(transform);
            // LookAt depends only on the direction, so orienting the box before its position is
            // set still gives the right rotation.
            boxCollider.transform.LookAt(boxCollider.transform.position + forwardDir);
            // Lowers the box by half its height so its top face lies on the spline point.
            boxCollider.transform.position = point - (Vector3.up * _boxDimensions.y * 0.5f);
        }
    }
}
