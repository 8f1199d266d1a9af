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

	/// <summary>Runs frames until the condition holds or the simulated seconds run out (downloads finish in real time).</summary>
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
}
