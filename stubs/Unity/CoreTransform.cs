// Stands in for the transform hierarchy (Unity engine): parents, children, local and world position, rotation and scale.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>World values are composed from the parent chain (translate, rotate, scale).</summary>
	public class Transform : Component
	{
		/// <summary>
		/// World position and rotation are worked out on each read by walking up the parent chain
		/// and turned back into local values on write, and reparenting keeps the world pose by
		/// default, then asks Host to bring the moved object's behaviours up to date.
		/// </summary>
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _lp, _ls = Vector3.one;
		internal Quaternion _lr = Quaternion.identity;

		protected internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return _lp; }
			set { _lp = value; }
		}

		public Quaternion localRotation
		{
			get { return _lr; }
			set { _lr = value; }
		}

		public Vector3 localScale
		{
			get { return _ls; }
			set { _ls = value; }
		}

		public Vector3 position
		{
			get { return _parent == null ? _lp : _parent.TransformPoint(_lp); }
			set { _lp = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _lr : _parent.rotation * _lr; }
			set { _lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles => rotation.eulerAngles;

		public Vector3 lossyScale => _parent == null ? _ls : Vector3.Scale(_parent.lossyScale, _ls);

		public Vector3 TransformPoint(Vector3 p)
		{
			var r = _lr * Vector3.Scale(_ls, p) + _lp;
			return _parent == null ? r : _parent.TransformPoint(r);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null)
			{
				p = _parent.InverseTransformPoint(p);
			}
			return Div(Quaternion.Inverse(_lr) * (p - _lp), _ls);
		}

		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

		/// <summary>About a local axis.</summary>
		public void Rotate(Vector3 axis, float angle)
		{
			var n = axis.normalized * (float)Math.Sin(angle * Math.PI / 360);
			_lr = _lr * new Quaternion(n.x, n.y, n.z, (float)Math.Cos(angle * Math.PI / 360));
		}

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value); }
		}

		public Transform root => _parent == null ? this : _parent.root;
		public int childCount => _children.Count;

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if ((object)p == _parent)
			{
				return;
			}
			Vector3 wp = position, ws = lossyScale;
			var wr = rotation;
			_parent?._children.Remove(this);
			_parent = p;
			p?._children.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				_ls = p == null ? ws : Div(ws, p.lossyScale);
			}
			if (_go != null)
			{
				Host.Sync(_go);
			}
		}

		public void DetachChildren()
		{
			foreach (var c in _children.ToArray())
			{
				c.SetParent(null);
			}
		}

		public Transform GetChild(int index) => _children[index];

		/// <summary>A child by name, or a path of names "a/b" (inactive children too).</summary>
		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				t = t._children.Find(c => c.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		public Transform FindChild(string name) => Find(name);
	}

	public class RectTransform : Transform
	{
		public RectTransform()
		{
		}
	}
}
