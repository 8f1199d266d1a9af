/*
 * Shows one chapter's cartoons on a page. Load stores the chapter, fills the CartoonControl slots
 * with that chapter's cartoons in list order, and sets the locked or unlocked look. A tap on the
 * current page of a chapter not yet bought starts the purchase check. Purchase and chapter-delete
 * events redraw the page, and the ticket shows the price once PurchaseController reports it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Cartoons : MonoBehaviour
{
    private Chapter _chapter;

    private void Start()
    {
        // These events are tied to Start and OnDestroy rather than to enabling, so a disabled page
        // still follows purchases and deletions.
        PurchaseController.OnSuccessfulPurchase += PurchaseControllerOnOnSuccessfulPurchase;
        ChapterManager.OnDeleteChapter += OnDeleteChapter;
    }

    private void OnDestroy()
    {
        PurchaseController.OnSuccessfulPurchase -= PurchaseControllerOnOnSuccessfulPurchase;
        ChapterManager.OnDeleteChapter -= OnDeleteChapter;
    }

    [SerializeField] private List<CartoonControl> _controls;

    [SerializeField] private GameObject _button;
    [SerializeField] private GameObject _locker;
    [SerializeField] private GameObject _videoTicket;
    [SerializeField] private GameObject _chapterTicket;
    private GameObject _ticket;

    private void OnEnable()
    {
        EasyTouch.On_SimpleTap += OnTouch;
    }

    private void OnDisable()
    {
        EasyTouch.On_SimpleTap -= OnTouch;
    }

    private void OnTouch(Gesture gesture)
    {
        // IsCurrent is set by the owning CartoonPart, so taps on pages that are scrolled away are
        // ignored.
        if(!IsCurrent ||  gesture.pickObject != gameObject)
        {
            return;
        }

        if (!ChapterManager.IsPurchased(_chapter))
        {
            ChapterManager.CheckPurchased(_chapter);
            
            if(EventCallerGlobalListener.Instance)
                EventCallerGlobalListener.Instance.CallNext();
        }
    }

    public void Load(Chapter chapter)
    {
        _chapter = chapter;
        Reload();

    }

    private void Reload()
    {
        if (_chapter == null)
        {
            return;
        }

        // Only as many cartoons as there are controls are shown: with 7 cartoons and 5 controls,
        // the last two are left out and unused controls keep their old content.
        List<Cartoon> list = CartoonManager.Cartoons.FindAll(it => it.chapter == _chapter);
        for (int i = 0; i < Mathf.Min(list.Count, _controls.Count); i++)
        {
            _controls[i].Set(this, list[i]);
        }

        OnChanged();

        // OnChanged runs first because ShowPrice writes into _ticket, which OnChanged picks.
        PurchaseController.CheckPrice(ShowPrice);       
    }

    public void ButtonActivate()
    {
        ChapterManager.CheckPurchased(_chapter);
    }

    internal bool IsCurrent;

    internal void Deactivate()
    {
        IsCurrent = false;
    }

    private void OnChanged()
    {
        BoxCollider bCollider = GetComponent<BoxCollider>();
        // Chapters holding only cartoons show the video ticket; the rest show the chapter ticket.
        _ticket = !_chapter.isCartoonsOnly ? _chapterTicket : _videoTicket;

        _locker.SetActive(false);
        _ticket.SetActive(false);
        _button.SetActive(false);

        // Locked: the collider is 3 deep on z, with the locker and ticket shown. Bought: it is 1
        // deep, and the download button appears only while the chapter is not downloaded.
        if (!ChapterManager.IsPurchased(_chapter))
        {
            bCollider.SetSizeZ(3);
            _locker.SetActive(true);
            _ticket.SetActive(true);
            return;
        }

        bCollider.SetSizeZ(1);
        if (!ChapterManager.IsDownload(_chapter))
        {
            _button.SetActive(true);
        }
    }

    public void ShowPrice()
    {
        if (ChapterManager.IsPurchased(_chapter))
            return;

        string price = PurchaseController.Price(ChapterManager.PurchaseId(_chapter));
        
        // An empty price leaves the ticket text as it was.
        if (!string.IsNullOrEmpty(price))
        {
            _ticket.GetComponentInChildren<TextMesh>().text = price;
        }
    }

    private void OnDeleteChapter(Chapter chapter)
    {
        if (_chapter == chapter)
        {
            OnChanged();
        }
    }

    private void PurchaseControllerOnOnSuccessfulPurchase(string purchaseId)
    {
        // Redraws only for a purchase that CheckSKU links to this page's chapter.
        if (_chapter.CheckSKU(purchaseId))
        {
            OnChanged();
        }
    }
}
