// Stands in for ICode (state machine plug-in): a behaviour running one state's actions, Fsm* variables, FindChild, the attributes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ICode
{
	public class FsmVariable
	{
		public string Name;
		object _value;

		public virtual object GetValue()
		{
			return _value;
		}

		public virtual void SetValue(object value)
		{
			_value = value;
		}
	}

	public class FsmVariable<T> : FsmVariable
	{
		public T Value { get; set; }

		public override object GetValue()
		{
			return Value;
		}

		public override void SetValue(object value)
		{
			Value = (T)value;
		}
	}

	public class FsmBool : FsmVariable<bool> { }
	public class FsmInt : FsmVariable<int> { }
	public class FsmString : FsmVariable<string> { }
	public class FsmObject : FsmVariable<UnityEngine.Object> { }
	public class FsmGameObject : FsmVariable<GameObject> { }

	/// <summary>The variables, and the actions of the one running state.</summary>
	public class StateMachine
	{
		public List<FsmVariable> Variables = new List<FsmVariable>();
		public List<StateAction> Actions = new List<StateAction>();

		public FsmVariable GetVariable(string name)
		{
			return Variables.Find(v => v.Name == name);
		}

		/// <summary>Sets the named variable, adding it when the machine has none of that name.</summary>
		public void SetVariable(string name, object value)
		{
			var variable = GetVariable(name);
			if (variable == null)
				Variables.Add(variable = new FsmVariable { Name = name });
			variable.SetValue(value);
		}
	}

	/// <summary>Enters every action of its state machine at Start and updates the unfinished ones each frame.</summary>
	public class ICodeBehaviour : MonoBehaviour
	{
		public StateMachine stateMachine = new StateMachine();

		void Start()
		{
			foreach (var action in stateMachine.Actions.ToArray())
			{
				action.Owner = this;
				action.IsFinished = false;
				action.OnEnter();
			}
		}

		protected internal override string HostDescribe()
		{
			return "ICodeBehaviour" + string.Concat(stateMachine.Variables.ConvertAll(v => " " + v.Name + "=" + v.GetValue()));
		}

		void Update()
		{
			foreach (var action in stateMachine.Actions.ToArray())
			{
				if (!action.IsFinished)
					action.OnUpdate();
			}
		}
	}

	public abstract class StateAction
	{
		public ICodeBehaviour Owner;
		public bool IsFinished { get; internal set; }

		/// <summary>Creates the Fsm* fields left empty, with their [DefaultValue], as the inspector does.</summary>
		protected StateAction()
		{
			foreach (var f in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!typeof(FsmVariable).IsAssignableFrom(f.FieldType) || f.GetValue(this) != null)
					continue;
				var variable = (FsmVariable)Activator.CreateInstance(f.FieldType);
				var d = (DefaultValueAttribute)Attribute.GetCustomAttribute(f, typeof(DefaultValueAttribute));
				if (d != null)
					variable.SetValue(d.DefaultValue);
				f.SetValue(this, variable);
			}
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public void Finish()
		{
			IsFinished = true;
		}
	}

	public static class FsmUtility
	{
		/// <summary>The first object named name in target's hierarchy (target included, depth first).</summary>
		public static GameObject FindChild(GameObject target, string name, bool includeInactive)
		{
			if (target == null || (!includeInactive && !target.activeInHierarchy))
				return null;
			if (target.name == name)
				return target;
			var t = target.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				var found = FindChild(t.GetChild(i).gameObject, name, includeInactive);
				if (found != null)
					return found;
			}
			return null;
		}
	}

	public static class Category
	{
		public const string Animation = "Unity/Animation";
	}

	public class CategoryAttribute : Attribute
	{
		public CategoryAttribute(string category)
		{
		}
	}

	public class HelpUrlAttribute : Attribute
	{
		public HelpUrlAttribute(string url)
		{
		}
	}

	public class InspectorLabelAttribute : Attribute
	{
		public InspectorLabelAttribute(string label)
		{
		}
	}

	public class DefaultValueAttribute : Attribute
	{
		public readonly object DefaultValue;

		public DefaultValueAttribute(object value)
		{
			DefaultValue = value;
		}
	}

	public class SharedAttribute : Attribute
	{
	}
}

namespace ICode.Actions
{
	/// <summary>Lives here, not in ICode: files importing both UnityEngine and ICode use Unity's Tooltip.</summary>
	public class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text)
		{
		}
	}
}

namespace ICode.Actions.UnityAnimation
{
	/// <summary>An action on the legacy Animation of its owner's object, looked up on enter.</summary>
	public abstract class AnimationAction : StateAction
	{
		protected Animation animation;

		public override void OnEnter()
		{
			animation = Owner.GetComponent<Animation>();
		}
	}
}
