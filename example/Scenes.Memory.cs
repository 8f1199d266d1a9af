using UnityEngine;

/// <summary>
/// "MemoryGame": GameManager and the game (no starter: it is opened from the GameMap). The same builder makes the
/// GameMap's "memory" and "logic" prefabs.
/// </summary>
public static partial class Scenes
{
	static partial void BuildMemoryGame()
	{
		Add<GameManager>("GameManager");
		MakeMemoryGame(null);
	}

	/// <summary>
	/// 4 by 2 cards of one unit (children #1..#8 after Final, column by column); matched pairs fly to Final.
	/// </summary>
	public static MemoryGame MakeMemoryGame(GameObject parent)
	{
		var game = Add<MemoryGame>("MemoryGame", parent);
		var cell = Obj("Cell");
		cell.AddComponent<BoxCollider>();
		cell.AddComponent<Animator>();
		cell.AddComponent<MeshRenderer>();
		cell.AddComponent<MemoryCell>();
		Host.MakePrefab(cell);

		Program.Set(game, "_width", 4);
		Program.Set(game, "_height", 2);
		Program.Set(game, "_cellPrefab", cell);
		Program.Set(game, "_cellBackground", new Texture2D(4, 4) { name = "Back" });
		Program.Set(game, "_final", Obj("Final", game.gameObject, 3.5f, 0).transform);
		return game;
	}
}
