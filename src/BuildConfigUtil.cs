namespace BuildSystem
{
	/// <summary>
	/// A build config parameter, or the fallback when the config has none.
	/// </summary>
	public static class BuildConfigUtil
	{
		public static string Get(string key, string fallback)
		{
			var config = BuildConfigLoader.LoadConfiguration();
			var value = config == null ? null : config[key];
			return value ?? fallback;
		}
	}
}
