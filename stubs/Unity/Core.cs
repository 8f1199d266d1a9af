// Stands in for the engine's object model (Unity engine): objects, game objects, components, behaviours, attributes, events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Base of everything the engine owns; a destroyed object, or a component made with new (on no game object), compares
	/// equal to null and is false.
	/// </summary>
	public class Object
	{
		string _name = "";
		internal bool _destroyed;

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public HideFlags hideFlags { get; set; }

		internal static bool IsNull(Object o) => (object)o == null || o._destroyed || o is Component c && c._go == null;

		public static implicit operator bool(Object o) => !IsNull(o);

		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object obj, float t = 0) => Host.Destroy(obj, t);

		public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?._go;
			if (go != null)
			{
				// Marks the root of target's hierarchy even when target is a child object; Unity
				// applies DontDestroyOnLoad only to root objects and logs a warning for others.
				go.transform.root.gameObject._keep = true;
			}
		}

		/// <summary>The callers instantiate game objects only.</summary>
		public static Object Instantiate(Object original) => Host.Clone((GameObject)original);

		/// <summary>
		/// Passing a component throws InvalidCastException here. Unity instead clones that
		/// component's game object and returns the copied component.
		/// </summary>
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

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

	public enum HideFlags
	{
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
				if (GetComponent(r.m_Type0) == null)
				{
					AddComponent(r.m_Type0);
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

		public T[] GetComponents<T>() => _components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

		/// <summary>The components of this object and its children, active ones only.</summary>
		IEnumerable<Component> Below()
		{
			if (!ActiveChain)
			{
				yield break;
			}
			foreach (var c in _components.ToArray())
			{
				yield return c;
			}
			foreach (var t in _transform._children.ToArray())
			{
				foreach (var c in t._go.Below())
				{
					yield return c;
				}
			}
		}

		public T GetComponentInChildren<T>() => Below().OfType<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>() => Below().OfType<T>().ToArray();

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

		public T GetComponent<T>() => _go.GetComponent<T>();
		public T GetComponentInChildren<T>() => _go.GetComponentInChildren<T>();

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

	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;

		/// <summary>
		/// This stub has only the one-type constructor. Unity's RequireComponent also takes two or
		/// three types.
		/// </summary>
		public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
	}

	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	public abstract class PropertyAttribute : Attribute
	{
	}

	public class TooltipAttribute : PropertyAttribute
	{
		/// <summary>
		/// The text is dropped here, while Unity's TooltipAttribute keeps it in a public tooltip
		/// field.
		/// </summary>
		public TooltipAttribute(string tooltip)
		{
		}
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
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => _calls.Add(call);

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

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in _calls.ToArray())
			{
				a(arg0);
			}
		}
	}
}
