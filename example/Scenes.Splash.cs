using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Scene 0: the splash, which opens the configured main scene after its delay, and the purchase windows that the
	/// code keeps across scenes (the app's first scene holds them, so they are built once).
	/// </summary>
	private static void BuildSplash()
	{
		MainCamera();
		var splash = Add<AssetsCore.Splash>("Splash");
		Program.Set(splash, "_goToDefaultScene", true);
		BuildPurchaseWindows();
	}

	/// <summary>
	/// "Loader": opened between scenes, it loads SceneManager.LastLevel after unloading unused resources, holding it
	/// until it is loaded, under the fade that covers the screen as it opens and clears.
	/// </summary>
	private static void BuildLoader()
	{
		MainCamera();
		var load = Add<AssetsCore.SceneManagerLoad>("Loader");
		Program.Set(load, "_allowSceneActivation", false);
		Program.Set(load, "_unloadResources", true);
		var cover = Add<Image>("FadeOut", load.gameObject).gameObject;
		Program.Set(cover.AddComponent<FadeOut>(), "_alpha", 1f);
	}
}
