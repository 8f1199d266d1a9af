/*
 * Runs a scripted session against the scenes. Main checks its two path arguments, gives them to
 * Host with a fixed 1024x768 screen, registers the scenes, opens level 0 and runs one frame. It
 * then reads commands from standard input one line at a time. Execute dispatches each command.
 * Find, Call, TryConvert and Convert turn the command's text into scene objects, components,
 * methods and typed arguments through reflection. An error ends only its own command: it is
 * printed and the next line is read. Set writes a named field on any object by reflection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The host's part: sets the engine stand-in up, registers the scenes, opens scene 0 and then
/// runs the commands read from standard input.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		// Both paths are required. With fewer than two arguments the program exits with code 1
		// before anything is set up, and any extra arguments are ignored.
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: Example CONTENT DATA");
			return 1;
		}
		var content = Path.GetFullPath(args[0]);
		var data = Path.GetFullPath(args[1]);
		// The data folder is created if it is absent, so a fresh path can be given.
		Directory.CreateDirectory(data);
		Host.SetPaths(content + "/Assets", content, data);
		Host.SetScreen(1024, 768);
		Scenes.Register();
		// Level 0 opens by index, and one frame runs before the first command is read.
		Application.LoadLevel(0);
		Host.Frame();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			// Blank lines and lines starting with # are skipped without an echo.
			if (line.Length == 0 || line.StartsWith("#")) continue;
			// The echo comes before execution, so each command's output or error follows its own
			// "> " line.
			Console.WriteLine("> " + line);
			try
			{
				// RemoveEmptyEntries folds repeated spaces, so "run  5" gives ["run", "5"]. A
				// missing argument throws IndexOutOfRangeException, which the catch below prints
				// as an error.
				Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			}
			catch (Exception e)
			{
				// Reflection wraps an invoked method's own exception in TargetInvocationException,
				// so the inner message is printed instead of the wrapper's.
				Console.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
			}
		}
		// The loop ends when standard input reaches end of file.
		Application.Quit();
		return 0;
	}

	private static void Execute(string[] a)
	{
		// The "load" and "call" commands run one frame afterwards. "drag -" passes no object,
		// while "pinch" and "dump" treat their object path as optional. An unknown word throws,
		// and that throw is reported like any other error.
		switch (a[0])
		{
			case "load": Application.LoadLevel(a[1]); Host.Frame(); break;
			case "run": Host.Run(Number(a[1])); break;
			case "tap": Tap(Find(a[1]), a); break;
			case "pinch": EasyTouch.HostPinch(Number(a[1]), a.Length > 2 ? Find(a[2]) : null); break;
			case "drag": EasyTouch.HostDrag(a[1] == "-" ? null : Find(a[1]), new Vector2(Number(a[2]), Number(a[3]))); break;
			case "call": Call(Find(a[1]), a[2], a[3], a.Skip(4).ToArray()); Host.Frame(); break;
			case "dump": Console.Write(Host.Dump(a.Length > 1 ? Find(a[1]) : null)); break;
			default: throw new Exception("unknown command " + a[0]);
		}
	}

	/// <summary>
	/// "tap OBJECT [X Y]": a touch on the object, at its position or at the world point X Y.
	/// </summary>
	private static void Tap(GameObject go, string[] a)
	{
		var p = go.transform.position;
		// World X Y is used only when both coordinates are given, and it keeps the object's z.
		// "tap Btn 1" has three parts, so the tap lands on the object's own position.
		EasyTouch.HostTap(go, a.Length > 3 ? new Vector3(Number(a[2]), Number(a[3]), p.z) : p);
	}

	private static float Number(string s)
	{
		// The invariant culture makes "0.5" parse the same in every locale. Text that is not a
		// number throws FormatException.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// "Root/Child/Grandchild": the first name through GameObject.Find, the rest through the
	/// children (or "#N", the Nth child), so inactive children are found too (a button may activate them).
	/// </summary>
	public static GameObject Find(string path)
	{
		var names = path.Split('/');
		var go = GameObject.Find(names[0]);
		for (var i = 1; go != null && i < names.Length; i++)
		{
			Transform t = go.transform, next = null;
			// The first child whose name matches, or whose index matches "#N", is taken. "Nav/#1"
			// therefore gives Nav's second child. A segment that matches nothing makes go null,
			// which stops the loop.
			for (var c = 0; c < t.childCount && next == null; c++)
			{
				if (t.GetChild(c).name == names[i] || names[i] == "#" + c) next = t.GetChild(c);
			}
			go = next != null ? next.gameObject : null;
		}
		// The whole path is reported, whichever segment failed.
		if (go == null) throw new Exception("no object " + path);
		return go;
	}

	private static void Call(GameObject go, string component, string method, string[] args)
	{
		// "GameObject" targets the object itself. Any other name picks the first component whose
		// short or full type name matches.
		object target = component == "GameObject" ? go
			: go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == component || c.GetType().FullName == component);
		if (target == null) throw new Exception("no component " + component + " on " + go.name);
		// Overloads are told apart by name, by argument count and by whether every argument
		// converts. The first one that fits is invoked. GetMethods returns methods in no fixed
		// order.
		foreach (var m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
		{
			object[] values;
			if (m.Name != method || m.GetParameters().Length != args.Length || !TryConvert(args, m.GetParameters(), out values)) continue;
			var result = m.Invoke(target, values);
			// Only non-void results are printed. A null result prints just "= ".
			if (m.ReturnType != typeof(void)) Console.WriteLine("= " + result);
			return;
		}
		throw new Exception("no method " + method + " taking " + string.Join(" ", args) + " on " + component);
	}

	private static bool TryConvert(string[] args, ParameterInfo[] ps, out object[] values)
	{
		values = new object[args.Length];
		try
		{
			// A conversion failure of one of the four listed kinds rejects this overload, and the
			// next method is tried. The plain Exception thrown by Find for a bad GameObject path
			// is not one of them, so it ends the whole call.
			for (var i = 0; i < args.Length; i++) values[i] = Convert(args[i], ps[i].ParameterType);
			return true;
		}
		catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
		{
			return false;
		}
	}

	private static object Convert(string s, Type type)
	{
		if (type == typeof(string)) return s;
		if (type == typeof(GameObject)) return Find(s);
		if (type.IsEnum) return Enum.Parse(type, s, true);
		// Other types go through ChangeType: "3" becomes an int and "true" a bool. "3.5" for an
		// int throws FormatException, which rejects the overload.
		return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Sets a field as the scene file would, private [SerializeField] ones included.
	/// </summary>
	public static void Set(object target, string field, object value)
	{
		// DeclaredOnly combined with the walk up BaseType reaches private fields declared on base
		// classes. The most derived declaration of the name is the one written.
		for (var t = target.GetType(); t != null; t = t.BaseType)
		{
			var f = t.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (f == null) continue;
			f.SetValue(target, value);
			return;
		}
		// The error names the runtime type, not the base type that was searched last.
		throw new MissingFieldException(target.GetType().Name, field);
	}
}
