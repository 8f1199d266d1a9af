/*
 * Shows a minutes:seconds countdown for a locker's purchases that have a stored ad timer, and
 * raises OnTimeIsUp when it ends.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace AssetsCore
{
	public class UnlockTimer : MonoBehaviour
	{
		private double _endTime;
		public UnityEvent OnTimeIsUp = new UnityEvent();
		public StringEvent OnTime = new StringEvent();
		public MultiplePurchaseLocker locker;

		private void Start()
		{
			if (locker == null)
			{
				locker = GetComponent<MultiplePurchaseLocker>();
			}

			if (locker == null)
			{
				return;
			}

			foreach (var purchase in locker.purchases)
			{
				if (!PlayerPrefs.HasKey("ads_timer_" + purchase.purchaseID))
				{
					continue;
				}

				var adsTime = PlayerPrefs.GetString("ads_timer_" + purchase.purchaseID, "0");
				var purchaseInfo = PurchaseController.GetPurchaseInfo(purchase.purchaseID);
				// The stored start is in seconds and AdvertTime is in minutes, so an AdvertTime of
				// 10 adds 600 seconds.
				_endTime = double.Parse(adsTime, NumberStyles.Any) + purchaseInfo.AdvertTime * 60;
				InvokeRepeating("DoPerSecond", 0, 1.0f);
			}
		}

		private void OnDisable()
		{
			OnTime.Invoke(string.Empty);
		}

		private void DoPerSecond()
		{
			// Counts seconds from DateTime's zero point in local time, not from the Unix epoch.
			// Stored start values must use the same scale.
			var unix = System.TimeSpan.FromTicks(System.DateTime.Now.Ticks).TotalSeconds;

			if (unix > _endTime)
			{
				CancelInvoke();
				OnTimeIsUp.Invoke();
				return;
			}

			// Only the minute and second parts are shown: 125 seconds left gives "02:05", and 3725
			// seconds also gives "02:05".
			var time = System.TimeSpan.FromSeconds((double) (_endTime - unix));
			OnTime.Invoke(time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2"));
		}
	}
}
