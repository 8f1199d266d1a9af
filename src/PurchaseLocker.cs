/*
 * Reflects the state of one purchase ID on its GameObject by showing or hiding it, playing a clip
 * or raising an event. It also passes the current price to OnPrice when one is known. The state is
 * re-checked on enable, on a successful purchase of the same ID, on restore, and whenever
 * SetPurchase or SetAction changes its settings. The ID can be set later by PurchaseParamHelper
 * through SetPurchase.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using AssetsCore;

public class PurchaseLocker : MonoBehaviour {
	[System.Serializable]
	public enum Action {
		None,
		ShowOrHide,
		Animate,
		UnityEvent
	}
    public string purchaseID;
    public Action action;

    public AnimationClip PurchasedAnimation;
    public AnimationClip NotPurchasedAnimation;

	public UnityEvent OnPurchased = new UnityEvent();
	public UnityEvent OnNotPurchased = new UnityEvent ();
    public StringEvent OnPrice = new StringEvent();

	void OnEnable()
	{
        Singleton<SmartIAPEventAgent>.GetOrCreateInstance();

        PurchaseController.OnSuccessfulPurchase += OnPurchase;
        PurchaseController.OnRestore += OnRestore;
        // An empty ID skips the first check, so a locker waiting for PurchaseParamHelper logs no
        // error for an unknown ID.
        if (!string.IsNullOrEmpty(purchaseID))
		    CheckPurchase();
	}
	void OnDisable()
	{
        PurchaseController.OnSuccessfulPurchase -= OnPurchase;
        PurchaseController.OnRestore -= OnRestore;
    }
	void CheckPurchase()
	{
		if (GetPurchaseStatus())
		{
			switch(action)
			{
			case Action.ShowOrHide:
					Hide();
					break;
			case Action.Animate:
				Animate(PurchasedAnimation);
				break;
			case Action.UnityEvent:
				OnPurchased.Invoke();
				break;
			}
		} else {
			switch(action)
			{
			case Action.ShowOrHide:
				Show();
				break;
			case Action.Animate:
				Animate(NotPurchasedAnimation);
				break;
			case Action.UnityEvent:
				OnNotPurchased.Invoke();
				break;
			}
		}
        // The price is looked up by purchaseID and sent only when it is not empty.
        string price = GetPurchasePrice();
        if (!string.IsNullOrEmpty(price))
        {
            OnPrice.Invoke(price);
        }
	}

    public bool GetPurchaseStatus()
    {
        return PurchaseController.PurchaseStatus(purchaseID);
    }
    public string GetPurchasePrice() {
        return PurchaseController.Price(purchaseID);
    }
	public void Purchase()
	{
		// PurchaseController.Purchase runs only in the callback that MathUnlocker calls after its
		// check; PurchaseWithoutMath skips that step.
		AssetsCore.MathUnlocker.ShowGlobal(()=>
			{
				PurchaseController.Purchase(purchaseID);
			});
	}
    public void PurchaseWithoutMath() {
        PurchaseController.Purchase(purchaseID);
    }
    public void Restore()
	{
		PurchaseController.Restore();
	}
    private void OnPurchase(string id)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("OnPurchase: " + id);
        }
        // Events for other IDs are ignored; the log lines appear only in debug builds.
        if (id == purchaseID)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("CheckPurchase: " + id);
            }
            CheckPurchase();
        }
    }
    private void OnRestore()
    {
        CheckPurchase();
    }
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

    public void SetPurchase(string name) {
        // Null is ignored, but an empty string is accepted and checked, which makes PurchaseStatus
        // log an error and report not purchased.
        if (name != null) {
            purchaseID = name;
            CheckPurchase();
        }
    }

    public void SetAction(Action action) {
        this.action = action;
        CheckPurchase();
    }
}
