/*
 * Fills a chapter's reward panel and handles taps on its rewards. Reload reads the chapter's
 * achievements and applies them to the cup, gift and episode renderers. Gifts are shown only for a
 * purchased chapter and a locker with a price otherwise; episodes always. Tapping a completed
 * reward of the current panel plays its open animation, and tapping it again plays the matching
 * "out" animation. Only one reward can be open at a time. Tapping a gift also loads its full image
 * from a URL in a coroutine.
 */
using ICode;
using System.Collections;
using UnityEngine;

public class Rewards : MonoBehaviour
{
    private Chapter _chapter;
    [SerializeField]
    private SpriteRenderer _cup;
    [SerializeField]
    private System.Collections.Generic.List<SpriteRenderer> _gifts;
    [SerializeField]
    private System.Collections.Generic.List<SpriteRenderer> _episodes;
    [SerializeField]
    private SpriteRenderer _back;
    [SerializeField]
    private GameObject _locker;
    [SerializeField]
    private Material _inactiveMaterial;
    [SerializeField]
    private Material _defaultMaterial;

    private bool _isOpen;
    private string _currentReward;
    private Animator _animator;
    /// <summary>
    /// Taps are ignored unless this is set; Test sets it and Deactivate clears it.
    /// </summary>
    internal bool IsCurrent;
    private bool _isPurchased;


    void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    void OnEnable()
    {
        EasyTouch.On_SimpleTap += OnTouch;

        // Refreshes on every enable. Reload returns before any change until Load has supplied a
        // chapter.
        Reload();
    }

    void OnDisable()
    {
        EasyTouch.On_SimpleTap -= OnTouch;

        Deactivate();
    }

    private void OnTouch(Gesture gesture)
    {
        if (!IsCurrent)
            return;

        if (gesture.pickObject == null)
            return;

        if (!ChapterManager.CheckPurchased(_chapter))
            return;

        OnTapReward(gesture);
    }

    private void OnTapReward(Gesture gesture)
    {
        var reward = gesture.pickObject.GetComponent<Reward>();
        // Ignores objects without a Reward, rewards of other chapters and rewards not yet
        // complete.
        if (reward == null || reward.Type == null || reward.Type.Data.chapterId != _chapter.id)
            return;

        if (!reward.Type.Data.complete)
            return;

        // The object name becomes the animator state name. "cup" is used as is, while a gift named
        // "2" becomes "gift2" and closes with "gift2out".
        var r = reward.name;
        if (r != "cup")
        {
            r = "gift" + r;
            // Passing preview makes Set fetch the gift's full image when the slot has no sprite
            // yet.
            Set(reward.GetComponent<SpriteRenderer>(), reward.Type, true);
        }

        // While a reward is open, taps on any other reward are dropped until it is closed.
        if (!string.IsNullOrEmpty(_currentReward))
        {
            if (_currentReward != r)
                return;
        }

        _currentReward = r;

        if (!_isOpen)
        {
            _animator.Play(_currentReward);
            reward.Play(gameObject);
            _isOpen = true;
        }
        else
        {
            reward.Out(gameObject);
            _animator.Play(_currentReward + "out");
            _isOpen = false;
            _currentReward = null;
        }
    }

    internal void Deactivate()
    {
        // Returns the panel to the "Default" state and forgets any open reward.
        if(_animator != null)
            _animator.Play("Default");

        _isOpen = false;
        _currentReward = null;
        IsCurrent = false;
    }

    /// <summary>
    /// Marks this panel current and loads a chapter that carries only an id.
    /// </summary>
    public void Test()
    {
        IsCurrent = true;

        var chapter = new Chapter
        {
            id = "edition",
        };
        Load(chapter);
    }

    public void Load(Chapter chapter)
    {
        _chapter = chapter;
        Reload();
    }

