/*
 * Polls every tenth of a second until GameManager reports loaded, then loads the puzzle with
 * GameManager.Find("rpuzzle1").
 */
using System.Collections;
using UnityEngine;

public class PuzzleRotatorGameTest : MonoBehaviour
{
	private void Start()
	{
		Debug.Log(name);
		StartCoroutine(Load());
	}

	private IEnumerator Load()
	{
		while (!GameManager.IsLoad)
			yield return new WaitForSeconds(0.1f);
		FindObjectOfType<PuzzleRotatorGame>().Load(FindObjectOfType<GameManager>(), GameManager.Find("rpuzzle1"));
	}
}
