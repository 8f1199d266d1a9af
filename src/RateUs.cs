/*
 * Star-rating panel. Stars light up as the user picks a count, and after the MathUnlocker step a
 * rating above three opens the store review page; any other rating opens the negative-review page.
 */
using System.Collections.Generic;
using AssetsCore;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class RateUs : MonoBehaviour
{
	[SerializeField]
	private List<GameObject> _stars;
	private int _rating = 5;
	private ForParentsData _forParentsData;
	private bool _drawed;

	/// <summary>
	/// Picking 1 when the rating is already 1 clears it to 0. Counts outside 1 to 5 are ignored,
	/// and a count of 3 lights stars 2, 1 and 0.
	/// </summary>
	public void SetStars(int count)
	{
		if (count == 1 && _rating == count)
		{
			ClearStars();
			_rating = 0;

			return;
		}

		if (count < 1 || count > 5)
		{
			return;
		}

		_rating = count;

		ClearStars();

		var i = count;
		while (--i >= 0)
		{
			_stars[i].GetComponent<Image>().color = Color.white;
		}
	}

	private void ClearStars()
	{
		foreach (var star in _stars)
		{
			star.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		}
	}

	/// <summary>
	/// Hides every star but keeps _rating, so rating without touching a star uses the earlier
	/// value, which is 5 at first.
	/// </summary>
	private void OnEnable()
	{
		ClearStars();
		MathUnlocker.OnComplete += Activate;
	}

	private void OnDisable()
	{
		MathUnlocker.OnComplete -= Activate;
	}

	public void Activate()
	{
		if (!_drawed)
		{
			return;
		}

		// The first call shows the unlocker and claims Sender. When OnComplete then fires,
		// Activate runs again and rates, because Sender is this.
		if (MathUnlocker.Sender == null)
		{
			MathUnlocker.ShowGlobal();
			MathUnlocker.Sender = this;

			return;
		}

		if (MathUnlocker.Sender != this)
		{
			return;
		}

		Rate();
	}

	private void Update()
	{
		if (!ForParentsHelper.Instance.DownloadFinished)
		{
			return;
		}

		if (_drawed)
		{
			return;
		}

		_forParentsData = ForParentsHelper.GetData();
		_drawed = _forParentsData != null;
	}

	private void Rate()
	{
		var link = string.Empty;

		switch (ForParentsHelper.Instance.Store)
		{
			case StoreType.iOS:
				link = _forParentsData.reviewLinks.appStore;
				break;

			case StoreType.Google:
				link = _forParentsData.reviewLinks.playMarket;
				break;

			case StoreType.Amazon:
				link = _forParentsData.reviewLinks.amazon.Length >= 10 ? _forParentsData.reviewLinks.amazon : _forParentsData.reviewLinks.playMarket;
				break;

			case StoreType.Samsung:
				link = _forParentsData.reviewLinks.samsung.Length >= 10 ? _forParentsData.reviewLinks.samsung : _forParentsData.reviewLinks.playMarket;
				break;

			case StoreType.WindowsPhone:
				link = _forParentsData.reviewLinks.windowsphone;
				break;

			case StoreType.Windows8:
				link = _forParentsData.reviewLinks.windows8;
				break;

			default:
				Debug.LogError("UNCORRECT STORE!!!");
				break;
		}

		// A short or empty link falls back to ReviewURL, including the empty link left by an
		// unknown store. Amazon and Samsung first fall back to the Play Market link.
		if (link.Length < 10)
		{
			link = ForParentsHelper.ReviewURL;
		}

		if (_rating > 3)
		{
			Application.OpenURL(link);
		}
		else
		{
			Application.OpenURL(ForParentsHelper.NegativeReviewURL);
		}

		EventTracker.Log("App Rated");
	}
}
