using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The scenes the code loads by name, each built as its scene file would hold it, and the
/// prefabs that Resources.Load asks for. Each part's builders live in their own Scenes.*.cs file.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The mini-game scenes: GameManager, the game (made as the GameMap's prefab is) and the starter that loads it, if any.
	/// </summary>
	private static readonly (string Scene, Func<GameObject> Make, Type Starter)[] GameScenes =
	{
		("FlappyGame", MakeFlappyGame, typeof(FlappyGameTest)),
		("MemoryGame", MakeMemoryGame, null),
		("PaintGame", MakePaintGame, typeof(PaintGameTest)),
		("PuzzleGame", MakePuzzleGame, typeof(PuzzleGameTest)),
		("PuzzleRotatorGame", MakePuzzleRotatorGame, typeof(PuzzleRotatorGameTest)),
		("VPuzzleGame", MakeVPuzzleGame, null)
	};

	public static void Register()
	{
		Host.RegisterScene("Splash", BuildSplash);
		Host.RegisterScene("Loader", BuildLoader);
		Host.RegisterScene(BuildConfigLoader.LoadConfiguration().MainScene, BuildUpdate);
		Host.RegisterScene("GameMap", BuildGameMap);
		Host.RegisterScene("ForParents", () => { MainCamera(); BuildForParents(); });
		Host.RegisterScene("Market", () => { MainCamera(); BuildMarket(); });
		foreach (var (scene, make, starter) in GameScenes)
		{
			Host.RegisterScene(scene, () =>
			{
				MainCamera();
				Add<GameManager>("GameManager");
				make();
				if (starter != null) Obj(starter.Name).AddComponent(starter);
			});
		}

		Prefab("StarDust", typeof(ParticleSystem));
		Prefab("QuadShadowOuter");
		Prefab("NotQuadShadowOuter");
	}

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

	/// <summary>
	/// An event calling action, as a persistent call set in the scene does.
	/// </summary>
	private static UnityEvent Ev(UnityAction action)
	{
		var e = new UnityEvent();
		e.AddListener(action);
		return e;
	}

	/// <summary>
	/// An AssetsCore.Button on the object whose press calls action.
	/// </summary>
	private static AssetsCore.Button Press(GameObject go, UnityAction action)
	{
		var button = go.AddComponent<AssetsCore.Button>();
		Program.Set(button, "_pressed", Ev(action));
		return button;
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
		var camera = Add<Camera>("Main Camera");
		camera.transform.localPosition = new Vector3(0, 0, -10);
		camera.gameObject.tag = "MainCamera";
		camera.orthographic = true;
		camera.orthographicSize = 3.84f;
		return camera;
	}
}
