using UnityEngine;

public class StarRnd : MonoBehaviour
{
    public FlappyGame Game;

    public void Enable()
    {
        // Without a game or sprite, the star keeps its current state.
        if (!Game || Game.sprite == null)
            return;

        var sprite = transform.FindChild("Star");
        if (sprite == null)            
            return;

        var component = sprite.GetComponent<SpriteRenderer>();
        if (component == null)
            return;

        component.sprite = Game.sprite;
        sprite.gameObject.SetActive(false);

        // Range(0, 5) yields 0 to 4, so the star shows on 3 or 4, which is a 2-in-5 chance.
        int rnd = Random.Range(0, 5);
        if (rnd > 2)
        {
            sprite.gameObject.SetActive( true );
        }
    }
}
