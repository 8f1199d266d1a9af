/*
 * Runs a pairs-matching card game on a grid of cells. DoLoad downloads the textures listed in the
 * model, and Init builds, shuffles and lays out the grid. Touches open cells through MemoryCell,
 * while Open and Close update the shared lists of open, animating and matched cells that decide
 * which touches are accepted. A matched pair flies to the _final point, and once every cell is
 * matched, Complete is invoked. A help timer restarts on every touch and plays the Help animation
 * on a matching pair when the player is idle.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using AssetsCore;
using DG.Tweening;
using UnityEngine.Events;

public class MemoryGame : AbstractGame
{
	[SerializeField] int _width = 5;
	[SerializeField] int _height = 4;
	[SerializeField] float _offset = 0.1f;
	[SerializeField] GameObject _cellPrefab;
	[SerializeField] UnityEvent _onOpen = new UnityEvent();
	[SerializeField] UnityEvent _onClose = new UnityEvent();
	[SerializeField] UnityEvent _onBad = new UnityEvent();
	[SerializeField] UnityEvent _onGood = new UnityEvent();
	[SerializeField] internal Texture2D _cellBackground;
	[SerializeField] Transform _final;
	[SerializeField] float _finalAnimationTime = 1.3f;

	/// <summary>
	/// Value id of each cell, index-aligned with _cellObjects; two cells match when their ids are
	/// equal.
	/// </summary>
	List<int> _cells;
	List<GameObject> _cellObjects;
	List<GameObject> _complete;
	List<GameObject> _open;
	/// <summary>
	/// Cells with an open or close animation running; Close removes a cell from this list.
	/// </summary>
	List<GameObject> _animated;
	float _helpTimeout = 7.5f;

	/// <summary>
	/// Loads a hard-coded six-texture model, rewrites each texture path to an absolute path under
	/// the project's Bundles folder, then restarts.
	/// </summary>
	public void Test()
	{
		var json = "{ " +
					   "'id': 'memory1', " +
					   "'type': 'memory', " +
					   "'textures': [ " +
					       "'1/1.png', " +
					       "'1/2.png', " +
					       "'1/3.png', " +
					       "'1/4.png', " +
					       "'1/5.png', " +
					       "'1/6.png' " +
					   "] " +
				   "}";

		_model = JsonMapper.ToObject(json);
		var root = FileUtil.Path(Application.dataPath.Replace("/Assets", string.Empty) + "/Bundles/season1/memory/");
		_model["root"] = root;
		var textures = _model["textures"];
		var i = textures.Count;
		while (--i >= 0)
		{
			textures[i] = root + textures[i];
		}

		Restart();
	}

	void OnEnable()
	{
		EasyTouch.On_TouchStart += OnTouch;
	}

	void OnDisable()
	{
		EasyTouch.On_TouchStart -= OnTouch;
	}

	void OnTouch (Gesture gesture)
	{
		// The help timer restarts on every touch, before the pick is checked, so hints appear only
		// after idle time.
		CreateHelp();
		if (gesture.fingerIndex > 1 || gesture.pickObject == null)
			return;
			
		var current = _cellObjects.FirstOrDefault(it => it == gesture.pickObject);
		if (current == null || _animated.Contains(current) || _complete.Exists(x => x == current))
			return;
		// Two animating cells mean a pair is being resolved, so further picks wait until Close or
		// a match empties the list.
		if (_animated.Count > 1)
			return;

		current.GetComponent<MemoryCell>().DoOpen();
		_animated.Add(current);
		// A card picked while two are already open closes them all as a mismatch.
		if (_open.Count > 1)
		{
			CloseAll();
			_onBad.Invoke();
		}
	}

	#region implemented abstract members of AbstractGame

	protected override IEnumerator DoLoad ()
	{
		List<Texture2D> textures = new List<Texture2D>();
		// Textures download one at a time in list order, so Init receives them aligned with the
		// model's texture indices.
		foreach (JsonData it in _model["textures"])
		{
			var www = new WWW((string)it);
			yield return www;
			textures.Add(www.texture);
			www.Dispose();
		}

		Init(textures);
	}

	#endregion
	public void Init(List<Texture2D> textures)
	{
		_complete = new List<GameObject>();
		_open = new List<GameObject>();
		_animated = new List<GameObject>();

		if(_cellObjects != null)
		foreach (var it in _cellObjects)
			Destroy(it);
		var size = _width * _height;
		_cells = new List<int>();
		_cellObjects = new List<GameObject>();
		// In logic mode each cell gets its own texture, so the model needs at least _width*_height
		// textures; otherwise size/2 random textures are each placed twice.
		bool isLogic = (string)_model["type"] == "logic";
		var randomTextures = isLogic ? textures : ShuffleUtil.RandomRange(textures, size/2);
		if (isLogic)
		{
			var i = size;
			while (--i >= 0)
			{
				_cells.Add(i);
			}
		}
		else
		{
			var i = size / 2;
			while (--i >= 0)
			{
				_cells.Add(i);
				_cells.Add(i);
			}
		}
		_cells = ShuffleUtil.Sort(_cells);

		float w = 0f;
		Vector2 p = new Vector2();
		var c = 0;
		// Cells are laid out column by column, in _cells order, and the cell size comes from the
		// first cell's collider. Example: _width 5, w 1 and _offset 0.1 give p.x = -2.75, so
		// column 0 sits at x -2.25 and column 4 at x 2.15.
		for(var x = 0; x < _width; x++)
		{
			for(var y = 0; y < _height; y++)
			{
				var it = Instantiate(_cellPrefab);
				_cellObjects.Add(it);
				it.transform.parent = transform;
				it.GetComponent<MemoryCell>().Init(randomTextures[_cells[c]]);
				if (w == 0f)
				{
					w = it.GetComponent<BoxCollider>().bounds.size.x;
					p.x = _width * (w + _offset) / -2f;
					p.y = _height * (w + _offset) / -2f;
				}
				it.transform.localPosition = new Vector3(
					p.x + x * (w + _offset) + w/2f,
					p.y + y * (w + _offset) + w/2f,
					-0.1f
					);
				++c;
			}
		}

		// Logic cells still hold texture indices, so these are remapped to pair ids: textures 0
		// and 1 become size/2-1, textures 2 and 3 become size/2-2, and so on. For size 20,
		// textures 18 and 19 both become id 0.
		if (isLogic)
		{
			var dict = new Dictionary<int, int>();
			var k = 0;
			var i = size / 2;
			while (--i >= 0)
			{
				dict.Add(k++, i);
				dict.Add(k++, i);
			}

			i = size;
			while (--i >= 0)
			{
				_cells[i] = dict[_cells[i]];
			}
		}

		CreateHelp();
	}

	void CreateHelp()
	{
		CancelInvoke("Help");
		Invoke("Help", _helpTimeout);
	}

	void Help()
	{
		var unmatched = _cellObjects.FindAll(it => !_complete.Contains(it));
		GameObject card; 

		// With one card open, only its partner is hinted; otherwise a random unmatched card and
		// its partner both play Help.
		if (_open.Count == 1)
		{
			card = _open[0];
		}
		else
		{
			card = ShuffleUtil.RandomGet(unmatched);
			card.GetComponent<Animator>().Play("Help");
		}

		var c = _cells[ _cellObjects.IndexOf(card) ];
		var other = ShuffleUtil.RandomGet(unmatched.FindAll(it => it != card && c == _cells[ _cellObjects.IndexOf(it) ]));
		other.GetComponent<Animator>().Play("Help");

		CreateHelp();
	}

	void CloseAll()
	{
		_onClose.Invoke();
		foreach (var it in _open)
		{
			// Marking closing cards as animating blocks picking them until Close removes them.
			if(!_animated.Contains(it))
				_animated.Add(it);
			it.GetComponent<MemoryCell>().DoClose();

		}
		_open.Clear();
	}
	
	internal void Open(GameObject current)
	{
		var currectIndex = _cellObjects.IndexOf(current);
		if (!_open.Contains(current))
			_open.Add(current);
		_onOpen.Invoke();
		if (_open.Count > 1)
		{
			if (_cells[_cellObjects.IndexOf(_open[0])] == _cells[currectIndex])
			{
                _complete.Add(_open[0]);
                _complete.Add(current);

                var pos = _final.position;
				// Both cards get the same z, lowered by 0.1 per matched card, so each pair lands
				// at its own depth; each also gets a random tilt of up to 16 degrees either way.
				pos.z = current.transform.position.z - _complete.Count * 0.1f;
                var angle1 = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(-16f, 16f)));
                var angle2 = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(-16f, 16f)));

				var p = _open[0].transform.position;
				p.z= pos.z;
				_open[0].transform.position = p;
				p = current.transform.position;
				p.z= pos.z;
				current.transform.position = p;

                _open[0].transform.DOMove(pos, _finalAnimationTime);
                _open[0].transform.DORotate(angle1.eulerAngles, _finalAnimationTime);
                current.transform.DOMove(pos, _finalAnimationTime);
                current.transform.DORotate(angle2.eulerAngles, _finalAnimationTime);

                _onGood.Invoke();
                if (_complete.Count == _cellObjects.Count)
                {
                    CancelInvoke("Help");
                    // Complete runs 0.3 s after the fly animation ends.
                    Invoke("Complete", _finalAnimationTime + 0.3f);
                }
                // Clearing _animated lets the player pick again at once, without waiting for
                // Close.
                _animated.Clear();
			}
			else
			{
				CloseAll();
				_onBad.Invoke();
			}
			_open.Clear();
		}
	}

	internal void Close(GameObject current)
	{
		_animated.Remove(current);
	}
}
