// Stand-ins for three plug-in namespaces the game imports but uses nothing from: XInputDotNetPure (XInput
// wrapper), Vectrosity (line drawing) and PathologicalGames (PoolManager). A namespace exists only if it holds a
// type, so each holds one empty internal marker.
namespace XInputDotNetPure
{
	internal static class NamespaceMarker
	{
	}
}

namespace Vectrosity
{
	internal static class NamespaceMarker
	{
	}
}

namespace PathologicalGames
{
	internal static class NamespaceMarker
	{
	}
}
