/// <summary>
/// A setting holding a single integer
/// </summary>
public sealed class IntegerHolder : SettingsBase
{
	/// <summary>
	/// Stays zero until SetIntValue is called. No range is enforced.
	/// </summary>
	private int intValue;

	public IntegerHolder()
	{
	}

	public int GetIntValue()
	{
		return intValue;
	}

	public void SetIntValue(int value)
	{
		intValue = value;
	}
}
