/*
 * Drives one GameObject's look from several purchase IDs at once: if any of them reports as owned,
 * the purchased action runs, otherwise the not-purchased one runs. It re-evaluates on enable, on
 * any successful purchase of a listed ID and on restore. Enabling it also makes sure
 * SmartIAPEventAgent exists, so store results reach PurchaseController. Purchases can go through
 * MathUnlocker first or straight to PurchaseController.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MultiplePurchaseLocker : MonoBehaviour {
	[System.Serializable]
	public enum Action {
		None,
		ShowOrHide,
		Animate,
		UnityEvent
	}

	[System.Serializable]
	public struct PurchaseItem
	{
		public string purchaseID;
        /// <summary>
        /// PurchaseParamHelper matches this label to hand the ID to single PurchaseLocker
        /// components.
        /// </summary>
        public PurchaseParamHelper.Label label;
	}
    public PurchaseItem[] purchases;
    public Action action;

    public AnimationClip PurchasedAnimation;
    public AnimationClip NotPurchasedAnimation;

    public UnityEvent OnPurchased = new UnityEvent();
    public UnityEvent OnNotPurchased = new UnityEvent();

	void OnEnable()
	{
        Singleton<SmartIAPEventAgent>.GetOrCreateInstance();

        PurchaseController.OnSuccessfulPurchase += OnPurchase;
        PurchaseController.OnRestore += OnRestore;

        // Subscriptions are made before the first check, so an event raised during it is not
        // missed.
        CheckPurchases();
	}
	void OnDisable()
	{
        PurchaseController.OnSuccessfulPurchase -= OnPurchase;
        PurchaseController.OnRestore -= OnRestore;
    }
    /// <summary>
    /// The unsubscribe matches the one in OnDisable; removing a handler that is not attached has no
    /// effect.
    /// </summary>
    void OnDestroy()
    {
        PurchaseController.OnSuccessfulPurchase -= OnPurchase;
        PurchaseController.OnRestore -= OnRestore;
    }
	public void CheckPurchases()
	{
        if (purchases == null) {
            return;
        }

		int count = 0;
        foreach (PurchaseItem item in purchases)
        {
            if (GetPurchaseStatus(item.purchaseID))
            {
                count++;
            }
        }
		if (count > 0) {
			switch (action) {
			case Action.ShowOrHide:
					Hide();
					break;
			case Action.Animate:
				Animate (PurchasedAnimation);
				break;
			case Action.UnityEvent:
				OnPurchased.Invoke();
				break;
			}
		    // When more than one listed item is owned, every listed ID's advert timer is deleted.
		    // For example, a bought InApp item plus a watched Advert item gives count 2, and the
		    // Advert item then reads as locked on its next status check.
		    if (count > 1) {
			    foreach (PurchaseItem item in purchases)
			    {
                    PlayerPrefs.DeleteKey("ads_timer_" + item.purchaseID);
			    }
		    }
		} else {
			switch (action) {
			case Action.ShowOrHide:
				Show();
				break;
			case Action.Animate:
				Animate (NotPurchasedAnimation);
				break;
			case Action.UnityEvent:
				OnNotPurchased.Invoke();
				break;
			}
		}
	}
    public void PurchaseByStringID(string purchaseID) {
        PurchaseController.Purchase(purchaseID);
	}

    public bool GetPurchaseStatus(string purchaseID)
    {
        return PurchaseController.PurchaseStatus(purchaseID);
    }
	public void Restore()
	{
		PurchaseController.Restore();
	}
    private void OnPurchase(string purchaseID)
    {
        foreach (PurchaseItem item in purchases)
        {
            if (item.purchaseID == purchaseID)
            {
                // Runs once per listed entry with this ID, so duplicate entries re-check more than
                // once.
                CheckPurchases();
            }
        }
    }
    private void OnRestore()
    {
        CheckPurchases();
    }

	/// <summary>
	/// Only the renderers and the collider are switched off; the GameObject stays active, so this
	/// script keeps listening.
	/// </summary>
	public void Hide()
	{
		UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image>();
		Collider collider = GetComponent <Collider>();
		MeshRenderer mesh = GetComponent<MeshRenderer>();
		if (image)
		{
			image.enabled = false;
		}
		if (collider)
		{
			collider.enabled = false;
		}
		if (mesh)
		{
			mesh.enabled = false;
		}
	}
	public void Show()
	{
		UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image>();
		Collider collider = GetComponent <Collider>();
		MeshRenderer mesh = GetComponent<MeshRenderer>();
		if (image)
		{
			image.enabled = true;
		}
		if (collider)
		{
			collider.enabled = true;
		}
		if (mesh)
		{
			mesh.enabled = true;
		}
	}
	public void Animate(AnimationClip anim)
	{
		Animation animation = GetComponent<Animation>();
		if (animation) {
			animation.clip = anim;
			animation.Play();
		}
	}

	///////
	/// Calculation before purchase
	///////
	public void Purchase(int id)
	{
		// The purchase starts only in the callback that MathUnlocker runs after its check; an id
		// outside purchases throws there.
		AssetsCore.MathUnlocker.ShowGlobal(()=>
			{
				PurchaseController.Purchase(purchases[id].purchaseID);
			});
	}
    public void PurchaseWithoutCalc(int id) {
        PurchaseController.Purchase(purchases[id].purchaseID);
    }
}