    private void Reload()
    {
        if (_chapter == null)
            return;

        _isPurchased = ChapterManager.IsPurchased(_chapter);

        var achievements = AchievementManager.Get(_chapter);
        // With no achievements, Reload stops before changing any visuals.
        if (achievements.Count == 0)
            return;

        var cup = achievements.Find(it => it.Data.type == "cup");
        Set(_cup, cup);

        // The back is white for a purchased chapter and gray otherwise.
        _back.color = _isPurchased ? Color.white : Color.gray;

        var price = _locker.GetComponentInChildren<ChapterPrice>();
        if (price)
        {
            price.Set(_chapter);
        }

        if (_isPurchased)
        {
            var gifts = achievements.FindAll(it => it.Data.type == "gift");
            // Fills only as many slots as there are gifts. With 5 slots and 3 gifts, slots 0 to 2
            // are filled here, and the loop below hides slots 4 and 3.
            for (int i = 0; i < System.Math.Min(_gifts.Count, gifts.Count); ++i)
            {
                var spriteRenderer = _gifts[i];

                // The thumbnail child shows the achievement texture. The slot itself gets its
                // material, collider and Reward.Type from Set, then has its sprite cleared and is
                // hidden until a tap loads the full image.
                var thumbnail = FsmUtility.FindChild(spriteRenderer.gameObject, "thumbnail", true);
                Set(thumbnail.GetComponent<SpriteRenderer>(), gifts[i]);
                Set(spriteRenderer, gifts[i]);

                spriteRenderer.sprite = null;
                spriteRenderer.enabled = false;

                spriteRenderer.gameObject.SetActive(true);
            }

            for (int i = _gifts.Count; --i >= gifts.Count; )
            {
                _gifts[i].gameObject.SetActive(false);
            }

            _locker.SetActive(false);
        }
        else
        {
            _locker.SetActive(true);
        }

        // Episodes are shown whether or not the chapter is purchased; their parent objects are
        // toggled.
        var episodes = achievements.FindAll(it => it.Data.type == "episode");
        for (int i = 0; i < System.Math.Min(_episodes.Count, episodes.Count); ++i)
        {
            var spriteRenderer = _episodes[i];
            Set(spriteRenderer, episodes[i]);
            spriteRenderer.transform.parent.gameObject.SetActive(true);
        }

        for (int i = _episodes.Count; --i >= episodes.Count;)
        {
            _episodes[i].transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Steps the WWWUtil wait enumerator once per frame. On error it disposes the request and
    /// leaves the renderer disabled. Otherwise it builds a center-pivot sprite and enables the
    /// renderer.
    /// </summary>
    private IEnumerator LoadTexture(SpriteRenderer renderer, string texture)
    {
        var www = new WWW(texture);
        IEnumerator run = AssetsCore.WWWUtil.Wait(www);
        while (run.MoveNext())
        {
            yield return null;
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            www.Dispose();
            yield break;
        }

        Texture2D tx = www.texture;
        www.Dispose();
        if (tx != null)
        {
            renderer.sprite = Sprite.Create(tx, new Rect(0, 0, tx.width, tx.height), new Vector2(0.5f, 0.5f));
        }
        renderer.enabled = true;
    }

    /// <summary>
    /// In preview with no sprite, the cached texture is skipped and the image loads from TextureUrl
    /// instead. A renderer that already has a sprite keeps it. Gray and the inactive material mark
    /// rewards that are incomplete or in an unpurchased chapter, using _isPurchased from the last
    /// Reload.
    /// </summary>
    private void Set(SpriteRenderer renderer, AchievementManager.AchievementType type, bool preview = false)
    {
        var tx = type.Texture;
        if (preview && renderer.sprite == null)
        {
            tx = null;
            StartCoroutine(LoadTexture(renderer, type.TextureUrl));
        }

        var complete = type.Data.complete;

        if (renderer.sprite == null && tx)
        {
            renderer.sprite = Sprite.Create(tx, new Rect(0, 0, tx.width, tx.height), new Vector2(0.5f, 0.5f));
        }

        renderer.color = Color.white;

        if (!_isPurchased || !complete)
        {
            renderer.material = _inactiveMaterial;
            renderer.color = Color.gray;
        }
        else
        {
            renderer.material = _defaultMaterial;
        }

        var reward = renderer.GetComponent<Reward>();
        if (reward != null)
        {
            reward.Type = type;

            var c = reward.GetComponent<Collider>();
            // Enables the collider only for completed achievements.
            if (c != null) c.enabled = complete;
        }
    }
}
