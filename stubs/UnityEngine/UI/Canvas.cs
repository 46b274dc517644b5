// Stand-in for UnityEngine.Canvas: holds its values; nothing is drawn, so ForceUpdateCanvases has
// no pending layout or geometry to flush.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;

		public static void ForceUpdateCanvases()
		{
		}
	}
}
