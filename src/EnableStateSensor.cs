/*
 * Raises the inspector-set _onEnable or _onDisable event each time this object is enabled or
 * disabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnableStateSensor : MonoBehaviour
{
    [SerializeField] UnityEvent _onEnable = new UnityEvent();
    [SerializeField] UnityEvent _onDisable = new UnityEvent();

    private void OnEnable()
    {
        _onEnable.Invoke();
    }

    private void OnDisable()
    {
        _onDisable.Invoke();
    }
}
