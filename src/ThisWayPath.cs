/*
 * Draws a path through the Points transforms as a mesh line. Start removes any LineRenderer and
 * takes the road material from a ThisWayGame in the scene, or falls back to an additive particle
 * shader. It then creates a child "line" object with a MeshFilter, a MeshRenderer and a
 * FUCKTHELINE component, and builds it only while the path is active.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ThisWayPath : MonoBehaviour {
	[SerializeField]
	internal string Id;

	[SerializeField]
	internal List<Transform> Points;

	[SerializeField]
	private List<float> _tailing;

	private FUCKTHELINE _line;

	private Material _material;
	private bool _active = true;

	internal bool Active
	{
		get
		{
			return _active;
		}
		// Deactivating removes any LineRenderer and hides the child line. Reactivating shows the
		// line and rebuilds it. Before Start runs, _line is null, so only the flag is stored.
		set
		{
			_active = value;
			if (!_active)
			{
				var line = GetComponent<LineRenderer>();
				if (line)
				{
					DestroyImmediate(line);
				}
			}

			if (_line)
			{
				_line.gameObject.SetActive(_active);
				if (_active)
				{
					_line.Build();
				}
			}
		}
	}

	private void Start()
	{
		var line = GetComponent<LineRenderer>();
		if (line)
		{
			DestroyImmediate(line);
		}

		var game = FindObjectOfType<ThisWayGame>();
		if (game)
		{
			_material = game.RoadMaterial;
		}

		if (_material == null)
		{
			_material = new Material(Shader.Find("Particles/Additive"));
		}

		var lineObject = new GameObject("line");

		lineObject.AddComponent<MeshFilter>();

		var mr = lineObject.AddComponent<MeshRenderer>();
		mr.sharedMaterial = _material;

		lineObject.transform.parent = transform;
		lineObject.transform.position = Vector3.zero;

		_line = lineObject.AddComponent<FUCKTHELINE>();
		// ToArray copies the list, so Points changes made after Start do not reach the line.
		_line.Points = Points.ToArray();
		_line.FixedNormal = Vector3.back;
		_line.Interpolate = -0.02f;
		_line.LineWidth = 0.065f;
		// The child starts inactive when Active was cleared before Start, and Build is skipped
		// until it is set again.
		lineObject.SetActive(_active);
		if (_active)
		{
			_line.Build();
		}
	}
}
