using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using AssetsCore;
using BuildSystem;
using LitJson;
using UnityEngine;

/// <summary>
/// Registers the device's push registration id with the push server ("push.registerUrl" in the build config).
/// </summary>
public static class RESTfulServerConnector
{
	public static string providerId;
	public static string registrationId;

	/// <summary>
	/// POSTs {"provider", "registration"} as JSON; the callback gets true when the server answered without error.
	/// </summary>
	public static void Authorization(Action<bool> callback)
	{
		var url = BuildConfigUtil.Get("push.registerUrl", null);
		if (string.IsNullOrEmpty(url))
		{
			Debug.LogError("Push: no push.registerUrl in the build config");
			if (callback != null) callback(false);
			return;
		}

		var body = JsonMapper.ToJson(new Dictionary<string, string> { { "provider", providerId }, { "registration", registrationId } });
		var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
		CoroutineUtil.Start(Send(new WWW(url, Encoding.UTF8.GetBytes(body), headers), callback));
	}

	private static IEnumerator Send(WWW www, Action<bool> callback)
	{
		yield return www;

		var ok = string.IsNullOrEmpty(www.error);
		if (!ok) Debug.LogError("Push registration: " + www.error);
		if (callback != null) callback(ok);
	}
}
