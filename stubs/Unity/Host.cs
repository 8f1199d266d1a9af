// Stands in for the engine's player loop (Unity engine): the host API that registers scenes and resources, runs frames and prints the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Frame: pending scene load, Start, FixedUpdate, HostFixedStep, WaitForFixedUpdate coroutines, Update, Invoke timers,
	/// coroutines, HostUpdateStep, LateUpdate, WaitForEndOfFrame coroutines, pending Destroy, then time += 0.02.
	/// </summary>
	public static class Host
	{
		internal class Timer
		{
			internal MonoBehaviour Owner;
			internal string Method;
			internal double Due;
			internal float Repeat;
			internal int Frame;
			internal bool Dead;
		}

		class Doom
		{
			internal Object Target;
			internal double Due;
		}

		internal const float Step = 0.02f;
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> Routines = new List<Coroutine>();
		internal static readonly List<Timer> Timers = new List<Timer>();
		internal static readonly List<AsyncOperation> Loads = new List<AsyncOperation>();
		internal static readonly List<KeyValuePair<string, Action>> Scenes = new List<KeyValuePair<string, Action>>();
		internal static readonly Dictionary<string, Object> ResourceMap = new Dictionary<string, Object>();
		static readonly List<Doom> _doomed = new List<Doom>();
		static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<string, List<MethodInfo>> _hooks = new Dictionary<string, List<MethodInfo>>();
		internal static double Now;
		internal static int FrameCount, Building, PendingScene = -1;
		internal static string Level = "", DataPath = "", StreamingPath = "", PersistentPath = "";
		internal static int ScreenWidth = 1024, ScreenHeight = 768;
		static long _stamp;

		public static List<string> Log { get; } = new List<string>();

		public static void Reset()
		{
			Quit();
			foreach (var go in Objects.ToArray())
			{
				if (go._transform._parent == null)
				{
					DestroyNow(go);
				}
			}
			Objects.Clear();
			Behaviours.Clear();
			Routines.Clear();
			Timers.Clear();
			Loads.Clear();
			Scenes.Clear();
			ResourceMap.Clear();
			_doomed.Clear();
			Now = 0;
			FrameCount = Building = 0;
			PendingScene = -1;
			Level = "";
			ScreenWidth = 1024;
			ScreenHeight = 768;
			lock (Log)
			{
				Log.Clear();
			}
			Hooks("HostReset");
		}

		public static void SetPaths(string dataPath, string streamingAssetsPath, string persistentDataPath)
		{
			DataPath = dataPath ?? "";
			StreamingPath = streamingAssetsPath ?? "";
			PersistentPath = persistentDataPath ?? "";
		}

		public static void SetScreen(int width, int height)
		{
			ScreenWidth = width;
			ScreenHeight = height;
		}

		public static void RegisterScene(string name, Action build) => Scenes.Add(new KeyValuePair<string, Action>(name, build));

		public static void RegisterResource(string path, Object asset) => ResourceMap[path] = asset;

		/// <summary>Takes go out of the scene: not active in the hierarchy, not updated or found, kept over loads.</summary>
		public static void MakePrefab(GameObject go)
		{
			go._prefab = true;
			go._transform.SetParent(null, false);
			Sync(go);
		}

		public static void Run(float seconds)
		{
			// Time is simulated rather than measured: Run(0.1f) performs 5 frames, because 0.1f is
			// slightly above 0.1, so without the small offset the ceiling would give 6.
			for (var n = (int)Math.Ceiling(seconds / 0.02 - 1e-4); n > 0; n--)
			{
				Frame();
			}
		}

		public static void Frame()
		{
			LoadPending();
			for (var any = true; any;)
			{
				any = false;
				foreach (var mb in Behaviours.ToArray())
				{
					if (mb._on && !mb._started)
					{
						mb._started = any = true;
						Call(mb, "Start");
					}
				}
			}
			// FixedUpdate runs exactly once per frame here, unlike Unity, where it runs zero or
			// more times per frame to keep pace with elapsed time.
			Each("FixedUpdate");
			Hooks("HostFixedStep");
			RunRoutines(1);
			Each("Update");
			RunTimers();
			RunRoutines(0);
			Hooks("HostUpdateStep");
			Each("LateUpdate");
			RunRoutines(2);
			foreach (var d in _doomed.ToArray())
			{
				if (Now >= d.Due - 1e-6)
				{
					_doomed.Remove(d);
					DestroyNow(d.Target);
				}
			}
			Purge();
			FrameCount++;
			Now = FrameCount * 0.02;
		}

		public static string Dump(GameObject root = null)
		{
			var sb = new StringBuilder();
			if (root != null)
			{
				Dump(root, 0, sb);
			}
			else
			{
				foreach (var go in Objects.ToArray())
				{
					if (!go._destroyed && !go._prefab && go._transform._parent == null)
					{
						Dump(go, 0, sb);
					}
				}
			}
			return sb.ToString();
		}

		static void Dump(GameObject go, int depth, StringBuilder sb)
		{
			if (!go._active || go._destroyed)
			{
				return;
			}
			var p = go._transform.position;
			sb.Append(' ', depth * 2).Append(go.name).Append(" (").Append(N(p.x)).Append(", ").Append(N(p.y)).Append(", ").Append(N(p.z)).Append(')');
			var r = go._transform.rotation.eulerAngles;
			if (r != Vector3.zero)
			{
				sb.Append(" rot(").Append(N(r.x)).Append(", ").Append(N(r.y)).Append(", ").Append(N(r.z)).Append(')');
			}
			foreach (var c in go._components)
			{
				var d = c.HostDescribe();
				if (d != null)
				{
					sb.Append(" [").Append(d).Append(']');
				}
			}
			sb.Append('\n');
			foreach (var t in go._transform._children.ToArray())
			{
				Dump(t._go, depth + 1, sb);
			}
		}

		static string N(float v) => (Math.Round(v, 2) + 0.0).ToString("0.##", CultureInfo.InvariantCulture);

		public static void Write(string line)
		{
			lock (Log)
			{
				Log.Add(line);
			}
			Console.Out.WriteLine(line);
		}

		/// <summary>Calls that message (with arg when the method takes one) on every enabled MonoBehaviour of go.</summary>
		public static void Send(GameObject go, string message, object arg = null)
		{
			if (Object.IsNull(go))
			{
				return;
			}
			foreach (var c in go._components.ToArray())
			{
				// Reaches only enabled behaviours and says nothing when none has the method,
				// unlike Unity's SendMessage, which by default also reaches disabled scripts and
				// logs an error when no receiver is found.
				if (c is MonoBehaviour mb && mb._enabled && !mb._destroyed)
				{
					var m = Method(mb.GetType(), message, 1) ?? Method(mb.GetType(), message, 0);
					if (m != null)
					{
						Call(mb, message, m.GetParameters().Length == 1 ? new[] { arg } : new object[0]);
					}
				}
			}
		}

		internal static void Quit()
		{
			foreach (var mb in Behaviours.ToArray())
			{
				if (mb._on)
				{
					Call(mb, "OnApplicationQuit");
				}
			}
		}

		static void Hooks(string name)
		{
			if (!_hooks.TryGetValue(name, out var list))
			{
				_hooks[name] = list = typeof(Host).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
					.SelectMany(t => t.GetMethods(All)).Where(m => m.IsStatic && m.Name == name && m.GetParameters().Length == 0).ToList();
			}
			foreach (var m in list)
			{
				try
				{
					m.Invoke(null, null);
				}
				catch (TargetInvocationException e)
				{
					Fail(e.InnerException);
				}
			}
		}

		static void Fail(Exception e)
		{
			Debug.LogException(e);
			Console.Error.WriteLine(e);
		}

		// ---- messages and activation ----

		static MethodInfo Method(Type type, string name, int argc)
		{
			if (!_methods.TryGetValue((type, name, argc), out var m))
			{
				for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					m = t.GetMethods(All).FirstOrDefault(x => !x.IsStatic && x.Name == name && x.GetParameters().Length == argc && !x.ContainsGenericParameters);
				}
				_methods[(type, name, argc)] = m;
			}
			return m;
		}

		/// <summary>Calls a message by reflection (any access); a returned IEnumerator runs as a coroutine. Exceptions are logged.</summary>
		internal static object Call(MonoBehaviour mb, string name, object[] args = null)
		{
			var m = Method(mb.GetType(), name, args?.Length ?? 0);
			if (m == null)
			{
				return null;
			}
			try
			{
				var r = m.Invoke(mb, args);
				if (r is IEnumerator e && mb._go != null && mb._go.activeInHierarchy)
				{
					StartRoutine(mb, e);
				}
				return r;
			}
			catch (TargetInvocationException e)
			{
				Fail(e.InnerException);
				return null;
			}
		}

		static void Each(string message)
		{
			foreach (var mb in Behaviours.ToArray())
			{
				if (mb._on && mb._started)
				{
					Call(mb, message);
				}
			}
		}

		internal static void Sync(GameObject go)
		{
			if (Building > 0 || go._destroyed)
			{
				return;
			}
			foreach (var c in go._components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Sync(mb);
				}
				else if (c is AudioSource audio)
				{
					audio.HostSync();
				}
			}
			foreach (var t in go._transform._children.ToArray())
			{
				Sync(t._go);
			}
		}

		/// <summary>Brings a behaviour to its state: Awake once its object is active, OnEnable/OnDisable as enabled-and-active changes.</summary>
		internal static void Sync(MonoBehaviour mb)
		{
			if (Building > 0 || mb._destroyed || mb._go == null)
			{
				return;
			}
			if (!mb._awoken && mb._go.activeInHierarchy)
			{
				mb._awoken = true;
				Call(mb, "Awake");
			}
			var active = mb._go.activeInHierarchy;
			var on = !mb._destroyed && active && mb._enabled;
			if (on && !mb._on)
			{
				mb._on = true;
				Call(mb, "OnEnable");
			}
			else if (!on && mb._on)
			{
				mb._on = false;
				Call(mb, "OnDisable");
			}
			if (!active)
			{
				StopRoutines(mb, c => true);
			}
		}

		/// <summary>Runs build with Awake/OnEnable held back, then wakes everything, as a scene load does.</summary>
		internal static void Build(Action build)
		{
			Building++;
			try
			{
				build();
			}
			finally
			{
				Building--;
			}
			if (Building == 0)
			{
				foreach (var go in Objects.ToArray())
				{
					if (go._transform._parent == null)
					{
						Sync(go);
					}
				}
			}
		}

		// ---- scenes ----

		internal static AsyncOperation Load(int index, string name, AsyncOperation op)
		{
			if (index < 0 || index >= Scenes.Count)
			{
				Debug.LogError("Level '" + name + "' (" + index + ") couldn't be loaded because it has not been added to the build settings.");
			}
			else if (op == null)
			{
				PendingScene = index;
			}
			else
			{
				op._scene = index;
				Loads.Add(op);
			}
			return op;
		}

		static void LoadPending()
		{
			if (PendingScene >= 0)
			{
				var i = PendingScene;
				PendingScene = -1;
				LoadScene(i);
			}
			if (Loads.Count > 0)
			{
				var op = Loads[0];
				op.progress = Math.Max(op.progress, 0.9f);
				if (op.allowSceneActivation)
				{
					Loads.RemoveAt(0);
					LoadScene(op._scene);
					op.progress = 1;
					op.isDone = true;
				}
			}
		}

		static void LoadScene(int index)
		{
			foreach (var go in Objects.ToArray())
			{
				if (!go._destroyed && !go._keep && !go._prefab && go._transform._parent == null)
				{
					DestroyNow(go);
				}
			}
			Purge();
			Level = Scenes[index].Key;
			Build(Scenes[index].Value);
		}

		// ---- destruction ----

		internal static void Destroy(Object o, float t)
		{
			if (!Object.IsNull(o))
			{
				_doomed.Add(new Doom { Target = o, Due = Now + t });
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (Object.IsNull(o))
			{
				return;
			}
			if (o is GameObject go)
			{
				var all = new List<GameObject>();
				Collect(go, all);
				var mbs = all.SelectMany(g => g._components).OfType<MonoBehaviour>().ToList();
				foreach (var mb in mbs)
				{
					if (mb._on)
					{
						mb._on = false;
						Call(mb, "OnDisable");
					}
				}
				foreach (var mb in mbs)
				{
					if (mb._awoken && !mb._destroyed)
					{
						Call(mb, "OnDestroy");
					}
				}
				go._transform._parent?._children.Remove(go._transform);
				go._transform._parent = null;
				foreach (var g in all)
				{
					g._destroyed = true;
					g._components.ForEach(c => c._destroyed = true);
				}
				mbs.ForEach(mb => StopRoutines(mb, c => true));
			}
			else if (o is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					if (mb._on)
					{
						mb._on = false;
						Call(mb, "OnDisable");
					}
					if (mb._awoken)
					{
						Call(mb, "OnDestroy");
					}
					StopRoutines(mb, r => true);
				}
				c._destroyed = true;
				c._go?._components.Remove(c);
			}
			else
			{
				o._destroyed = true;
			}
		}

		static void Collect(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (var t in go._transform._children)
			{
				Collect(t._go, all);
			}
		}

		static void Purge()
		{
			Objects.RemoveAll(g => g._destroyed);
			Behaviours.RemoveAll(b => b._destroyed);
			Timers.RemoveAll(t => t.Dead || t.Owner._destroyed);
			Routines.RemoveAll(c => c.Done);
		}

		internal static IEnumerable<Object> Live(Type type)
		{
			foreach (var go in Objects.ToArray())
			{
				if (go._destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (var c in go._components.ToArray())
				{
					if (type.IsInstanceOfType(c))
					{
						yield return c;
					}
				}
			}
		}

		// ---- Instantiate ----

		/// <summary>Copies the hierarchy; fields are copied by reflection (engine types: all fields; scripts: serialized ones),
		/// and references to objects, components and delegates inside the copied hierarchy point into the copy.</summary>
		internal static GameObject Clone(GameObject src)
		{
			if (Object.IsNull(src))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy;
			Building++;
			try
			{
				copy = CopyTree(src, map);
				copy.name = src.name + "(Clone)";
				copy._active |= src._prefab;
				foreach (var kv in map.ToList())
				{
					if (kv.Key is Component c && !(c is Transform && c.GetType() == typeof(Transform)))
					{
						CopyFields(c, kv.Value, c.GetType(), map);
					}
				}
				var st = src._transform;
				if (st._parent != null)
				{
					copy._transform._lp = st.position;
					copy._transform._lr = st.rotation;
					copy._transform._ls = st.lossyScale;
				}
			}
			finally
			{
				Building--;
			}
			if (Building == 0)
			{
				Sync(copy);
			}
			return copy;
		}

		static GameObject CopyTree(GameObject s, Dictionary<object, object> map)
		{
			var st = s._transform;
			var d = new GameObject(s.name, (Transform)Activator.CreateInstance(st.GetType(), true)) { tag = s.tag, layer = s.layer, hideFlags = s.hideFlags };
			d._active = s._active;
			var dt = d._transform;
			dt._lp = st._lp;
			dt._lr = st._lr;
			dt._ls = st._ls;
			map[s] = d;
			map[st] = dt;
			foreach (var c in s._components.ToArray())
			{
				if (c is Transform || c._destroyed)
				{
					continue;
				}
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b)
				{
					((Behaviour)n)._enabled = b._enabled;
				}
				d.Attach(n);
				map[c] = n;
			}
			foreach (var t in st._children.ToArray())
			{
				var dc = CopyTree(t._go, map);
				dc._transform._parent = dt;
				dt._children.Add(dc._transform);
			}
			return d;
		}

		static readonly Type[] _stop = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(Transform), typeof(Object), typeof(object) };

		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
		{
			for (var t = type; t != null && Array.IndexOf(_stop, t) < 0; t = t.BaseType)
			{
				var engine = t.Assembly == typeof(Host).Assembly;
				foreach (var f in t.GetFields(All))
				{
					if (f.IsStatic || f.IsLiteral || (!engine && !Serialized(f)))
					{
						continue;
					}
					f.SetValue(dst, CloneValue(f.GetValue(src), map));
				}
			}
		}

		static bool Serialized(FieldInfo f) => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serializable(f.FieldType);

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Serializable(t.GetGenericArguments()[0]);
			}
			return !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface && t.Assembly != typeof(object).Assembly
				&& (t.Assembly == typeof(Host).Assembly || t.IsDefined(typeof(SerializableAttribute), false));
		}

		static object CloneValue(object v, Dictionary<object, object> map)
		{
			if (v == null || v is string || v.GetType().IsValueType)
			{
				return v;
			}
			if (map.TryGetValue(v, out var known))
			{
				return known;
			}
			var t = v.GetType();
			if (v is Object)
			{
				return v;
			}
			if (v is Delegate d)
			{
				Delegate r = null;
				foreach (var x in d.GetInvocationList())
				{
					r = Delegate.Combine(r, x.Target != null && map.TryGetValue(x.Target, out var nt) ? Delegate.CreateDelegate(x.GetType(), nt, x.Method) : x);
				}
				return r;
			}
			if (v is Array a)
			{
				if (a.Rank != 1)
				{
					return a.Clone();
				}
				var c = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = c;
				for (var i = 0; i < a.Length; i++)
				{
					c.SetValue(CloneValue(a.GetValue(i), map), i);
				}
				return c;
			}
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var c = (IList)Activator.CreateInstance(t);
				map[v] = c;
				foreach (var e in list)
				{
					c.Add(CloneValue(e, map));
				}
				return c;
			}
			if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
			{
				var c = (IDictionary)Activator.CreateInstance(t);
				map[v] = c;
				foreach (DictionaryEntry e in dict)
				{
					c[CloneValue(e.Key, map)] = CloneValue(e.Value, map);
				}
				return c;
			}
			if (t.Assembly != typeof(object).Assembly && (t.Assembly == typeof(Host).Assembly || t.IsDefined(typeof(SerializableAttribute), false)))
			{
				var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
				map[v] = c;
				CopyFields(v, c, t, map);
				return c;
			}
			return v;
		}

		// ---- coroutines and timers ----

		internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (mb._go == null || !mb._go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { Owner = mb };
			c.Stack.Push(routine);
			Routines.Add(c);
			Resume(c);
			return c;
		}

		static void Resume(Coroutine c)
		{
			c.Running = true;
			while (!c.Done)
			{
				var top = c.Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Fail(e);
					Finish(c);
					break;
				}
				if (c.Done)
				{
					break;
				}
				if (!more)
				{
					c.Stack.Pop();
					if (c.Stack.Count == 0)
					{
						Finish(c);
					}
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested)
				{
					c.Stack.Push(nested);
					continue;
				}
				c.Wait = y;
				c.Frame = FrameCount;
				c.Stamp = ++_stamp;
				c.Until = y is WaitForSeconds w ? Now + w._seconds : 0;
				break;
			}
			c.Running = false;
		}

		static void Finish(Coroutine c)
		{
			c.Done = true;
			foreach (var w in Routines.ToArray())
			{
				if (!w.Done && !w.Running && w.Wait == c)
				{
					Resume(w);
				}
			}
		}

		internal static void StopRoutines(MonoBehaviour mb, Predicate<Coroutine> which)
		{
			foreach (var c in Routines.ToArray())
			{
				if (c.Owner == (object)mb && !c.Done && which(c))
				{
					Finish(c);
				}
			}
		}

		static bool Ready(Coroutine c, int phase)
		{
			var w = c.Wait;
			if ((w is WaitForFixedUpdate ? 1 : w is WaitForEndOfFrame ? 2 : 0) != phase)
			{
				return false;
			}
			switch (w)
			{
				case WaitForFixedUpdate _:
				case WaitForEndOfFrame _:
					return true;
				case WaitForSeconds _:
					return FrameCount > c.Frame && Now >= c.Until - 1e-6;
				case Coroutine k:
					return k.Done;
				case AsyncOperation a:
					return a.isDone;
				case CustomYieldInstruction y:
					return !y.keepWaiting;
				default:
					return FrameCount > c.Frame;
			}
		}

		static void RunRoutines(int phase)
		{
			var limit = _stamp;
			foreach (var c in Routines.ToArray())
			{
				if (!c.Done && !c.Running && c.Stamp <= limit && !c.Owner._destroyed && Ready(c, phase))
				{
					Resume(c);
				}
			}
		}

		internal static void AddTimer(MonoBehaviour mb, string method, float time, float repeat)
		{
			Timers.Add(new Timer { Owner = mb, Method = method, Due = Now + time, Repeat = repeat, Frame = FrameCount });
		}

		static void RunTimers()
		{
			foreach (var t in Timers.ToArray())
			{
				if (t.Dead || t.Owner._destroyed || FrameCount <= t.Frame || Now < t.Due - 1e-6)
				{
					continue;
				}
				if (t.Repeat > 0)
				{
					t.Due += t.Repeat;
				}
				else
				{
					t.Dead = true;
				}
				if (Method(t.Owner.GetType(), t.Method, 0) == null)
				{
					Debug.LogError("Trying to Invoke method: " + t.Owner.GetType().Name + "." + t.Method + " couldn't be called.");
				}
				Call(t.Owner, t.Method);
			}
		}
	}
}
