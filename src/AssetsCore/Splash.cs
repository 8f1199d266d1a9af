/*
 * Loads the marketplace data, then after _delay seconds opens the main scene or _scene, skipping
 * the loader scene.
 */
using UnityEngine;

namespace AssetsCore
{
	public class Splash : MonoBehaviour
	{
		[SerializeField]
		private string _scene;

		[SerializeField]
		private float _delay = 3.0f;

		[SerializeField]
		private bool _goToDefaultScene = true;

		private void Start()
		{
			Marketplace.Load();
			Invoke("SceneSwitch", _delay);
		}

		private void SceneSwitch()
		{
			var scene = _goToDefaultScene ? SceneManager.MainSceneName : _scene;

			SceneManager.Load(scene, false);
		}
	}
}
