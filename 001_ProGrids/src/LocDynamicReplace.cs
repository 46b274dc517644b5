/// <summary>
/// Holds a key, a replacement value and an untyped context object, all set together by the
/// constructor.
/// </summary>
public class LocDynamicReplace
{
	public object context;

	public string key = string.Empty;

	public string value = string.Empty;

	public LocDynamicReplace(string inKey, string inValue, object inContext)
	{
		key = inKey;
		value = inValue;
		context = inContext;
	}
}
