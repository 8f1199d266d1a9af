/*
 * Builds one page per non-cartoon chapter inside a PageScroll and flags the Rewards component of
 * the page the scroll lands on as current.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementPart : MonoBehaviour
{
    [SerializeField] private GameObject _pagePrefab;
    [SerializeField] private PageScroll _scroll;
    private bool krivaul;
    private Vector3 _oldPos;
    [SerializeField] private float _offset = 7;
    private bool firstStart = true;
    private List<GameObject> pages = new List<GameObject>();
    
    private void Awake()
    {
        // Remembered so OnDisable can put the scroll back where it started.
        _oldPos = _scroll.transform.position;
    }

    private void OnEnable()
    {
        _scroll.OnChange += ScrollOnOnChange;
    }

    private void OnDisable()
    {
        _scroll.OnChange -= ScrollOnOnChange;
        _scroll.transform.position = _oldPos;
        // Hides the first child each time this part is disabled.
        gameObject.transform.GetChild(0).gameObject.SetActive(false);
    }

    private void ScrollOnOnChange(GameObject page)
    {
        // Every page is deactivated first, then only the page matching the scroll's new page is
        // flagged as current.
        foreach (var it in pages)
        {
            var cmp = it.GetComponentInChildren<Rewards>();
            cmp.Deactivate();
            cmp.IsCurrent = it == page;
        }
    }

    public void Reload()
    {
        _scroll.Clear();
        pages.Clear();
        var pageSize = new Vector3(_offset, _offset);
        foreach (var it in ChapterManager.Chapters)
        {
            if (it.isCartoonsOnly) continue;
            var page = Instantiate(_pagePrefab);
            page.transform.parent = _scroll.transform;
            pages.Add(page);
            var rewards = page.GetComponentInChildren<Rewards>();
            // The last page's collider size wins; with no chapters the _offset square is kept, so
            // the x passed below is _offset.
            pageSize = page.GetComponent<BoxCollider>().bounds.size;
            rewards.Load(it);
        }
        // Passes a vector holding only the page width.
        _scroll.LoadCompletePages(pages, new Vector3(pageSize.x, 0));
    }
}
