/*
 * Provides a singleton transform, Pile, that objects can be parented under. Everything beneath it
 * is destroyed whenever a scene finishes loading, or when TakeOut is called.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class Trash : Singleton<Trash>
{
    public static Transform Pile { get { return instance.transform; } }

    void Awake()
    {
        SceneManager.sceneLoaded += OnLoad;
    }

    public static void TakeOut()
    {
        Transform[] kids = instance.transform.GetComponentsInChildren<Transform>();
        for ( int i = 0; i < kids.Length; ++i )
        {
            // The array includes the pile's own transform, which is skipped so the pile itself
            // survives.
            if ( kids[i] != null && kids[i] != instance.transform )
            {
                Destroy( kids[i].gameObject );
            }
        }
    }

    void OnLoad( Scene scene, LoadSceneMode loadMode )
    {
        TakeOut();
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
        SceneManager.sceneLoaded -= OnLoad;
	}
}
