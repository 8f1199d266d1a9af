using UnityEngine;

/// <summary>
/// What moves along a road and activates its ThisWayPoints.
/// </summary>
public class ThisWayActor : MonoBehaviour
{
}
