/*
 * Reports renderer visibility changes through ChangeVisibilityCallback, which defaults to a no-op
 * so it can be invoked while unassigned.
 */
using System;
using UnityEngine;

public class VisibilityListener : MonoBehaviour {
    public Action<bool> ChangeVisibilityCallback = (bool a) => { };

    void OnBecameVisible() {
        ChangeVisibilityCallback.Invoke( true );
    }

    void OnBecameInvisible() {
        ChangeVisibilityCallback.Invoke( false );
    }
}
