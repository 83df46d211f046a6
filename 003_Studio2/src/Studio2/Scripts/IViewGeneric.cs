/*
 * Base for list-entry views that each hold one reference-typed data object and are set up through
 * either a typed or an untyped InitializeData call.
 */
using UnityEngine;

public interface IViewGeneric
{
    System.Type GetDataType();
    void InitializeData(object value);
    void OnEntryDestroyed();
    GameObject gameObject { get; }
}

namespace Jalvorix.Smartsuit.Studio
{
public abstract class DataViewEntry<T> : MonoBehaviour, IViewGeneric<T>, global::IViewGeneric where T : class
{
    T _value;
    public T value => _value;
    public System.Type GetDataType() => typeof(T);
    public virtual void InitializeData(T setup)
    {
        _value = setup;
        // Each call appends another suffix to the GameObject name.
        gameObject.name = gameObject.name + "_" + ViewName;
        OnEntryStart();
    }

    /// <summary>
    /// The 'as' cast gives null for a value of another type, so the entry is set up with null
    /// instead of raising an error.
    /// </summary>
    public void InitializeData(object value)
    {
        InitializeData(value as T);
    }

    protected abstract string ViewName { get; }

    protected virtual void OnEntryStart()
    {
        
    }

    public virtual void OnEntryDestroyed()
    {
        
    }

    public bool IsFirstEntry => transform.GetSiblingIndex() == 0;

    public bool IsLastEntry => transform.GetSiblingIndex() == transform.parent.childCount - 1;
}
}
