/*
 * Each time this object is enabled, it restarts the named animation state on the configured layer
 * of the attached Animator.
 */
using UnityEngine;

public class CarouselButtonsAnimatorController : MonoBehaviour
{
    [SerializeField]
    private int _animationLayer;

    [SerializeField]
    private string _animationName;

    private Animator _animator;

    private void OnEnable()
    {
        _animator = GetComponent<Animator>();
        _animator.Play(_animationName, _animationLayer);
    }
}
