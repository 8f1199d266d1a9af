namespace AssetsCore
{
	/// <summary>
	/// How much the app logs.
	/// </summary>
	public enum DebugLogLevel
	{
		None,
		Error,
		Warning,
		Info
	}
}
