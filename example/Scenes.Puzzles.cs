using UnityEngine;

public static partial class Scenes
{
	static Material PuzzleMaterial(string name)
	{
		return new Material(Shader.Find("Unlit/Transparent")) { name = name };
	}

	/// <summary>
	/// Tiles of 2.5 units a row.
	/// </summary>
	private static GameObject MakePuzzleGame()
	{
		var game = Add<PuzzleGame>("PuzzleGame", null, -1.5f, -1);
		game.mat = PuzzleMaterial("Puzzle");
		game.QuadOverlay = PuzzleMaterial("QuadOverlay");
		game.QuadMesh = new Mesh { name = "Quad" };
		game.Scale = new Vector2(2.5f, 2.5f);
		return game.gameObject;
	}

	/// <summary>
	/// Six strips (the controller's sizes are made for six) of 4 units wide by 4/6 high.
	/// </summary>
	private static GameObject MakePuzzleRotatorGame()
	{
		var game = Add<PuzzleRotatorGame>("PuzzleRotatorGame", null, 0.5f, -1.5f);
		game.size = 6;
		game.mat = PuzzleMaterial("Rotator");
		game.LineOverlay = PuzzleMaterial("LineOverlay");
		game.Scale = new Vector2(4, 4);
		return game.gameObject;
	}

	/// <summary>
	/// Four lines of strips, 5 units high. Its scene has no starter: `call VPuzzleGame VPuzzleGame Test` starts it.
	/// </summary>
	private static GameObject MakeVPuzzleGame()
	{
		var game = Add<VPuzzleGame>("VPuzzleGame", null, -1.875f, 0);
		game.transform.localScale = new Vector3(5, 5, 1);
		Program.Set(game, "_linesCount", 4);
		Program.Set(game, "_material", PuzzleMaterial("VPuzzle"));
		game.Overlay = PuzzleMaterial("StripOverlay");
		return game.gameObject;
	}
}
