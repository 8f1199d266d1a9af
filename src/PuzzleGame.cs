/*
 * Builds a rotating-tile puzzle from a downloaded picture and decides when it is solved. DoLoad
 * fetches the texture and row count from the model, then Create splits the picture into a grid of
 * quads, each with its own mesh, material and PuzzleGameQuadController, and every quad except
 * StartQuad starts turned. The controllers call back into PlaySound, PlayCorrectSound and
 * CheckResult, which raises Win and Complete once every tile is upright. Clear frees the previous
 * grid, so Create can run again on a new load.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.Events;
using System.Collections.Generic;

public class PuzzleGame : AbstractGame {
	private int size2;
	public int size;
	public Material mat;
	public Vector2 Scale = new Vector2(0.28f, 0.28f);
	public GameObject[,] Quads = null;
	public bool LockRightParts = false;
	public UnityEvent Win = new UnityEvent();
	public Vector2 StartQuad;
	public UnityEvent OnRotate = new UnityEvent();
	public UnityEvent OnRightPlace = new UnityEvent();
	public Material QuadOverlay;
	public Mesh QuadMesh;

	protected override IEnumerator DoLoad ()
	{
		// The model supplies "texture" as a URL and "size" as the number of rows.
		WWW www = new WWW ((string)_model ["texture"]);
		yield return www;
		size = ((int)_model ["size"]);
		// Re-arms the one-time win in CheckResult for this load.
		_win = false;
		mat.mainTexture = www.texture;
		www.Dispose ();
		Create ();
	}
	private void Create() {
		Clear ();
		// Columns follow the picture's aspect ratio: a 1024x512 texture with size 3 gives round(2
		// * 3) = 6 columns of square cells.
		size2 = Mathf.RoundToInt(mat.mainTexture.width * 1f / mat.mainTexture.height * size);
		Quads = new GameObject[size2, size];
		// Rounded so the per-cell comparison below can match integer indices.
		StartQuad = new Vector2 (Mathf.RoundToInt(StartQuad.x), Mathf.RoundToInt(StartQuad.y));

		float cellSize = 1f / size;
		float uvStep = 1f / size2;
		GameObject par = new GameObject();
		// Templates are instantiated once, copied for every cell, then destroyed at the end of
		// Create.
		var stardustPrefab = Instantiate(Resources.Load("StarDust", typeof(GameObject))) as GameObject;
		var outerShadow = Instantiate(Resources.Load("QuadShadowOuter", typeof(GameObject))) as GameObject;

		for (int x = 0; x < size2; x++) {
			for (int y = 0; y < size; y++) {
				GameObject g = new GameObject();
				Quads [x, y] = g;
				g.name = x.ToString () + "_" + y.ToString ();
				g.transform.parent = par.transform;
				g.transform.localPosition = new Vector3 (x * cellSize + 0.5f * cellSize, y * cellSize + 0.5f * cellSize, 0);

				var b = (BoxCollider)g.AddComponent(typeof(BoxCollider));
				b.size = new Vector3(cellSize, cellSize, 0.01f);
				g.AddComponent(typeof(PuzzleGameQuadController));

				var shadowo = UnityEngine.GameObject.Instantiate<GameObject>(outerShadow);
				shadowo.transform.parent = g.transform;
				shadowo.transform.localPosition = Vector3.zero;

				var overlayContainer = new GameObject("overlay");
				overlayContainer.AddComponent<MeshFilter>().mesh = QuadMesh;
				overlayContainer.AddComponent<MeshRenderer>().material = QuadOverlay;
				overlayContainer.transform.parent = g.transform;
				overlayContainer.transform.localScale = new Vector3(0.5f, 0.5f, 1);
				overlayContainer.transform.localPosition = Vector3.zero;
                        
				var stardust = UnityEngine.GameObject.Instantiate<GameObject>(stardustPrefab);
				stardust.transform.parent = overlayContainer.transform;
				stardust.transform.localPosition = new Vector3(0, 0, -1);
				stardust.transform.localScale = new Vector3 (1, 1, 1);
                        
				g.GetComponent<PuzzleGameQuadController>().overlay = overlayContainer;
				g.GetComponent<PuzzleGameQuadController>().Shadow = shadowo;
				g.GetComponent<PuzzleGameQuadController>().stardust = stardust.GetComponent<ParticleSystem>();
                        
				if(LockRightParts){
					g.GetComponent<PuzzleGameQuadController>().LockIfZeroAngle = true;
				}

				// Only the StartQuad cell begins upright and already counted as placed.
				if(x != StartQuad.x || y != StartQuad.y)
					g.GetComponent<PuzzleGameQuadController>().Randomize();
				else
					g.GetComponent<PuzzleGameQuadController>().AtPlace = true;

				Mesh mesh = new Mesh();
				mesh.name = x.ToString() + " " + y.ToString() + " mesh";

				mesh.vertices = new Vector3[] {
					new Vector3(-cellSize * 0.5f, -cellSize * 0.5f, 0.01f),
					new Vector3(cellSize * 0.5f, -cellSize * 0.5f, 0.01f),
					new Vector3(cellSize * 0.5f, cellSize * 0.5f, 0.01f),
					new Vector3(-cellSize * 0.5f, cellSize * 0.5f, 0.01f),
				};
				// aspect is the exact column count over the rounded one, and diff is their
				// difference per column. For 1100x500 with size 3, the exact count is 6.6 and
				// size2 is 7, so aspect is about 0.943 and diff about -0.057; u then runs from
				// -0.057 at the left edge to about 1.003 at the right.
				float aspect = mat.mainTexture.width * 1f * size / mat.mainTexture.height / size2;
				float diff = ((mat.mainTexture.width * 1f * size / mat.mainTexture.height) - size2) / size2;
				mesh.uv = new Vector2[] {
					new Vector2(x * uvStep / aspect + diff, y * cellSize),
					new Vector2((x * uvStep + 1 * uvStep)/ aspect + diff, y * cellSize),
					new Vector2((x * uvStep + 1 * uvStep)/ aspect + diff, y * cellSize + 1 * cellSize),
					new Vector2(x * uvStep / aspect + diff, y * cellSize + 1 * cellSize),
				};
				mesh.triangles = new int[]{
					0, 1, 2, 0, 2, 3
				};
				mesh.RecalculateNormals ();
                        
				g.AddComponent<MeshFilter> ().mesh = mesh;
				Material quadMaterial = new Material(mat);
                        
				MeshRenderer rend = (MeshRenderer)g.AddComponent (typeof(MeshRenderer));
				rend.material = quadMaterial;
			}
		}
		par.transform.parent = transform;
		// Offsets by half the grid width and height so the grid is centred on this transform
		// before Scale shrinks it.
		par.transform.localPosition = new Vector3 (-size2 * cellSize / 2f, -size * cellSize / 2f, 0);
		par.transform.localScale = new Vector3 (Scale.x, Scale.y, 1);
		Destroy (stardustPrefab);
		Destroy (outerShadow);
	}

	private void Clear()
	{
		// Each quad's mesh and material were made in Create, so they go with the quads.
		if(Quads != null){
			foreach(var q in Quads){
				Destroy(q.GetComponent<MeshFilter>().sharedMesh);
				Destroy(q.GetComponent<MeshRenderer>().sharedMaterial);
			}
		}
		// Destroys every child of this object, which includes the previous grid parent.
		var i = transform.childCount;
		while(--i >= 0){
			Destroy(transform.GetChild(i).gameObject);
		}
	}

	public void PlaySound(){
		OnRotate.Invoke ();
	}

	public void PlayCorrectSound(){
		OnRightPlace.Invoke ();
	}

	private bool _win = false;
	/// <summary>
	/// Called by a quad controller after each turn ends. Returns on the first quad that is missing
	/// or has a nonzero quaternion z, so only a fully upright grid passes; _win then lets Win and
	/// Complete fire once per load.
	/// </summary>
	public void CheckResult(){
		GameObject g;
		int l = Quads.GetLength (0);
		int i = 0;
		int j;
		int l2 = Quads.GetLength (1);
		for(; i < l; i++){
			for(j = 0; j < l2; j++){
				g = Quads[i, j];
				if(!g)
					return;
				if(g.transform.rotation.z != 0)
					return;
			}
		}
		if (_win)
			return;
		_win = true;
		Win.Invoke ();
		Debug.Log ("Puzzlegame Win");
		Complete ();
	}
}
