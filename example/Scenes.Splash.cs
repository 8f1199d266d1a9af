using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// Scene 0: the splash, which opens the configured main scene after its delay.
	/// </summary>
	private static void BuildSplash()
	{
		MainCamera();
		var splash = Add<AssetsCore.Splash>("Splash");
		Program.Set(splash, "_goToDefaultScene", true);
	}
}
