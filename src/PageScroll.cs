/*
 * Scrolls a row of pages sideways by touch drag and snaps the chosen page back to the local
 * origin. Each page keeps its StartPosition, and the shared Position offset is added to every page
 * at once. A drag moves Position along x within the page range. On release the fling speed picks
 * the target page, sets CurrectPageId (raising OnChange) and updates the Navigation indicators.
 * While not dragging, Update eases the current page to the origin.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

public class PageScroll : MonoBehaviour
{
	private enum Status
	{
		Normal,
		Drag,
	}
	
	[Serializable]
	public class Page
	{
		public GameObject GameObject;
		[HideInInspector]
		public Vector3 StartPosition;
	}

	private const float Friction = 20;
	private const float Speed = 8;
	public string Tag = "Page";
	public List<Page> Pages;
	public float MaxSpeed;
	public float SpeedToInvoke;
	public UnityEvent OnSpeed = new UnityEvent();

	private int _currectPageId;
	/// <summary>
	/// Values are clamped to 0..Pages.Count-1. A value that clamps to the current page returns
	/// early and fires no OnChange.
	/// </summary>
	public int CurrectPageId {
		get
		{
			return _currectPageId;
		}
		set
		{
			// With no pages the range is empty, and any value clamps to -1.
			value = Math.Min(Math.Max(value, 0), Pages.Count - 1);
			if (value == _currectPageId)
				return;

			_currectPageId = value;

			if (OnChange != null && CurrectPage != null)
				OnChange(CurrectPage.GameObject);
		}
	}

	public Page CurrectPage
	{
		get
		{
			return Pages.Count == 0 ? null : Pages[CurrectPageId];
		}
	}

	Status _status;


	Vector3 _startDragPos;
	Vector3 _startTouchPos;

	Vector3 _position;
	public Vector3 Position
	{
		get
		{
			return _position;
		}
		set
		{
			_position = value;
			foreach (var it in Pages)
			{
				var p = it.StartPosition + _position;
				// Each page keeps its own z, so Position moves pages only in x and y.
				p.z = it.GameObject.transform.localPosition.z;
				it.GameObject.transform.localPosition = p;
			}
		}
	}

	Vector3 _touchPos;
	public string LeftStartName = "SwinningLeft";
	public string RightStartName = "SwinningRight";
	public event Action<GameObject> OnChange;

	void OnEnable()
	{
		EasyTouch.On_DragStart += On_SwipeStart;
		EasyTouch.On_DragEnd +=On_SwipeEnd;
		EasyTouch.On_Drag += On_Swipe;
	}
	
	void OnDisable()
	{
		EasyTouch.On_DragStart -= On_SwipeStart;
		EasyTouch.On_DragEnd -=On_SwipeEnd;
		EasyTouch.On_Drag -= On_Swipe;
	}

	void Start()
	{
		foreach (var it in Pages)
		{
			it.StartPosition = it.GameObject.transform.localPosition;
		}
		Position = Vector3.zero;
	}

	public void Load(List<Transform> objects, Vector3 offset)
	{
		Pages.Clear();
		// Setting -1 first makes the later CurrectPageId = 0 differ from the stored value, so
		// OnChange fires for the new first page.
		_currectPageId = -1;
		for (int i = 0; i < objects.Count; i++)
		{
			objects[i].SetParent(transform);
			// Page i sits at offset*i, pushed back by 0.1 in z.
			objects[i].localPosition = Vector3.back * 0.1f + offset * i;
            Pages.Add(new Page
                {
                    GameObject = objects[i].gameObject,
                    StartPosition = objects[i].localPosition
                });
		}
		CurrectPageId = 0;
	}

	/// <summary>
	/// Works like Load but keeps the objects' current parents and also refreshes the Navigation
	/// indicators.
	/// </summary>
	public void LoadCompletePages(List<GameObject> objects, Vector3 offset)
	{
		Pages.Clear();
		_currectPageId = -1;
		for (int i = 0; i < objects.Count; i++)
		{
			objects[i].transform.localPosition = Vector3.back * 0.1f + offset * i;
			Pages.Add(new Page
			{
				GameObject = objects[i],
				StartPosition = objects[i].transform.localPosition
			});
		}
		CurrectPageId = 0;
		NaviagationChange(CurrectPageId);
	}

	public void Clear()
	{
		_currectPageId = 0;
		_status = Status.Normal;
		_startDragPos = Vector3.zero;
		_startTouchPos = Vector3.zero;
		_position = Vector3.zero;
		_touchPos = Vector3.zero;

		Pages.Clear();
		// Every child except the one named Navigation is destroyed, so the indicators remain for
		// the next load.
		var i = transform.childCount;
		while (--i >= 0)
			if (transform.GetChild(i).name != "Navigation")
				Destroy(transform.GetChild(i).gameObject);
	}	



	private void On_Swipe(Gesture gesture) 
	{
		if (_status != Status.Drag)
			return;

		if (gesture.pickObject.tag != Tag)
			return;
		if (Pages.Count == 0)
			return;

		// Only the horizontal distance dragged since touch start is added to the position recorded
		// when the drag began.
		var touch = gesture.GetTouchToWorldPoint(0);
		var delta = touch - _startTouchPos;
		delta.z = 0;
		delta.y = 0;

		var pos = _startDragPos + delta;
		// Keeps Position.x between minus the last page's start x and 0, so for pages laid out
		// along positive x the drag can't pass the first or last page.
		pos.x = Mathf.Max(pos.x, -Pages.Last().StartPosition.x);
		pos.x = Mathf.Min(pos.x, 0);
		Position = pos;
	}

	void On_SwipeEnd(Gesture gesture) 
	{
		if (_status != Status.Drag)
			return;
		
		if (gesture.pickObject.tag != Tag)
			return;

		var pos = gesture.GetTouchToWorldPoint(0);

		// _touchPos is set only at drag start, so this is the whole drag displacement divided by
		// the gesture's deltaTime.
		var speed = (pos - _touchPos) / gesture.deltaTime;
		if (MaxSpeed > 0)
		{
			if (speed.x < -MaxSpeed)
				speed.x = -MaxSpeed;
			if (speed.x > MaxSpeed)
				speed.x = MaxSpeed;
		}
		speed.y = 0;
		if (SpeedToInvoke > 0 && Mathf.Abs(speed.x) >= SpeedToInvoke)
		{
			OnSpeed.Invoke();
		}

		// Each page's Animator gets the left trigger for a leftward fling and the right trigger
		// for a rightward one; zero speed sets neither.
		if (!string.IsNullOrEmpty(LeftStartName) && !string.IsNullOrEmpty(RightStartName))
		foreach (var it in Pages)
		{
			var anim = it.GameObject.GetComponent<Animator>();
			if (anim != null)
			{
				anim.ResetTrigger(LeftStartName);
				anim.ResetTrigger(RightStartName);

				if (speed.x < 0)
				{
					anim.SetTrigger(LeftStartName);
				}
				if (speed.x > 0)
				{
					anim.SetTrigger(RightStartName);
				}
			}
		}

		_status = Status.Normal;

		// Picks the page whose position, shifted by 0.9 of the fling speed, lies nearest the local
		// origin. Example: pages at x 0 and 2 with speed.x -2.5 give distances 2.25 and 0.25, so
		// page 1 wins.
		var minDist = float.MaxValue;
		var bestId = -1;

		for (int i = 0; i < Pages.Count; i++)
		{
			var page = Pages[i];
			var dist = (page.GameObject.transform.localPosition + speed * 0.9f).magnitude;
			if (dist < minDist)
			{
				minDist = dist;
				bestId = i;
			}
		}

		if (bestId == -1)
			return;

		CurrectPageId = bestId;
		NaviagationChange(CurrectPageId);
	}

    private void NaviagationChange(int currectPageId)
    {
        // Each child of Navigation is an indicator whose first child's renderer is shown only for
        // the page at CurrectPageId.
        var nav = transform.FindChild("Navigation");
		if(nav == null)
			return;

        for (int i = 0; i < nav.childCount; i++)
        {
            if (i == CurrectPageId)
            {
                nav.GetChild(i).GetChild(0).GetComponent<MeshRenderer>().enabled = true;
            }
            else
            {
                nav.GetChild(i).GetChild(0).GetComponent<MeshRenderer>().enabled = false;
            }

        }
    }

	void On_SwipeStart(Gesture gesture) 
	{
		if (gesture.pickObject.tag != Tag)
			return;
		
		// With fewer than two pages the state never becomes Drag, so nothing moves.
		if (Pages.Count < 2)
			return;

		_status = Status.Drag;
		_startTouchPos = gesture.GetTouchToWorldPoint(0);
		_startDragPos = Position;
		_touchPos = gesture.GetTouchToWorldPoint(0);
	}

	public void Next()
	{
		CurrectPageId++;
	}

	public void Prev()
	{
		CurrectPageId--;
	}
	
	void Update()
	{
		if (_status != Status.Normal)
			return;

		if (CurrectPage == null)
			return;

		// Each frame all pages move by a fraction of the current page's offset, easing it toward
		// the origin. Example: page at x 1 and deltaTime 0.02 give a step of -0.16, leaving the
		// page at x 0.84.
		var speed = -CurrectPage.GameObject.transform.localPosition * Speed;
		speed.z = 0;
		Position += speed * Time.deltaTime;
	}
}
