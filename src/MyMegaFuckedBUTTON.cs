/*
 * Turns touches on this object into a click. A first-finger touch down on the object sets Pressed.
 * A first-finger touch up while Pressed invokes _onClick and returns to Normal. Each state change
 * fires the matching Animator trigger.
 */
using UnityEngine;

public class MyMegaFuckedBUTTON : MonoBehaviour
{
    
    [SerializeField]
    private UnityEngine.Events.UnityEvent _onClick;
    [SerializeField, HideInInspector]
    private AnimationTypeOption _animationType = AnimationTypeOption.Animator;
    public enum AnimationTypeOption
    {      
        Animator
    }
    private Animator _animator;


    private StateOption _state;

    private enum StateOption
    {
        Normal,
        Pressed
    }

    private StateOption State
    {

        get { return _state; }
        // Setting the same value does nothing, so triggers fire only on a real change. Both
        // triggers are reset first so a leftover one cannot play after the new state.
        set
        {
            if (value == _state)
            { 
                return;
            }
            _state = value;           

            // With no Animator the state still changes, so clicks work without animation.
            if (_animator)
            {
                _animator.ResetTrigger(EnumPressed);
                _animator.ResetTrigger(EnumNormal);
                
                switch (State)
                {
                    case StateOption.Normal:
                        _animator.SetTrigger(EnumNormal);                      
                        break;
                    case StateOption.Pressed:
                        _animator.SetTrigger(EnumPressed);                       
                        break;
                }
            }
        }
    }
    
                     
    /// <summary>
    /// The hashes come from the enum names "Pressed" and "Normal", so the Animator's triggers must
    /// use those exact names.
    /// </summary>
    static readonly int EnumPressed = Animator.StringToHash(StateOption.Pressed.ToString());
    static readonly int EnumNormal = Animator.StringToHash(StateOption.Normal.ToString());
	
    public void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public void OnEnable()
    {
        EasyTouch.On_TouchDown += EasyTouchOnOnTouchDown;
        EasyTouch.On_TouchUp += EasyTouchOnOnTouchUp;
    }

    public void OnDisable()
    {
        EasyTouch.On_TouchDown -= EasyTouchOnOnTouchDown;
        EasyTouch.On_TouchUp -= EasyTouchOnOnTouchUp;

    }

    /// <summary>
    /// Repeats the removal done in OnDisable; removing a handler that is not subscribed leaves the
    /// event unchanged.
    /// </summary>
    public void OnDestroy()
    {
        EasyTouch.On_TouchDown -= EasyTouchOnOnTouchDown;
        EasyTouch.On_TouchUp -= EasyTouchOnOnTouchUp;

    }


    private void EasyTouchOnOnTouchDown(Gesture gesture)
    {
        if (gesture.fingerIndex != 0)
        {
            return;
        }
        if (gameObject != gesture.pickObject)
        {
            return;
        }  
  
        State = StateOption.Pressed;
    }

    private void EasyTouchOnOnTouchUp(Gesture gesture)
    {
        if (gesture.fingerIndex != 0)
        {
            return;
        }
        // The release does not have to land on the object: once pressed, lifting the first finger
        // anywhere completes the click.
        if (State != StateOption.Pressed)
        {
            return;
        }
        
        _onClick.Invoke();
        State = StateOption.Normal;
    }
}
