/*
 * Contract for a readable value of type T with a typed change event and an explicit RaiseEvent
 * call.
 */
using System;
using UnityEngine;

public interface IEventVariable<T>
{
    public event EventHandler<T> onValueChanged;
    public T Value { get; }
    void RaiseEvent();
}
