/*
 * Drives one horizontal strip of a sliding picture puzzle. Drags shift the strip's texture offset,
 * and each frame the strip joins a group with a neighbour whose fractional offset matches its own.
 * Strips find each other through the Lines array of the PuzzleRotatorGame two transforms up. A
 * group is recorded in _appended as the index of its head strip, whose GroupParent flag is set;
 * within a group only the head follows drags, while members copy its offset, lose their collider
 * and hide their overlay. Randomize, DoRandom and DoStart must run before any snapping happens,
 * and a win hands control to Finish, which settles the offset on a whole number.
 */
using UnityEngine;

public class PuzzleGameLineController : MonoBehaviour
{
	/// <summary>
	/// While enabled the strip is subscribed to four EasyTouch events; OnDisable removes the same
	/// handlers so a disabled or destroyed strip gets no further callbacks.
	/// </summary>
	void OnEnable()
	{
		EasyTouch.On_Drag += OnDrag;
		EasyTouch.On_DragStart += OnDragStart;
		EasyTouch.On_DragEnd += OnDragEnd;
		EasyTouch.On_TouchStart += OnTouchStart;
	}

	void OnDisable()
	{
		EasyTouch.On_Drag -= OnDrag;
		EasyTouch.On_DragStart -= OnDragStart;
		EasyTouch.On_DragEnd -= OnDragEnd;
		EasyTouch.On_TouchStart -= OnTouchStart;
	}

	/// <summary>
	/// Turns the horizontal drag distance into a target offset: the world-space x moved since
	/// OnDragStart is divided by 6 and subtracted from the offset read at drag start. Dragging
	/// right by 0.6 units lowers the target by 0.1, and Update then eases toward it.
	/// </summary>
	private void OnDrag(Gesture Drag)
	{
		if(Drag.pickedObject != gameObject)
		{
			return;
		}

		_newPosition.x = Drag.GetTouchToWorldPoint(0.0f).x - _touchPos.x;
		_newOffsetPosition = _offsetPos - _newPosition / 6.0f;
	}

	/// <summary>
	/// There is no picked-object check here, so every enabled strip clears its lock and raises
	/// Scrooled on any drag end, not only the dragged strip.
	/// </summary>
	void OnDragEnd(Gesture Drag)
	{
		_locked = false;
		PuzzleRotatorGame game=transform.parent.parent.GetComponent<PuzzleRotatorGame>();
		if(game != null)
		{
			game.Scrooled();
		}
	}

	void OnDragStart(Gesture Drag)
	{
		if (Drag.pickedObject != gameObject)
		{
			return;
		}

		// The start point and the starting offset anchor every later OnDrag, and _locked marks a
		// drag in progress until OnDragEnd.
		_touchPos=Drag.GetTouchToWorldPoint(0.0f);
		_offsetPos = gameObject.GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex");
		_locked = true;
	}

	void OnTouchStart(Gesture Drag)
	{
		if (Drag.pickedObject != gameObject)
		{
			return;
		}

		_newPosition = new Vector2(0,0);
	}

