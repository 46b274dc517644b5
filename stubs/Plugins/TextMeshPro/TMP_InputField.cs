// Stand-in for TextMeshPro's TMP_InputField: the same plain input field as the UI stand-in's (text, editing state,
// onEndEdit raised when the edit ends); there is no keyboard here.
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : InputField
	{
	}
}
