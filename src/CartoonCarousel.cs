/*
 * Runs a horizontal page carousel from EasyTouch drag events. Dragging shifts Position, which
 * offsets every page from its StartPosition. On release, the page nearest the origin after a short
 * fling projection becomes current. Update then eases Position each frame until that page sits at
 * local origin, raising OnChange when the current page changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CartoonCarousel : MonoBehaviour
{
    [Serializable]
    public class Page
    {
        public GameObject GameObject;

        /// <summary>
        /// The page's resting local position when Position is zero; it is set in Start or Load.
        /// </summary>
        [HideInInspector]
        public Vector3 StartPosition;
    }

    private const float Friction = 20.0f;
    /// <summary>
    /// The gain in Update: each frame Position moves by -currentPageLocalPos * 8 * deltaTime. For
    /// example, a page at x = 2 with deltaTime 0.016 shifts by -0.256.
    /// </summary>
    private const float Speed = 8.0f;

    public List<Page> Pages;

    /// <summary>
    /// The minimum horizontal release speed, in world units per second, that raises OnSpeed. A
    /// value of zero or less disables OnSpeed.
    /// </summary>
    public float SpeedToInvoke;

    public event Action<GameObject> OnChange;

    private int _currectPageId;
    public int CurrectPageId
    {
        get
        {
            return _currectPageId;
        }
        set
        {
            // The equality test runs before clamping. With 3 pages and current 2, setting 3 passes
            // the test and clamps back to 2, so OnChange fires again for the same page. With no
            // pages, the clamp yields -1 and CurrectPage is null, so no event fires.
            if (value == _currectPageId)
                return;

            _currectPageId = Math.Min(Math.Max(value, 0), Pages.Count - 1);
            if (OnChange != null && CurrectPage != null)
            {
                OnChange(CurrectPage.GameObject);
            }
        }
    }

    public Page CurrectPage
    {
        // Returns null when there are no pages; Update and the setter rely on this.
        get { return Pages.Count == 0 ? null : Pages[CurrectPageId]; }
    }

    public UnityEvent OnSpeed = new UnityEvent();

    public UnityEvent OnStop = new UnityEvent();

    private Status _status;

    private Vector3 _position;

    private Vector3 _startDragPos;
    private Vector3 _startTouchPos;
    private Vector3 _touchPos;

    public Vector3 Position
    {
        get
        {
            return _position;
        }
        set
        {
            _position = value;

            foreach (var page in Pages)
            {
                var pos = page.StartPosition + _position;
                // Keeps each page's current z, so moving the carousel shifts only x and y.
                pos.z = page.GameObject.transform.localPosition.z;
                page.GameObject.transform.localPosition = pos;
            }
        }
    }

    private void OnEnable()
    {
        // Subscriptions are paired with removals in OnDisable, so a disabled carousel ignores
        // drags.
        EasyTouch.On_DragStart += On_SwipeStart;
        EasyTouch.On_DragEnd += On_SwipeEnd;
        EasyTouch.On_Drag += On_Swipe;
    }

    private void OnDisable()
    {
        EasyTouch.On_DragStart -= On_SwipeStart;
        EasyTouch.On_DragEnd -= On_SwipeEnd;
        EasyTouch.On_Drag -= On_Swipe;
    }

    void Start()
    {
        foreach (var page in Pages)
        {
            page.StartPosition = page.GameObject.transform.localPosition;
        }
    }

    /// <summary>
    /// Reparents the objects and places page i at offset * i, pushed 0.1 toward -z. _currectPageId
    /// is set to -1 so that setting 0 counts as a change and OnChange fires for the first page.
    /// </summary>
    public void Load(List<GameObject> objects, Vector3 offset)
    {
        Pages.Clear();
        _currectPageId = -1;
        for (int i = 0; i < objects.Count; ++i)
        {
            objects[i].transform.SetParent(transform);
            objects[i].transform.localPosition = -Vector3.forward*0.1f + offset*i;

            Pages.Add(new Page {GameObject = objects[i], StartPosition = objects[i].transform.localPosition});
        }

        CurrectPageId = 0;
    }

    internal void Clear()
    {
        Pages.Clear();
        // Walks children from last to first and destroys only the tiles carrying CartoonControl.
        for (int i = transform.childCount; --i >= 0; )
        {
            if (transform.GetChild(i).GetComponent<CartoonControl>())
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }
    }

    void On_Swipe(Gesture gesture)
    {
        if (_status != Status.Drag)
            return;

        // Ignores drags that did not start on this carousel or one of its descendants.
        if (!Check(gesture.pickObject))
            return;

        if (Pages.Count == 0)
            return;

        // Updated every drag frame, so the release speed in On_SwipeEnd uses only the last frame's
        // movement.
        _touchPos = gesture.GetTouchToWorldPoint(0);
        var touchPos = gesture.GetTouchToWorldPoint(0);
        var swipeVector = touchPos - _startTouchPos;
        swipeVector.z = 0;
        swipeVector.y = 0;

        var pos = _startDragPos + swipeVector;
        // Limits x to between minus the last page's start x and 0. With the last page at x = 12, x
        // stays within [-12, 0], so neither end page can be dragged past the origin.
        pos.x = Mathf.Max(pos.x, -Pages.Last().StartPosition.x);
        pos.x = Mathf.Min(pos.x, 0);
        Position = pos;
    }

    void On_SwipeEnd(Gesture gesture)
    {
        if (_status != Status.Drag)
            return;

        if (!Check(gesture.pickObject))
            return;

        var nowTouch = gesture.GetTouchToWorldPoint(0);
        // Velocity is the distance from the last drag point to the release point, divided by the
        // gesture's deltaTime.
        var speed = (nowTouch - _touchPos) / gesture.deltaTime;
        speed.y = 0;
        if (SpeedToInvoke > 0 && Mathf.Abs(speed.x) >= SpeedToInvoke)
        {
            OnSpeed.Invoke();
        }

        // Returning to Normal lets Update resume easing on the next frame.
        _status = Status.Normal;

        var minDistance = float.MaxValue;
        int currectPage = 0;
        for (int i = 0; i < Pages.Count; ++i)
        {
            var page = Pages[i];
            // This is the page's distance from the origin after 0.1 s of fling. With pages at x =
            // -1 and x = 3 and a speed of -20, they project to -3 and 1, so page 1 is chosen.
            var mag = (page.GameObject.transform.localPosition + speed * 0.1f).magnitude;
            if (mag < minDistance)
            {
                minDistance = mag;
                currectPage = i;
            }
        }


        CurrectPageId = currectPage;
    }

    void On_SwipeStart(Gesture gesture)
    {
        if (!Check(gesture.pickObject))
            return;

        _status = Status.Drag;
        _startTouchPos = gesture.GetTouchToWorldPoint(0);
        _startDragPos = Position;
        _touchPos = gesture.GetTouchToWorldPoint(0);
    }

    /// <summary>
    /// Returns true when the picked object is this carousel or sits anywhere under it in the
    /// hierarchy.
    /// </summary>
    bool Check(GameObject pickObject)
    {
        for (var p = pickObject.transform; p != null; p = p.transform.parent)
        {
            if (p.gameObject == gameObject)
                return true;
        }

        return false;
    }

    public void Next()
    {
        ++CurrectPageId;
    }

    public void Prev()
    {
        --CurrectPageId;
    }

    private void Update()
    {
        if (_status != Status.Normal)
            return;

        if (CurrectPage == null)
            return;

        // Raised every frame while not dragging and a page exists, not only once when movement
        // settles.
        OnStop.Invoke();

        // Moves the current page a fixed fraction of its remaining distance each frame, so the
        // approach slows as it nears zero.
        var pos = -CurrectPage.GameObject.transform.localPosition * Speed;
        pos.z = 0;
        Position += pos * Time.deltaTime;
    }

    private enum Status
    {
        Normal, Drag
    }
}