	/// <summary>
	/// Counts how long the offset has stayed still. Each fixed step with an x change under 0.001
	/// adds 0.05, and any larger change resets the count to zero. Snapping needs OffsetUpdateTime
	/// above 0.1 on both strips, which takes at least three still steps in a row, so a strip
	/// sliding past a neighbour does not snap.
	/// </summary>
	void FixedUpdate()
	{
		if(Mathf.Abs(_lastOffset - gameObject.GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex").x)<0.001f)
		{
			OffsetUpdateTime += 0.05f;
		}
		else
		{
			OffsetUpdateTime = 0.0f;
		}
		_lastOffset = gameObject.GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex").x;
	}
	
	public void Update()
	{
		// Once complete, the strip only keeps fading its overlay out.
		if (_complete)
		{
			SetOverlayOpacity(0);
			return;
		}


		// _win is set by Finish, which then runs every frame from here until the offset settles.
		if(_win)
		{
			Finish();
			return;
		}

		// Strips hang under a root object that is itself a child of the game, hence parent.parent.
		var lines = transform.parent.parent.GetComponent<PuzzleRotatorGame>().Lines;

		int firstMember = -1;
		int lastMember = -1;

		// Members hold the parent's index in _appended. The parent resizes its overlay, particles
		// and collider to span members firstMember..lastMember, and 0.166667 is one strip height
		// when size is 6. For example, members 2..4 with parent 2 give memberCount = 3 and
		// new_y = 1.5 - 1 + 0.5 = 1, so the centre moves up one strip to strip 3.
		if (GroupParent)
		{
			// Scans all strips for those whose group head is this strip. The overlay and collider
			// then span from the lowest to the highest such index.
			for (int i = 0; i < lines.Length; i++)
			{
				if (firstMember < 0 && lines[i].GetComponent<PuzzleGameLineController>()._appended == Number)
				{
					firstMember = i;
				}

				if (lines[i].GetComponent<PuzzleGameLineController>()._appended == Number)
				{
					lastMember = i;
				}
			}

			// With a single member, or none, the head falls back to the one-strip layout.
			if (firstMember != lastMember)
			{
				var memberCount = lastMember - firstMember + 1;
				var new_lenght = memberCount * 0.5f;

				var new_y = new_lenght - (Number - firstMember + 1) + 0.5f;

				overlay.transform.localPosition = new Vector3(0, new_y * 0.166667f, -0.05f);
				stardust.transform.localPosition = new Vector3(0, new_y * 0.166667f, -1);
				GetComponent<BoxCollider>().center = new Vector3(0, new_y * 0.166667f, 0f);
				overlay.transform.localScale = new Vector3(1, memberCount, 1);
				stardust.transform.localScale = new Vector3(1.48f, 0.166667f*memberCount,1);
				GetComponent<BoxCollider>().size = new Vector3(1.5f, 0.166667f * memberCount,0.01f);
			}
			else
			{
				overlay.transform.localPosition = new Vector3(0, 0, -0.05f);
				stardust.transform.localPosition = new Vector3(0, 0, -1);
				GetComponent<BoxCollider>().center = new Vector3(0, 0, 0);
				overlay.transform.localScale = new Vector3(1, 1, 1);
				stardust.transform.localScale = new Vector3(1.48f, 0.166667f, 1);
				GetComponent<BoxCollider>().size = new Vector3(1.5f, 0.166667f, 0.01f);
			}
		}
		else
		{
			// Ungrouped strips and group members keep the one-strip overlay, particle and collider
			// layout.
			overlay.transform.localPosition = new Vector3(0, 0, -0.05f);
			stardust.transform.localPosition = new Vector3(0, 0, -1);
			GetComponent<BoxCollider>().center = new Vector3(0, 0, 0);
			overlay.transform.localScale = new Vector3(1, 1, 1);
			stardust.transform.localScale = new Vector3(1.48f, 0.166667f, 1);
			GetComponent<BoxCollider>().size = new Vector3(1.5f, 0.166667f, 0.01f);
		}
			

		if (gameObject.GetComponent<MeshRenderer>().material == null)
		{
			return;
		}

		var offset = gameObject.GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex");

		// Ungrouped strips and group heads ease toward the drag or random target, covering
		// Time.deltaTime * 4 of the gap per frame; members copy their head's offset instead. A
		// zero target, as before DoRandom, leaves an ungrouped strip where it is.
		if (_newOffsetPosition != Vector2.zero && (_appended < 0 || GroupParent))
		{
				gameObject.GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", Vector2.Lerp(offset, _newOffsetPosition, Time.deltaTime * 4));
		}
		else if (_appended >= 0)
		{
			gameObject.GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", lines[_appended].GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex"));
		}

		// Until DoStart sets _start, strips only move; no grouping, snapping or overlay fade-in
		// happens.
		if (!_start)
			return;

		if (_appended < 0)
		{
			SetOverlayOpacity(1);
		}

		// Only the fractional part of the offset is compared, so offsets a whole number apart
		// count as the same picture position. For example, -0.3 becomes 0.7 and matches a
		// neighbour at 1.7.
		var new_x = offset.x - Mathf.Floor(offset.x);

		float prelast_off_x = 0;
		float last_off_x = 0;

		float tmpoldoffx =0;
		float tmpoffx=0;


		// The last strip reads only its lower neighbour and strip 0 reads only its upper one. The
		// unused side stays 0, and the Number bounds in the conditions below rule out its check.
		if (Number >= lines.Length-1)
		{
			var tmpoffset = lines[Number - 1].GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex");
			prelast_off_x = tmpoffset.x;
			tmpoldoffx = prelast_off_x - Mathf.Floor(prelast_off_x);

		}
		else if (Number > 0)
		{
			var tmpoffset = lines[Number - 1].GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex");
			prelast_off_x = tmpoffset.x;
			tmpoldoffx = prelast_off_x - Mathf.Floor(prelast_off_x);

			tmpoffset = lines[Number + 1].GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex");
			last_off_x = tmpoffset.x;
			tmpoffx = last_off_x - Mathf.Floor(last_off_x);
		}
		else
		{
			var tmpoffset = lines[Number + 1].GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex");
			last_off_x = tmpoffset.x;
			tmpoffx = last_off_x - Mathf.Floor(last_off_x);
		}
		
		// Joins the lower neighbour when both fractional offsets lie within 0.02 of each other and
		// both strips have been still long enough.
		if (new_x > tmpoldoffx - 0.02f && new_x < tmpoldoffx + 0.02f && Number > 0 && OffsetUpdateTime>0.1f && lines[Number-1].GetComponent<PuzzleGameLineController>().OffsetUpdateTime>0.1f)
		{
			// Nothing is regrouped when both strips are already in the same group, though
			// CheckResult still runs.
			if (lines[Number - 1].GetComponent<PuzzleGameLineController>()._appended != _appended || _appended < 0)
			{
				// An ungrouped strip takes the neighbour's group, or founds a new group headed by
				// the neighbour; that head gets GroupParent from the marking step at the end of
				// Update.
				if (_appended < 0)
				{
					if(lines[Number - 1].GetComponent<PuzzleGameLineController>()._appended >= 0)
					{
						_appended = lines[Number - 1].GetComponent<PuzzleGameLineController>()._appended;
					}
					else
					{
						_appended = Number - 1;

						lines[Number - 1].GetComponent<PuzzleGameLineController>()._appended = Number - 1;
					}
					
				}
				else
				{
					// If this strip is already grouped and the neighbour has a group, every strip
					// of the old group moves into the neighbour's group and loses GroupParent.
					// Otherwise the neighbour joins this strip's group.
					var oldGroup = _appended;

					if (lines[Number - 1].GetComponent<PuzzleGameLineController>()._appended >= 0)
					{
						for (int i = 0; i < lines.Length; i++)
						{
							if (lines[i].GetComponent<PuzzleGameLineController>()._appended == oldGroup)
							{
								lines[i].GetComponent<PuzzleGameLineController>()._appended = lines[Number - 1].GetComponent<PuzzleGameLineController>()._appended;
								lines[i].GetComponent<PuzzleGameLineController>().GroupParent = false;

							}
						}
					}
					else
					{
						lines[Number - 1].GetComponent<PuzzleGameLineController>()._appended = _appended;
					}


				}

				PuzzleRotatorGame game=transform.parent.parent.GetComponent<PuzzleRotatorGame>();
				// Placed is raised only for strips whose EnabledOnStart is false.
				if(game != null && !EnabledOnStart)
				{
					game.Placed();
				}
			}

			PuzzleRotatorGame game2=transform.parent.parent.GetComponent<PuzzleRotatorGame>();
				if (game2 != null)
				{
					game2.CheckResult();
				}
		}

		// The same join rule applies to the upper neighbour, except that the head of a newly
		// founded group is flagged at once.
		if (new_x > tmpoffx - 0.02f && new_x < tmpoffx + 0.02f && Number < lines.Length - 1 && OffsetUpdateTime > 0.1f && lines[Number + 1].GetComponent<PuzzleGameLineController>().OffsetUpdateTime > 0.1f)
		{
			if (lines[Number + 1].GetComponent<PuzzleGameLineController>()._appended != _appended || _appended < 0)
			{
				if (_appended < 0)
				{
					if(lines[Number + 1].GetComponent<PuzzleGameLineController>()._appended >= 0)
					{
						_appended = lines[Number + 1].GetComponent<PuzzleGameLineController>()._appended;
					}
					else
					{
						_appended = Number + 1;

						lines[Number + 1].GetComponent<PuzzleGameLineController>()._appended = Number + 1;
						lines[Number + 1].GetComponent<PuzzleGameLineController>().GroupParent = true;
					}
				}
				else
				{
					var oldGroup = _appended;

					if (lines[Number + 1].GetComponent<PuzzleGameLineController>()._appended >= 0)
					{
						for (int i = 0; i < lines.Length; i++)
						{
							if (lines[i].GetComponent<PuzzleGameLineController>()._appended == oldGroup)
							{
								lines[i].GetComponent<PuzzleGameLineController>()._appended = lines[Number + 1].GetComponent<PuzzleGameLineController>()._appended;
								lines[i].GetComponent<PuzzleGameLineController>().GroupParent = false;
							}
						}
					}
					else
					{
						lines[Number + 1].GetComponent<PuzzleGameLineController>()._appended = _appended;
					}
				}

				PuzzleRotatorGame game=transform.parent.parent.GetComponent<PuzzleRotatorGame>();
				if(game != null && !EnabledOnStart)
				{
					game.Placed();
				}
			}

			PuzzleRotatorGame game2=transform.parent.parent.GetComponent<PuzzleRotatorGame>();
				if (game2 != null)
				{
					game2.CheckResult();
				}

			
		}

		// Members give up their collider so drags hit the head, whose collider Update stretches
		// over the group. They also hide their overlay and copy the head's offset again after any
		// regrouping made this frame.
		if (_appended >= 0)
		{
			if (GroupParent)
			{
				_atPlace = false;
			}

			if (!GroupParent)
			{
				gameObject.GetComponent<BoxCollider>().enabled = false;
			}
			else
			{
				gameObject.GetComponent<BoxCollider>().enabled = true;
			}

			if (_appended >= 0 && _appended!=Number)
			{

				gameObject.GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", lines[_appended].GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex"));

			}

