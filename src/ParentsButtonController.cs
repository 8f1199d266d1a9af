/*
 * Loads the parents scene only from the callback passed to MathUnlocker.ShowGlobal.
 */
using UnityEngine;
using AssetsCore;

public class ParentsButtonController : MonoBehaviour
{

	[SerializeField] private string _loadingSceneName = "ForParents";
	public void Open()
	{
	    MathUnlocker.ShowGlobal(() =>
	    {
	        SceneManager.Load(_loadingSceneName, false);

	    });
	    
	}
}
