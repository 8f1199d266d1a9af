/*
 * Runs one cartoon tile in the carousel. It shows the cartoon's name and number and plays the
 * cartoon on tap when its chapter is purchased. It asks CartoonManager for the tile's image only
 * while visible and gives it back when hidden or disabled. On the first image load, the tile
 * copies its shared material so the texture change affects only this tile. The static NullTexture,
 * taken from the first tile's original material, is restored when the image is dropped.
 */
using UnityEngine;
using UnityEngine.Events;

public class CartoonControl : MonoBehaviour
{
    [SerializeField]
    private TextMesh _text;

    internal Cartoon _data;

    internal Cartoons Cartoons;

    internal Texture2D _tx;

    [SerializeField]
    private UnityEvent _load = new UnityEvent();

    [SerializeField]
    private UnityEvent _unLoad = new UnityEvent();

    [SerializeField]
    private UnityEvent _activate = new UnityEvent();

    [SerializeField]
    private UnityEvent _deactivate = new UnityEvent();

    bool _visible;

    bool _isFirst = true;

    /// <summary>
    /// Shared by all tiles and captured in the first Awake, before any material copy is made.
    /// </summary>
    private static Texture NullTexture;

    void Awake()
    {
        if (NullTexture == null)
        {
            NullTexture  = GetComponent<Renderer>().sharedMaterial.mainTexture;
        }

        // Puts the tile into its unloaded visual state until an image arrives.
        _unLoad.Invoke();

        AssetsCore.MeshUtil.Resize(gameObject);
    }

    void OnEnable()
    {
        EasyTouch.On_SimpleTap += OnTouch;
    }

    void OnDisable()
    {
        EasyTouch.On_SimpleTap -= OnTouch;

        CartoonManager.UnloadImage(_data, _tx);
    }

    void OnDestroy()
    {
        // The material copied on the first load belongs to this tile.
        if (!_isFirst)
        {
            Destroy(GetComponent<Renderer>().sharedMaterial);
        }
    }

    private void OnTouch(Gesture gesture)
    {
        // Requires an exact match, so taps resolved to child objects do not play.
        if (gesture.pickObject == gameObject)
        {
            Play();
        }
    }

    public void Play()
    {
        if (ChapterManager.IsPurchased(_data.chapter))
        {
            CartoonManager.Play(_data);
        }
    }

    internal void Set(Cartoons cartoons, Cartoon data)
    {
        _data = data;
        // The name text is set only when that label is active. The Number child is located by name
        // and always updated.
        if (_data != null && _text != null && _text.gameObject.activeSelf)
        {
            _text.text = _data.name;
        }

        transform.FindChild("Number").GetComponent<TextMesh>().text = data.number;
        Cartoons = cartoons;
    }

    internal void Activate()
    {
        _activate.Invoke();
    }

    internal void Deactivate()
    {
        _deactivate.Invoke();
    }

    internal void OnBecameVisible()
    {
        _visible = true;
        // The handler is subscribed before the request, so a load event raised during LoadImage
        // still reaches OnLoad.
        CartoonManager.OnLoadImage += OnLoad;

        CartoonManager.LoadImage(_data);
    }

    void OnBecameInvisible()
    {
        _visible = false;
        _unLoad.Invoke();

        if (_tx)
        {
            CartoonManager.UnloadImage(_data, _tx);
            _tx = null;
            // By this point sharedMaterial is this tile's own copy if an image was ever loaded, so
            // other tiles are unaffected.
            GetComponent<Renderer>().sharedMaterial.mainTexture = NullTexture;
        }

        CartoonManager.OnLoadImage -= OnLoad;
    }

    void OnLoad(Cartoon cartoon, Texture2D tx)
    {
        // OnLoadImage is broadcast to every subscribed tile. Each tile keeps only its own cartoon,
        // only while visible, and only its first texture.
        if (_data != cartoon || !_visible || _tx != null)
            return;

        _tx = tx;
        if (_isFirst)
        {
            GetComponent<Renderer>().sharedMaterial=new Material(GetComponent<Renderer>().sharedMaterial);
            _isFirst = false;
        }
        AssetsCore.MeshUtil.SetTexture(gameObject, tx);

        _load.Invoke();
    }
}
