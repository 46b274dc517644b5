using UnityEngine;

public class DestroySelf : MonoBehaviour {

	public float lifetime;				//How long it has to be alive for
	[SerializeField]
	private bool _destroyOnStart = true;

	//Destroy the object after the lifetime is expired
	void Awake() 
	{
		if(_destroyOnStart == true)
        {
			// Lifetime counts from Awake. A lifetime of zero still waits until the current frame's
			// update has finished.
			Destroy (gameObject, lifetime);
		}
	}

	//Kill the game object
	void Kill()
    {
		Destroy (gameObject);
	}

    // Kills the game object after the defined waitTime.
    void TimedKill (float waitTime) {
        Destroy(gameObject, waitTime);
    }
	
}
