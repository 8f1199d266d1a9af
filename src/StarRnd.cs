/*
 * Puts the game's sprite on the child named Star and shows that child with a 2-in-5 chance:
 * Random.Range(0, 5) gives 0 to 4, and only 3 or 4 pass.
 */
using UnityEngine;

public class StarRnd : MonoBehaviour
{
    public FlappyGame Game;

    public void Enable()
    {
        if (!Game || Game.sprite == null)
            return;

        var star = transform.FindChild("Star");
        if (star == null)            
            return;

        var starRenderer = star.GetComponent<SpriteRenderer>();
        if (starRenderer == null)
            return;

        starRenderer.sprite = Game.sprite;
        star.gameObject.SetActive(false);

        int rnd = Random.Range(0, 5);
        if (rnd > 2)
        {
            star.gameObject.SetActive( true );
        }
    }
}
