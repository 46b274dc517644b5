// Stand-in for Steamworks.NET's SteamManager script (global namespace) with no Steam client: it never initialises,
// so Initialized is always false and the Steam platform waits as on a machine without Steam.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	/// <summary>Always false: no Steam client runs here.</summary>
	public static bool Initialized
	{
		get { return false; }
	}
}
