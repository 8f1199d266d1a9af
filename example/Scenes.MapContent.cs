using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The map's memory button: ClearData.FreeMemory deletes the downloaded chapters' media.
	/// </summary>
	static partial void BuildMapContent(GameObject root)
	{
		Obj("ClearData", root).AddComponent<ClearData>();
	}
}
