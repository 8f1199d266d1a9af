/*
 * Builds and scores a strip puzzle from a downloaded picture. DoLoad fetches the texture named in
 * the model. Create then clears old strips, shuffles the six starting offsets and makes one
 * textured quad per row, each with a line controller, a particle clone and an overlay. The strips
 * call back into Placed, Scrooled and CheckResult, which raise UnityEvents. CheckResult declares
 * the win once every strip shares one group and hands the settling to that group's head.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Events;

public class PuzzleRotatorGame : AbstractGame 
{
	protected override IEnumerator DoLoad()
	{
		WWW www = new WWW((string)_model["texture"]);
		yield return www;
		_win = false;
		// The previous texture is freed before the new one replaces it and the strips built on it
		// are cleared.
		Destroy(_texture);
		_texture = www.texture;
		www.Dispose();

		Create();
	}

	/// <summary>
	/// Builds a model by hand from an inline JSON string and a texture path under the project
	/// folder, then restarts the game with it.
	/// </summary>
	public void Test()
	{
		string TestData = "{ 'id': 'puzzle3-5', 'texture': '2.png', 'size': 2, 'type': 'rpuzzle' } ";
		_model = JsonMapper.ToObject(TestData);
		_model["root"] = AssetsCore.FileUtil.Path(Application.dataPath.Replace("/Assets", string.Empty) + "/Bundles/season3/rpuzzle/");
		_model["texture"] = (string)_model["root"] + "2.png";
		Debug.Log(_model["root"]);
		Restart();
	}

	public void Placed()
	{
		OnPlaced.Invoke();
	}

	public void Scrooled()
	{
		OnScroll.Invoke();
	}

	void Create()
	{
		Clear();

		// Shuffles the six start offsets by swapping each slot with a random slot at or after it;
		// Random.Range with int bounds excludes the maximum, so kz runs from i to Count - 1.
		RandIndex = new List<float>() { 0.15f, 0.30f, 0.45f, 0.60f, 0.75f, 0.90f};

		for (var i = 0; i < RandIndex.Count; i++)
		{
			var k = RandIndex[i];

			var kz = UnityEngine.Random.Range(i, RandIndex.Count);

			RandIndex[i] = RandIndex[kz];
			RandIndex[kz] = k;
		}

		// Column count comes from the picture's aspect ratio. A 1200 by 600 texture with size 6
		// gives 12 columns, so each strip quad is 2 units wide and 1/6 high.
		size2 = Mathf.RoundToInt(_texture.width*1.0f / _texture.height * size);

		Debug.Log("Puzzlegame started as " + size2 + " X " + size + " puzzle.");

		Lines = new GameObject[size];

		float ex = 1.0f / size;

		var lineRoot = new GameObject();

		var stardust = Instantiate(Resources.Load("StarDust", typeof(GameObject))) as GameObject;

		for (int i = 0; i < size; i++)
		{
			var line = new GameObject();

			Lines[i] = line;

			line.name = i.ToString();
			line.transform.parent = lineRoot.transform;
			// Strip i is centred at (i + 0.5) / size and samples texture rows i / size to (i + 1)
			// / size.
			line.transform.localPosition = new Vector3(0, i * ex+0.5f*ex, 0);

			line.AddComponent<BoxCollider>().size = new Vector3(ex* size2, ex, 0.01f);
			line.AddComponent<PuzzleGameLineController>();

			var stardustclone = Instantiate(stardust);
			stardustclone.transform.parent = line.transform;
			stardustclone.transform.localPosition = new Vector3(0, 0, -1);
			stardustclone.transform.localScale = new Vector3(1.48f, 0.16f, 1);

			line.GetComponent<PuzzleGameLineController>().stardust = stardustclone.GetComponent<ParticleSystem>();

			line.GetComponent<PuzzleGameLineController>().Number = i;

			var mesh = new Mesh();
			mesh.name = i.ToString() + " mesh";

			mesh.vertices = new Vector3[]
			{
				new Vector3(-ex*size2*0.5f,-ex*0.5f,0.01f),
				new Vector3(ex*size2*0.5f,-ex*0.5f,0.01f),
				new Vector3(ex*size2*0.5f,ex*0.5f,0.01f),
				new Vector3(-ex*size2*0.5f,ex*0.5f,0.01f)
			};

			mesh.uv = new Vector2[]
			{

				new Vector2(0,i*ex),
				new Vector2(1, i*ex),
				new Vector2(1,i*ex+1*ex),
				new Vector2(0, i*ex+1*ex)
			};

			mesh.triangles = new int[]
			{
				0,1,2,
				0,2,3
			};

			mesh.RecalculateNormals();
			
			line.AddComponent<MeshFilter>().mesh = mesh;
			// Each strip gets its own material copy so its texture offset can move on its own.
			var matt = new Material(mat);
			matt.mainTexture = _texture;

			line.AddComponent<MeshRenderer>().material = matt;

			line.GetComponent<PuzzleGameLineController>().EnabledOnStart = true;

			var overlaymesh = new Mesh();

			overlaymesh.name = mesh.name + "overlay";

			overlaymesh.vertices = mesh.vertices;

			// The overlay covers the strip's full quad with its whole texture and shares the
			// LineOverlay material.
			overlaymesh.uv = new Vector2[]
			{

				new Vector2(0,0),
				new Vector2(1, 0),
				new Vector2(1,1),
				new Vector2(0, 1)
			};

			overlaymesh.triangles = mesh.triangles;

			overlaymesh.RecalculateNormals();

			var overlay = new GameObject("overlay");
			overlay.AddComponent<MeshFilter>().mesh = overlaymesh;
			overlay.AddComponent<MeshRenderer>().material = LineOverlay;
			overlay.transform.parent = line.transform;
			overlay.transform.localScale = new Vector3(1, 1, 1);
			overlay.transform.localPosition = new Vector3(0, 0, -0.05f);
			line.GetComponent<PuzzleGameLineController>().overlay = overlay;

			line.GetComponent<PuzzleGameLineController>().Randomize();
		}

		lineRoot.transform.parent = transform;
		// Shifts the root by half the strip stack so the puzzle sits centred on the game object,
		// then applies Scale.
		lineRoot.transform.localPosition = new Vector3(-size * ex / 2, -size * ex / 2, 0);
		lineRoot.transform.localScale = new Vector3(Scale.x, Scale.y, 1);

		// The template is no longer needed once every strip has its own clone.
		Destroy(stardust);
	}

	void Clear()
	{
		// The strips' meshes and materials were made in Create, so they go with the strips.
		if (Lines != null)
		{
			foreach (var line in Lines)
			{
				Destroy(line.GetComponent<MeshFilter>().sharedMesh);
				Destroy(line.GetComponent<MeshRenderer>().sharedMaterial);
				Destroy(line.GetComponent<PuzzleGameLineController>().overlay.GetComponent<MeshFilter>().sharedMesh);
			}
		}

		var i = transform.childCount;

		// Children are destroyed from the last index down.
		while (--i >= 0)
		{
			Destroy(transform.GetChild(i).gameObject);
		}
	}

	public  void CheckResult()
	{
		if (_win)
		{
			return;
		}
		// A missing strip, or any strip in a different group, leaves the game running.
		foreach (var line in Lines)
		{
			if(line==null)
			{
				return;
			}
			if (line.GetComponent<PuzzleGameLineController>()._appended != Lines[0].GetComponent<PuzzleGameLineController>()._appended)
			{
				return;
			}
		}

		_win = true;

		// Strip 0's _appended names the shared group's head, which Finish settles onto a whole
		// offset.
		Lines[Lines[0].GetComponent<PuzzleGameLineController>()._appended].GetComponent<PuzzleGameLineController>().Finish();
		Win.Invoke();

		Debug.Log("Puzzlegame Win");
	}

	/// <summary>
	/// Number of strips, that is, texture rows; size2 is the column count derived from the texture.
	/// </summary>
	public int size;
	int size2;

	public Vector2 Scale = new Vector2(0.28f, 0.28f);

	public Material mat;

	public GameObject[] Lines;

	public int StartQuad;

	public Material LineOverlay;

	public UnityEvent Win = new UnityEvent();
	public UnityEvent OnScroll = new UnityEvent();
	public UnityEvent OnPlaced = new UnityEvent();

	bool _win = false;

	Texture2D _texture;

	/// <summary>
	/// Start offsets, one per strip Number, shuffled in Create.
	/// </summary>
	public List<float> RandIndex;
}
