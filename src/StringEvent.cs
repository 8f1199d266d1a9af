using System;
using UnityEngine.Events;

/// <summary>
/// An event with a text argument, set up in the inspector.
/// </summary>
[Serializable]
public class StringEvent : UnityEvent<string>
{
}
