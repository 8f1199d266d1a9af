/*
 * Test harness: starts PaintGame on its built-in sample, or loads a chapter or a numbered paint
 * game through GameManager.
 */
using System.Collections;
using UnityEngine;

public class PaintGameTest : MonoBehaviour
{
	string _edition = "edition";

	void Start()
	{
		FindObjectOfType<PaintGame>().Test();
	}

	IEnumerator Load(int id)
	{
		// Polls every 0.1 s; Open(3) then loads "paint3".
		while (!GameManager.IsLoad)
			yield return new WaitForSeconds(0.1f);
		FindObjectOfType<PaintGame>().Load(FindObjectOfType<GameManager>(), GameManager.Find("paint" + id));
	}

	public void SetEdition(string n)
	{
		_edition = n;
		var manager = FindObjectOfType<GameManager>();
		var chapter = new Chapter();
		chapter.id = _edition;
		manager.Load(chapter);
	}

	public void Open(int id)
	{
		StartCoroutine(Load(id));
	}
}