			if (!GroupParent)
				SetOverlayOpacity(0f);
			else
			{
				SetOverlayOpacity(1);
			}

			// Activates the strip's particle object the first time it is found inactive while the
			// strip is grouped.
			if(stardust!=null && !stardust.gameObject.activeSelf)
			{
				stardust.gameObject.SetActive(false);
				stardust.gameObject.SetActive(true);
			}
		}
		
		// Marks the head of this strip's group every frame, which keeps GroupParent set on heads
		// founded by either join branch.
		if(_appended>=0)
		{
			lines[_appended].GetComponent<PuzzleGameLineController>().GroupParent = true;
		}

		// A strip flagged as head but pointing at another strip, or at none, drops the flag, so
		// after regrouping only the current head keeps it.
		if (GroupParent && _appended!=Number)
		{
			GroupParent = false;
		}


	}

	/// <summary>
	/// Starts a round: resets the offset, hides the overlay and disables input. After 1.5 seconds
	/// DoRandom sets a random target, and after another 0.5 seconds DoStart enables snapping and
	/// the collider.
	/// </summary>
	public void Randomize()
	{
		gameObject.GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", new Vector2(0, 0));
		overlay.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1, 1, 1, 0));

		GetComponent<BoxCollider>().enabled = false;

		Invoke("DoRandom", 1.5f);
	}

	void DoRandom()
	{
		PuzzleRotatorGame game=transform.parent.parent.GetComponent<PuzzleRotatorGame>();

		if(game!=null)
		{
			// Number indexes the shuffled RandIndex, so it must be below that list's count, which
			// Create fills with six values.
			var rnd = game.RandIndex[Number];
			_newOffsetPosition = new Vector2(rnd, 0);
		}

		Invoke("DoStart", 0.5f);
	}

	void DoStart()
	{
		_start = true;
		GetComponent<BoxCollider>().enabled = true;
	}

	/// <summary>
	/// Called on the final group's head by CheckResult and then every frame from Update. It fades
	/// the overlay, eases the offset toward the nearest whole number and disables the collider.
	/// With offset 2.97 the target is 3 and the distance of 0.03 is under 0.05, so the game is told
	/// Complete once.
	/// </summary>
	public void Finish()
	{
		_win = true;

		SetOverlayOpacity(0);

		var offset = gameObject.GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex");
		gameObject.GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", Vector2.Lerp(offset, new Vector2(Mathf.RoundToInt(offset.x), 0), Time.deltaTime * 4));

		var distance = Mathf.Abs(offset.x - Mathf.RoundToInt(offset.x));

		if (distance < 0.05f)
		{
			PuzzleRotatorGame game=transform.parent.parent.GetComponent<PuzzleRotatorGame>();

			if (game != null)
			{
				if(!_complete)
				{
					game.Complete();
				}
				_complete = true;
				// Update stops calling Finish now, so the last step lands on the whole offset.
				gameObject.GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", new Vector2(Mathf.RoundToInt(offset.x), 0));
			}

		}

		GetComponent<BoxCollider>().enabled = false;

	}

	private void OnTap(Gesture tap)
	{
		if (tap.pickedObject != gameObject || _locked)
		{
			return;
		}

		var offsetX = gameObject.GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex").x;

		gameObject.GetComponent<MeshRenderer>().material.SetTextureOffset("_MainTex", new Vector2(offsetX + 0.1f, 0));

		if (transform.rotation.z == 0 && LockIfZeroAngle)
		{
			return;
		}
	}

	/// <summary>
	/// Moves the overlay colour toward the given alpha by Time.deltaTime * 2 of the gap per call,
	/// so it only reaches the value over many frames; at 60 frames per second each call closes
	/// about 3 percent of the gap.
	/// </summary>
	public void SetOverlayOpacity(float opacity)
	{
		if(overlay==null)
		{
			return;
		}
		overlay.GetComponent<MeshRenderer>().material.SetColor("_Color", Color.Lerp(overlay.GetComponent<MeshRenderer>().material.GetColor("_Color"), new Color(1, 1, 1, opacity), Time.deltaTime * 2));
	}

	Quaternion _targetAngle;
	bool _locked = false;

	public bool LockIfZeroAngle = false;

	Vector2 _newPosition = new Vector2();
	Vector2 _newOffsetPosition = new Vector2();

	Vector2 _touchPos;
	Vector2 _offsetPos;

	public float LowerBound = -5.0f;
	public float UpperBound = 5.0f;

	public float Spring = 5.0f;

	/// <summary>
	/// Index in Lines of this strip's group head, or -1 while ungrouped; a head holds its own
	/// Number.
	/// </summary>
	public int _appended = -1;
	bool _atPlace = false;

	Vector3 _nowStartpoint;

	/// <summary>
	/// When true, stops the game's Placed event; Create sets it on every strip.
	/// </summary>
	public bool EnabledOnStart = false;

	public GameObject overlay;

	public ParticleSystem stardust;

	/// <summary>
	/// Index of this strip in the game's Lines array, which is also its row in the texture.
	/// </summary>
	public int Number;
	public bool GroupParent;

	float _lastOffset;
	/// <summary>
	/// Stillness time built up by FixedUpdate, which neighbours read while snapping.
	/// </summary>
	public float OffsetUpdateTime;

	float _tmpScaleMultiplier;

	bool _win;
	bool _complete;
	bool _start;
}
