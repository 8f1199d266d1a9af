/*
 * Builds a flat ribbon mesh through the Points transforms. Build turns Points into a path, cutting
 * each inner corner into two points. It splits every leg of that path into equal steps no longer
 * than SegmentSize and adds one LineWidth-wide quad per step. It then assigns the mesh to the
 * MeshFilter. The vertex, UV and triangle lists are fields and start empty on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FUCKTHELINE : MonoBehaviour 
{
	public float LineWidth = 0.1f;
	
	public float SegmentSize = 0.2f;
	
	public float Interpolate = 1;

    public float TurnCompensation = 1.1f;
    
    bool _first = true;
	
	public Transform[] Points;
	List<Vector3> _interpolatedPoints;
	
	public Vector3 FixedNormal;
	
	public void Build()
	{
		_vertices = new List<Vector3>();
		_uvs = new List<Vector2>();
		_triangles = new List<int>();
		
		// With fewer than two points, or a nonpositive SegmentSize or LineWidth, the lists are
		// emptied but the mesh keeps its last contents.
		if(Points.Length < 2)
			return;
		
		if(SegmentSize <= 0)
			return;
		
		if(LineWidth <= 0)
			return;
		
		_first = true;
		
		_interpolatedPoints = new List<Vector3>();
		
		if(Points.Length > 2)
		{
			for (int i = 0; i < Points.Length; i++) 
			{
				if(Interpolate != 0)
				{
					// Ends are kept, and each inner point is pulled toward each neighbour by at
					// most Interpolate; a corner at (1,0,0) between (0,0,0) and (1,2,0) with
					// Interpolate 0.5 gives (0.5,0,0) and (1,0.5,0).
					if(i < 1 || i > Points.Length - 2)
					{
						_interpolatedPoints.Add(Points[i].position);
					}
					else
					{
						var perv = Points[i].position - Points[i - 1].position;
						var next = Points[i].position - Points[i + 1].position;
		
						if(DrawDebugLines)
						{
							Debug.DrawLine(Points[i].position, Points[i].position - Vector3.ClampMagnitude(perv, Interpolate), Color.red);
							Debug.DrawLine(Points[i].position, Points[i].position - Vector3.ClampMagnitude(next, Interpolate), Color.red);
						}
						
						_interpolatedPoints.Add(Points[i].position - Vector3.ClampMagnitude(perv, Interpolate));
						_interpolatedPoints.Add(Points[i].position - Vector3.ClampMagnitude(next, Interpolate));
					}
				}
				else
				{
					_interpolatedPoints.Add(Points[i].position);
				}
			}
		}
		else
		{
			for (int i = 0; i < Points.Length; i++) 
			{
				_interpolatedPoints.Add(Points[i].position);
			}
		}
		
		for (int i = 0; i < _interpolatedPoints.Count - 1; i++) 
		{			
			Vector3 vertexPosA = _interpolatedPoints[i];
			Vector3 vertexPosB = _interpolatedPoints[i + 1];
			
			float distance = Vector3.Distance(vertexPosA, vertexPosB);
			
			// A leg of 0.5 with SegmentSize 0.2 gets 3 steps of about 0.167; two equal points give
			// 0 steps and add nothing.
			float numSegments = Mathf.Ceil(distance / SegmentSize);
			
			Vector3 prevPos = vertexPosA;
			Vector3 currPos = vertexPosB;
			
			for (int seg = 1; seg <= numSegments; seg++) 
			{
				// currPos lies seg/numSegments of the way from A to B. For example, distance 1 and
				// SegmentSize 0.2 give numSegments 5 and points at 0.2, 0.4, 0.6, 0.8 and 1; the last
				// one, where tween has no finite value, is B itself.
				float tween = (SegmentSize * seg) / ((numSegments * SegmentSize) - (SegmentSize * seg));
				
				currPos.x = (vertexPosA.x + (tween * vertexPosB.x)) / (1 + tween);
				currPos.y = (vertexPosA.y + (tween * vertexPosB.y)) / (1 + tween);
				currPos.z = (vertexPosA.z + (tween * vertexPosB.z)) / (1 + tween);		
				if(seg == numSegments)
					currPos = vertexPosB;
				
				float halfLineWidth = LineWidth / 2f;
				
				// The map lies in the XY plane and is seen along +z, so the default normal faces the camera.
				Vector3 normzal = Vector3.back;
				
				// A nonzero FixedNormal overrides the default normal; the width is laid
				// perpendicular to it and to the step direction.
				if(FixedNormal != Vector3.zero)
					normzal = FixedNormal;
				
				// The sideways direction is perpendicular to both the normal and the step; a step
				// along the normal gives a zero vector and a quad without width.
				Vector3 facingVec = Vector3.Cross(normzal, currPos - prevPos);
				
				facingVec.Normalize();
				
				v0 = prevPos + (facingVec * halfLineWidth);
				
				// After the first quad, the near corners copy the previous quad's far corners so
				// neighbouring quads meet along one edge.
				if(!_first)
					
					v0 = v2;
				
					
				v1 = prevPos + (facingVec * -halfLineWidth);
				
				if(!_first)
					
					v1 = v3;
				v2 = currPos + (facingVec * halfLineWidth);
				v3 = currPos + (facingVec * -halfLineWidth);
				
				_vertices.Add(v0);
				_vertices.Add(v1);
				_vertices.Add(v2);
				_vertices.Add(v3);
				
				// Each quad spans the whole texture, with u along the step and v across the width.
				_uvs.Add(new Vector2(0f ,0));
				_uvs.Add(new Vector2(0f ,1));
				_uvs.Add(new Vector2(1f ,0));
				_uvs.Add(new Vector2(1f ,1));
				
				// Two triangles per quad, using offsets 0,1,2 and 2,1,3 from its first vertex.
				_triangles.Add(_vertices.Count - 4);
				_triangles.Add(_vertices.Count - 3);
				_triangles.Add(_vertices.Count - 2);
				_triangles.Add(_vertices.Count - 2);
				_triangles.Add(_vertices.Count - 3);
				_triangles.Add(_vertices.Count - 1);
				
				// One mesh per line, made on the first build and cleared and refilled after.
				if(_newMesh == null)
					_newMesh = new Mesh();
				
				_newMesh.name = "Way";
				
				_newMesh.Clear();
				_newMesh.vertices = _vertices.ToArray();
				
				_newMesh.uv = _uvs.ToArray();
				
				_newMesh.triangles = _triangles.ToArray();
				
				_newMesh.RecalculateNormals();
				
				// Without a MeshFilter the mesh is built but not shown.
				var filter = GetComponent<MeshFilter>();
				if(filter != null)
					filter.mesh = _newMesh;
				
				if(DrawDebugLines)
				{
					Debug.DrawLine(currPos, currPos + normzal, Color.red);
					Debug.DrawLine(v0, v1, Color.green);
					Debug.DrawLine(v1, v3, Color.green);
					Debug.DrawLine(v2, v3, Color.green);
					Debug.DrawLine(v2, v0, Color.green);
				}
				
				_first = false;
								
				prevPos = currPos;
				
			}
		}
	}
	
	Vector3 v0;
	Vector3 v1;
	Vector3 v2;
	Vector3 v3;
	
	List<Vector3> _vertices;
	List<Vector2> _uvs;
	List<int> _triangles;
	Mesh _newMesh;
	
	public bool DrawDebugLines;
}
