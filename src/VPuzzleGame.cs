/*
 * Cuts a loaded texture into vertical strips, shuffles them and lets the player drag a strip onto
 * another slot to swap the two until each strip is home. DoLoad fetches the texture named in
 * _model and calls Create, which builds strips, overlays and particles, then after delays tweens
 * them into shuffled slots. EasyTouch events drive dragging: OnTouchStart picks a strip via
 * CheckGesture, OnTouchDown moves it, OnTouchUp swaps or returns it. _current maps slot to the
 * strip now there, _final maps slot to the strip that belongs there, and _animate blocks new drags
 * while tweens run.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using LitJson;
using System.Linq;
using System.Collections.Generic;
using AssetsCore;
using DG.Tweening;
using ICode;

public class VPuzzleGame : AbstractGame
{
    [SerializeField] private int _linesCount = 8;
    [SerializeField] private Material _material;

    /// <summary>
    /// Slot of the strip being dragged, or -1 when no drag is under way; OnTouchDown and OnTouchUp
    /// do nothing while it is negative.
    /// </summary>
    private int _currentIndex = -1;
    /// <summary>
    /// Per-slot arrays, all sized to the strip count in Create: whether the slot is solved, its
    /// drop-test bounds, current occupant, rightful strip and local position.
    /// </summary>
    private bool[] _complete;
    private Bounds[] _bounds;
    private GameObject[] _current;
    private GameObject[] _final;
    private Vector3[] _pos;

    public Material Overlay;
    private float _animateTime = 0.7f;
    private bool _animate;

    public UnityEvent OnDrag = new UnityEvent();
    public UnityEvent OnDragEnd = new UnityEvent();
    public UnityEvent OnRightPlace = new UnityEvent();

    /// <summary>
    /// Loads a fixed image from the Bundles folder beside Assets, building a model with the id and
    /// texture keys that DoLoad reads.
    /// </summary>
    public void Test () 
    {
        _model = new JsonData();
        _model["id"] = "vpuzzle1";
        _model["texture"] = FileUtil.Path(Application.dataPath.Replace("/Assets", string.Empty) + "/Bundles/season1/vpuzzle/1.png");

        StartCoroutine(DoLoad());
	}

    /// <summary>
    /// Paired with OnDisable so a disabled puzzle stops receiving touches and no handler stays
    /// registered.
    /// </summary>
    void OnEnable()
    {
        EasyTouch.On_TouchStart += OnTouchStart;
        EasyTouch.On_TouchDown += OnTouchDown;
        EasyTouch.On_TouchUp += OnTouchUp;
    }

    void OnDisable()
    {
        EasyTouch.On_TouchStart -= OnTouchStart;
        EasyTouch.On_TouchDown -= OnTouchDown;
        EasyTouch.On_TouchUp -= OnTouchUp;
    }

    /// <summary>
    /// The texture came from DoLoad's download, so it is destroyed here and the shared material's
    /// reference cleared.
    /// </summary>
    void OnDestroy()
    {
        if (_material.mainTexture)
        {
            Destroy(_material.mainTexture);
            _material.mainTexture = null;
        }
    }

    /// <summary>
    /// Only a first-finger touch on an unsolved strip, outside any animation, starts a drag and
    /// sets _currentIndex.
    /// </summary>
    void OnTouchStart(Gesture gesture)
    {
        if (!CheckGesture(gesture, ref _currentIndex))
            return;

        OnDrag.Invoke();
    }

    void OnTouchDown(Gesture gesture)
    {
        if (_currentIndex < 0 || gesture.fingerIndex != 0)
            return;

        // Keeps the picked strip under the finger at a depth one less than the puzzle's z.
        var pos = gesture.GetTouchToWorldPoint(transform.position.z - 1, true);
        _current[_currentIndex].transform.position = pos;
    }

    /// <summary>
    /// Drops the dragged strip: if it overlaps an unsolved slot's bounds it swaps with that slot's
    /// occupant, otherwise it tweens back to its own slot.
    /// </summary>
    void OnTouchUp(Gesture gesture)
    {
        if (_currentIndex < 0 || gesture.fingerIndex != 0)
            return;     

        var go = _current[_currentIndex];
        // _animate blocks new drags until the dragged strip's tween finishes.
        _animate = true;

        OnDragEnd.Invoke();

        var bound = go.GetComponent<BoxCollider>().bounds;

        // z is zeroed so the test matches the slot bounds, which Create also flattened to z 0.
        var c = bound.center;
        bound.center = new Vector3(c.x, bound.center.y);
        var i = -1;
        // Slots are checked from the highest index down and the first hit wins; a hit on a solved
        // slot counts as no hit, so the strip returns.
        for (int j = _bounds.Length; --j >= 0; )
        {
            if (_bounds[j].Intersects(bound))
            {
                i = j;
                if (_complete[i])
                    i = -1;

                break;
            }
        }

        if (i == -1)
        {
            go.transform.DOLocalMove(_pos[_currentIndex], _animateTime).OnComplete(() =>
                {
                    _animate = false;
                });
        } else
        {
            // The occupant of slot i moves to the dragged strip's slot and the dragged strip to
            // slot i, both in _current and in the tweens; dropping on its own slot makes another
            // equal go, so it just settles back.
            var another = _current[i];

            another.transform.DOLocalMove(_pos[_currentIndex], _animateTime);
            _current[_currentIndex] = another;
            go.transform.DOLocalMove(_pos[i], _animateTime).OnComplete(() =>
                {
                    _animate = false;
                });           
            _current[i] = go;
            
            // Either side of the swap can land home, so both slots are checked; swapping two
            // strips that belong in each other's slots solves both at once.
            if (another == _final[_currentIndex])
                Complete(_currentIndex);

            if(go == _final[i])
                Complete(i);

            // When every slot is solved the parameterless Complete runs.
            if (_complete.All(it => it))
                Complete();
        }

        _currentIndex = -1;
    }

    /// <summary>
    /// Marks one slot solved and sets AtPlace on its overlay so vpuzzlepart fades it and shows the
    /// star particle.
    /// </summary>
    void Complete(int index)
    {
        OnRightPlace.Invoke();
        _complete[index] = true;

        var overlay = FsmUtility.FindChild(_final[index], "overlay", true);
        if (overlay != null)
        {
            overlay.GetComponent<vpuzzlepart>().AtPlace = true;
        }
    }

    /// <summary>
    /// Finds the slot whose current strip is the picked object, scanning from the highest index;
    /// returns false with index -1 when nothing matches, and false with index untouched for a
    /// solved slot or a blocked gesture.
    /// </summary>
    bool CheckGesture(Gesture gesture,  ref int index)
    {
        if (_animate || gesture.fingerIndex != 0 || gesture.pickObject == null)
            return false;

        for (int i = _current.Length; --i >= 0; )
        {
            if (_current[i] == gesture.pickObject)
            {
                if (_complete[i])
                    return false;

                index = i;
                return true;
            }
        }
            
        index = -1;
        return false;
    }

    /// <summary>
    /// Downloads the texture from the path in _model, hands it to the shared material, then builds
    /// the puzzle.
    /// </summary>
    protected override IEnumerator DoLoad()
    {
        var www = new WWW((string)_model["texture"]);
        yield return www;

        _material.mainTexture = www.texture;
        www.Dispose();

        Create();
    }

    void Create()
    {
        // Strip count follows the image's aspect ratio: a 1024×512 texture with 8 lines gives
        // round(2 × 8) = 16 strips.
        int count = Mathf.RoundToInt(_material.mainTexture.width / (float)_material.mainTexture.height * _linesCount);

        Clean();

        float width = 1f/count;
        // Each strip is 1/count wide and _linesCount/count high, so 16 strips with 8 lines make
        // the whole picture 1 × 0.5 units, the texture's 2:1 shape.
        var scale = new Vector3(width, 1f / count * _linesCount, 0.01f);
        List<int> rndList;

        rndList = ShuffleUtil.List(0, count);
        _current = new GameObject[count];
        _final = new GameObject[count];
        _bounds = new Bounds[count];
        _complete = new bool[count];
        _pos = new Vector3[count];

        var list = new List<int>();

        // Reshuffles until no strip lands in its own slot; timeOut drops by the same frame
        // deltaTime on every pass, so it caps the tries, e.g. 3 / 0.02 = 150, and on timeout the
        // latest shuffle is kept unchecked.
        float timeOut = 3f;

        for (; ; )
        {            
            for (int i = 0; i < count; ++i)
            {
                if (i == rndList[i])
                {
                    list.Add(i);
                }
            }

            if (list.Count > 0)
            {
                list.Clear();
                rndList = ShuffleUtil.List(0, count);
            } else
            {
                break;
            }

            timeOut -= Time.deltaTime;

            if (timeOut <= 0)
                break;
        }

        // Both exits from the loop leave list cleared, so this always runs. The swap puts value
        // prefIndex back in its own slot and gives the displaced value to the slot that held
        // prefIndex, so at least one strip starts solved, two if they formed a pair; the scan then
        // records every strip in place.
        if (list.Count == 0)
        {
            var prefIndex = ShuffleUtil.RandomGet(rndList);
            var swapIndex = rndList[prefIndex];
            var selfIndex = rndList.IndexOf(prefIndex);
            rndList[prefIndex] = prefIndex;
            rndList[selfIndex] = swapIndex;

            for (int i = 0; i < count; ++i)
            {
                if (i == rndList[i])
                {
                    list.Add(i);
                }
            }
        }

        // Loaded once as templates, cloned per strip below and destroyed after the loop.
        var starParticle = Instantiate(Resources.Load("StarDust", typeof(GameObject))) as GameObject;
        var overlayParticle = Instantiate(Resources.Load("NotQuadShadowOuter", typeof(GameObject))) as GameObject;

        for (int i = 0; i < count; ++i)
        {
            var go = new GameObject();
            go.transform.parent = transform;
            go.AddComponent<BoxCollider>().size = scale;
            go.transform.localPosition = new Vector3(i * width, 0, -0.1f);

            var mesh = new Mesh();
            mesh.name = "mesh" + i;
            mesh.vertices = new Vector3[] { new Vector3(-scale.x * 0.5f, -scale.y * 0.5f, 0), new Vector3(scale.x * 0.5f, -scale.y * 0.5f, 0), new Vector3(scale.x * 0.5f, scale.y * 0.5f, 0), new Vector3(-scale.x * 0.5f, scale.y * 0.5f, 0)};
            // UVs take slice i of the texture, matching the strip's x offset i × width, so in slot
            // order the strips form the whole image.
            mesh.uv = new Vector2[]{new Vector2(i * width, 0), new Vector2(i * width + width, 0), new Vector2(i * width + width, 1), new Vector2(i * width, 1)};
            mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3};
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().mesh = mesh;

            var material = new Material(_material);
            go.AddComponent<MeshRenderer>().material = material;
            go.transform.localScale = Vector3.one;

            // Overlay
            var overlayMesh = new Mesh();
            overlayMesh.name = mesh.name + "overlay";
            overlayMesh.vertices = mesh.vertices;
            // The overlay shows the whole Overlay texture over the strip, slightly in front, and
            // stays hidden until the shuffle animation ends.
            overlayMesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            overlayMesh.triangles = mesh.triangles;
            overlayMesh.RecalculateNormals();

            var overlayGO = new GameObject("overlay");
            overlayGO.AddComponent<MeshFilter>().mesh = overlayMesh;
            overlayGO.AddComponent<MeshRenderer>().material = Overlay;
            overlayGO.transform.parent = go.transform;
            overlayGO.transform.localScale = new Vector3(1f, 1f, 1f);
            overlayGO.transform.localPosition = new Vector3(0f, 0f, -0.005f);
            overlayGO.SetActive(false);

            var particle = Instantiate(starParticle);
            particle.transform.parent = go.transform;
            particle.transform.localPosition = new Vector3(0f, 0f, -0.01f);
            particle.transform.localScale = new Vector3(0.11f, 0.97f, 1f);

            // vpuzzlepart turns this star particle on once the strip is placed.
            var overlayPartComp = overlayGO.AddComponent<vpuzzlepart>();
            overlayPartComp.Particle = particle;

            var particle2 = Instantiate(overlayParticle);
            particle2.transform.parent = go.transform;
            particle2.transform.localPosition = new Vector3(0.02f, -0.01f, 0.05f);
            particle2.transform.localScale = new Vector3(0.2f, 1.9f, 0f);
            
            _final[i] = go;

            // Drop bounds are the collider's world bounds flattened to z 0 and halved in width, so
            // a dropped strip must overlap the middle half of a slot to land there.
            var bd = go.GetComponent<BoxCollider>().bounds;
            var c = bd.center;
            bd.center = new Vector3(c.x, bd.center.y);
            var sz = bd.size;
            bd.size = new Vector3(sz.x / 2f, bd.size.y);
            _bounds[i] = bd;

            // Slot positions used to return and swap strips.
            _pos[i] = go.transform.localPosition;
        }
            
        Destroy(starParticle);
        Destroy(overlayParticle);
                   
        // Strips that start in place are solved at once, and their particle is removed so no star
        // appears for them.
        foreach (var index in list)
        {
            _complete[index] = true;
            var overlay = FsmUtility.FindChild(_final[index], "overlay", true);
            if (overlay != null)
            {
                overlay.GetComponent<vpuzzlepart>().AtPlace = true;
            }

            overlay.GetComponent<vpuzzlepart>().Particle = null;
        }

        // After 3 s each strip i tweens over 1 s to slot rndList[i] and is recorded in _current;
        // 1.1 s later drags are allowed and overlays show only on unsolved strips, with _animate
        // staying true through both waits.
        CoroutineUtil.Invoke(() => 
            {
                for (int i = 0; i < count; ++i)
                {
                    int h = rndList[i];
                    _final[i].transform.DOLocalMove(new Vector3(h * width, 0, -0.1f), 1f);
                    _current[h] = _final[i];
                }

                CoroutineUtil.Invoke(() =>
                    {
                        _animate = false;
                        for (int i = _final.Length; --i >= 0; )
                        {
                            FsmUtility.FindChild(_final[i], "overlay", true).SetActive(!_complete[i]);
                        }
                    }, 1.1f);
            }, 3f);

        _animate = true;
    }

    private void Clean()
    {
        // The strips' meshes and materials were made in Create, so they go with their strips.
        if (_final != null)
        {
            foreach (var go in _final)
            {
                Destroy(go.GetComponent<MeshFilter>().sharedMesh);
                Destroy(go.GetComponent<MeshRenderer>().sharedMaterial);
                Destroy(FsmUtility.FindChild(go, "overlay", true).GetComponent<MeshFilter>().sharedMesh);
            }
        }

        // Children, including the old strips and their particle clones, are removed from the
        // highest index down.
        for (int i = transform.childCount; --i >= 0; )
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        // Create sets _animate true again once it has built the new strips.
        _animate = false;
    }
}
