using UnityEngine;

/// <summary>
/// The road game's settings in the scene; ThisWayPath draws its road with RoadMaterial.
/// </summary>
public class ThisWayGame : MonoBehaviour
{
	[SerializeField]
	public Material RoadMaterial;
}
