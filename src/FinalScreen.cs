/*
 * On each enable, shows the current reward's texture, or the image's starting texture when no
 * reward is set, then plays the reward and raises OnReward.
 */
using AssetsCore;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class FinalScreen : MonoBehaviour
{
	[SerializeField]
	internal Image _reward;
	private Texture2D _defaultTx;
	public UnityEvent OnReward = new UnityEvent();

	private void Awake()
	{
		// Cached once so the default can be restored after a reward sprite replaced it.
		_defaultTx = _reward.sprite.texture;
	}

	private void OnEnable()
	{
		var type = GameManager.CurrentReward;
		if (type == null)
		{
			Set(_defaultTx);
		} else
		{
			Set(type.Texture);
		}
		Reward.Play(type, gameObject, false);

		OnReward.Invoke();
	}

	private void Set(Texture2D tx)
	{
		_reward.sprite = Sprite.Create(tx, new Rect(0, 0, tx.width, tx.height), new Vector2(0.5f, 0.5f));
	}

}
