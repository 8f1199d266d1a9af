// Stands in for EasyTouch's Gesture (touch input plug-in): one finger event, with both generations' member names.
using UnityEngine;

public class Gesture
{
	public int fingerIndex;
	/// <summary>Screen pixels, origin bottom-left.</summary>
	public Vector2 position;
	public float deltaTime;
	public float deltaPinch;
	public GameObject pickObject;
	internal Camera camera;

	public GameObject pickedObject => pickObject;

	/// <summary>The touch at z from the camera, or (worldZ) at world depth z.</summary>
	public Vector3 GetTouchToWorldPoint(float z, bool worldZ = false)
	{
		if (camera == null)
			return new Vector3(position.x, position.y, z);
		if (worldZ)
			z -= camera.transform.position.z;
		return camera.ScreenToWorldPoint(new Vector3(position.x, position.y, z));
	}

	public Vector3 GetTouchToWordlPoint(float z)
	{
		return GetTouchToWorldPoint(z);
	}

	internal Gesture Copy()
	{
		return (Gesture)MemberwiseClone();
	}
}
