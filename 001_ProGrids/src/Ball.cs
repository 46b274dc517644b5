/*
 * Ball actor that joins the GameManager's objective actor list when enabled and leaves it when its
 * registration clears, each only while a GameManager exists.
 */
using UnityEngine;

public class Ball : Actor
{
    protected override void OnEnable()
    {
        base.OnEnable();

        if (Singleton<GameManager>.DoesExist())
        {
            GameManager.RegisterObjectiveActor(this);
        }
    }

    protected override void ClearRegistration()
    {
        base.ClearRegistration();
        if (Singleton<GameManager>.DoesExist())
        {
            GameManager.DeregisterObjectiveActor(this);
        }
    }
}
