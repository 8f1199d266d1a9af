using UnityEngine;

/// <summary>
/// Holds the map marker and the road's stages (its children) as waypoints; TrainmanStartpoint fills Waypoint.
/// </summary>
public class MapWaypointsController : MonoBehaviour
{
	[SerializeField]
	public GameObject _unit;

	internal Transform[] Waypoint = new Transform[0];
}
