// Stands in for EasyTouch (touch input plug-in): static gesture events, raised by the host's taps, drags and pinches.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device is the host: HostTap/HostDrag/HostPinch raise the events in a device's order, advancing
/// simulated frames while the finger is down. Nothing is raised while disabled (SetEnabled(false)).
/// </summary>
public static class EasyTouch
{
	public delegate void TouchStartHandler(Gesture gesture);
	public delegate void TouchDownHandler(Gesture gesture);
	public delegate void TouchUpHandler(Gesture gesture);
	public delegate void SimpleTapHandler(Gesture gesture);
	public delegate void DragStartHandler(Gesture gesture);
	public delegate void DragHandler(Gesture gesture);
	public delegate void DragEndHandler(Gesture gesture);
	public delegate void SwipeHandler(Gesture gesture);
	public delegate void PinchHandler(Gesture gesture);
	public delegate void PinchInHandler(Gesture gesture);
	public delegate void PinchOutHandler(Gesture gesture);
	public delegate void PinchEndHandler(Gesture gesture);

	public static event TouchStartHandler On_TouchStart;
	public static event TouchDownHandler On_TouchDown;
	public static event TouchUpHandler On_TouchUp;
	public static event SimpleTapHandler On_SimpleTap;
	public static event DragStartHandler On_DragStart;
	public static event DragHandler On_Drag;
	public static event DragEndHandler On_DragEnd;
	public static event SwipeHandler On_Swipe;
	public static event PinchHandler On_Pinch;
	public static event PinchInHandler On_PinchIn;
	public static event PinchOutHandler On_PinchOut;
	public static event PinchEndHandler On_PinchEnd;

	const int Steps = 10;
	static bool _enabled = true;
	static readonly List<Camera> _cameras = new List<Camera>();

	public static void SetEnabled(bool enable)
	{
		_enabled = enable;
	}

	public static void AddCamera(Camera cam, bool guiCam)
	{
		if (!_cameras.Contains(cam))
			_cameras.Add(cam);
	}

	public static void RemoveCamera(Camera cam)
	{
		_cameras.Remove(cam);
	}

	/// <summary>A one-frame tap on go at its position (or at worldPoint): TouchStart, TouchDown; a frame; SimpleTap, TouchUp.</summary>
	public static void HostTap(GameObject go)
	{
		HostTap(go, go.transform.position);
	}

	public static void HostTap(GameObject go, Vector3 worldPoint)
	{
		if (!_enabled)
			return;
		var g = Touch(go, worldPoint);
		On_TouchStart?.Invoke(g);
		On_TouchDown?.Invoke(g);
		Host.Frame();
		if (!_enabled)
			return;
		On_SimpleTap?.Invoke(g);
		On_TouchUp?.Invoke(g);
	}

	/// <summary>
	/// A finger put on go (null: the screen centre, nothing picked, a swipe) and moved by screenDelta pixels in
	/// Steps frames: TouchStart, TouchDown; DragStart; each step TouchDown and Drag (or Swipe); then DragEnd, TouchUp.
	/// </summary>
	public static void HostDrag(GameObject go, Vector2 screenDelta)
	{
		if (!_enabled)
			return;
		var g = go != null ? Touch(go, go.transform.position) : Touch(null, Vector3.zero);
		if (go == null)
			g.position = new Vector2(Screen.width / 2f, Screen.height / 2f);
		var start = g.position;
		On_TouchStart?.Invoke(g);
		On_TouchDown?.Invoke(g);
		Host.Frame();
		if (go != null)
			On_DragStart?.Invoke(g);
		for (int i = 1; i <= Steps; i++)
		{
			if (!_enabled)
				return;
			g = g.Copy();
			g.position = start + screenDelta * ((float)i / Steps);
			On_TouchDown?.Invoke(g);
			if (go != null)
				On_Drag?.Invoke(g);
			else
				On_Swipe?.Invoke(g);
			Host.Frame();
		}
		if (!_enabled)
			return;
		if (go != null)
			On_DragEnd?.Invoke(g);
		On_TouchUp?.Invoke(g);
	}

	/// <summary>Two fingers around go (or the screen centre) parting by delta pixels (closing if negative) over Steps frames.</summary>
	public static void HostPinch(float delta, GameObject go = null)
	{
		if (!_enabled)
			return;
		var g = go != null ? Touch(go, go.transform.position) : Touch(null, Vector3.zero);
		if (go == null)
			g.position = new Vector2(Screen.width / 2f, Screen.height / 2f);
		g.deltaPinch = Mathf.Abs(delta) / Steps;
		for (int i = 0; i < Steps; i++)
		{
			if (!_enabled)
				return;
			On_Pinch?.Invoke(g);
			if (delta < 0)
				On_PinchIn?.Invoke(g);
			else
				On_PinchOut?.Invoke(g);
			Host.Frame();
		}
		if (_enabled)
			On_PinchEnd?.Invoke(g);
	}

	/// <summary>The gesture of a first finger on worldPoint, seen by the first touch camera (added ones, then the main) that has it on screen.</summary>
	static Gesture Touch(GameObject go, Vector3 worldPoint)
	{
		Camera cam = null;
		var candidates = new List<Camera>(_cameras) { Camera.main };
		foreach (var c in candidates)
		{
			if (c == null)
				continue;
			cam = cam ?? c;
			var s = c.WorldToScreenPoint(worldPoint);
			if (s.x >= 0 && s.y >= 0 && s.x <= Screen.width && s.y <= Screen.height)
			{
				cam = c;
				break;
			}
		}
		var g = new Gesture { pickObject = go, camera = cam };
		g.position = cam != null ? cam.WorldToScreenPoint(worldPoint) : worldPoint;
		g.deltaTime = Time.deltaTime;
		return g;
	}

	static void HostReset()
	{
		On_TouchStart = null;
		On_TouchDown = null;
		On_TouchUp = null;
		On_SimpleTap = null;
		On_DragStart = null;
		On_Drag = null;
		On_DragEnd = null;
		On_Swipe = null;
		On_Pinch = null;
		On_PinchIn = null;
		On_PinchOut = null;
		On_PinchEnd = null;
		_cameras.Clear();
		_enabled = true;
	}
}
