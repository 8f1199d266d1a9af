using UnityEngine;

/// <summary>
/// The three puzzle scenes: GameManager, the game and its starter. The same game builders make the
/// GameMap's game prefabs.
/// </summary>
public static partial class Scenes
{
	static partial void BuildPuzzleGame()
	{
		Add<GameManager>("GameManager");
		MakePuzzleGame(null);
		Add<PuzzleGameTest>("PuzzleGameTest");
	}

	static partial void BuildPuzzleRotatorGame()
	{
		Add<GameManager>("GameManager");
		MakePuzzleRotatorGame(null);
		Add<PuzzleRotatorGameTest>("PuzzleRotatorGameTest");
	}

	/// <summary>
	/// No starter: a button wired to VPuzzleGame.Test starts it (call VPuzzleGame VPuzzleGame Test).
	/// </summary>
	static partial void BuildVPuzzleGame()
	{
		Add<GameManager>("GameManager");
		MakeVPuzzleGame(null);
	}

	static Material PuzzleMaterial(string name)
	{
		return new Material(Shader.Find("Unlit/Transparent")) { name = name };
	}

	/// <summary>
	/// Tiles of 2.5 units a row.
	/// </summary>
	public static PuzzleGame MakePuzzleGame(GameObject parent)
	{
		var game = Add<PuzzleGame>("PuzzleGame", parent, -1.5f, -1);
		game.mat = PuzzleMaterial("Puzzle");
		game.QuadOverlay = PuzzleMaterial("QuadOverlay");
		game.QuadMesh = new Mesh { name = "Quad" };
		game.Scale = new Vector2(2.5f, 2.5f);
		return game;
	}

	/// <summary>
	/// Six strips (the controller's sizes are made for six) of 4 units wide by 4/6 high.
	/// </summary>
	public static PuzzleRotatorGame MakePuzzleRotatorGame(GameObject parent)
	{
		var game = Add<PuzzleRotatorGame>("PuzzleRotatorGame", parent, 0.5f, -1.5f);
		game.size = 6;
		game.mat = PuzzleMaterial("Rotator");
		game.LineOverlay = PuzzleMaterial("LineOverlay");
		game.Scale = new Vector2(4, 4);
		return game;
	}

	/// <summary>
	/// Four lines of strips, 5 units high.
	/// </summary>
	public static VPuzzleGame MakeVPuzzleGame(GameObject parent)
	{
		var game = Add<VPuzzleGame>("VPuzzleGame", parent, -1.875f, 0);
		game.transform.localScale = new Vector3(5, 5, 1);
		Program.Set(game, "_linesCount", 4);
		Program.Set(game, "_material", PuzzleMaterial("VPuzzle"));
		game.Overlay = PuzzleMaterial("StripOverlay");
		return game;
	}
}
