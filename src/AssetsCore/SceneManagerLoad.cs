/*
 * Runs in the loader scene. It can free memory first, then loads SceneManager.LastLevel
 * asynchronously.
 */
using System;
using UnityEngine;
using System.Collections;

namespace AssetsCore
{
	public class SceneManagerLoad : MonoBehaviour
	{
		[SerializeField]
		private bool _unloadResources;
		[SerializeField]
		private bool _allowSceneActivation = true;

		private AsyncOperation async;
		private int progressRound = 0;

		/// <summary>
		/// Hook for subclasses. It runs after the first wait and before garbage collection.
		/// </summary>
		protected virtual void DoUnloadResources()
		{
		}

		private void Start()
		{
			if (GameObject.Find("FadeOut"))
			{
				FadeOut.FadeIn(false);
			}
			
			StartCoroutine(DoWork());
		}

		private IEnumerator DoWork()
		{
			var lastLevel = SceneManager.LastLevel;

			if (_unloadResources)
			{
				yield return StartCoroutine(UnloadResources());
			}

			async = Application.LoadLevelAsync(lastLevel);
			async.allowSceneActivation = _allowSceneActivation;
			
			// While activation is held back, Unity stops progress at 0.9 and isDone stays false.
			// Load therefore waits for 0.9 and then allows activation.
			if (!_allowSceneActivation)
			{
				StartCoroutine(Load());
			}

			yield break;
		}

		private IEnumerator UnloadResources()
		{
			yield return new WaitForSeconds(1.5f);

			DoUnloadResources();

			// Managed garbage is collected first, so assets that only those objects referenced can
			// be freed by UnloadUnusedAssets.
			GC.Collect();
			GC.Collect();
			GC.WaitForPendingFinalizers();

			var unloadResources = Resources.UnloadUnusedAssets();
			
			while (!unloadResources.isDone)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1f);
		}

		private IEnumerator Load()
		{
			while (!async.isDone)
			{
				if (async.progress >= 0.9f)
				{
					break;
				}

				yield return null;
			}

			async.allowSceneActivation = true;
		}
	}
}
