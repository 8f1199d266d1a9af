/*
 * Keeps a stack of requested scenes behind static calls and records the last one, which the loader
 * scene reads. Load goes through the "Loader" scene unless told not to.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace AssetsCore
{
	public class SceneManager
	{
		public static string MainSceneName
		{
			get { return BuildConfigLoader.LoadConfiguration().MainScene; }
		} 

		private const string _customLoadScene = "SceneSelection";
		public static string LastLevel { get; private set; }
		public static bool CustomLoad { get; private set; } 

		public static string CustomLoadSceneName
		{
			get { return _customLoadScene; }
		}

		private static readonly SceneManager _Instance = new SceneManager();

		private string _flurryEventId;
		private readonly Stack<string> _scenesStack = new Stack<string>();
		
		public static void Load(string levelName,  bool enableLoader = true)
		{
			_Instance.DoLoad(levelName, enableLoader);
		}

		public static void Previous()
		{
			_Instance.DoPrevious();
		}

		private void DoLoad(string levelName, bool enableLoader)
		{
			_scenesStack.Push(levelName);
			LastLevel = levelName;

			// CustomLoad becomes true for the selection scene and false for the main scene. Any
			// other scene leaves it as it was.
			if (levelName == CustomLoadSceneName)
			{
				CustomLoad = true;
			}
			else if(levelName == MainSceneName)
			{
				CustomLoad = false;
			}

			Application.LoadLevel(!enableLoader ? levelName : "Loader");
		}

		private void DoPrevious()
		{
			// Drops the current scene, then loads the one beneath it directly and keeps it on the
			// stack, so [A, B, C] becomes [A, B] and loads B. If nothing is left, build index 0
			// loads.
			if (_scenesStack.Count > 0)
			{
				_scenesStack.Pop();
			}
			
			if (_scenesStack.Count > 0)
			{
				string level = _scenesStack.Pop();

				Application.LoadLevel(level);
				_scenesStack.Push(level);
			}
			else
			{
				Application.LoadLevel(0);
			}
		}
	}
}
