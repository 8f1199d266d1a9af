// Stands in for the engine's object model (Unity engine): objects, game objects, components, behaviours, attributes, events.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Base of everything the engine owns; a destroyed object compares equal to null and is false.</summary>
	public class Object
	{
		static int _nextId;
		int _id = ++_nextId;
		string _name = "";
		internal bool _destroyed;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

		internal static bool IsNull(Object o) => (object)o == null || o._destroyed;

		public static implicit operator bool(Object o) => !IsNull(o);

		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

		public static bool operator !=(Object a, Object b) => !(a == b);

		/// <summary>Copy of an asset made by Instantiate; game objects and components are copied by the host instead.</summary>
		protected internal virtual Object HostClone()
		{
			var c = (Object)MemberwiseClone();
			c._id = ++_nextId;
			c._name = _name + "(Clone)";
			return c;
		}

		public static void Destroy(Object obj, float t = 0) => Host.Destroy(obj, t);

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Host.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?._go;
			if (go != null)
			{
				go.transform.root.gameObject._keep = true;
			}
		}

		public static Object Instantiate(Object original) => Host.Clone(original, null, false, default(Vector3), default(Quaternion));

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Host.Clone(original, null, true, position, rotation);

		public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null, false, default(Vector3), default(Quaternion));

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Clone(original, parent, false, default(Vector3), default(Quaternion));

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object => (T)Host.Clone(original, parent, true, position, rotation);

		public static Object FindObjectOfType(Type type)
		{
			foreach (var o in Host.Live(type))
			{
				return o;
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static Object[] FindObjectsOfType(Type type) => new List<Object>(Host.Live(type)).ToArray();

		public static T[] FindObjectsOfType<T>() where T : Object => new List<Object>(Host.Live(typeof(T))).ConvertAll(o => (T)o).ToArray();
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _active = true, _prefab, _keep;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name, params Type[] components) : this(name, new Transform())
		{
			foreach (var t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, Transform transform)
		{
			this.name = name;
			_transform = transform;
			transform._go = this;
			_components.Add(transform);
			Host.Objects.Add(this);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf => _active;

		internal bool ActiveChain => _active && (_transform._parent?._go == null || _transform._parent._go.ActiveChain);

		public bool activeInHierarchy => _active && (_transform._parent?._go == null ? !_prefab : _transform._parent._go.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (_active != value)
			{
				_active = value;
				Host.Sync(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (var q in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
				{
					if (q != null && GetComponent(q) == null)
					{
						AddComponent(q);
					}
				}
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}

		internal void Attach(Component c)
		{
			c._go = this;
			_components.Add(c);
			if (c is MonoBehaviour mb)
			{
				Host.Behaviours.Add(mb);
				Host.Sync(mb);
			}
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in _components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		public Component[] GetComponents(Type type) => _components.FindAll(type.IsInstanceOfType).ToArray();

		public T[] GetComponents<T>() => _components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

		IEnumerable<Component> Below(bool includeInactive)
		{
			if (!includeInactive && !ActiveChain)
			{
				yield break;
			}
			foreach (var c in _components.ToArray())
			{
				yield return c;
			}
			foreach (var t in _transform._children.ToArray())
			{
				foreach (var c in t._go.Below(includeInactive))
				{
					yield return c;
				}
			}
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			foreach (var c in Below(includeInactive))
			{
				if (c is T t)
				{
					return t;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var r = new List<T>();
			foreach (var c in Below(includeInactive))
			{
				if (c is T t)
				{
					r.Add(t);
				}
			}
			return r.ToArray();
		}

		/// <summary>Active objects only; "A/B" is a path of names from any object named A.</summary>
		public static GameObject Find(string name)
		{
			var path = name.TrimStart('/');
			var cut = path.IndexOf('/');
			var first = cut < 0 ? path : path.Substring(0, cut);
			foreach (var go in Host.Objects.ToArray())
			{
				if (go.name != first || Object.IsNull(go) || !go.activeInHierarchy || (name.StartsWith("/") && go._transform._parent != null))
				{
					continue;
				}
				var t = cut < 0 ? go._transform : go._transform.Find(path.Substring(cut + 1));
				if (t != null && t._go.activeInHierarchy)
				{
					return t._go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) => Host.Objects.FindAll(go => !go._destroyed && go.activeInHierarchy && go.tag == tag).ToArray();
	}

	public class Component : Object
	{
		internal GameObject _go;

		public GameObject gameObject => _go;
		public Transform transform => _go != null ? _go._transform : this as Transform;

		public string tag
		{
			get { return _go.tag; }
			set { _go.tag = value; }
		}

		public override string name
		{
			get { return _go != null ? _go.name : base.name; }
			set
			{
				if (_go != null)
				{
					_go.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public Component GetComponent(Type type) => _go.GetComponent(type);
		public T GetComponent<T>() => _go.GetComponent<T>();
		public T[] GetComponents<T>() => _go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);

		/// <summary>Text for Host.Dump (renderers, texts, UI); null shows nothing.</summary>
		protected internal virtual string HostDescribe() => null;
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					if (this is MonoBehaviour mb)
					{
						Host.Sync(mb);
					}
				}
			}
		}
	}

	/// <summary>Scripts: the host calls their messages by reflection and runs their coroutines and Invoke timers.</summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started, _on;

		public Coroutine StartCoroutine(IEnumerator routine) => Host.StartRoutine(this, routine);

		public void StopCoroutine(Coroutine routine) => Host.StopRoutines(this, c => c == routine);
		public void StopCoroutine(IEnumerator routine) => Host.StopRoutines(this, c => c.Root == routine);
		public void StopAllCoroutines() => Host.StopRoutines(this, c => true);

		public void Invoke(string methodName, float time) => Host.AddTimer(this, methodName, time, 0);

		public void InvokeRepeating(string methodName, float time, float repeatRate) => Host.AddTimer(this, methodName, time, repeatRate);

		public void CancelInvoke() => Host.Timers.ForEach(t => t.Dead |= t.Owner == this);

		public void CancelInvoke(string methodName) => Host.Timers.ForEach(t => t.Dead |= t.Owner == this && t.Method == methodName);
	}

	public sealed class SerializeField : Attribute
	{
	}

	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;

		public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
			m_Type2 = requiredComponent3;
		}
	}

	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName, int order = 0)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
		public int order { get; set; }
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;

		public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Listeners are kept as delegates; Instantiate copies them, retargeted to the copied components.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		internal List<Delegate> _calls = new List<Delegate>();

		public void RemoveAllListeners() => _calls.Clear();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => _calls.Add(call);
		public void RemoveListener(UnityAction call) => _calls.Remove(call);

		public void Invoke()
		{
			foreach (UnityAction a in _calls.ToArray())
			{
				a();
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => _calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in _calls.ToArray())
			{
				a(arg0);
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName)
		{
		}
	}
}
