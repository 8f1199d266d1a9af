using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// "GameMap": the map opened after the update screen. Its parts are added by the jobs that
	/// own them.
	/// </summary>
	private static void BuildGameMap()
	{
		MainCamera();
		var root = Obj("GameMap");
		BuildMapGame(root);
		BuildMapCartoons(root);
		BuildMapRewards(root);
		BuildMapPurchases(root);
		BuildMapQuest(root);
		BuildMapNavigation(root);
		BuildMapContent(root);
	}

	static partial void BuildMapGame(GameObject root);
	static partial void BuildMapCartoons(GameObject root);
	static partial void BuildMapRewards(GameObject root);
	static partial void BuildMapPurchases(GameObject root);
	static partial void BuildMapQuest(GameObject root);
	static partial void BuildMapNavigation(GameObject root);
	static partial void BuildMapContent(GameObject root);
}
