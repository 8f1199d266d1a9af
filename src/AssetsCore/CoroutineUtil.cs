/*
 * Runs coroutines on a hidden host object that survives scene loads, so code that is not a
 * MonoBehaviour can start them. Start and Invoke pass a coroutine straight to the host, and
 * StartQueue runs a list of enumerators one after another.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AssetsCore
{
	public static class CoroutineUtil
	{
		private class RunFactory : Singleton<RunFactory>
		{
			/// <summary>
			/// Steps the first job once per fixed update, whatever the job yields, and removes it
			/// from the caller's list when it ends. An empty list calls complete at once.
			/// </summary>
			internal IEnumerator ExecQueue(List<IEnumerator> queue, Action jobComplete, Action complete)
			{
				IEnumerator currentJob = null;

				while(queue.Count > 0)
				{
					if(currentJob == null)
					{
						currentJob = queue.First();
					}
					
					if (!currentJob.MoveNext())
					{
						queue.Remove (currentJob);
						currentJob = null;

						if (jobComplete != null)
						{
							jobComplete();
						}
					}

					yield return new WaitForFixedUpdate();
				}

				if (complete != null)
				{
					complete();
				}
			}
		}

		public static void Start(IEnumerator callable)
		{
			RunFactory.GetOrCreateInstance().StartCoroutine(callable);
		}

		public static void Invoke(Action action, float time)
		{
			RunFactory.GetOrCreateInstance().StartCoroutine(DoInvoke(action, time));
		}

		public static void StartQueue(List<IEnumerator> callable, Action jobComplete = null, Action complete = null)
		{
			var run = RunFactory.GetOrCreateInstance();
			run.StartCoroutine(run.ExecQueue(callable, jobComplete, complete));
		}

		private static IEnumerator DoInvoke(Action action, float time)
		{
			yield return new WaitForSeconds(time);
			action();
		}
	}
}
