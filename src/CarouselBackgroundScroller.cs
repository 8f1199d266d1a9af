/*
 * Scrolls this sprite's texture horizontally so the background follows the carousel's Position.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class CarouselBackgroundScroller : MonoBehaviour
{
    public CartoonCarousel Carousel;
    private Material _material;
    private Bounds _bounds;

    private void Awake()
    {
        var spriteRenderer = GetComponent<SpriteRenderer>();
        _material = spriteRenderer.material;
        _bounds = spriteRenderer.bounds;
    }

    private void LateUpdate()
    {
        // The offset is -x divided by the sprite width measured once in Awake. For example, x = -5
        // with width 10 gives an offset of 0.5, half a texture repeat.
        _material.mainTextureOffset = new Vector2(-Carousel.Position.x / _bounds.size.x, 0);
    }
}
