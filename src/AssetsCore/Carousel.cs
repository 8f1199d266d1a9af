/*
 * Shows the marketplace big banners as a horizontal strip that wraps around, can be dragged and
 * snaps into place. Start waits for Marketplace to load, then clones the banners into a row of
 * moved objects and sizes the box collider over them. The collider's bounds become the left and
 * right wrap edges. Drags from EasyTouch shift every object and move any object that passes an
 * edge to the opposite end. Release or auto-slide tweens the row with DOTween, and delayed wrap
 * checks run once the tweens have finished. CancelInvoke on touch start stops auto-slide and any
 * pending checks until Align schedules them again.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace AssetsCore
{
    public class Carousel : MonoBehaviour
    {
        #region Fields (15) 

        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private GameObject _movedObjPrefab;
        [SerializeField]
        private bool _autoSlide;
        [SerializeField]
        private float _autoSlideSpeed;
        [SerializeField]
        private float _bannerOffset;

        /// <summary>
        /// Direction of the last clear drag step: +1 when the finger moved left, -1 when it moved
        /// right. It is never set to zero, and FindNearMovedGO uses it to choose the snap side.
        /// </summary>
        private float _deltaVectorSign = -1;
        private Vector3 _deltaVector;
        private Vector2 _initTouchPos;

        /// <summary>
        /// Net horizontal drag in world units since the touch started. It decides whether a release
        /// snaps to the next banner or only re-centres the nearest one.
        /// </summary>
        private float _deviation;
        private bool _checked;
        private bool _touch;

        /// <summary>
        /// World x limits taken from the collider after CreateMovedObject resizes it. Objects
        /// beyond them are moved to the other end of the row.
        /// </summary>
        private float _leftEdge;
        private float _rightEdge;

        private GameObject[] _movedObjs;
        private Banner[] _banners;

        #endregion Fields 

        #region Methods (18) 

        // Private Methods (18) 

        private void Start()
        {
            StartCoroutine(Load());
        }

        private void OnEnable()
        {
            _touch = false;
			EasyTouch.On_TouchStart += OnTouchStart;
			EasyTouch.On_TouchUp += OnTouchUp;
			EasyTouch.On_TouchDown += OnTouchDown;
        }

        private void OnDisable()
        {
			EasyTouch.On_TouchStart -= OnTouchStart;
			EasyTouch.On_TouchUp -= OnTouchUp;
			EasyTouch.On_TouchDown -= OnTouchDown;
        }

        IEnumerator Load()
        {
            // Polls every 0.1 s, so building starts up to that long after Marketplace reports it
            // has loaded.
            while (!Marketplace.IsLoad)
            {
                yield return new WaitForSeconds(0.1f);
            }

            UpdateApps();
        }

        private void UpdateApps()
        {
            // With no banners, nothing is created and _movedObjs stays null, so every touch
            // handler returns early.
            if (Marketplace.BigBanners == null || Marketplace.BigBanners.Count == 0)
            {
                return;
            }

            if (_autoSlide)
            {
                InvokeRepeating("AutoSlide", _autoSlideSpeed, _autoSlideSpeed);
            }
            CreateMovedObject();
            Align();

            // This must run after CreateMovedObject, because the edges come from the collider size
            // and centre that CreateMovedObject sets.
            _leftEdge = GetComponent<Collider>().bounds.center.x - GetComponent<Collider>().bounds.extents.x;
            _rightEdge = GetComponent<Collider>().bounds.center.x + GetComponent<Collider>().bounds.extents.x;
        }

        private void CreateMovedObject()
        {
            int bannersCount = Marketplace.BigBanners.Count;
            var banners = new System.Collections.Generic.List<Banner>(Marketplace.BigBanners);
            // Repeats the full list until there are at least 8 objects, so spares exist beyond the
            // view for wrapping. For example, 3 banners give 9 objects. UpdateApps builds nothing
            // without banners, as the count would never grow.
            while (bannersCount < 8)
            {
                banners.AddRange(Marketplace.BigBanners);
                bannersCount = banners.Count;
            }

            _movedObjs = new GameObject[banners.Count];
            for (int i = 0; i < banners.Count; i++)
            {
                GameObject movedObj = _movedObjs[i] = Instantiate(_movedObjPrefab);
                if (movedObj != null)
                {
                    movedObj.name = name + i;
                }
                else
                {
                    throw new Exception();
                }
                MeshUtil.SetTexture(movedObj, Marketplace.Texture(banners[i]), movedObj.GetComponent<Collider>().bounds.extents);
                movedObj.GetComponent<BannerControl>().Set(banners[i]);
                var textMesh = movedObj.transform.GetChild(0).GetComponent<TextMesh>();
                textMesh.text = Marketplace.Title(banners[i]);
                // Titles wider than the banner plus 0.4 are trimmed to the collider width minus
                // 0.4, and CutText then appends an ellipsis.
                if (textMesh.GetComponent<Renderer>().bounds.size.x > movedObj.GetComponent<Renderer>().bounds.size.x + 0.4f)
                {
                    CutText(textMesh, movedObj.GetComponent<Collider>().bounds.size.x - 0.4f);
                }
            }

            // Span of the row: full width for each object plus 0.1 for each gap but one. For
            // example, 9 objects 2 units wide give 18 + 0.7 = 18.7.
            float bannersDistance = _movedObjs[0].GetComponent<Collider>().bounds.size.x * bannersCount + (bannersCount - 2) * 0.1f;

            for (int i = 0; i < _movedObjs.Length; i++)
            {
                _movedObjs[i].transform.parent = transform;
                // Lays the objects out left to right, each one banner width plus _bannerOffset
                // after the previous one, starting from half the span to the left of the carousel
                // centre. That start is shifted right by bannersCount times _bannerOffset.
                _movedObjs[i].transform.position = new Vector3(transform.position.x - bannersDistance / 2 + bannersCount * _bannerOffset + _movedObjs[i].GetComponent<Collider>().bounds.size.x * i + _bannerOffset * i, transform.position.y, transform.position.z);
            }

            var boxCollider = GetComponent<BoxCollider>();
            boxCollider.size = new Vector3(bannersDistance, 1f, 1f);
            // Shifts the collider left by half a banner, so the wrap edges sit half a banner left
            // of the carousel centre.
            boxCollider.center = Vector3.zero - new Vector3(_movedObjs[0].GetComponent<Collider>().bounds.extents.x, 0f, 0f);
        }

        /// <summary>
        /// Removes the last character until the rendered width fits bannerSize, then appends three
        /// dots. The dots can make the final text slightly wider than bannerSize.
        /// </summary>
        private void CutText(TextMesh textMesh, float bannerSize)
        {
            while (textMesh.GetComponent<Renderer>().bounds.size.x > bannerSize)
            {
                textMesh.text = textMesh.text.Remove(textMesh.text.Length - 1, 1);
            }
            for (int i = 0; i < 3; i++)
            {
                textMesh.text = textMesh.text.Insert(textMesh.text.Length, ".");
            }
        }

        /// <summary>
        /// Tweens every object left by one banner width plus _bannerOffset over 0.9 s. The wrap
        /// checks wait the same 0.9 s so they see the final positions.
        /// </summary>
        private void AutoSlide()
        {
            foreach (var obj in _movedObjs)
            {
                var position = obj.transform.position - new Vector3(_bannerOffset + obj.GetComponent<Collider>().bounds.size.x, 0f, 0f);
                obj.transform.DOMove(position, 0.9f);
            }

            Invoke("CheckMoveObjLeftOut", 0.9f);
            Invoke("CheckMoveObjRightOut", 0.9f);
        }

        private void OnTouchStart(Gesture gesture)
        {
            if (_movedObjs == null || gesture.pickObject == null)
            {
                return;
            }

            // Only touches that start on an object tagged Carousel begin a drag. Without _touch,
            // OnTouchDown and OnTouchUp do nothing.
            if (gesture.pickObject.tag != "Carousel")
            {
                return;
            }

            _touch = true;

            foreach (var obj in _movedObjs)
            {
                // DOKill(true) completes running tweens at their end positions, so the drag starts
                // from settled positions.
                obj.transform.DOKill(true);
            }
            // Cancels AutoSlide and any pending wrap checks on this component. Align restarts them
            // on release.
            CancelInvoke();

            _deviation = 0f;
            _initTouchPos = GetTouchToWordlPoint(transform.position.z, gesture.position, _camera);
        }

        private void OnTouchDown(Gesture gesture)
        {
            if (_movedObjs == null)
            {
                return;
            }

            if (!_touch)
            {
                return;
            }

            Vector2 touchPoint = GetTouchToWordlPoint(transform.position.z, gesture.position, _camera);

            // The previous point minus the current point, so a positive x means the finger moved
            // left. The objects are moved by the negative of this value so that they follow the
            // finger.
            Vector2 deltaVector = _initTouchPos - touchPoint;
            // Steps that round to 0 at two decimals leave the direction unchanged, so tiny jitter
            // at release does not flip the snap side.
            if (Math.Round(deltaVector.x, 2) != 0)
            {
                _deltaVectorSign = Math.Sign(deltaVector.x);
            }
            _deviation += (float)Math.Round(deltaVector.x, 4);

            // Wraps before shifting, on the side the row is moving toward: a leftward drag checks
            // the left edge.
            if (deltaVector.x > 0)
            {
                CheckMoveObjLeftOut();
            }
            else
            {
                CheckMoveObjRightOut();
            }

            _initTouchPos = touchPoint;

            foreach (var obj in _movedObjs)
            {
                obj.transform.position -= new Vector3(deltaVector.x, 0f, 0f);
            }
        }

        private void OnTouchUp(Gesture gesture)
        {
            if (_movedObjs == null)
            {
                return;
            }

            // A release without a drag that started on the carousel leaves the row untouched.
            if (_touch)
            {
                Align();
            }
            _touch = false;
        }

        private void Align()
        {
            // FindNearMovedGO returns the chosen object's x offset from the carousel centre.
            // Tweening every object by the negative of that offset over 0.5 s puts the chosen
            // object on the centre.
            float deltaPositionX = FindNearMovedGO();
            foreach (var obj in _movedObjs)
            {
                var position = obj.transform.position + new Vector3(-deltaPositionX, 0f, 0f);
				obj.transform.DOMove(position, 0.5f);
            }

            if (_autoSlide)
            {
                InvokeRepeating("AutoSlide", _autoSlideSpeed, _autoSlideSpeed);
            }

            // These run at 0.6 s, after the 0.5 s snap tween has finished.
            Invoke("CheckMoveObjLeftOut", 0.6f);
            Invoke("CheckMoveObjRightOut", 0.6f);
        }

        private void CheckMoveObjLeftOut()
        {
            foreach (var obj in _movedObjs)
            {
                var position = obj.transform.position;
                // For each object past the left edge, all tweens are completed and the object is
                // placed to the right of the current rightmost object: its right edge, plus
                // _bannerOffset, plus half this object's width. The y and z values come from
                // before the tweens were completed.
                if (position.x < _leftEdge)
                {
                    foreach (var o in _movedObjs)
                    {
                        o.transform.DOKill(true);
                    }
                    var bound = FindLastElement().GetComponent<Collider>().bounds;
                    float nextPositionX = bound.center.x + bound.extents.x + _bannerOffset;
                    obj.transform.position = new Vector3(nextPositionX + 
                                                         obj.GetComponent<Collider>().bounds.extents.x,
                                                         position.y, position.z);
                }
            }
        }

        private void CheckMoveObjRightOut()
        {
            foreach (var obj in _movedObjs)
            {
                var position = obj.transform.position;
                // Mirror of the left check: an object past the right edge is placed left of the
                // current leftmost object, one gap and half its own width away.
                if (position.x > _rightEdge)
                {
                    foreach (var o in _movedObjs)
                    {
                        o.transform.DOKill(true);
                    }
                    var bound = FindFirstElement().GetComponent<Collider>().bounds;
                    float nextPositionX = bound.center.x - bound.extents.x - _bannerOffset;
                    obj.transform.position = new Vector3(nextPositionX - 
                                                         obj.GetComponent<Collider>().bounds.extents.x, 
                                                         position.y, position.z);
                }
            }
        }

        /// <summary>
        /// Chooses the snap target. Drags of 0.4 units or less go back to the object nearest the
        /// centre. Longer drags pick the nearest object on the side the content came from. For
        /// example, with _deviation 1.2, sign +1 and objects at offsets -0.3 and +1.7, the +1.7
        /// object is chosen, so the row moves left by 1.7 and the next banner snaps in.
        /// </summary>
        private float FindNearMovedGO()
        {
            var deltaPosition = 0f;

            if (Math.Abs(_deviation) > 0.4f)
            {
                var leftGOs = new System.Collections.Generic.List<GameObject>();
                var rightGOs = new System.Collections.Generic.List<GameObject>();
                leftGOs.Clear();
                rightGOs.Clear();
                foreach (var movedObj in _movedObjs)
                {
                    var position = movedObj.transform.position;
                    if (position.x < transform.position.x)
                    {
                        leftGOs.Add(movedObj);
                    }
                    else
                    {
                        rightGOs.Add(movedObj);
                    }
                }

                // A sign of -1 means the content moved right, so the candidates are the objects
                // left of the centre, which are entering from the left.
                if (_deltaVectorSign < 0)
                {
                    deltaPosition = leftGOs[0].transform.position.x - transform.position.x;
                    foreach (var go in leftGOs)
                    {
                        float temp = go.transform.position.x - transform.position.x;
                        if (Mathf.Abs(temp) < Mathf.Abs(deltaPosition))
                        {
                            deltaPosition = temp;
                        }
                    }
                }
                else if (_deltaVectorSign > 0)
                {
                    deltaPosition = rightGOs[0].transform.position.x - transform.position.x;
                    foreach (var go in rightGOs)
                    {
                        float temp = go.transform.position.x - transform.position.x;
                        if (Mathf.Abs(temp) < Mathf.Abs(deltaPosition))
                        {
                            deltaPosition = temp;
                        }
                    }
                }
            }
            else
            {
                deltaPosition = _movedObjs[0].transform.position.x - transform.position.x;
                foreach (var movedObj in _movedObjs)
                {
                    float temp = movedObj.transform.position.x - transform.position.x;
                    if (Mathf.Abs(temp) < Mathf.Abs(deltaPosition))
                    {
                        deltaPosition = temp;
                    }
                }
            }
            return deltaPosition;
        }

        /// <summary>
        /// Returns the object with the smallest x. On a tie, the earlier array entry is kept.
        /// FindLastElement does the same for the largest x.
        /// </summary>
        private GameObject FindFirstElement()
        {
            var firstGo = _movedObjs[0];

            foreach (var go in _movedObjs)
            {
                if (firstGo.transform.position.x > go.transform.position.x)
                {
                    firstGo = go;
                }
            }

            return firstGo;
        }

        private GameObject FindLastElement()
        {
            var lastGO = _movedObjs[0];

            foreach (var go in _movedObjs)
            {
                if (lastGO.transform.position.x < go.transform.position.x)
                {
                    lastGO = go;
                }
            }

            return lastGO;
        }

        private Vector3 GetTouchToWordlPoint(float z, Vector3 touchPos, Camera camera)
        {
            // The carousel's world z is passed as the depth argument of ScreenToWorldPoint.
            // Callers only use the x and y of the result.
            return camera.ScreenToWorldPoint(new Vector3(touchPos.x, touchPos.y, z));
        }

        #endregion Methods 
    }
}
