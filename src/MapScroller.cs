using DG.Tweening;
using UnityEngine;

/// <summary>
/// On the scrolled map content: moves it sideways so the marker comes to the camera's centre.
/// </summary>
public class MapScroller : MonoBehaviour
{
	[SerializeField]
	private float _time = 0.5f;

	private void OnEnable()
	{
		TrainmanStartpoint.TrainmanStartpointControll += MoveToTrainman;
	}

	private void OnDisable()
	{
		TrainmanStartpoint.TrainmanStartpointControll -= MoveToTrainman;
	}

	public void MoveToTrainman()
	{
		var waypoints = FindObjectOfType<MapWaypointsController>();
		if (!waypoints || !waypoints._unit) return;

		var camera = Camera.main;
		var centre = camera ? camera.transform.position.x : 0f;
		var position = transform.position;
		position.x += centre - waypoints._unit.transform.position.x;
		transform.DOKill(false);
		transform.DOMove(position, _time);
	}
}
