/*
 * Shows an unlock window for a chapter and starts purchases from it. Show stores the chapter,
 * fills the buy label with a fixed fallback price, then asks PurchaseController for store prices,
 * and ShowPrice rewrites both labels when they arrive. Buy and BuyAll pass a purchase id to the
 * PurchaseLocker on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

	public class PurchaseControl : Singleton<PurchaseControl>
	{
		[SerializeField]
		Text _buy;
		[SerializeField]
		Text _buyAll;
		
		/// <summary>
		/// The {0} in each text template receives a price string, either one of the fixed prices
		/// below or one from the store.
		/// </summary>
		public string BuyChapterText = "5 СЕРИЙ И 25 ИГР\nЗА {0}";
		public string BuyVideoText = "5 СЕРИЙ ЗА {0}";
		public string BuyAllText = "ВСЕ ЗА {0}";
		public string ChapterPrice = "75 РУБ";
		public string VideoPrice = "29 РУБ";

		public static void Show(Chapter chapter)
		{
			if (chapter == null || Instance == null)
				return;

			Instance.DoShow(chapter);
		}

		internal Chapter _chapter;

		/// <summary>
		/// Reads _chapter, so Show must have run first.
		/// </summary>
		public void Buy()
		{
			Purchase(_chapter.PurchaseId);
		}

		public void BuyAll()
		{
			Purchase("All");
		}

		public void Subscribe()
		{
			GetComponent<MegaWindow> ().Close ();
			SubscribeControl.Show ();
		}

		void Purchase(string id)
		{
			AssetsCore.EventTracker.Log("PurchaseButton: " + id);
			var b = GetComponent<PurchaseLocker>();
			b.purchaseID = id;
			b.Purchase();
		}

		void DoShow(Chapter chapter)
		{
			_chapter = chapter;
			AssetsCore.EventTracker.Log("Unlock Screen Open", new[] { "chapter", _chapter.id }, false);

			string template = _chapter.isCartoonsOnly ? BuyVideoText : BuyChapterText;
			string price = _chapter.isCartoonsOnly ? VideoPrice : ChapterPrice;

			_buy.text = string.Format(template, price);

			PurchaseController.CheckPrice(ShowPrice);

			GetComponent<MegaWindow>().Show();
		}

		/// <summary>
		/// Looks up the build configuration entry named "All" and returns an empty string when
		/// there is none.
		/// </summary>
		private string GetAllSku()
		{
			BuildConfigCollection.BuildConfiguration configuration = BuildConfigLoader.LoadConfiguration();
			var pinfo = configuration.Purchases.Find(it => it.Name == "All");
			return pinfo == null ? string.Empty : pinfo.Sku;
		}

		void ShowPrice()
		{
			var chapterprice = PurchaseController.Price(ChapterManager.PurchaseId(_chapter));
			string template = _chapter.isCartoonsOnly ? BuyVideoText : BuyChapterText;
			_buy.text = string.Format(template, chapterprice);
			_buyAll.text = string.Format(this.BuyAllText, PurchaseController.Price(this.GetAllSku ()));
		}
	}
