/*
 * Scene-change entry points for UI events. The name "Main" maps to the configured main scene, and
 * when FadeLoad is set it raises OnFadeEvent(true) and waits one second before loading.
 */
using System;
using UnityEngine;
using System.Collections;

namespace AssetsCore
{
	public class SceneManagerControl : MonoBehaviour
	{
		/// <summary>
		/// Starts as an empty delegate, so Invoke works with no subscribers.
		/// </summary>
		public static Action<bool> OnFadeEvent = delegate { };

		public bool FadeLoad;
		public bool useGCBefore;

		public void Load(string name)
		{
			if (name == "Main")
			{
				name = SceneManager.MainSceneName;
			}
			
			if (FadeLoad)
			{
				StartCoroutine(FadeIn(name));
			}
			else
			{
				SceneManager.Load(name);
			}
		}
		
		public void LockerLoadWithoutLoader (string name) 
		{
			// The load runs only from the callback passed to MathUnlocker.ShowGlobal.
			MathUnlocker.ShowGlobal(() => LoadWithoutLoader(name));
		}

		void OnDestroy()
		{
			if (useGCBefore) {
				MemoryCleaner.Clean();
			}
		}

		private IEnumerator FadeIn(string name, bool enableLoader = true)
		{
			OnFadeEvent.Invoke(true);

			yield return new WaitForSeconds(1f);
			SceneManager.Load(name, enableLoader);
		}

		public void LoadWithoutLoader(string name)
		{
			if (name == "Main")
			{
				name = SceneManager.MainSceneName;
			}
			
			if (FadeLoad)
			{
				StartCoroutine(FadeIn(name, false));
			}
			else
			{
				SceneManager.Load(name, false);
			}
		}

		public void Reload()
		{
			// Reloading pushes the current scene onto the history stack again.
			Load(Application.loadedLevelName);
		}

		public void ReloadWithoutLoader()
		{
			LoadWithoutLoader(Application.loadedLevelName);
		}

		public void Previous()
		{
			SceneManager.Previous();
		}
	}
}
