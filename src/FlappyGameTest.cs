/*
 * Polls every 0.1 seconds until GameManager reports loaded, then loads the scene's FlappyGame with
 * the model found under "flappy".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FlappyGameTest : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        Debug.Log(name);
        StartCoroutine(Load());
    }

    IEnumerator Load()
    {

        while (!GameManager.IsLoad)
        {
            yield return new WaitForSeconds(0.1f);
        }

        FindObjectOfType<FlappyGame>().Load(FindObjectOfType<GameManager>(),
            GameManager.Find("flappy"));
        yield break;
    }
}
