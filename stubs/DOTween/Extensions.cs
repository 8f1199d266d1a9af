// Stands in for DOTween (DG.Tweening): the transform shortcuts and the chained settings the code calls.
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				var from = target.position;
				return p => target.position = Vector3.LerpUnclamped(from, endValue, p);
			});
		}

		/// <summary>
		/// The snapping argument is ignored in this stub; DOTween with snapping set rounds the
		/// moved values to whole numbers.
		/// </summary>
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return new Tweener(target, duration, () =>
			{
				var from = target.localPosition;
				return p => target.localPosition = Vector3.LerpUnclamped(from, endValue, p);
			});
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			return new Tweener(target, duration, () =>
			{
				var from = target.rotation.eulerAngles;
				var change = Change(from, endValue, RotateMode.Fast);
				return p => target.rotation = Quaternion.Euler(from + change * p);
			});
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
		{
			return new Tweener(target, duration, () =>
			{
				var from = target.localRotation.eulerAngles;
				var change = Change(from, endValue, mode);
				return p => target.localRotation = Quaternion.Euler(from + change * p);
			});
		}

		/// <summary>The Euler change to apply: the value itself for WorldAxisAdd, else the short way to it.</summary>
		static Vector3 Change(Vector3 from, Vector3 to, RotateMode mode)
		{
			if (mode == RotateMode.WorldAxisAdd)
				return to;
			var d = to - from;
			return new Vector3(Short(d.x), Short(d.y), Short(d.z));
		}

		static float Short(float angle)
		{
			angle %= 360;
			return angle > 180 ? angle - 360 : angle < -180 ? angle + 360 : angle;
		}

		public static int DOKill(this Component target, bool complete)
		{
			return DOTween.KillTarget(target, complete);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static Sequence Append(this Sequence s, Tween t)
		{
			s.Add(t);
			return s;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops;
			t.loopType = loopType;
			return t;
		}
	}

	public static class TweenExtensions
	{
		/// <summary>
		/// includeDelay is ignored, as this stub keeps no delays.
		/// </summary>
		public static void Restart(this Tween t, bool includeDelay)
		{
			if (!t.active)
				return;
			t.elapsed = 0;
			if (t is Sequence s)
				s.Rewind();
			t.Goto(0);
		}
	}
}
