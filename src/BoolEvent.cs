using System;
using UnityEngine.Events;

/// <summary>
/// An event with a flag argument, set up in the inspector.
/// </summary>
[Serializable]
public class BoolEvent : UnityEvent<bool>
{
}
