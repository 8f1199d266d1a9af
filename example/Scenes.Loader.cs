using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// "Loader": opened between scenes, it loads SceneManager.LastLevel.
	/// </summary>
	private static void BuildLoader()
	{
		MainCamera();
		var load = Add<AssetsCore.SceneManagerLoad>("Loader");
		BuildLoaderParts(load.gameObject);
	}

	static partial void BuildLoaderParts(GameObject root);
}
