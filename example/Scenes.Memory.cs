using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// 4 by 2 cards of one unit (children #1..#8 after Final, column by column); matched pairs fly to Final.
	/// </summary>
	private static GameObject MakeMemoryGame()
	{
		var game = Add<MemoryGame>("MemoryGame");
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
		return game.gameObject;
	}
}
