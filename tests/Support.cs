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

	public static string NewWorld()
	{
		Host.Reset();
		var dir = Path.Combine(Path.GetTempPath(), "kids-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir + "/content/Assets");
		Directory.CreateDirectory(dir + "/data");
		Host.SetPaths(dir + "/content/Assets", dir + "/content", dir + "/data");
		return dir;
	}

	public static void StartServer()
	{
		if (_serverStarted)
		{
			return;
		}
		Directory.CreateDirectory(ServerRoot);
		Program.Start(ServerRoot, 8085);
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
