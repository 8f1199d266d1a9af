using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh stand-in engine for each test: Reset, then the paths under a new temporary folder.
/// The server stand-in runs once per test run on the build config's port, serving Support.ServerRoot.
/// </summary>
static class Support
{
	public static string ServerRoot = Path.Combine(Path.GetTempPath(), "kids-server-" + Environment.ProcessId);
	public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");
	const System.Reflection.BindingFlags Any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
	static bool _serverStarted;
	static string _world;

	public static string NewWorld()
	{
		Host.Reset();
		if (_world != null && Directory.Exists(_world))
		{
			Directory.Delete(_world, true);
		}
		var dir = _world = Path.Combine(Path.GetTempPath(), "kids-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir + "/content/Assets");
		Directory.CreateDirectory(dir + "/data");
		Host.SetPaths(dir + "/content/Assets", dir + "/content", dir + "/data");
		return dir;
	}

	/// <summary>
	/// Starts the server stand-in on a free port and points the build config's URLs at it (a server that a
	/// person runs may hold the config's own port).
	/// </summary>
	public static void StartServer()
	{
		if (_serverStarted)
		{
			return;
		}
		Directory.CreateDirectory(ServerRoot);
		var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		probe.Start();
		var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Program.Start(ServerRoot, port);
		var parameters = BuildConfigLoader.LoadConfiguration().Parameters;
		foreach (var key in new System.Collections.Generic.List<string>(parameters.Keys))
		{
			parameters[key] = parameters[key].Replace("127.0.0.1:8085", "127.0.0.1:" + port);
		}
		_serverStarted = true;
	}

	/// <summary>Runs frames until the condition holds or the seconds of real time run out (downloads finish in real time).</summary>
	public static bool RunUntil(Func<bool> condition, float seconds = 30)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.UtcNow > end)
			{
				return false;
			}
			Host.Frame();
			System.Threading.Thread.Sleep(1);
		}
		return true;
	}

	/// <summary>Sets fields (name, value pairs) as the scenes' inspector does.</summary>
	public static void Set(object target, params object[] fieldValues)
	{
		for (var i = 0; i < fieldValues.Length; i += 2)
		{
			target.GetType().GetField((string) fieldValues[i], Any).SetValue(target, fieldValues[i + 1]);
		}
	}

	public static object Get(object target, string field)
	{
		return target.GetType().GetField(field, Any).GetValue(target);
	}

	/// <summary>Answers the shown parent gate's task, off by delta.</summary>
	public static void Answer(int delta = 0)
	{
		var gate = UnityEngine.Object.FindObjectOfType<AssetsCore.MathUnlocker>();
		var task = gate.Task.Split(' ');
		gate.Answer(int.Parse(task[0]) * int.Parse(task[2]) + delta);
	}

	/// <summary>The store plug-in reporting a purchase of the SKU.</summary>
	public static void StoreReports(string sku)
	{
		var handler = (SmartIAPAgent.OnPurchaseCompleted_Delegate) typeof(SmartIAPAgent)
			.GetField("OnPurchaseCompleted_Handler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		handler(new SmartIAPReceipt { sku = sku });
	}

	/// <summary>The map's way into a game: the factory's prefab for the type, opened for an entity with that id.</summary>
	public static void Open(GameManager manager, string id, string type, GameObject prefab)
	{
		Host.MakePrefab(prefab);
		Set(new GameObject("Factory").AddComponent<GameFactory>(), "_games",
			new System.Collections.Generic.List<GameFactory.Game> { new GameFactory.Game { Type = type, Prefab = prefab } });
		var entity = new GameObject(id).AddComponent<GameEntityControl>();
		entity.Id = id;
		Host.Frame();
		manager.Open(entity);
	}
}
