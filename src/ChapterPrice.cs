/*
 * Shows a chapter's store price on a text mesh until that chapter is bought. Set stores the
 * chapter and asks PurchaseController for prices, which calls ShowPrice back. While the component
 * is enabled, a successful purchase whose id matches one of the chapter's SKUs hides the price
 * again.
 */
using AssetsCore;
using UnityEngine;

public class ChapterPrice : MonoBehaviour
{
    private Chapter _chapter;

    [SerializeField] private TextMesh _text;
    [SerializeField] private BoolEvent _onActivate = new BoolEvent();
    /// <summary>
    /// When false, Activate returns at once, so this component never shows or hides the price, the
    /// renderer or the event.
    /// </summary>
    [SerializeField] private bool _deactivate = true;
    private MeshRenderer _renderer;

    private void Awake()
    {
        _renderer = GetComponent<MeshRenderer>();
        if (_text == null)
        {
            _text = GetComponentInChildren<TextMesh>();
        }
        // Starts hidden; the price appears only once ShowPrice gets a non-empty string for an
        // unpurchased chapter.
        Activate(false);
    }

    public void Set(Chapter chapter)
    {
        _chapter = chapter;
        PurchaseController.CheckPrice(ShowPrice);
    }

    private void OnEnable()
    {
        PurchaseController.OnSuccessfulPurchase += PurchaseControllerOnOnSuccessfulPurchase;
    }

    private void OnDisable()
    {
        PurchaseController.OnSuccessfulPurchase -= PurchaseControllerOnOnSuccessfulPurchase;
    }

    private void PurchaseControllerOnOnSuccessfulPurchase(string purchaseId)
    {
        if (_chapter != null && _chapter.CheckSKU(purchaseId))
        {
            Activate(false);
        }
    }

    private void Activate(bool ok)
    {
        if (!_deactivate)
        {
            return;
        }
        if (_renderer)
        {
            _renderer.enabled = ok;
        }
        _text.gameObject.SetActive(ok);
        _onActivate.Invoke(ok);
    }

    internal void ShowPrice()
    {
        // A purchased chapter leaves the display as it is, which is hidden unless it was shown
        // earlier.
        if (ChapterManager.IsPurchased(_chapter)) 
            return;

        var result = PurchaseController.Price(ChapterManager.PurchaseId(_chapter));
        if (!string.IsNullOrEmpty(result))
        {
            _text.text = result;
            Activate(true);
        }
        else
        {
            Activate(false);
        }

    }
}
