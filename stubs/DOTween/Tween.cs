// Stands in for DOTween (DG.Tweening): tweens and sequences that move their targets over the simulated frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease { Linear, OutQuad }
	public enum LoopType { Restart, Yoyo }
	public enum RotateMode { Fast, WorldAxisAdd }

	/// <summary>A timeline of one loop (`duration`) repeated `loops` times; updated by DOTween.HostUpdateStep.</summary>
	public abstract class Tween
	{
		internal object target;
		internal float duration;
		internal Ease ease;
		internal int loops = 1;
		internal LoopType loopType;
		internal TweenCallback onComplete;
		internal float elapsed;
		internal bool active = true;

		/// <summary>
		/// A loops value of -1, which DOTween plays forever, makes this negative in this stub, so
		/// HostUpdateStep ends such a tween on its first update.
		/// </summary>
		internal float FullDuration => duration * loops;

		internal bool TargetGone => target is UnityEngine.Object o && o == null;

		internal abstract void Render(float loopPosition);

		/// <summary>Renders the tween at `time` on its whole timeline (loops included).</summary>
		internal void Goto(float time)
		{
			if (TargetGone)
				return;
			if (duration <= 0)
			{
				Render(0);
				return;
			}
			var loop = (int)(time / duration);
			var pos = time - loop * duration;
			if (loop >= loops)
			{
				loop = loops - 1;
				pos = duration;
			}
			if (loopType == LoopType.Yoyo && loop % 2 == 1)
				pos = duration - pos;
			Render(duration * Eased(pos / duration));
		}

		float Eased(float p)
		{
			return ease == Ease.Linear ? p : -p * (p - 2);
		}
	}

	/// <summary>One value from its start (read when the tween first renders) to its end.</summary>
	public class Tweener : Tween
	{
		readonly Func<Action<float>> _startup;
		Action<float> _apply;

		internal Tweener(object target, float duration, Func<Action<float>> startup)
		{
			this.target = target;
			this.duration = duration;
			ease = Ease.OutQuad;
			_startup = startup;
			DOTween.Add(this);
		}

		internal override void Render(float loopPosition)
		{
			if (_apply == null)
				_apply = _startup();
			_apply(duration <= 0 ? 1 : loopPosition / duration);
		}
	}

	/// <summary>Tweens placed one after another; only those whose span was crossed since the last render are rendered.</summary>
	public class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
		float _last;

		internal Sequence()
		{
			DOTween.Add(this);
		}

		internal void Add(Tween tween)
		{
			DOTween.Remove(tween);
			_items.Add(new KeyValuePair<float, Tween>(duration, tween));
			duration += tween.FullDuration;
		}

		internal void Rewind()
		{
			// Only the last rendered position is reset, so a restarted sequence puts back just the
			// items that span time zero, and later ones keep their state until the timeline
			// crosses them again; DOTween rewinds every nested tween.
			_last = 0;
		}

		internal override void Render(float loopPosition)
		{
			var lo = Math.Min(_last, loopPosition);
			var hi = Math.Max(_last, loopPosition);
			var forward = loopPosition >= _last;
			for (int n = 0; n < _items.Count; n++)
			{
				var item = _items[forward ? n : _items.Count - 1 - n];
				var start = item.Key;
				var end = start + item.Value.FullDuration;
				if (hi < start || lo > end)
					continue;
				item.Value.Goto(Mathf.Clamp(loopPosition - start, 0, item.Value.FullDuration));
			}
			_last = loopPosition;
		}
	}

	public static class DOTween
	{
		static readonly List<Tween> _tweens = new List<Tween>();

		internal static void Add(Tween tween)
		{
			_tweens.Add(tween);
		}

		internal static void Remove(Tween tween)
		{
			_tweens.Remove(tween);
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return new Tweener(null, duration, () =>
			{
				var from = getter();
				return p => setter(from + (endValue - from) * p);
			});
		}

		internal static void Kill(Tween tween, bool complete)
		{
			if (!tween.active)
				return;
			tween.active = false;
			_tweens.Remove(tween);
			if (complete)
			{
				tween.Goto(tween.FullDuration);
				if (tween.onComplete != null)
					tween.onComplete();
			}
		}

		internal static int KillTarget(object target, bool complete)
		{
			var found = _tweens.FindAll(t => ReferenceEquals(t.target, target));
			foreach (var tween in found)
				Kill(tween, complete);
			return found.Count;
		}

		static void HostUpdateStep()
		{
			foreach (var tween in _tweens.ToArray())
			{
				if (!tween.active)
					continue;
				if (tween.TargetGone)
				{
					Kill(tween, false);
					continue;
				}
				tween.elapsed += Time.deltaTime;
				var done = tween.elapsed >= tween.FullDuration;
				tween.Goto(done ? tween.FullDuration : tween.elapsed);
				if (done)
					Kill(tween, true);
			}
		}

		static void HostReset()
		{
			_tweens.Clear();
		}
	}
}
