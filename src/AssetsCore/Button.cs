/*
 * Turns EasyTouch touches on this game object into UnityEvents. OnEnable and OnDisable add and
 * remove the three touch handlers. Each handler ignores finger indexes above 1 and gestures picked
 * on other objects. UseTouchDown chooses whether a press fires on touch-down or on a simple tap.
 * FixedUpdate advances two timers that raise the long-press and long-unpress events when they
 * reach their thresholds, and the touch handlers restart those timers.
 */
using UnityEngine;
using UnityEngine.Events;

namespace AssetsCore
{
    public class Button : MonoBehaviour
    {
        #region Fields (9) 

        /// <summary>
        /// Interval after which _longPressed is raised. The timer counts from the last touch-up on
        /// this object or from the last firing, so the event repeats at this interval rather than
        /// firing once.
        /// </summary>
        [SerializeField]
        private float _longPressedTime;
        [SerializeField]
        private float _longUnpressedTime;

        public bool UseTouchDown;
        private float _longPressedTimeAccum;
        private float _longUnpressedTimeAccum;

        [SerializeField]
        internal UnityEvent _pressed = new UnityEvent();
        [SerializeField]
        private UnityEvent _unPressed = new UnityEvent();
        [SerializeField]
        private UnityEvent _longPressed = new UnityEvent();
        [SerializeField]
        private UnityEvent _longUnpressed = new UnityEvent();

        #endregion Fields 

        #region Methods (7) 

        // Protected Methods (2) 

        protected virtual void OnEnable()
        {
			EasyTouch.On_SimpleTap += OnTouch;
			EasyTouch.On_TouchDown += OnTouchDown;
			EasyTouch.On_TouchUp += OnTouchUp;
        }

        protected virtual void OnDisable()
        {
			EasyTouch.On_SimpleTap -= OnTouch;
			EasyTouch.On_TouchDown -= OnTouchDown;
			EasyTouch.On_TouchUp -= OnTouchUp;
        }

        // Private Methods (3) 

        private void OnTouch(Gesture gesture)
        {
            if (gesture.fingerIndex > 1)
            {
                return;
            }

			if (gesture.pickObject == gameObject && !UseTouchDown)
            {
                Pressed();
            }
        }

        private void OnTouchDown(Gesture gesture)
        {
            if (gesture.fingerIndex > 1)
            {
                return;
            }

			if (gesture.pickObject == gameObject && UseTouchDown)
            {
                Pressed();
                // Only a touch-down press restarts the unpress timer; a press from a simple tap
                // leaves it running.
                _longUnpressedTimeAccum = 0;
            }
        }

        private void OnTouchUp(Gesture gesture)
        {
            if (gesture.fingerIndex > 1)
            {
                return;
            }

			if (gesture.pickObject == gameObject)
            {
                _unPressed.Invoke();
                _longPressedTimeAccum = 0;
            }
        }

        // Public Methods (1) 

        public virtual void Pressed()
        {
            _pressed.Invoke();
        }

        /// <summary>
        /// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so both timers grow by
        /// one step per physics tick. A threshold of zero or less makes its event fire every tick.
        /// </summary>
        private void FixedUpdate()
        {
            _longPressedTimeAccum += Time.deltaTime;
            _longUnpressedTimeAccum += Time.deltaTime;
            if (_longUnpressedTimeAccum >= _longUnpressedTime)
            {
                _longUnpressedTimeAccum = 0;
                _longUnpressed.Invoke();
            }
            if (_longPressedTimeAccum >= _longPressedTime)
            {
                _longPressedTimeAccum = 0;
                _longPressed.Invoke();
            }
        }
        #endregion Methods 
    }
}
