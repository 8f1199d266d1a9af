// Stands in for 3D physics (Unity engine): box colliders, ray casts, rigidbodies moved by velocity, collision-enter messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A collider is a local box (zero-sized at the object's origin for the base class).</summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		internal virtual Vector3 BoxCenter => Vector3.zero;
		internal virtual Vector3 BoxSize => Vector3.zero;

		public Bounds bounds
		{
			get
			{
				Vector3 c = BoxCenter, e = BoxSize * 0.5f;
				var b = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				}
				return b;
			}
		}

		internal bool Live => this != null && enabled && gameObject.activeInHierarchy;

		/// <summary>Slab test in the box's local space; the ray parameter carries over to world space unchanged.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!Live)
			{
				return false;
			}
			var o = transform.InverseTransformPoint(ray.origin);
			var d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 min = BoxCenter - BoxSize * 0.5f, max = BoxCenter + BoxSize * 0.5f;
			double near = 0, far = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				double oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				double lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
				if (Math.Abs(di) < 1e-12)
				{
					if (oi < lo || oi > hi)
					{
						return false;
					}
					continue;
				}
				double t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if (near > far)
				{
					return false;
				}
			}
			hitInfo = new RaycastHit { collider = this, point = ray.GetPoint((float)near) };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Vector3 BoxCenter => center;
		internal override Vector3 BoxSize => size;
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool useGravity { get; set; } = true;
	}

	public class Collision
	{
		internal Collision(Collider other)
		{
			collider = other;
		}

		public Collider collider { get; }
		public GameObject gameObject => collider.gameObject;
	}

	/// <summary>The fixed step: gravity and velocity move the bodies, then colliders that start to overlap (one of them with a
	/// Rigidbody) get OnCollisionEnter.</summary>
	static class PhysicsWorld
	{
		static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

		static void HostReset()
		{
			_touching.Clear();
		}

		static void HostFixedStep()
		{
			float dt = Time.fixedDeltaTime;
			foreach (var body in Object.FindObjectsOfType<Rigidbody>())
			{
				if (body.useGravity)
				{
					body.velocity += new Vector3(0, -9.81f, 0) * dt;
				}
				body.transform.position += body.velocity * dt;
			}
			var colliders = new List<Collider>();
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				if (c.Live)
				{
					colliders.Add(c);
				}
			}
			var now = new HashSet<(Collider, Collider)>();
			var enter = new List<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					if (a.gameObject == b.gameObject || !a.bounds.Intersects(b.bounds))
					{
						continue;
					}
					now.Add((a, b));
					now.Add((b, a));
					if (!_touching.Contains((a, b)) && (a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null))
					{
						enter.Add((a, b));
					}
				}
			}
			_touching = now;
			foreach (var (a, b) in enter)
			{
				if (a.Live && b.Live)
				{
					// Both get the message even if the first handler deactivates the other object.
					Host.Send(a.gameObject, "OnCollisionEnter", new Collision(b));
					Host.Send(b.gameObject, "OnCollisionEnter", new Collision(a));
				}
			}
		}
	}
}
