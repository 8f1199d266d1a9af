/*
 * Builds a scrolling set of pages, one per chapter, each time CartoonManager raises OnLoad while
 * this part is enabled. Reload makes each page from the prefab, gives the chapter to the page's
 * Cartoons component, and passes the pages to PageScroll. A scroll change marks the current page
 * and updates the page counter. Disabling undoes the subscriptions, clears the image cache and
 * puts the scroll back where Awake found it.
 */
using System;
using System.Collections.Generic;
using AssetsCore;
using UnityEngine;

public class CartoonPart : MonoBehaviour
{
    [SerializeField]
    private GameObject _pagePrefab;
    [SerializeField]
    private PageScroll _scroll;
    [SerializeField]
    private TextMesh _pageNumber;
    [SerializeField]
    private float _offset = 7;


    private bool firstStart = true;
	private bool krivaul = false;
    private List<GameObject> pages = new List<GameObject>();
    private Vector3 _oldPos;
    
    private void Awake()
    {
        _oldPos = _scroll.transform.position;
    }

    private void  OnEnable()
    {
        _scroll.OnChange += ScrollOnOnChange;
        CartoonManager.OnLoad += Reload;
        _scroll.Clear();
    }

    private void OnDisable()
    {
        CartoonManager.OnLoad -= Reload;
        CartoonManager.ClearCache();
        _scroll.OnChange -= ScrollOnOnChange;
        _scroll.transform.position = _oldPos;

        gameObject.transform.GetChild(0).gameObject.SetActive(false);
    }

    private void ScrollOnOnChange(GameObject page)
    {
        foreach (GameObject go in pages)
        {
            // Every page is reset first, so only the page now shown accepts taps.
            Cartoons cartoon = go.GetComponentInChildren<Cartoons>();
            cartoon.Deactivate();
            cartoon.IsCurrent = go == page;
        }

        // The counter goes up in steps of five per page: with 4 pages and the third one current,
        // it reads "15 / 20".
        int i = pages.Count * 5;
        int j = (pages.IndexOf(page) + 1) * 5;
        _pageNumber.text = j + " / " + i;
    }

    public void Reload()
    {
        if (ChapterManager.Chapters.Count < 1)
        {
            return;
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("CartoonPart:Reload");
        }

        _scroll.Clear();

        pages.Clear();

        Vector3 size = new Vector3(_offset, _offset);
        int lastUpdatePage = -1;

        foreach (Chapter chapter in new List<Chapter>(ChapterManager.Chapters))
        {
            GameObject page = Instantiate(_pagePrefab);
            page.transform.parent = _scroll.transform;

            Cartoons cartoons = page.GetComponentInChildren<Cartoons>();
            // A prefab copy with no Cartoons is destroyed and left out, so indexes in pages count
            // only the kept pages.
            if (cartoons == null)
            {
                Destroy(page);
                continue;
            }

            pages.Add(page);
            BoxCollider bCollider = page.GetComponent<BoxCollider>();
            // The last kept page's collider width becomes the scroll step along x. If no page is
            // kept, the step stays at _offset.
            size = bCollider.bounds.size;

            cartoons.Load(chapter);
            
            if(ChapterManager.LastUpdateChapter == chapter.id)
            {
                lastUpdatePage = pages.Count - 1;
            }
        }

        _scroll.LoadCompletePages(pages, new Vector3(size.x, 0, 0));

        ChapterManager.LastUpdateChapter = null;
        // LastUpdateChapter is cleared first, so the jump happens once. A match on the first page
        // needs no jump because that page is shown already.
        if(lastUpdatePage > 0)
        {
            CoroutineUtil.Invoke(() => { _scroll.CurrectPageId = lastUpdatePage; }, 3);
        }       
    }
}
