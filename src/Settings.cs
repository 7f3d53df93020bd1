/// <summary>
/// Game-wide settings.
/// </summary>
public static class Settings
{
	/// <summary>
	/// Quality tier of the device; LOW skips the camera effects.
	/// </summary>
	public enum Performance
	{
		LOW,
		HIGH
	}
}
