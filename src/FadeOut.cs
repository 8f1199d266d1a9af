using System.Collections;
using AssetsCore;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The full-screen fade on the "FadeOut" object: fades in to its colour before a scene change
/// (SceneManagerControl.OnFadeEvent) and out again when the next scene starts.
/// </summary>
public class FadeOut : MonoBehaviour
{
	[SerializeField]
	private Color _color = Color.black;
	[SerializeField]
	private float _time = 0.8f;
	/// <summary>
	/// The opacity it starts with.
	/// </summary>
	[SerializeField]
	private float _alpha;

	private static FadeOut _instance;

	private void Awake()
	{
		_instance = this;
		Apply(_alpha);
	}

	private void OnEnable()
	{
		SceneManagerControl.OnFadeEvent += Fade;
	}

	private void OnDisable()
	{
		SceneManagerControl.OnFadeEvent -= Fade;
	}

	/// <summary>
	/// True covers the screen, false uncovers it.
	/// </summary>
	public static void FadeIn(bool fadeIn)
	{
		if (!_instance)
		{
			var go = GameObject.Find("FadeOut");
			_instance = go ? go.GetComponent<FadeOut>() : null;
		}

		if (_instance)
		{
			_instance.Fade(fadeIn);
		}
	}

	public void Fade(bool fadeIn)
	{
		StopAllCoroutines();
		StartCoroutine(DoFade(fadeIn ? 1f : 0f));
	}

	private IEnumerator DoFade(float target)
	{
		var from = _alpha;
		for (var t = 0f; t < _time; t += Time.deltaTime)
		{
			Apply(from + (target - from) * t / _time);
			yield return null;
		}
		Apply(target);
	}

	/// <summary>
	/// Colours a UI graphic or else a renderer's material; a clear fade is switched off.
	/// </summary>
	private void Apply(float alpha)
	{
		_alpha = alpha;
		var color = _color;
		color.a = alpha;

		var graphic = GetComponent<Graphic>();
		var render = GetComponent<Renderer>();
		if (graphic != null)
		{
			graphic.color = color;
			graphic.enabled = alpha > 0f;
		}
		else if (render != null)
		{
			render.material.SetColor("_Color", color);
			render.enabled = alpha > 0f;
		}
	}
}
