using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using AssetsCore;
using BuildSystem;
using LitJson;
using UnityEngine;

/// <summary>
/// Downloads the parents' data on start and sends the subscription email to the server.
/// </summary>
public class ForParentsHelper : Singleton<ForParentsHelper>
{
	/// <summary>The review page when the store has no link.</summary>
	public static string ReviewURL
	{
		get { return BuildConfigUtil.Get("parents.reviewUrl", string.Empty); }
	}

	/// <summary>Where a low rating goes.</summary>
	public static string NegativeReviewURL
	{
		get { return BuildConfigUtil.Get("parents.negativeReviewUrl", string.Empty); }
	}

	public readonly string PrefKeySubscribed = "ForParentsSubscribed";
	public readonly string PrefKeySubscribeEmail = "ForParentsSubscribeEmail";

	private string _json;

	/// <summary>
	/// Set once the download has ended, also when it failed (GetData then gives null).
	/// </summary>
	public bool DownloadFinished { get; private set; }

	public StoreType Store
	{
		get
		{
			var config = BuildConfigLoader.LoadConfiguration();
			return config == null ? StoreType.Unknown : config.Store;
		}
	}

	private void Start()
	{
		StartCoroutine(Download());
	}

	private IEnumerator Download()
	{
		var www = new WWW(BuildConfigUtil.Get("parents.dataUrl", string.Empty));
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			_json = www.text;
		}
		else
		{
			Debug.Log("Parents data not loaded: " + www.error);
		}
		DownloadFinished = true;
	}

	/// <summary>
	/// A fresh copy of the parents' data, or null when there is none.
	/// </summary>
	public static ForParentsData GetData()
	{
		var helper = Instance;
		if (helper == null || string.IsNullOrEmpty(helper._json))
		{
			return null;
		}

		try
		{
			return JsonMapper.ToObject<ForParentsData>(helper._json);
		}
		catch (JsonException e)
		{
			Debug.LogError("Parents data unreadable: " + e.Message);
			return null;
		}
	}

	public static bool IsValidEmail(string email)
	{
		return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
	}

	/// <summary>
	/// Posts the stored email to the subscribe server; on success marks it subscribed.
	/// </summary>
	public void Subscribe()
	{
		var email = PlayerPrefs.GetString(PrefKeySubscribeEmail, string.Empty);
		var body = JsonMapper.ToJson(new Dictionary<string, string> { { "email", email } });
		var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
		var www = new WWW(BuildConfigUtil.Get("parents.subscribeUrl", string.Empty), Encoding.UTF8.GetBytes(body), headers);
		CoroutineUtil.Start(WaitSubscribe(www, PrefKeySubscribed));
	}

	private static IEnumerator WaitSubscribe(WWW www, string key)
	{
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			PlayerPrefs.SetInt(key, 1);
			Debug.Log("Subscription sent");
		}
		else
		{
			Debug.Log("Subscription failed: " + www.error);
		}
	}

	/// <summary>
	/// Splits an icon given as width and height (unsigned 16-bit, little-endian) followed by the PNG.
	/// </summary>
	public static Dictionary<string, object> DivideDimensionedPngToComponents(byte[] bytes)
	{
		if (bytes == null || bytes.Length < 4)
		{
			throw new ArgumentException("A dimensioned PNG needs at least 4 bytes.");
		}

		var png = new byte[bytes.Length - 4];
		Array.Copy(bytes, 4, png, 0, png.Length);
		return new Dictionary<string, object>
		{
			{ "width", (ushort) (bytes[0] | bytes[1] << 8) },
			{ "height", (ushort) (bytes[2] | bytes[3] << 8) },
			{ "png", png }
		};
	}
}
