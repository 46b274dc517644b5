/// <summary>
/// How GizmosImmediate draws a shape: filled, or as its outline.
/// </summary>
public enum DrawMode
{
	Solid,
	Wire
}
