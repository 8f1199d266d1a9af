/*
 * Extension methods that replace one axis of a BoxCollider's size, a local position or a world
 * position. Unity hands these Vector3 values out as copies, so each method reads the whole vector,
 * changes one part and assigns it back.
 */
using UnityEngine;

public static class TransformUtil
{
	public static void SetSizeX(this BoxCollider collider, float n)
	{
		var s = collider.size;
		collider.size = new Vector3(n, s.y, s.z);
	}

	public static void SetSizeY(this BoxCollider collider, float n)
	{
		var s = collider.size;
		collider.size = new Vector3(s.x, n, s.z);
	}

	public static void SetSizeZ(this BoxCollider collider, float n)
	{
		var s = collider.size;
		collider.size = new Vector3(s.x, s.y, n);
	}

	/// <summary>
	/// The local setters work relative to the parent. The SetX family below sets world position.
	/// </summary>
	public static void SetLocalX(this Transform transform, float n)
	{
		var p = transform.localPosition;
		transform.localPosition = new Vector3(n, p.y, p.z);
	}

	public static void SetLocalY(this Transform transform, float n)
	{
		var p = transform.localPosition;
		transform.localPosition = new Vector3(p.x, n, p.z);
	}

	public static void SetLocalZ(this Transform transform, float n)
	{
		var p = transform.localPosition;
		transform.localPosition = new Vector3(p.x, p.y, n);
	}

	public static void SetX(this Transform transform, float n)
	{
		var p = transform.position;
		transform.position = new Vector3(n, p.y, p.z);
	}

	public static void SetY(this Transform transform, float n)
	{
		var p = transform.position;
		transform.position = new Vector3(p.x, n, p.z);
	}

	public static void SetZ(this Transform transform, float n)
	{
		var p = transform.position;
		transform.position = new Vector3(p.x, p.y, n);
	}
}
