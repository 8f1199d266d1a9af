/*
 * Runs a colouring-page game. DoLoad fetches a line-art texture and its preview, then
 * BuildTemplate turns the pixels into transparent paintable areas and dark outlines and has
 * RegionBuilder flood-fill them into regions, one per frame; _locked stays set until then, so taps
 * and colour changes are ignored. EasyTouch events, hooked in OnEnable, pan and pinch-zoom the
 * object by setting _targetPos and localScale, and Update eases the position toward _targetPos. A
 * tap maps the hit point to a texel, repaints that texel's region with _brush and schedules
 * CheckComplete, which enables the complete button at over 90% coverage and calls Complete once
 * every region is filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using AssetsCore;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Image = UnityEngine.UI.Image;
using Button = UnityEngine.UI.Button;

public class PaintGame : AbstractGame
{
	[SerializeField]
	Color _fillColor = Color.white;
	[Tooltip("цвет закрашиваемой области")]
	[SerializeField]
	Color _patternColor = new Color32(255, 252, 252, 255);

	[Serializable]
	class ColorButton
	{
		public GameObject Button;
		public Color Color;
	}

	[SerializeField]
	Camera _camera;
	[SerializeField]
	Image _template;
	[SerializeField]
	Image _templateButton;
	[SerializeField]
	GameObject _preloader;
	[SerializeField]
	List<ColorButton> _colorButton;
	[SerializeField]
	GameObject _defaultPencil;
	[SerializeField]
	UnityEvent _onFill = new UnityEvent();
	[SerializeField]
	GameObject _zoomHelp;
	[SerializeField]
	BoxCollider _screen;
	[SerializeField]
	GameObject _completeButton;
	[SerializeField]
	UnityEvent _onPaintComplete = new UnityEvent();
	[SerializeField]
	Scrollbar _scrollbar;
	[SerializeField]
	Sprite _completeGreen;
	[SerializeField]
	Sprite _completeGray;
	[SerializeField]
	public float Zoom
	{
		get
		{
			return 0;
		}
		set
		{
			// PinchIn and PinchOut raise this flag only around their own scrollbar writes; while
			// it is raised, the setter does nothing.
			if (_blockScrollValueChanged)
				return;
			// Maps the scrollbar's 0..1 onto scale 1..3 as 1 + value * 2, as the pinch handlers do;
			// 0.5 gives 2. Any value up to 0.001 gives 0, and the Max below raises that to scale 1.
			var val = value > 0.001f ? 1 + value * 2 : 0;
			transform.localScale = new Vector3(Mathf.Max(val, 1), Mathf.Max(val, 1), 1);
			// Re-clamps the last touch point against the limits for the new scale, then snaps
			// there instead of letting Update ease toward it.
			DoPosition(_oldPos);
			transform.position = _targetPos;
		}
	}
	bool _blockScrollValueChanged;

	/// <summary>
	/// Points holds pixel indices of the form x + y * width into the canvas pixel array; Fill
	/// records whether the region has been painted.
	/// </summary>
	class Region
	{
		public bool Fill;
		public readonly List<int> Points;

		public Region()
		{
			Points = new List<int>();
		}
	}

	class RegionBuilder
	{
		Region _region;
		Color32[] _colors;
		Color _patternColor;
		Texture2D _tx;

		/// <summary>
		/// Scans from the last pixel down, and each pixel still equal to the target colour seeds a
		/// new flood fill. Add blackens every visited pixel in the array, so no pixel joins two
		/// regions. The method yields once per region, so it costs one frame per region, and drops
		/// regions of 9 or fewer points. Their pixels still end up blackened.
		/// </summary>
		public IEnumerator Build(Texture2D texture, Color32[] colors, Action<List<Region>> callback)
		{
			var regions = new List<Region>();
			_tx = texture;
			// The target is white with alpha 0, which is what ConvertToGrayscale writes for light
			// pixels. It is not the outer _patternColor field.
			_patternColor = Color.white;
			_patternColor.a = 0;
			_colors = colors;
			for (int i = _colors.Length; --i >= 0;)
			{
				if (_colors[i] != _patternColor)
					continue;
				_region = new Region();
				FindColors(i);
				yield return null;
				if (_region.Points.Count > 9)
					regions.Add(_region);
			}
			callback(regions);
		}

		void Add(int index)
		{
			_colors[index] = Color.black;
			_region.Points.Add(index);
		}

		/// <summary>
		/// Scanline fill: each dequeued index walks right, then left, along its row while pixels
		/// match, enqueueing matching pixels directly above and below (4-connected). For example,
		/// with width 4, index 6 gives px 2 and py 1, and its upper neighbour is index 10. An index
		/// queued twice does no harm, because its pixel is already black.
		/// </summary>
		void FindColors(int index)
		{
			var tw = _tx.width;
			var th = _tx.height;
			var queue = new Queue<int>();
			queue.Enqueue(index);
			var col = _patternColor;
			while (queue.Count > 0)
			{
				var n = queue.Dequeue();
				var px = n % tw;
				var py = n / tw;
				Color32 color;
				int i;
				for (var x = px; x < tw; x++)
				{
					i = x + py * tw;
					color = _colors[i];
					if (color != col)
						break;
					Add(i);
					if (py + 1 < th)
					{
						color = _colors[i + tw];
						if (color == col)
							queue.Enqueue(x + (py + 1) * tw);
					}
					if (py - 1 >= 0)
					{
						color = _colors[i - tw];
						if (color == col)
							queue.Enqueue(x + (py - 1) * tw);
					}
				}
				// Starts at px - 1, since px itself was handled by the rightward walk.
				for (var x = px; --x >= 0;)
				{
					i = x + py * tw;
					color = _colors[i];
					if (color != col)
						break;
					Add(i);
					if (py + 1 < th)
					{
						color = _colors[i + tw];
						if (color == col)
							queue.Enqueue(x + (py + 1) * tw);
					}
					if (py - 1 >= 0)
					{
						color = _colors[i - tw];
						if (color == col)
							queue.Enqueue(x + (py - 1) * tw);
					}
				}
			}
		}
	}

	List<Region> _regions = new List<Region>();
	Texture2D _canvas;
	Texture2D _best;
	Color _brush = Color.white;
	GameObject _currentColor;
	/// <summary>
	/// Blocks taps and AddColor while set.
	/// </summary>
	bool _locked;
	bool _complete;
	Vector3 _initPos;
	/// <summary>
	/// The last world point passed to DoPosition, reused by the Zoom setter.
	/// </summary>
	Vector3 _oldPos;
	/// <summary>
	/// Offset from the touch to the object at drag start, so the object does not jump under the
	/// finger.
	/// </summary>
	Vector3 _deltaPos;
	/// <summary>
	/// Set during drag or pinch so the ending gesture is not taken as a tap.
	/// </summary>
	bool _drag;
	Vector3 _targetPos;
	bool _firstStart;
	/// <summary>
	/// Static, so the zoom hint plays at most once for all instances in a run.
	/// </summary>
	static bool _help;

	void Start()
	{
		_initPos = transform.position;
		_targetPos = transform.position;
	}

	internal override void Back()
	{
		// Drops any pending Preview, ClosePreview or CheckComplete invoke.
		CancelInvoke();
		_template.transform.parent.gameObject.SetActive(false);
	}

	public void Test()
	{
		Test("season1,2");
	}

	/// <summary>
	/// Expects "edition,image"; for example "season1,2" points at Bundles/season1/paint/2.png under
	/// the project folder.
	/// </summary>
	public void Test(string test)
	{
		_model = new LitJson.JsonData();
		var features = test.Split(',');
		var edition = features[0];
		var image = features[1];
		_model["id"] = "paint1";
		_model["texture"] = FileUtil.Path(Application.dataPath.Replace("/Assets", string.Empty) + "/Bundles/" + edition + "/paint/" + image + ".png");
		StartCoroutine(DoLoad());

	}

	public void ClosePreview()
	{
		_template.GetComponent<Animator>().Play("off");
	}

	public void Preview()
	{
		CancelInvoke("ClosePreview");
		// Only the first preview closes by itself after 2.9 s; later ones stay until ClosePreview
		// is called.
		if (!_firstStart)
		{
			_firstStart = true;
			Invoke("ClosePreview", 2.9f);
		}

		var animator = _template.GetComponent<Animator>();
		_template.transform.parent.gameObject.SetActive(true);
		animator.Play("on");
		_templateButton.gameObject.SetActive(false);
	}

	public void AnimateZoom()
	{
		if (_help)
			return;
		_help = true;
		_zoomHelp.SetActive(true);
		var sequence = DOTween.Sequence();
		// Sweeps the scrollbar 0→1→0 over two seconds to show the zoom.
		sequence.Append(DOTween.To(() => _scrollbar.value, x => _scrollbar.value = x, 1, 1));
		sequence.Append(DOTween.To(() => _scrollbar.value, x => _scrollbar.value = x, 0, 1));
		sequence.SetEase(Ease.Linear);
		sequence.SetLoops(1, LoopType.Yoyo);
		sequence.OnComplete(() => { _zoomHelp.SetActive(false); });
		sequence.Restart(true);
	}

	protected override IEnumerator DoLoad()
	{
		var txPath = (string)_model["texture"];
		var www = new WWW(txPath);
		yield return www;
		_canvas = www.texture;

		var wwwTemplate = new WWW(txPath + ".preview");
		yield return wwwTemplate;
		var tx = wwwTemplate.texture;
		_template.sprite = Sprite.Create(tx, new Rect(0, 0, tx.width, tx.height), Vector2.zero);
		_template.color = Color.white;

		_templateButton.sprite = _template.sprite;
		_templateButton.color = Color.white;
		// Clean unlocks first, so its AddColor(_defaultPencil) is not rejected; only then is the
		// game locked for the region build.
		Clean(false);

		_locked = true;
		_preloader.SetActive(true);
		StartCoroutine(BuildTemplate());
	}

	public override void Restart()
	{
		Clean();
	}

	public void AddColor(GameObject context)
	{
		if (_locked)
			return;
		if (_currentColor == context)
			return;
		if (_currentColor != null)
			CheckColor(_currentColor, false);
		// context must be one of the _colorButton buttons, or Find yields null.
		var col = _colorButton.Find(it => it.Button == context).Color;

		_currentColor = context;
		CheckColor(_currentColor);
		_brush = col;
	}

	void CheckColor(GameObject context, bool check = true)
	{
		context.GetComponent<Animator>().Play(check ? "up" : "down");
	}

	public void CleanBrush()
	{
		if (_currentColor != null)
		{
			CheckColor(_currentColor, false);
			_currentColor = null;
		}
		_brush = Color.white;
	}

	/// <summary>
	/// Resets zoom, position and the complete button. With fill set, it also turns every region
	/// pixel back to transparent white and clears its Fill flag. Pixels outside regions are
	/// untouched.
	/// </summary>
	public void Clean(bool fill = true)
	{
		_locked = false;

		_completeButton.GetComponent<Button>().interactable = false;
		_completeButton.GetComponent<Image>().sprite = _completeGray;
		_completeButton.GetComponent<Animator>().Play("Default");

		_template.transform.parent.gameObject.SetActive(false);

		transform.localScale = Vector3.one;
		transform.position = _initPos;
		_targetPos = _initPos;
		_oldPos = Vector3.zero;
		_deltaPos = Vector3.zero;

		_scrollbar.value = 0;

		_drag = false;
		_complete = false;

		gameObject.SetActive(true);
		if (fill)
		{
			var colors = _canvas.GetPixels32();
			var white = Color.white;
			white.a = 0;
			foreach (var region in _regions)
			{
				region.Fill = false;
				foreach (var point in region.Points)
					colors[point] = white;
			}
			_canvas.SetPixels32(colors);
			_canvas.Apply();
			gameObject.SetTexture(_canvas);
		}
		if (_currentColor != _defaultPencil)
			AddColor(_defaultPencil);

	}

	void OnEnable()
	{
		EasyTouch.AddCamera(_camera, false);

		EasyTouch.On_TouchStart += TouchStart;
		EasyTouch.On_SimpleTap += Tap;
		EasyTouch.On_Pinch += OnPinch;
		EasyTouch.On_PinchIn += PinchIn;
		EasyTouch.On_PinchOut += PinchOut;
		EasyTouch.On_PinchEnd += OnDragEnd;
		EasyTouch.On_DragStart += OnDragStart;
		EasyTouch.On_DragEnd += OnDragEnd;
		EasyTouch.On_Drag += OnDrag;
		// Swipes are handled like touch starts for picking a colour.
		EasyTouch.On_Swipe += TouchStart;
	}

	void OnDisable()
	{
		EasyTouch.On_TouchStart -= TouchStart;
		EasyTouch.On_SimpleTap -= Tap;
		EasyTouch.On_Pinch -= OnPinch;
		EasyTouch.On_PinchIn -= PinchIn;
		EasyTouch.On_PinchOut -= PinchOut;
		EasyTouch.On_PinchEnd -= OnDragEnd;
		EasyTouch.On_DragStart -= OnDragStart;
		EasyTouch.On_DragEnd -= OnDragEnd;
		EasyTouch.On_Drag -= OnDrag;
		EasyTouch.On_Swipe -= TouchStart;
		EasyTouch.RemoveCamera(_camera);
		StopAllCoroutines();
	}

	void OnPinch(Gesture gesture)
	{
		_drag = true;
	}

	void OnDragEnd(Gesture gesture)
	{
		_drag = false;
	}

	void OnDragStart(Gesture gesture)
	{
		if (!CheckScreen(gesture))
			return;
		// Uses the current z so the offset stays in the object's plane.
		var pos = gesture.GetTouchToWordlPoint(transform.position.z);
		_deltaPos = pos - transform.position;
	}

	void OnDrag(Gesture gesture)
	{
		if (!CheckScreen(gesture))
			return;
		_drag = true;
		DoPosition(gesture);
	}

	void DoPosition(Gesture gesture)
	{
		DoPosition(gesture.GetTouchToWordlPoint(_initPos.z));
	}

	/// <summary>
	/// The allowed offset from _initPos grows with scale: ±2.8 * (scale − 1) in x and ±1.9 * (scale
	/// − 1) in y. At scale 2 that is ±2.8 and ±1.9; at scale 1 the object is pinned to _initPos.
	/// </summary>
	void DoPosition(Vector3 position)
	{
		_oldPos = position;
		var pos = position - _deltaPos;

		float yV, xV;
		yV = (transform.localScale.y - 1) * 1.9f;
		xV = (transform.localScale.x - 1) * 2.8f;

		if (pos.x > _initPos.x + xV)
			pos.x = _initPos.x + xV;
		if (pos.x < _initPos.x - xV)
			pos.x = _initPos.x - xV;

		if (pos.y > _initPos.y + yV)
			pos.y = _initPos.y + yV;
		if (pos.y < _initPos.y - yV)
			pos.y = _initPos.y - yV;

		pos.z = _initPos.z;

		_targetPos = pos;
	}

	void PinchIn(Gesture gesture)
	{
		if (!CheckScreen(gesture))
			return;
		// Zoom step from pinch distance and frame time; the new scale is clamped to 1..3 and
		// lerped in at deltaTime * 10.
		var v = Time.deltaTime * gesture.deltaPinch * 0.5f;
		_drag = true;
		var scale = transform.localScale;
		_blockScrollValueChanged = true;
		// Mirrors the pre-change scale onto the 0..1 scrollbar, inverting the Zoom mapping: scale
		// 2 gives 0.5.
		_scrollbar.value = (scale.x - 1) / 2;
		_blockScrollValueChanged = false;
		transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(Mathf.Max(scale.x - v, 1), Mathf.Max(scale.y - v, 1), 1), Time.deltaTime * 10f);

		DoPosition(gesture);
	}

	void PinchOut(Gesture gesture)
	{
		if (!CheckScreen(gesture))
			return;
		var v = Time.deltaTime * gesture.deltaPinch * 0.5f;
		_drag = true;
		var scale = transform.localScale;
		_blockScrollValueChanged = true;
		_scrollbar.value = (scale.x - 1) / 2;
		_blockScrollValueChanged = false;
		transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(Mathf.Min(scale.x + v, 3), Mathf.Min(scale.y + v, 3), 1), Time.deltaTime * 10f);
		DoPosition(gesture);
	}

	public bool CheckScreen(Gesture gesture)
	{
		// && binds tighter than ||, so hits on _screen still count after completion.
		return !_complete && gesture.pickObject == gameObject || gesture.pickObject == _screen.gameObject;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		_locked = true;
		if (_canvas)
			DestroyImmediate(_canvas);
		if (_best)
			DestroyImmediate(_best);
	}

	void Update()
	{
		transform.position = Vector3.Lerp(transform.position, _targetPos, Time.deltaTime * 10f);
	}

	void TouchStart(Gesture gesture)
	{
		if (_complete)
			return;
		// Gestures with a finger index above 1 are ignored.
		if (gesture.fingerIndex > 1)
			return;
		foreach (var data in _colorButton)
		{
			// A colour button is matched by its first child, which is the object the touch picks.
			if (data.Button.transform.GetChild(0).gameObject != gesture.pickObject)
				continue;
			AddColor(data.Button);
			break;
		}
	}

	void Tap(Gesture gesture)
	{
		if (_complete)
			return;
		if (gesture.fingerIndex > 1)
			return;
		// A tap that ends a drag or pinch, comes while locked, or lands off this object does
		// nothing.
		if (_drag || _locked || gesture.pickObject != gameObject)
			return;
		{
			RaycastHit hit;
			var ray = _camera.ScreenPointToRay(gesture.position);
			if (GetComponent<BoxCollider>().Raycast(ray, out hit, Mathf.Infinity))
			{
				// Fraction of the collider bounds in x and y; for example, a quarter of the way
				// across a 512-wide texture gives texel x 128.
				var point = new Vector2(
					(hit.point.x - hit.collider.bounds.min.x) / hit.collider.bounds.size.x,
					(hit.point.y - hit.collider.bounds.min.y) / hit.collider.bounds.size.y
				);
				var texture = (Texture2D)hit.transform.GetComponent<Renderer>().sharedMaterial.mainTexture;
				Fill((int)(point.x * texture.width), (int)(point.y * texture.height));
			}
		}
	}

	void Fill(int x, int y)
	{
		if (_canvas == null)
			return;
		Color32 pixel = _canvas.GetPixel(x, y);
		{
			// Only fully opaque (already painted) or nearly transparent (alpha 9 or less) pixels
			// pass; outline pixels, capped at alpha 253, are rejected.
			if (pixel.a != 255 && pixel.a > 9)
				return;
		}
		var index = x + y * _canvas.width;
		// Linear search through every region's point list.
		var region = _regions.Find(it => it.Points.Contains(index));
		if (region == null)
			return;
		region.Fill = true;
		var colors = _canvas.GetPixels32();
		foreach (var point in region.Points)
			colors[point] = _brush;
		_canvas.SetPixels32(colors);
		_canvas.Apply();
		Invoke("CheckComplete", 0.01f);
	}

	void CheckComplete()
	{
		var m = 0;
		var progress = 0;
		foreach (var region in _regions)
		{
			var rc = region.Points.Count;
			m += rc;
			if (!region.Fill)
				continue;
			progress += rc;
		}
		// Integer arithmetic: with m 5000, p is 50, and 4600 filled points give 92, so 100 − 92 =
		// 8 < 10 enables the button. The interactable check makes this fire once per reset.
		var p = m / 100;
		// ReSharper disable once PossibleLossOfFraction
		if (
				(100 - progress / p) < 10 && !_completeButton.GetComponent<Button>().interactable
			)
		{
			_completeButton.GetComponent<Button>().interactable = true;
			_completeButton.GetComponent<Image>().sprite = _completeGreen;

			_completeButton.GetComponent<Animator>().Play("Complete");
			_onPaintComplete.Invoke();
		}

		if (!_regions.Exists(it => !it.Fill))
			Complete();
	}

	public override void Complete()
	{
		if (_complete)
			return;
		_completeButton.GetComponent<Animator>().Play("Default");
		_complete = true;
		_locked = true;
		base.Complete();
	}

	IEnumerator BuildTemplate()
	{
		// Replaces pixels equal to _patternColor with _fillColor before the grayscale pass.
		var colors = _canvas.GetPixels32();
		for (int i = colors.Length; --i >= 0;)
		{
			if (colors[i] != _patternColor)
				continue;
			colors[i] = _fillColor;
		}
		_canvas.SetPixels32(colors);
		ConvertToGrayscale(colors);
		_canvas.Apply();

		gameObject.SetTexture(_canvas);

		var best = gameObject.transform.FindChild("Best").gameObject;
		best.GetComponent<BoxCollider>().enabled = true;

		if (_best != null)
			best.SetTexture(_best);
		best.GetComponent<BoxCollider>().enabled = false;

		var sw = new Stopwatch();
		sw.Start();
		var builder = new RegionBuilder();

		var coroutine = builder.Build(_canvas, colors,
			n =>
			{
				sw.Stop();
				if (Debug.isDebugBuild)
				{
					Debug.Log("RegionBuilder Time: " + sw.ElapsedMilliseconds);
					Debug.Log("Paint regions: " + n.Count);
				}
				_regions = n;
			});
		// Steps the builder by hand and forwards each yield, so region building spreads across
		// frames inside this coroutine.
		while (coroutine.MoveNext())
			yield return coroutine.Current;
		// Taps stay locked until the regions exist.
		_locked = false;
		_preloader.SetActive(false);
		if (!_firstStart)
			Invoke("Preview", 1f);

	}

	/// <summary>
	/// Light pixels, whose inverted colour has grayscale above 0.3, become transparent white, which
	/// RegionBuilder treats as paintable. Darker ones keep their gray with alpha 1 − gray, capped
	/// at 253. For example, gray 0.1 gives alpha about 230. _best receives the same alpha in black,
	/// giving an outline overlay. The canvas is only applied later, by the caller.
	/// </summary>
	public void ConvertToGrayscale(Color32[] pixels)
	{
		_best = new Texture2D(_canvas.width, _canvas.height);
		var original = _best.GetPixels32(0);
		for (var i = pixels.Length; --i >= 0;)
		{
			var pixel = pixels[i];
			float gray = ((Color)pixel).grayscale;
			var invert = pixels[i] = new Color(gray, gray, gray, 1 - gray);
			if (pixels[i] != Color.white)
			{
				if (invert.a > 253)
					invert.a = 253;
				pixels[i] = invert;
				if (((Color)invert).grayscale > 0.3f)
				{
					pixels[i] = new Color(1, 1, 1, 0);
				}
				invert.r = 0;
				invert.g = 0;
				invert.b = 0;
				original[i] = invert;
			}
			else
			{
				invert.a = 0;
				pixels[i] = invert;
				original[i] = invert;
			}
		}
		_canvas.SetPixels32(pixels);
		_best.SetPixels32(original);
		_best.Apply();
	}
}
