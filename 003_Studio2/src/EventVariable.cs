using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A value that tells its listeners when it changes. It reads as its value where a T is expected.
/// </summary>
[Serializable]
public class EventVariable<T> : IEventVariable<T>
{
    [SerializeField] private T _value;

    public event EventHandler<T> onValueChanged;

    public EventVariable() { }

    public EventVariable(T value)
    {
        _value = value;
    }

    public T Value
    {
        get => _value;
        set
        {
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            RaiseEvent();
        }
    }

    public void RaiseEvent()
    {
        onValueChanged?.Invoke(this, _value);
    }

    public static implicit operator T(EventVariable<T> variable) => ReferenceEquals(variable, null) ? default : variable._value;
}
