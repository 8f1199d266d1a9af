/*
 * Exercises scene navigation, input widgets, layout helpers and small utilities in the fake Unity
 * host, mostly one component per test. Most tests reset the world with Support.NewWorld and build
 * the objects a component needs with Obj. They set private fields through Support.Set or
 * reflection, then advance time with Host.Frame or Host.Run and compare against worked numbers.
 * SceneManager keeps a static instance whose scene stack outlives a test, so the loading test
 * empties it first. The messenger and download tests never reset the world.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using AssetsCore;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Button = AssetsCore.Button;

/// <summary>Scene navigation, widgets and utilities, wired as the example's scenes wire them.</summary>
public class NavigationWidgetsTests
{
	/// <summary>
	/// Covers every member kind, used to reach SceneManager's private static instance and its
	/// private fields.
	/// </summary>
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

	/// <summary>
	/// Wraps a delegate in a UnityEvent, so it can be stored in a component's private event field.
	/// </summary>
	static UnityEvent Ev(UnityAction a)
	{
		var e = new UnityEvent();
		e.AddListener(a);
		return e;
	}

	static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0)
	{
		var go = new GameObject(name);
		go.transform.parent = parent ? parent.transform : null;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	[Fact]
	public void LoadFadesThroughLoaderAndPreviousStepsBack()
	{
		Support.NewWorld();
		// The singleton and its scene stack are private, so reflection clears any scenes pushed by
		// earlier tests.
		var manager = typeof(SceneManager).GetField("_Instance", Any).GetValue(null);
		((Stack<string>)typeof(SceneManager).GetField("_scenesStack", Any).GetValue(manager)).Clear();
		Image fade = null;
		Host.RegisterScene("Splash", () => { });
		// The Loader scene holds back scene activation and unloads resources while it loads.
		Host.RegisterScene("Loader", () => Support.Set(Obj("Loader").AddComponent<SceneManagerLoad>(), "_allowSceneActivation", false, "_unloadResources", true));
		Host.RegisterScene("A", () =>
		{
			fade = Obj("FadeOut").AddComponent<Image>();
			fade.gameObject.AddComponent<FadeOut>();
			Obj("Scenes").AddComponent<SceneManagerControl>().FadeLoad = true;
		});
		Host.RegisterScene("B", () => { });
		SceneManager.Load("A", false);
		Host.Frame();

		Object.FindObjectOfType<SceneManagerControl>().Load("B");
		// At 0.5 s A is still loaded and the fade is past half alpha. By 1.1 s the Loader has
		// taken over, and it then reaches B within 5 s.
		Host.Run(0.5f);
		Assert.Equal("A", Application.loadedLevelName);
		Assert.True(fade.color.a > 0.5f && fade.enabled);
		Host.Run(0.6f);
		Assert.Equal("Loader", Application.loadedLevelName);
		Assert.True(Support.RunUntil(() => Application.loadedLevelName == "B", 5));

		// Each Previous pops one scene: from B back to A, then to Splash, which the stack holds
		// below A.
		foreach (var level in new[] { "A", "Splash" })
		{
			SceneManager.Previous();
			Host.Frame();
			Assert.Equal(level, Application.loadedLevelName);
		}
	}

	[Fact]
	public void ButtonPhasesAndLongPressTimes()
	{
		Support.NewWorld();
		int tap = 0, down = 0, longPressed = 0, longUnpressed = 0;
		var tapButton = Obj("Tap").AddComponent<Button>();
		Support.Set(tapButton, "_pressed", Ev(() => tap++));
		var downButton = Obj("Down").AddComponent<Button>();
		downButton.UseTouchDown = true;
		Support.Set(downButton, "_pressed", Ev(() => down++), "_longPressedTime", 1f, "_longUnpressedTime", 3f,
			"_longPressed", Ev(() => longPressed++), "_longUnpressed", Ev(() => longUnpressed++));
		Host.Frame();

		EasyTouch.HostTap(tapButton.gameObject);
		EasyTouch.HostTap(downButton.gameObject);
		// With a 1 s long-press time, the held down-button raises _longPressed twice within 2.1 s.
		// The 3 s _longUnpressed time is never reached.
		Host.Run(2.1f);
		Assert.Equal((1, 1, 2, 0), (tap, down, longPressed, longUnpressed));
	}

	[Fact]
	public void EventCallerWrapsAndSkips()
	{
		Support.NewWorld();
		var calls = new List<int>();
		var caller = Obj("Global").AddComponent<EventCaller>();
		caller.CallEventIsSetLastCalled = true;
		caller.Events = new CallableEvent[3];
		for (var i = 0; i < 3; i++)
		{
			var id = i;
			// Event 2 has no name; the expected calls hold only 0 and 1, so no step below calls
			// it.
			caller.Events[i] = new CallableEvent { Name = i == 2 ? null : "e" + i, CalledEvent = Ev(() => calls.Add(id)) };
		}
		caller.gameObject.AddComponent<EventCallerGlobalListener>();
		var global = Obj("Button").AddComponent<GlobalEventCaller>();
		Host.Frame();

		for (var n = 0; n < 4; n++) global.CallNext();
		global.CallByid(5);
		global.CallByid(1);
		global.CallNext();
		global.CallByid(0);
		global.CallNext();
		Assert.Equal(new[] { 0, 1, 0, 1, 0, 1 }, calls);
	}

	/// <summary>The wheel turns by its step on each click, wherever it stands.</summary>
	[Fact]
	public void CarouselButtonsTurnByTheStepEachClick()
	{
		Support.NewWorld();
		var wheel = Obj("Wheel").AddComponent<CarouselButtons>();
		GameObject circle = Obj("Circle"), gear = Obj("Gear");
		Obj("Button", circle);
		Support.Set(wheel, "_gear", gear, "_gearShadow", Obj("GearShadow"), "_circle", circle, "_circleShadow", Obj("CircleShadow"),
			"_circleOuterShadow", Obj("CircleOuterShadow"));
		Host.Frame();
		for (var n = 0; n < 2; n++)
		{
			wheel.CircleClick(false);
			// Each click is given 1.1 s so its turn ends before the next click starts.
			Host.Run(1.1f);
		}
		Assert.Equal((240, 120), (Mathf.RoundToInt(circle.transform.localRotation.eulerAngles.z), Mathf.RoundToInt(gear.transform.localRotation.eulerAngles.z)));
	}

	/// <summary>On a 10.24 x 7.68 view, a 1 x 1 box pinned to an edge keeps its other coordinate.</summary>
	[Fact]
	public void ScreenAnchorEdgesKeepTheOtherCoordinate()
	{
		Support.NewWorld();
		Host.SetScreen(1024, 768);
		var cam = Obj("Main Camera").AddComponent<Camera>();
		cam.tag = "MainCamera";
		cam.orthographicSize = 3.84f;
		// AnchorPoint is a non-public nested enum, so reflection parses its value names.
		var type = typeof(Solbevel.ScreenAnchor).GetNestedType("AnchorPoint", BindingFlags.NonPublic);
		var anchored = new List<Transform>();
		foreach (var name in new[] { "Right", "Top", "Bottom" })
		{
			var go = Obj(name, null, 1, 2);
			go.AddComponent<BoxCollider>();
			Support.Set(go.AddComponent<Solbevel.ScreenAnchor>(), "_type", System.Enum.Parse(type, name));
			anchored.Add(go.transform);
		}
		Host.Run(0.1f);
		// The half view is 5.12 by 3.84. Right lands at 4.42 and Top at 3.14, each 0.7 inside its
		// edge, while the other coordinate keeps its start value of 2 or 1.
		var expected = new[] { new Vector2(4.42f, 2), new Vector2(1, 3.14f), new Vector2(1, -3.14f) };
		for (var i = 0; i < 3; i++)
		{
			Assert.Equal(expected[i].x, anchored[i].position.x, 3);
			Assert.Equal(expected[i].y, anchored[i].position.y, 3);
		}
	}

	/// <summary>A build config without the retina key still picks the platform: 2x on a large screen.</summary>
	[Fact]
	public void PlatformSwitcherWithoutRetinaKey()
	{
		Support.NewWorld();
		Host.SetScreen(2048, 1536);
		var parameters = BuildConfigLoader.LoadConfiguration().Parameters;
		var retina = parameters["tk2d.withoutRetina"];
		parameters.Remove("tk2d.withoutRetina");
		// The build config is shared, so finally restores the removed key even when the assert
		// fails.
		try
		{
			Obj("Platform").AddComponent<tk2dPlatformSwitcher>();
			Assert.Equal("2x", tk2dSystem.CurrentPlatform);
		}
		finally
		{
			parameters["tk2d.withoutRetina"] = retina;
		}
	}

	[Fact]
	public void PageScrollSnapsAndClamps()
	{
		Support.NewWorld();
		var cam = Obj("Main Camera").AddComponent<Camera>();
		cam.tag = "MainCamera";
		cam.orthographicSize = 3.84f;
		var scroll = Obj("Pages").AddComponent<PageScroll>();
		scroll.MaxSpeed = 2;
		scroll.Pages = new List<PageScroll.Page>();
		var nav = Obj("Navigation", scroll.gameObject);
		var pages = new GameObject[3];
		for (var i = 0; i < 3; i++)
		{
			// Pages start 6 units apart, at local x 0, 6 and 12.
			pages[i] = Obj("Page" + i, scroll.gameObject, i * 6);
			pages[i].tag = "Page";
			scroll.Pages.Add(new PageScroll.Page { GameObject = pages[i] });
			Obj("On", Obj("Dot" + i, nav)).AddComponent<MeshRenderer>();
		}
		Host.Frame();

		// A 700-pixel left drag moves to page 1 and lights only dot 1; one second then brings page
		// 1 to x 0.
		EasyTouch.HostDrag(pages[0], new Vector2(-700, 0));
		Assert.Equal(1, scroll.CurrectPageId);
		Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(nav.GetComponentsInChildren<MeshRenderer>(), r => r.enabled));
		Host.Run(1);
		Assert.Equal(0, pages[1].transform.localPosition.x, 2);

		// This drag back puts page 0 at x 0 at once, with no Host.Run needed.
		EasyTouch.HostDrag(pages[1], new Vector2(1500, 0));
		Assert.Equal(0, pages[0].transform.localPosition.x, 3);
		Assert.Equal(0, scroll.CurrectPageId);
		// A 3000-pixel drag would go past the end but stops at the last page; Next on the last
		// page keeps page 2.
		EasyTouch.HostDrag(pages[0], new Vector2(-3000, 0));
		Assert.Equal(0, pages[2].transform.localPosition.x, 3);
		scroll.Next();
		Assert.Equal(2, scroll.CurrectPageId);
	}

	[Fact]
	public void RoadSegmentCount()
	{
		Support.NewWorld();
		var road = Obj("Road");
		var filter = road.AddComponent<MeshFilter>();
		var line = road.AddComponent<FUCKTHELINE>();
		road.AddComponent<HelpToFuckTheLineForever>();
		line.SegmentSize = 0.25f;
		line.FixedNormal = Vector3.forward;
		line.Points = new[] { Obj("P0").transform, Obj("P1", null, 1).transform };
		Host.Frame();
		// A length of 1 with SegmentSize 0.25 gives 4 segments, at 4 vertices and 6 triangle
		// indices each: 16 and 24.
		Assert.Equal((16, 24), (filter.mesh.vertices.Length, filter.mesh.triangles.Length));

		// The helper component rebuilds the mesh each frame, so moving the end point to length 2
		// gives 8 segments, or 32 vertices.
		line.Points[1].position = new Vector3(2, 0, 0);
		Host.Frame();
		Assert.Equal(32, filter.mesh.vertices.Length);

		// Without interpolation, the two straight legs of length 1 again add up to 2, giving the
		// same 32 vertices.
		line.Interpolate = 0;
		line.Points = new[] { line.Points[0], Obj("P1", null, 1).transform, Obj("P2", null, 1, 1).transform };
		Host.Frame();
		Assert.Equal(32, filter.mesh.vertices.Length);
	}

	[Fact]
	public void SceneMessengerLateOperations()
	{
		var messenger = new SceneMessenger();
		var log = new List<string>();
		var once = true;
		SceneMessenger.SceneMessageHandler late = m => log.Add("late"), gone = m => log.Add("gone"), never = m => log.Add("never");
		// Changes made during a send take effect only after it. The first send still calls gone
		// and skips late. The second send calls late, and never, added and removed within one
		// send, is never called.
		messenger.Subscribe("m", m =>
		{
			log.Add("first");
			if (!once) return;
			once = false;
			messenger.Subscribe("m", late);
			messenger.Unsubscribe("m", gone);
			messenger.Subscribe("m", never);
			messenger.Unsubscribe("m", never);
		});
		messenger.Subscribe("m", gone);
		messenger.Send("m");
		Assert.Equal(new[] { "first", "gone" }, log);
		log.Clear();
		messenger.Send("m", null, 1);
		Assert.Equal(new[] { "first", "late" }, log);

		log.Clear();
		// A subscription made inside a handler works for later sends. A handler's exception
		// reaches the caller of Send, and the messenger keeps working after it.
		messenger.Subscribe("outer", m =>
		{
			messenger.Subscribe("inner", x => log.Add("inner"));
			messenger.Send("other");
		});
		messenger.Send("outer");
		messenger.Send("inner");
		messenger.Subscribe("boom", m => throw new System.FormatException());
		Assert.Throws<System.FormatException>(() => messenger.Send("boom"));
		messenger.Subscribe("after", m => log.Add("after"));
		messenger.Send("after");
		Assert.Equal(new[] { "inner", "after" }, log);
	}

	[Fact]
	public void ZipUtilRoundTrip()
	{
		var dir = Support.NewWorld();
		Directory.CreateDirectory(dir + "/doc/img");
		File.WriteAllText(dir + "/doc/img/a.txt", "A");
		File.WriteAllText(dir + "/doc/b.txt", "B");
		// Files are stored relative to the base folder with the "p/" prefix added; the folder form
		// stores doc and everything under it as doc/....
		ZipUtil.Create(dir + "/files.zip", dir + "/", new[] { dir + "/doc/img/a.txt", dir + "/doc/b.txt" }, "p/");
		ZipUtil.Create(dir + "/dirs.zip", new[] { dir + "/doc" });

		foreach (var (zip, prefix) in new[] { ("files", "p/"), ("dirs", "") })
		{
			using var file = ZipFile.Read(dir + "/" + zip + ".zip");
			foreach (var (name, text) in new[] { ("doc/img/a.txt", "A"), ("doc/b.txt", "B") })
			{
				var data = new MemoryStream();
				file[prefix + name].Extract(data);
				Assert.Equal(text, Encoding.UTF8.GetString(data.ToArray()));
			}
		}
	}

	[Fact]
	public void WWWUtilWaitTimesOutWithoutBytes()
	{
		foreach (var partial in new[] { false, true })
		{
			// Port 0 takes a free loopback port, and the server never answers unless partial is
			// set.
			var server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			var www = new WWW("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/");
			using (var client = server.AcceptTcpClient())
			{
				// The request is read before replying, so the client has sent it in full.
				client.GetStream().Read(new byte[4096], 0, 4096);
				if (partial)
				{
					client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 99999\r\n\r\n" + new string('x', 3000)));
					Assert.True(SpinWait.SpinUntil(() => www.bytesDownloaded > 2048, 5000));
				}
				int errors = 0, started = 0, steps = 0;
				// The 0.1 s timeout counts only while no bytes have come. With none, the error
				// runs once and the wait ends within 20 steps. Once bytes have arrived, started
				// runs once and the wait is still going after 20 steps.
				var wait = WWWUtil.Wait(www, 0.1f, () => errors++, partial ? () => started++ : null);
				while (steps < 20 && wait.MoveNext()) steps++;
				Assert.Equal(partial ? (0, 1, true) : (1, 0, false), (errors, started, steps == 20));
			}
			// The request must finish before the next round opens a new listener.
			server.Stop();
			Assert.True(SpinWait.SpinUntil(() => www.isDone, 5000));
		}
	}

	[Fact]
	public void CoroutineUtilQueueOrder()
	{
		Support.NewWorld();
		var log = new List<string>();
		IEnumerator Job(string name)
		{
			log.Add(name + "1");
			yield return null;
			log.Add(name + "2");
		}
		// Jobs run one after another; "done" follows each job, and "all" comes once at the end.
		CoroutineUtil.StartQueue(new List<IEnumerator> { Job("a"), Job("b") }, () => log.Add("done"), () => log.Add("all"));
		Host.Run(0.5f);
		Assert.Equal(new[] { "a1", "a2", "done", "b1", "b2", "done", "all" }, log);
	}
}
