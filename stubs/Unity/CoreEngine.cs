// Stands in for the engine's services (Unity engine): time, yield instructions, application, scenes, resources, log, prefs, device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace UnityEngine
{
	/// <summary>
	/// Engine services here read the fixed-step clock, paths, scenes, resources and text log kept
	/// in Host rather than a running player.
	/// </summary>
	public class YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds) => _seconds = seconds;
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>A running coroutine: a stack of enumerators (nested ones on top) and what it waits on.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
		internal object Wait;
		internal int Frame;
		internal double Until;
		internal long Stamp;
		internal bool Done, Running;

		internal Coroutine()
		{
		}
	}

	/// <summary>Scene loads: progress stops at 0.9 until allowSceneActivation; then the scene loads at the next frame.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal int _scene = -1;

		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public static class Time
	{
		/// <summary>
		/// Time advances only when Host runs a frame, by 0.02 seconds each, and deltaTime gives
		/// that same fixed step, unlike Unity, where deltaTime is the measured time since the last
		/// frame.
		/// </summary>
		public static float time => (float)Host.Now;
		public static float deltaTime => Host.Step;
		public static float fixedDeltaTime => Host.Step;
	}

	public static class Application
	{
		public static string dataPath => Host.DataPath;
		public static string streamingAssetsPath => Host.StreamingPath;
		public static string persistentDataPath => Host.PersistentPath;
		public static int targetFrameRate { get; set; }
		public static string loadedLevelName => Host.Level;

		public static void LoadLevel(int index) => Host.Load(index, index.ToString(), null);
		public static void LoadLevel(string name) => Host.Load(Host.Scenes.FindIndex(s => s.Key == name), name, null);
		public static AsyncOperation LoadLevelAsync(string name) => Host.Load(Host.Scenes.FindIndex(s => s.Key == name), name, new AsyncOperation());

		/// <summary>
		/// Only logs the URL, unlike Unity, which opens it.
		/// </summary>
		public static void OpenURL(string url) => Host.Write("OpenURL " + url);

		public static void Quit() => Host.Quit();
	}

	public static class Resources
	{
		/// <summary>
		/// Looks only among assets given to Host.RegisterResource, not in Resources folders as
		/// Unity does.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance) => Host.ResourceMap.TryGetValue(path, out var o) && systemTypeInstance.IsInstanceOfType(o) && !Object.IsNull(o) ? o : null;

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Frees nothing and is done at once.
			return new AsyncOperation { isDone = true, progress = 1 };
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild => true;

		static string Text(object message) => message == null ? "Null" : message.ToString();

		public static void Log(object message) => Host.Write(Text(message));
		public static void LogWarning(object message) => Host.Write("Warning: " + Text(message));
		public static void LogError(object message) => Host.Write("Error: " + Text(message));
		public static void LogException(Exception exception) => Host.Write("Exception: " + exception.GetType().FullName + ": " + exception.Message);

		public static void DrawLine(Vector3 start, Vector3 end, Color color)
		{
		}
	}

	/// <summary>Kept in persistentDataPath/PlayerPrefs.json, written on every change (in memory only while no path is set).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> _data;
		static string _file;

		static void HostReset() => _data = null;

		static Dictionary<string, object> Data
		{
			get
			{
				var file = Host.PersistentPath == "" ? null : Path.Combine(Host.PersistentPath, "PlayerPrefs.json");
				if (_data == null || file != _file)
				{
					_file = file;
					_data = new Dictionary<string, object>();
					if (file != null && File.Exists(file))
					{
						var json = JsonMapper.ToObject(File.ReadAllText(file));
						foreach (var key in json.Keys)
						{
							var v = json[key];
							_data[key] = v.IsString ? (string)v : (object)(int)v;
						}
					}
				}
				return _data;
			}
		}

		static T Get<T>(string key, T defaultValue) => Data.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

		static void Set(string key, object value)
		{
			Data[key] = value;
			Save();
		}

		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static bool HasKey(string key) => Data.ContainsKey(key);

		public static void DeleteKey(string key)
		{
			Data.Remove(key);
			Save();
		}

		public static void Save()
		{
			var data = Data;
			if (_file == null)
			{
				return;
			}
			var w = new JsonWriter();
			w.WriteObjectStart();
			foreach (var kv in data)
			{
				w.WritePropertyName(kv.Key);
				if (kv.Value is int i)
				{
					w.Write(i);
				}
				else
				{
					w.Write((string)kv.Value);
				}
			}
			w.WriteObjectEnd();
			Directory.CreateDirectory(Path.GetDirectoryName(_file));
			File.WriteAllText(_file, w.ToString());
		}
	}

	public static class Screen
	{
		public static int width => Host.ScreenWidth;
		public static int height => Host.ScreenHeight;
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>The stand-in device: 2 GB of memory, textures up to 4096 pixels.</summary>
	public static class SystemInfo
	{
		public static int maxTextureSize => 4096;
		public static int systemMemorySize => 2048;
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public static class Handheld
	{
		/// <summary>The device's movie player: the URL goes to the log; returns at once.</summary>
		public static bool PlayFullScreenMovie(string path)
		{
			Host.Write("PlayFullScreenMovie " + path);
			return true;
		}
	}
}
