/*
 * Test harness that waits for GameManager to finish loading, then loads the scene's PuzzleGame
 * with "puzzle1".
 */
using UnityEngine;
using System.Collections;

public class PuzzleGameTest : MonoBehaviour {
	void Start () {
		Debug.Log (name);
		StartCoroutine (Load ());
	}

	IEnumerator Load(){
		while (!GameManager.IsLoad) {
			yield return new WaitForSeconds(0.1f);
		}
		FindObjectOfType<PuzzleGame>().Load(FindObjectOfType<GameManager>(), GameManager.Find("puzzle1"));
	}
}
