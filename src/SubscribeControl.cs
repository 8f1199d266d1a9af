using AssetsCore;

/// <summary>
/// The subscription form window. It starts closed and is what the Subscribe purchase opens.
/// </summary>
public class SubscribeControl : AbstractWindow
{
	private static SubscribeControl _instance;

	private void Awake()
	{
		_instance = this;
		PurchaseController.Subscriber = Actor;
		Actor.SetActive(false);
	}

	/// <summary>
	/// Opens the form of the scene, if there is one.
	/// </summary>
	public new static void Show()
	{
		if (_instance != null)
		{
			((AbstractWindow) _instance).Show();
		}
	}
}
