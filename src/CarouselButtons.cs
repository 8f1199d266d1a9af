/*
 * Turns a circle of buttons, its shadows and an opposite-turning gear with DOTween tweens. While a
 * turn runs, the circle's child buttons are hidden and EasyTouch input is disabled. When the
 * circle's tween completes, both are restored. A step is _angle degrees, doubled for two-step
 * clicks, with the sign flipped on the left side.
 */
using DG.Tweening;
using UnityEngine;

public class CarouselButtons : MonoBehaviour
{
    [SerializeField]
    private int _angle = 120;
    [SerializeField]
    private float _duration = 1;
    [SerializeField]
    private bool _leftSide;
    [SerializeField]
    private GameObject _gear;
    [SerializeField]
    private GameObject _gearShadow;
    [SerializeField]
    private GameObject _circle;
    [SerializeField]
    private GameObject _circleShadow;
    [SerializeField]
    private GameObject _circleOuterShadow;

    /// <summary>
    /// True while a turn is in progress; CircleClick ignores clicks until Disaster(true) clears it.
    /// </summary>
    private bool _switchOn;

    private GameObject[] _buttons;

    void Start()
    {
        if (_leftSide)
            _angle *= -1; // direction revert

        // Only the children of _circle that exist at Start are collected as buttons.
        _buttons = new GameObject[_circle.transform.childCount];
        for (int i = 0; i < _buttons.Length; i++)
        {
            _buttons[i] = _circle.transform.GetChild(i).gameObject;
        }
    }

    public void CircleClick(bool twoSteps)
    {
        // Blocks overlapping turns, so rotations never stack mid-tween.
        if (_switchOn) return;

        int multiply = 1;
        if (twoSteps) multiply = 2;

        Disaster(false);

        // The gear turns opposite to the circle. With _angle 120 and twoSteps, the circle adds
        // +240 degrees and the gear adds -240 degrees.
        _gear.transform.DOLocalRotate(new Vector3(0, 0, _angle * -1 * multiply), _duration, RotateMode.WorldAxisAdd);
        _gearShadow.transform.DOLocalRotate(new Vector3(0, 0, _angle * -1 * multiply), _duration, RotateMode.WorldAxisAdd);

        // Only the circle's tween triggers Switcher. The other tweens use the same duration, so
        // they finish together.
        _circle.transform.DOLocalRotate(new Vector3(0, 0, _angle * multiply), _duration, RotateMode.WorldAxisAdd).OnComplete(Switcher);
        _circleShadow.transform.DOLocalRotate(new Vector3(0, 0, _angle * multiply), _duration, RotateMode.WorldAxisAdd);
        _circleOuterShadow.transform.DOLocalRotate(new Vector3(0, 0, _angle * multiply), _duration, RotateMode.WorldAxisAdd);
    }

    void Switcher()
    {
        Disaster(true);
    }

    /// <summary>
    /// flag false hides the buttons and disables touch; flag true shows them and enables touch.
    /// _switchOn is always the opposite of flag.
    /// </summary>
    void Disaster(bool flag)
    {
        foreach (var btn in _buttons)
        {
            btn.SetActive(flag);
        }

        _switchOn = !flag;
        EasyTouch.SetEnabled(flag);
    }
}
