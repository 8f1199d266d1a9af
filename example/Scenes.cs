using System;
using UnityEngine;

/// <summary>
/// The scenes the code loads by name, each built as its scene file would hold it, and the
/// prefabs that Resources.Load asks for. Parts that other jobs add live in partial methods
/// implemented in their own Scenes.*.cs files.
/// </summary>
public static partial class Scenes
{
	public static readonly string[] Games = { "FlappyGame", "MemoryGame", "PaintGame", "PuzzleGame", "PuzzleRotatorGame", "VPuzzleGame" };

	public static void Register()
	{
		Host.RegisterScene("Splash", BuildSplash);
		Host.RegisterScene("Loader", BuildLoader);
		Host.RegisterScene(BuildConfigLoader.LoadConfiguration().MainScene, BuildUpdate);
		Host.RegisterScene("GameMap", BuildGameMap);
		Host.RegisterScene("ForParents", () => { MainCamera(); BuildForParents(); });
		Host.RegisterScene("Market", () => { MainCamera(); BuildMarket(); });
		foreach (var game in Games)
		{
			var name = game;
			Host.RegisterScene(name, () => { MainCamera(); BuildGame(name); });
		}

		Prefab("StarDust", typeof(ParticleSystem));
		Prefab("QuadShadowOuter");
		Prefab("NotQuadShadowOuter");
	}

	private static void BuildGame(string name)
	{
		switch (name)
		{
			case "FlappyGame": BuildFlappyGame(); break;
			case "MemoryGame": BuildMemoryGame(); break;
			case "PaintGame": BuildPaintGame(); break;
			case "PuzzleGame": BuildPuzzleGame(); break;
			case "PuzzleRotatorGame": BuildPuzzleRotatorGame(); break;
			case "VPuzzleGame": BuildVPuzzleGame(); break;
		}
	}

	static partial void BuildForParents();
	static partial void BuildMarket();
	static partial void BuildFlappyGame();
	static partial void BuildMemoryGame();
	static partial void BuildPaintGame();
	static partial void BuildPuzzleGame();
	static partial void BuildPuzzleRotatorGame();
	static partial void BuildVPuzzleGame();

	/// <summary>
	/// A blank placeholder for art that the code loads from Resources.
	/// </summary>
	private static void Prefab(string path, params Type[] components)
	{
		var go = new GameObject(path);
		foreach (var type in components)
		{
			go.AddComponent(type);
		}
		Host.MakePrefab(go);
		Host.RegisterResource(path, go);
	}

	public static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	public static T Add<T>(string name, GameObject parent = null, float x = 0, float y = 0) where T : Component
	{
		return Obj(name, parent, x, y).AddComponent<T>();
	}

	/// <summary>
	/// The orthographic camera each scene has, tagged MainCamera, 100 pixels to a unit on the 768-pixel screen.
	/// </summary>
	public static Camera MainCamera()
	{
		var camera = Add<Camera>("Main Camera", null, 0, 0);
		camera.transform.localPosition = new Vector3(0, 0, -10);
		camera.gameObject.tag = "MainCamera";
		camera.orthographic = true;
		camera.orthographicSize = 3.84f;
		return camera;
	}
}
