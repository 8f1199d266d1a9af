using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A memory card: shows MemoryGame's card back while closed and its face while open, turning over with a flip of
/// its width; when a turn ends it tells the game (Open / Close).
/// </summary>
public class MemoryCell : MonoBehaviour
{
	[SerializeField]
	private float _flipTime = 0.3f;

	private Texture2D _face;
	private MemoryGame _game;
	private Vector3 _scale;

	public void Init(Texture2D texture)
	{
		_face = texture;
		_game = transform.parent ? transform.parent.GetComponent<MemoryGame>() : null;
		_scale = transform.localScale;
		Show(_game ? _game._cellBackground : null);
	}

	public void DoOpen()
	{
		StopAllCoroutines();
		StartCoroutine(Flip(_face, it => _game.Open(it)));
	}

	public void DoClose()
	{
		StopAllCoroutines();
		StartCoroutine(Flip(_game._cellBackground, it => _game.Close(it)));
	}

	/// <summary>
	/// Narrows the card to nothing, changes the picture, widens it back, then reports.
	/// </summary>
	private IEnumerator Flip(Texture2D texture, Action<GameObject> done)
	{
		var half = _flipTime / 2f;
		for (var t = 0f; t < half; t += Time.deltaTime)
		{
			Width(1f - t / half);
			yield return null;
		}

		Show(texture);
		for (var t = 0f; t < half; t += Time.deltaTime)
		{
			Width(t / half);
			yield return null;
		}

		Width(1f);
		done(gameObject);
	}

	private void Width(float k)
	{
		transform.localScale = new Vector3(_scale.x * k, _scale.y, _scale.z);
	}

	private void Show(Texture2D texture)
	{
		var render = GetComponentInChildren<Renderer>();
		if (render != null && texture != null)
		{
			render.material.mainTexture = texture;
		}
	}
}
