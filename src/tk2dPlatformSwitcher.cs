/*
 * Picks tk2d's "2x" assets only when the build config allows retina, 4096 textures fit, the
 * shorter screen side is at least 1500 and memory exceeds 1000; otherwise it uses "1x".
 */
using BuildSystem;
using UnityEngine;
using AssetsCore;

public class tk2dPlatformSwitcher : MonoBehaviour 
{
	private void Awake()
	{
		tk2dSystem.CurrentPlatform = "1x";
		
		if (bool.Parse(BuildConfigUtil.Get("tk2d.withoutRetina", bool.FalseString)))
		{
			return;
		}

		tk2dSystem.CurrentPlatform = "1x";

		if (SystemInfo.maxTextureSize < 4096)
		{
			return;
		}

		var min = Mathf.Min(Screen.height, Screen.width);

		if (min >= 1500f && SystemInfo.systemMemorySize > 1000)
		{
			tk2dSystem.CurrentPlatform = "2x";
		}
	}
}
