using System;
using UnityEngine;

/// <summary>
/// Frees unused assets and collects garbage.
/// </summary>
public static class MemoryCleaner
{
	public static void Clean()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
