// Stands in for animation (Unity engine): the Animator and the legacy Animation record what is played and how far it has run.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorStateInfo
	{
		internal string Name;

		public float normalizedTime { get; internal set; }
	}

	/// <summary>Play records the state per layer; its normalizedTime runs from 0 to 1 over one second of simulated time (and on).
	/// Parameters (triggers, floats) are only kept, as there is no state machine behind them.</summary>
	public class Animator : Behaviour
	{
		Dictionary<int, (string name, float start)> _states = new Dictionary<int, (string, float)>();
		Dictionary<int, float> _floats = new Dictionary<int, float>();
		List<int> _triggers = new List<int>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		/// <summary>FNV-1a of the name: stable, so the same name always gives the same id.</summary>
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (var ch in name)
			{
				h = (h ^ ch) * 16777619;
			}
			return (int)h;
		}

		/// <summary>Replaying the current state keeps it running, as in Unity.</summary>
		public void Play(string stateName, int layer = -1)
		{
			layer = Math.Max(layer, 0);
			if (!_states.TryGetValue(layer, out var cur) || cur.name != stateName)
			{
				_states[layer] = (stateName, Time.time);
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (!_states.TryGetValue(layerIndex, out var s))
			{
				return new AnimatorStateInfo();
			}
			return new AnimatorStateInfo { Name = s.name, normalizedTime = Time.time - s.start };
		}

		public void SetTrigger(string name) => SetTrigger(StringToHash(name));
		public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
		public void ResetTrigger(int id) => _triggers.Remove(id);
		public float GetFloat(string name) => _floats.TryGetValue(StringToHash(name), out var v) ? v : 0;

		public void SetTrigger(int id)
		{
			if (!_triggers.Contains(id))
			{
				_triggers.Add(id);
			}
		}

		public void SetFloat(string name, float value)
		{
			_floats[StringToHash(name)] = value;
		}

		protected internal override string HostDescribe()
		{
			var s = GetCurrentAnimatorStateInfo(0);
			return "Animator" + (s.Name != null ? " '" + s.Name + "' t=" + MediaText.Num(s.normalizedTime) : "") + (_triggers.Count > 0 ? " triggers " + _triggers.Count : "") + MediaText.Enabled(enabled);
		}
	}

	/// <summary>Length in seconds (1 unless set).</summary>
	public class AnimationClip : Object
	{
		public float length { get; set; } = 1;
	}

	public class AnimationState
	{
		internal float Start = float.NegativeInfinity;

		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float length => clip.length;
		public bool enabled { get; set; }
		public float time => enabled ? Time.time - Start : 0;

		/// <summary>No bones are animated here, so there is nothing to restrict to mix.</summary>
		public void AddMixingTransform(Transform mix, bool recursive)
		{
		}
	}

	/// <summary>A state plays (once) for its clip's length from the moment Play is called.</summary>
	public class Animation : Behaviour
	{
		List<AnimationState> _states = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		public AnimationState this[string name] => _states.Find(s => s.name == name);

		bool IsRunning(AnimationState s) => s.enabled && s.time < s.length;

		public void AddClip(AnimationClip clip, string newName)
		{
			var s = this[newName];
			if (s == null)
			{
				_states.Add(s = new AnimationState { name = newName });
			}
			s.clip = clip;
		}

		public int GetClipCount() => _states.Count;

		public bool Play()
		{
			if (clip == null)
			{
				return false;
			}
			if (this[clip.name] == null)
			{
				AddClip(clip, clip.name);
			}
			return Play(clip.name);
		}

		/// <summary>Stops every other state and starts this one from the beginning.</summary>
		public bool Play(string animation)
		{
			var s = this[animation];
			if (s == null)
			{
				return false;
			}
			Stop();
			s.enabled = true;
			s.Start = Time.time;
			return true;
		}

		public void Stop()
		{
			foreach (var s in _states)
			{
				s.enabled = false;
			}
		}

		protected internal override string HostDescribe()
		{
			var playing = _states.Find(IsRunning);
			return "Animation" + (playing != null ? " '" + playing.name + "' t=" + MediaText.Num(playing.time) : "") + MediaText.Enabled(enabled);
		}
	}
}
