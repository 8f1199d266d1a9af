/*
 * Builds WWW requests that send a stored ETag as If-None-Match, waits on them with a time limit,
 * and reads the ETag back from responses.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using AssetsCore;

namespace AssetsCore
{
	public static class WWWUtil
	{
		public static WWW CachedWWW(string url, string version, Dictionary<string, string> header = null)
		{
			var headers = new Dictionary<string, string>();

			if (!string.IsNullOrEmpty(version))
			{
				headers.Add("If-None-Match", version);
			}

			// Caller headers are copied last, so they override If-None-Match.
			if (header != null)
			{
				foreach (var item in header)
				{
					headers[item.Key] = item.Value;
				}
			}

			return new WWW(url, null, headers);
		}

		/// <summary>
		/// Calls error and gives up only when the time budget is spent and no byte has arrived;
		/// once data flows, it waits until done. With startDownload each pass waits 0.15 seconds,
		/// so a time of 1 fails at the eighth check, about 1.05 seconds in. startDownload fires
		/// once, after more than 2048 bytes.
		/// </summary>
		public static IEnumerator Wait(WWW www, float time = 1, Action error = null, Action startDownload = null)
		{
			var download = false;
			while (!www.isDone)
			{
				if (time <= 0 && www.bytesDownloaded == 0)
				{
					if (error != null)
					{
						error();
					}

					yield break;
				}

				// Drops by the time each pass waits below: 0.15 seconds with startDownload, else one
				// frame.
				time -= startDownload != null ? 0.15f : Time.deltaTime;
				
				if (startDownload != null)
				{
					yield return new WaitForSeconds(0.05f);
				}

				if (!download && startDownload != null && www.bytesDownloaded > 2*1024)
				{
					download = true;
					startDownload();
				}

				if (startDownload != null)
				{
					yield return new WaitForSeconds(0.1f);
				}
				else
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}

		public static WWW CachedWWW(string url, WWWForm form, string version)
		{
			if (string.IsNullOrEmpty(version))
			{
				return new WWW(url, form);
			}

			var header = new Dictionary<string,string>() { { "If-None-Match", version } };

			foreach (var item in form.headers)
			{
				header[item.Key] = item.Value;
			}

			return new WWW(url, form.data, header);
		}

		/// <summary>
		/// Writes the form's headers into the caller's dictionary, which must not be null.
		/// </summary>
		public static WWW Create(string url, WWWForm form, Dictionary<string, string> header)
		{
			foreach (var item in form.headers)
			{
				header[item.Key] = item.Value;
			}

			return new WWW(url, form.data, header);
		}

		/// <summary>
		/// Leaves version unchanged when the response has no "ETAG" key.
		/// </summary>
		public static void Version(WWW www, ref string version)
		{
			if (www.responseHeaders.ContainsKey("ETAG"))
			{
				version = www.responseHeaders["ETAG"];
			}
		}
	}
}
